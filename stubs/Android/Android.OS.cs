// Stand-in for the Android.OS types that the game calls: Process (KillProcess ends
// the process, as Android does), Bundle (the saved state OnCreate gets) and the
// Vibrator, which on this machine only reports what the phone would do.
using System;

namespace Android.OS
{
	public class Bundle
	{
	}

	public static class Process
	{
		public static int MyPid()
		{
			return Environment.ProcessId;
		}

		public static void KillProcess(int pid)
		{
			if (pid == Environment.ProcessId)
				Environment.Exit(0);
			System.Diagnostics.Process.GetProcessById(pid).Kill();
		}
	}

	public class Vibrator
	{
		/// <summary>
		/// Only prints the duration here, where Android's Vibrator makes the phone vibrate.
		/// </summary>
		public void Vibrate(long milliseconds)
		{
			Console.WriteLine("Vibrator: " + milliseconds + " ms");
		}
	}
}
