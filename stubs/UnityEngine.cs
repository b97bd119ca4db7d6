// Stand-in for the Unity engine, which is not on this machine: only the members that the game's scripts call.
// The host (a test, or the example) plays the engine's part: it calls Start, then Update and RunCoroutines once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
	public class Object
	{
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!File.Exists(file))
			{
				return null;
			}
			TextAsset asset = new TextAsset();
			asset.text = File.ReadAllText(file);
			return asset;
		}
	}

	public class GameObject : Object
	{
		public bool activeSelf = true;

		public void SetActive(bool value)
		{
			activeSelf = value;
		}
	}

	public class MonoBehaviour : Object
	{
		private static List<IEnumerator> running = new List<IEnumerator>();
		public GameObject gameObject = new GameObject();
		/// <summary>
		/// Only a field here: setting it to false does not stop the host's Update calls, unlike
		/// Unity, which stops calling Update on a disabled script.
		/// </summary>
		public bool enabled = true;

		public void StartCoroutine(IEnumerator routine)
		{
			if (Step(routine))
			{
				running.Add(routine);
			}
		}

		public static void RunCoroutines()
		{
			foreach (IEnumerator routine in running.ToArray())
			{
				WaitForSeconds wait = routine.Current as WaitForSeconds;
				if ((wait == null || DateTime.Now >= wait.until) && !Step(routine))
				{
					running.Remove(routine);
				}
			}
		}

		private static bool Step(IEnumerator routine)
		{
			try
			{
				return routine.MoveNext();
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
				return false;
			}
		}
	}

	public class WaitForSeconds
	{
		internal DateTime until;

		public WaitForSeconds(float seconds)
		{
			// Counts wall-clock time and ignores Time.timeScale, unlike Unity, where this wait
			// runs on scaled time.
			until = DateTime.Now.AddSeconds(seconds);
		}
	}

	public static class Time
	{
		public static float timeScale = 1;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public enum RuntimePlatform
	{
		OSXPlayer,
		IPhonePlayer,
		LinuxPlayer
	}

	public static class Application
	{
		/// <summary>
		/// A settable field fixed at LinuxPlayer, whereas Unity reports the real platform and does
		/// not let it be set.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string loadedLevelName = string.Empty;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The machine name, not Unity's device identifier.
		/// </summary>
		public static string deviceUniqueIdentifier = Environment.MachineName;
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, string> prefs = new Dictionary<string, string>();

		public static void SetString(string key, string value)
		{
			prefs[key] = value;
		}

		public static void Save()
		{
			File.WriteAllLines("PlayerPrefs.txt", prefs.Select(pref => pref.Key + "=" + pref.Value));
		}
	}

	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	// Posts at once and waits for the answer; WWW_HOST, where set (such as http://127.0.0.1:8085), replaces the URL's scheme, host and port.
	public class WWW
	{
		private static HttpClient client = new HttpClient();
		public string text;
		public string error;

		public WWW(string url, WWWForm form)
		{
			string host = Environment.GetEnvironmentVariable("WWW_HOST");
			if (!string.IsNullOrEmpty(host))
			{
				url = host.TrimEnd('/') + new Uri(url).PathAndQuery;
			}
			try
			{
				HttpResponseMessage response = client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
				text = response.Content.ReadAsStringAsync().Result;
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception ex)
			{
				error = ex.GetBaseException().Message;
			}
		}
	}
}
