using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZalneNo.Tests
{
	/// <summary>
	/// ZalneNo.exe started as its Main starts it, on a UI thread of its own, with the stand-ins'
	/// hardware file and a fresh settings.ini. Every test of the collection shares it.
	/// </summary>
	public sealed class Program : IDisposable
	{
		public static readonly string Directory = AppDomain.CurrentDomain.BaseDirectory;
		public static readonly string HardwareFile = Path.Combine(Directory, "test-hardware.ini");
		private static readonly Dictionary<string, string> hardware = new Dictionary<string, string>();
		public MainForm Form;

		public Program()
		{
			File.Delete(Path.Combine(Directory, "settings.ini"));
			Environment.SetEnvironmentVariable("ZALNENO_HARDWARE", HardwareFile);
			SetHardware("cpu_temp", 50);
			Thread ui = new Thread(delegate ()
			{
				typeof(MainForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			});
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			FieldInfo instance = typeof(MainForm).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
			for (int i = 0; i < 600 && (Form == null || !Form.IsHandleCreated); i++)
			{
				Thread.Sleep(100);
				Form = (MainForm)instance.GetValue(null);
			}
			Thread.Sleep(500);
			// The tests drive the monitor loop themselves, one tick at a time
			Run(() => Get<System.Windows.Forms.Timer>("updateTimer").Enabled = false);
		}

		public T Get<T>(string name)
		{
			return (T)Field(Form, name);
		}

		// One working pass of the monitor loop: four ticks of its timer, the timer's interval apart
		public void Tick()
		{
			for (int i = 0; i < 4; i++)
			{
				Thread.Sleep(250);
				Run(delegate ()
				{
					Call(Form, "OnMonitorTick", null, EventArgs.Empty);
					Get<System.Windows.Forms.Timer>("updateTimer").Enabled = false;
				});
			}
		}

		// Opens the main window from the tray menu, if hidden, on the given tab
		public void ShowTab(int index)
		{
			Run(delegate ()
			{
				MenuItem show = Get<MenuItem>("OptionsMenuItem");
				if (show.Enabled)
				{
					show.PerformClick();
				}
				Get<TabControl>("optionsTabs").SelectedIndex = index;
			});
		}

		// A click on a control, as the user makes it
		public static void Click(Control control)
		{
			Call(control, "OnClick", EventArgs.Empty);
		}

		public static string MessageText(Form messageBox)
		{
			return (string)Field(messageBox, "msgbox_text");
		}

		// Ends the program's message loop without ending the test process, as ExitApplication would
		public void Dispose()
		{
			Run(delegate ()
			{
				Get<System.Windows.Forms.Timer>("updateTimer").Enabled = false;
				Form.TrayIcon.Dispose();
				Get<NotifyIcon>("trayIconB").Dispose();
				Get<NotifyIcon>("trayIconC").Dispose();
				Application.ExitThread();
			});
		}

		public static void SetHardware(string key, object value)
		{
			lock (hardware)
			{
				hardware[key] = Convert.ToString(value);
				List<string> lines = new List<string>();
				foreach (KeyValuePair<string, string> pair in hardware)
				{
					lines.Add(pair.Key + "=" + pair.Value);
				}
				File.WriteAllLines(HardwareFile, lines.ToArray());
			}
		}

		// A copy of the built program in a folder of its own, with these settings and hardware
		public static string CopyProgram(string[] settings, string[] hardwareLines)
		{
			string folder = Path.Combine(Path.GetTempPath(), "zalneno-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(folder);
			foreach (string file in System.IO.Directory.GetFiles(Directory))
			{
				string extension = Path.GetExtension(file);
				if (extension == ".exe" || extension == ".dll" || extension == ".config" || extension == ".so")
				{
					File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
				}
			}
			File.WriteAllLines(Path.Combine(folder, "settings.ini"), settings);
			File.WriteAllLines(Path.Combine(folder, "hardware.ini"), hardwareLines);
			return folder;
		}

		// Starts the copy as a user starts it: mono ZalneNo.exe in its folder
		public static System.Diagnostics.Process StartCopy(string folder)
		{
			System.Diagnostics.Process program = new System.Diagnostics.Process();
			program.StartInfo.FileName = "mono";
			program.StartInfo.Arguments = "ZalneNo.exe";
			program.StartInfo.WorkingDirectory = folder;
			program.StartInfo.UseShellExecute = false;
			program.StartInfo.RedirectStandardError = true;
			program.StartInfo.EnvironmentVariables["ZALNENO_HARDWARE"] = Path.Combine(folder, "hardware.ini");
			program.Start();
			return program;
		}

		// Runs on the UI thread and returns the result
		public T Run<T>(Func<T> action)
		{
			return (T)Form.Invoke(action);
		}

		public void Run(Action action)
		{
			Form.Invoke(action);
		}

		// Runs on the UI thread; each modal window opened meanwhile is handed to the next answer,
		// which fills it in and closes it. Returns the windows' type names in order.
		public List<string> RunAnswering(Action action, params Action<Form>[] answers)
		{
			List<string> seen = new List<string>();
			Run(delegate ()
			{
				int next = 0;
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 200;
				timer.Tick += delegate
				{
					foreach (Form open in Application.OpenForms)
					{
						if (open == Form || !open.Visible || !open.Modal || open.Tag as string == "answered")
						{
							continue;
						}
						open.Tag = "answered";
						seen.Add(open.GetType().Name);
						if (next < answers.Length)
						{
							answers[next++](open);
						}
						else
						{
							open.Close();
						}
						break;
					}
				};
				timer.Start();
				try
				{
					action();
				}
				finally
				{
					timer.Stop();
					timer.Dispose();
				}
			});
			return seen;
		}

		public static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(target);
		}

		public static object Call(object target, string name, params object[] arguments)
		{
			foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
			{
				if (method.Name == name && method.GetParameters().Length == arguments.Length)
				{
					return method.Invoke(target, arguments);
				}
			}
			throw new MissingMethodException(name);
		}

		public string Setting(string section, string key)
		{
			return Form.Config.ReadValue(section, key, "");
		}

		public static void Answer(Form dialog, string text)
		{
			((InputDialog)dialog).InputBox.Text = text;
			((InputDialog)dialog).OkButton.PerformClick();
		}
	}

	[CollectionDefinition("ZalneNo")]
	public class ProgramCollection : ICollectionFixture<Program>
	{
	}
}
