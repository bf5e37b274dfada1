/*
 * A small fixed dialog that shows the product name and version from the application's assembly
 * information and closes with its single OK button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalneNo
{
	/// <summary>
	/// Shows the program's name and version.
	/// </summary>
	public class OptionsDialog : Form
	{
		private Label nameLabel;
		private Button okButton;

		public OptionsDialog()
		{
			nameLabel = new Label();
			okButton = new Button();
			SuspendLayout();
			nameLabel.Location = new Point(12, 12);
			nameLabel.Name = "nameLabel";
			nameLabel.Size = new Size(260, 32);
			nameLabel.Text = Application.ProductName + " " + Application.ProductVersion;
			// The button's DialogResult closes the dialog, and as AcceptButton it also answers
			// Enter.
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(197, 52);
			okButton.Name = "okButton";
			okButton.Size = new Size(75, 23);
			okButton.Text = "OK";
			AcceptButton = okButton;
			ClientSize = new Size(284, 86);
			Controls.Add(nameLabel);
			Controls.Add(okButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "OptionsDialog";
			StartPosition = FormStartPosition.CenterParent;
			// The title repeats the product name without the version.
			Text = Application.ProductName;
			ResumeLayout(false);
		}
	}
}
