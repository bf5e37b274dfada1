using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalneNo
{
	/// <summary>
	/// Balloon tips on the program's main tray icon, and the text download of the update check.
	/// </summary>
	public class TrayIcon
	{
		public enum BalloonIconType
		{
			Info = 1,
			Warning = 2
		}

		[DllImport("user32", CharSet = CharSet.Auto)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		private NotifyIcon notifyIcon;

		public TrayIcon(NotifyIcon icon)
		{
			notifyIcon = icon;
		}

		public void ShowBalloonTip(int id, string title, string text, BalloonIconType iconType, uint timeout)
		{
			if (MainForm.Instance.InvokeRequired)
			{
				// Called from a worker thread: the balloon window is made on the main form's thread
				MainForm.Instance.BeginInvoke(new Action(delegate { ShowBalloonTip(id, title, text, iconType, timeout); }));
				return;
			}
			ToolTipIcon tipIcon = ToolTipIcon.None;
			switch (iconType)
			{
				case BalloonIconType.Info:
					tipIcon = ToolTipIcon.Info;
					break;
				case BalloonIconType.Warning:
					tipIcon = ToolTipIcon.Warning;
					break;
			}
			notifyIcon.ShowBalloonTip((int)Math.Min(timeout, (uint)int.MaxValue), title, text, tipIcon);
		}

		// The taskbar's notification area window
		public IntPtr FindTrayWindow()
		{
			return FindWindow("Shell_TrayWnd", null);
		}

		// The text at url, or "" when it can't be had within the given seconds
		public string DownloadText(string url, int seconds)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = seconds * 1000;
				request.ReadWriteTimeout = seconds * 1000;
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					return reader.ReadToEnd().Trim();
				}
			}
			catch
			{
				return "";
			}
		}
	}
}
