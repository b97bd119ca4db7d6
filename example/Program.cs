// Plays the engine's part, as Unity does for the scene that holds UnibillHelper: it starts the script when the scene
// loads, then runs 60 frames a second for 11 seconds, each calling Update and then the running coroutines.
// Its first argument, where given, names the store (an AppStore).
using System;
using System.Threading;
using UnityEngine;

if (args.Length > 0)
{
	GUIAbout.appStore = Enum.Parse<AppStore>(args[0]);
}
UnibillHelper helper = new UnibillHelper();
helper.Start();
DateTime end = DateTime.Now.AddSeconds(11);
while (DateTime.Now < end)
{
	helper.Update();
	MonoBehaviour.RunCoroutines();
	Thread.Sleep(1000 / 60);
}
