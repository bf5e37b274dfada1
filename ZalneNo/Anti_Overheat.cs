/*
 * Warns the user about CPU overheating and then powers Windows off. RunOverheatCountdown builds a
 * fixed dialog, shows it topmost with a beep, and counts down sixty seconds on the calling thread
 * while pumping messages so the form stays live. It then asks PowerControl to shut down.
 * WindowMessenger separately posts a registered window message to a top-level window found by its
 * title, and caches that window's handle between calls.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
// for Collections

namespace ZalneNo
{
	public class WindowMessenger
	{
		//--> Importing user32.dll for FindWindow method and others
		[DllImport("user32.dll",CharSet=CharSet.Auto)]
		public static extern IntPtr RegisterWindowMessage(string lpString);
		[DllImport("user32",CharSet=CharSet.Auto)]
		public static extern IntPtr PostMessage(IntPtr hwnd,IntPtr wMsg,int wParam,int lParam);
		[DllImport("user32",CharSet=CharSet.Auto)]
		public static extern IntPtr FindWindow(String lpClassName,String lpWindowName);

		/// <summary>
		/// This text is passed to RegisterWindowMessage, so any process that registers the same
		/// string gets the same message id.
		/// </summary>
		private String classname = String.Intern("#32770");
		private String window = String.Intern("ZalneNo");

		/// <summary>
		/// Set by the constructor; SignalShutdownWindow posts this id and needs it to have been
		/// registered first.
		/// </summary>
		private IntPtr myid = IntPtr.Zero;
		private IntPtr rwfocus = IntPtr.Zero;

		public WindowMessenger()
		{
			//--> Get the id for the message to be transmitted
			myid = RegisterWindowMessage(classname);
		}

		public void SignalShutdownWindow()
		{
			try
			{
				//--> look up the window only once
				if(IntPtr.Zero.Equals(rwfocus))
				{
					rwfocus = FindWindow(null,window);
				}
				//--> post the message
				PostMessage(rwfocus,myid,0,0);
			}
			catch
			{
			}
		}

	}

	//--> Object that will be raised to view during CPU- over-heating
	public class OverheatWarning
	{
		public const string TemperatureWarningPrefix="WARNING -> Temperature exceeds ";
		public const string SmbusErrorMessage="ERROR -> SMBUS blocked or busy to long!";

		private const string oom2 = "\nTo avoid System-Overheating Windows ";
		private const string oosd = "will be shut down in ";
		private const string umissd = "must immediately shut down!";
		private const string oosd2 = "\nPlease save all your open files and settings and shut down Windows!";

		private const string oecaption = "WARNING!! - ";

		private const int xbuttons = 2;
		private const int ybuttons = 1;
		private const int buttonheight = 64;
		private const int timeplus = -1;
		private const int timeminus = -2;

		private Form offheatform;
		private PictureBox offpicturebox;
		private Label offlabel;

		[DllImport("user32",CharSet=CharSet.Auto)]
		private static extern int SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

		[DllImport("kernel32.dll")]
		public static extern bool Beep(int frequency,int duration);

		private void settopmost(IntPtr handle)
		{
			//--> topmost, show window, keep position and size
			SetWindowPos(handle, -1, 0, 0, 0, 0, 0x0043);
		}

		public OverheatWarning()
		{
		}

		private void initoffheatform(String _FormName)
		{
			//--> initialize form
			offheatform = new Form();
			offpicturebox = new PictureBox();
			offlabel = new Label();

			// form
			offheatform.FormBorderStyle = FormBorderStyle.FixedDialog;

			// The icon and the bitmap are embedded resources looked up relative to this type's
			// namespace. A missing resource throws, which RunOverheatCountdown catches by still
			// requesting the shutdown.
			offheatform.Icon = new Icon( this.GetType(),"app_gifs.error_16x16.ico" );
			offheatform.MaximizeBox = false;
			offheatform.MinimizeBox = false;
			offheatform.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			// The height equals buttonheight, 64 px, which fits the 50 px picture placed at y 8.
			offheatform.ClientSize = new System.Drawing.Size(506, OverheatWarning.buttonheight);
			offheatform.Controls.Add(offlabel);
			offheatform.Controls.Add(offpicturebox);
			offheatform.Name = _FormName;
			offheatform.StartPosition = FormStartPosition.CenterScreen;

			offpicturebox.Image = new Bitmap(this.GetType(),"app_gifs.error_dialog.gif");
			offpicturebox.Location = new System.Drawing.Point(12, 8);
			offpicturebox.Name = "WinShutDownPictureBox";
			offpicturebox.Size = new System.Drawing.Size(50, 50);
			offpicturebox.TabIndex = 1;
			offpicturebox.TabStop = false;

			offlabel.Location = new System.Drawing.Point(72, 12);
			offlabel.Name = "WinShutDownLabel";
			offlabel.Size = new System.Drawing.Size(416, 40);
			offlabel.TabIndex = 2;
			offlabel.Text = "";

			offheatform.Text= offheatform.Name;

		}

		//--> show the form and place it on top
		private void showoffmsg(string wait)
		{
			offlabel.Text=wait;

			// showoffmsg is called twice per countdown, so the second call shows the form that is
			// already open and beeps again.
			offheatform.Show();
			this.settopmost(offheatform.Handle);
			OverheatWarning.Beep(1000, 200);
		}

		//--> Regulary check for WAITTIME
		public void RunOverheatCountdown(string back)
		{
			int i=0;
			int wincutter=0;
			int waittime=60;	//--> preset to 60 sec
			try
			{
				initoffheatform(OverheatWarning.oecaption + MainForm.Instance.Text);
				showoffmsg(back+OverheatWarning.oom2+OverheatWarning.oosd+waittime+"sec!"+OverheatWarning.oosd2);
				//--> count down one minute
				for(i=0;i<600;i++)
				{
					// The loop blocks the calling thread, so DoEvents is what keeps the form
					// painting and responsive.
					Application.DoEvents();
					Thread.Sleep(100);
					// every second
					if(++wincutter==10)
					{
						wincutter=0;
						waittime-=1;
						offlabel.Text=back+OverheatWarning.oom2+OverheatWarning.oosd+waittime+"sec!"+OverheatWarning.oosd2;
					}
				}
				showoffmsg(back+OverheatWarning.oom2+OverheatWarning.umissd);
				//--> shut down immediately
				PowerControl.ExitWindows(PowerActions.Shutdown, true);
				// Keeps pumping messages for about 30 s (300 × 100 ms) after the shutdown request,
				// so the final warning stays visible.
				for(i=0;i<300;i++)
				{
					Application.DoEvents();
					Thread.Sleep(100);
				}
			}
			catch
			{
				// Any exception, including a failure to build the form, still leads to the
				// shutdown request.
				PowerControl.ExitWindows(PowerActions.Shutdown, true);
			}
		}

	}
}
