/*
 * Checks two command-line arguments for a nonzero process id and check type, confirms a file sits
 * beside the running executable, then, for check type 1 only, runs two native loops on separate
 * threads while watching the given process. The watched process's Exited event kills the current
 * process; otherwise Main polls a shared flag every 10 ms and kills itself once either native call
 * returns. Exit codes are 0 for rejected or unhandled input and 13 when the file is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZalneNo_CPU_Check
{
	public class CpuCheckRunner
	{
		private const string ProcessIdPrefix = "CHCPID=";

		private const string CheckTypePrefix = "checkType=";

		private static Process watchedProcess;

		private static Thread startThreads;

		private static Thread checkThreads;

		private static Process _currentProcess = Process.GetCurrentProcess();

		/// <summary>
		/// Set by either worker thread when its native call ends, and read by Main's polling loop.
		/// </summary>
		private static bool threadRunning = false;

		[DllImport("cpucheck.dll", EntryPoint = "cpu_burn_p6")]
		private static extern void cpu_burn_p6();

		[DllImport("cpucheck.dll", EntryPoint = "math_check_loop")]
		private static extern void math_check_loop();

		[STAThread]
		private static int Main(string[] args)
		{
			bool invalidArguments = false;
			int processId = 0;
			int checkType = 0;
			if (args.Length != 2)
			{
				return 0;
			}
			if (args[0].IndexOf(string.Intern(StringDecoder.Decode("", 1411402049))) == -1)
			{
				invalidArguments = true;
			}
			else
			{
				try
				{
					// The number must follow the prefix at the very start of the argument, since
					// Remove cuts from index 0 by the prefix length rather than where IndexOf
					// found it.
					string text = args[0].Remove(0, string.Intern(StringDecoder.Decode("", 217683633)).Length);
					processId = Convert.ToInt32(text);
					// Zero is rejected together with parse failures, so "0" and non-numeric text
					// both end in return 0.
					if (processId == 0)
					{
						invalidArguments = true;
					}
				}
				catch
				{
					invalidArguments = true;
				}
			}
			int num4 = args[1].IndexOf(string.Intern(StringDecoder.Decode("", 281144282)));
			if (num4 == -1)
			{
				invalidArguments = true;
			}
			else
			{
				try
				{
					string str = args[1].Remove(0, string.Intern(StringDecoder.Decode("", 1499180940)).Length);
					checkType = Convert.ToInt32(str);
					if (checkType == 0)
					{
						invalidArguments = true;
					}
				}
				catch
				{
					invalidArguments = true;
				}
			}
			if (invalidArguments)
			{
				return 0;
			}
			string text2 = _currentProcess.MainModule.FileName.ToString();
			int num3 = text2.LastIndexOf("\\");
			// Keeps everything up to and including the last backslash, for example
			// "C:\app\run.exe" becomes "C:\app\".
			string path = text2.Remove(num3 + 1, text2.Length - num3 - 1);
			path = path + string.Intern(StringDecoder.Decode("", 1432214357));
			if (!File.Exists(path))
			{
				return 13;
			}
			if (checkType != 1)
			{
				return 0;
			}
			try
			{
				watchedProcess = Process.GetProcessById(processId);
			}
			catch
			{
				return 0;
			}
			// EnableRaisingEvents must be true for Exited to fire.
			watchedProcess.Exited += cpu_check_processExited;
			watchedProcess.EnableRaisingEvents = true;
			startThreads = new Thread(cpu_check_startThreads);
			startThreads.Start();
			checkThreads = new Thread(cpu_check_checkThreads);
			checkThreads.Start();
			while (!threadRunning)
			{
				Thread.Sleep(10);
			}
			Process myProcess = _currentProcess;
			myProcess.Kill();
			return -1;
		}

		private static void cpu_check_processExited(object sender, EventArgs e)
		{
			_currentProcess.Kill();
		}

		private static void cpu_check_startThreads()
		{
			try
			{
				cpu_burn_p6();
			}
			catch
			{
			}
			// The empty catch means the flag is set even when the native call throws.
			threadRunning = true;
		}

		private static void cpu_check_checkThreads()
		{
			try
			{
				math_check_loop();
			}
			catch
			{
			}
			threadRunning = true;
		}
	}
}
