/*
 * A fixed-size dialog, centred on the screen, with four labels: label1 in bold across the top, and
 * label4, label3 and label2 from left to right in one row below it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalneNo
{
	/// <summary>
	/// The window of the running stability check: countdown, multiplier, voltage and CPU load.
	/// </summary>
	public class CheckWindow : Form
	{
		/// <summary>
		/// The labels are public and get no text here, so the code that runs the check fills them
		/// in; the constructor sets only their font, position and size.
		/// </summary>
		public Label label1;
		public Label label2;
		public Label label3;
		public Label label4;

		public CheckWindow()
		{
			label1 = new Label();
			label2 = new Label();
			label3 = new Label();
			label4 = new Label();
			SuspendLayout();
			label1.Font = new Font("Verdana", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			label1.Location = new Point(12, 12);
			label1.Name = "label1";
			label1.Size = new Size(296, 16);
			label4.Location = new Point(12, 40);
			label4.Name = "label4";
			label4.Size = new Size(96, 16);
			label3.Location = new Point(112, 40);
			label3.Name = "label3";
			label3.Size = new Size(96, 16);
			label2.Location = new Point(212, 40);
			label2.Name = "label2";
			label2.Size = new Size(96, 16);
			ClientSize = new Size(320, 68);
			Controls.Add(label1);
			Controls.Add(label2);
			Controls.Add(label3);
			Controls.Add(label4);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CheckWindow";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "CPU check";
			// Layout was suspended while the labels were added; false skips an immediate layout
			// pass.
			ResumeLayout(false);
		}
	}
}
