/*
 * Runs a command and returns all its standard output, read to the end before waiting, so a full
 * pipe cannot stall the child.
 */
using System.Diagnostics;

public class Shell
{
	public static string shell(string command, string arguments)
	{
		ProcessStartInfo startInfo = new ProcessStartInfo(command, arguments);
		startInfo.RedirectStandardOutput = true;
		using (Process process = Process.Start(startInfo))
		{
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}
}
