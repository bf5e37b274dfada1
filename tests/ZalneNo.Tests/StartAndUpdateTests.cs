/*
 * Checks two start-up features against the machine: the auto-start check box through the
 * machine-wide Run key in the registry, and the update check through a local HttpListener that
 * answers the update request. The update test runs MainForm.CheckForUpdate on its own thread and
 * waits for it. It then polls for a balloon window, because the balloon appears later through the
 * message loop.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ZalneNo.Tests
{
	[Collection("ZalneNo")]
	public class StartAndUpdateTests
	{
		private const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
		private readonly Program program;

		public StartAndUpdateTests(Program program)
		{
			this.program = program;
		}

		/// <summary>
		/// Returns the AutoStartEntry value, or null when the Run key or the value is missing.
		/// </summary>
		private object RunEntry()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RunKey))
			{
				return key == null ? null : key.GetValue("AutoStartEntry");
			}
		}

		[Fact]
		public void AutoStartWritesAndRemovesTheRunEntry()
		{
			program.ShowTab(0);
			CheckBox autoStart = program.Get<CheckBox>("AutoStartCheckBox");
			program.Run(() => autoStart.Checked = false);
			Assert.Equal("0", program.Setting("AutoStart", "AutoStartEnable"));
			Assert.Null(RunEntry());
			program.Run(() => autoStart.Checked = true);
			Assert.Equal("1", program.Setting("AutoStart", "AutoStartEnable"));
			// The entry is this process's own executable path in double quotes, since the form
			// under test lives in the test process.
			Assert.Equal("\"" + Process.GetCurrentProcess().MainModule.FileName + "\"", RunEntry());
		}

		// The update URL's host is mapped to this machine (.ci/run adds the hosts line)
		[Fact]
		public void NewerVersionOnTheUpdateServerShowsTheBalloon()
		{
			MainForm form = program.Form;
			int balloons = 0;
			EventHandler counter = delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					// Mono draws only the windows that the UI thread made
					if (open.GetType().Name == "BalloonWindow" && !open.InvokeRequired)
					{
						Interlocked.Increment(ref balloons);
					}
				}
			};
			program.Run(() => form.TrayIcon.BalloonTipShown += counter);
			HttpListener server = new HttpListener();
			server.Prefixes.Add("http://*:80/chc/");
			server.Start();
			string asked = null;
			// Only one request is answered: its path is recorded and the body 99.1.0 is sent,
			// which the test expects to count as a newer version.
			server.BeginGetContext(delegate (IAsyncResult result)
			{
				HttpListenerContext context = server.EndGetContext(result);
				asked = context.Request.Url.AbsolutePath;
				byte[] body = Encoding.ASCII.GetBytes("99.1.0");
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}, null);
			try
			{
				Thread check = new Thread(new ThreadStart(MainForm.CheckForUpdate));
				check.Start();
				// The check gets up to 60 s to finish, then the loop below waits up to 50 × 100 ms
				// = 5 s for a balloon.
				Assert.True(check.Join(60000));
				// The balloon of a worker thread is shown through the window's message loop
				for (int i = 0; i < 50 && balloons == 0; i++)
				{
					Thread.Sleep(100);
				}
				Assert.True(balloons >= 1);
				Assert.Equal("/chc/chc_ver.txt", asked);
			}
			finally
			{
				server.Close();
				program.Run(() => form.TrayIcon.BalloonTipShown -= counter);
			}
		}
	}
}
