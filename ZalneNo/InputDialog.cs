/*
 * A modal prompt with a caption, a text line, a hint line and one text box. Prompt fills these in,
 * shows the dialog and returns the box's text when OK closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalneNo
{
	/// <summary>
	/// A modal prompt for one text value.
	/// </summary>
	public class InputDialog : Form
	{
		public Label TextLabel;
		public Label HintLabel;
		public TextBox InputBox;
		public Button OkButton;
		public Button CancelButtonControl;

		public InputDialog()
		{
			TextLabel = new Label();
			HintLabel = new Label();
			InputBox = new TextBox();
			OkButton = new Button();
			CancelButtonControl = new Button();
			SuspendLayout();
			TextLabel.Location = new Point(12, 12);
			TextLabel.Name = "TextLabel";
			TextLabel.Size = new Size(300, 16);
			HintLabel.Location = new Point(12, 32);
			HintLabel.Name = "HintLabel";
			HintLabel.Size = new Size(300, 16);
			InputBox.Location = new Point(12, 56);
			InputBox.Name = "InputBox";
			InputBox.Size = new Size(300, 20);
			// TabIndex 0 gives the text box focus first, ahead of the two buttons.
			InputBox.TabIndex = 0;
			// Both buttons close the modal dialog through their DialogResult, and AcceptButton and
			// CancelButton map Enter and Esc onto them.
			OkButton.DialogResult = DialogResult.OK;
			OkButton.Location = new Point(156, 88);
			OkButton.Name = "OkButton";
			OkButton.Size = new Size(75, 23);
			OkButton.TabIndex = 1;
			OkButton.Text = "OK";
			CancelButtonControl.DialogResult = DialogResult.Cancel;
			CancelButtonControl.Location = new Point(237, 88);
			CancelButtonControl.Name = "CancelButtonControl";
			CancelButtonControl.Size = new Size(75, 23);
			CancelButtonControl.TabIndex = 2;
			CancelButtonControl.Text = "Cancel";
			AcceptButton = OkButton;
			CancelButton = CancelButtonControl;
			ClientSize = new Size(324, 122);
			Controls.Add(TextLabel);
			Controls.Add(HintLabel);
			Controls.Add(InputBox);
			Controls.Add(OkButton);
			Controls.Add(CancelButtonControl);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "InputDialog";
			StartPosition = FormStartPosition.CenterScreen;
			ResumeLayout(false);
		}

		// The entered text, or "" when the prompt was cancelled
		public static string Prompt(string text, string hint, string caption, string defaultValue)
		{
			using (InputDialog dialog = new InputDialog())
			{
				dialog.Text = caption;
				dialog.TextLabel.Text = text;
				dialog.HintLabel.Text = hint;
				dialog.InputBox.Text = defaultValue;
				// Closing with Esc or the title bar also counts as not OK.
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					// An empty entry confirmed with OK also gives an empty string, so callers
					// cannot tell it from a cancel.
					return "";
				}
				// The text is read before the using block disposes the dialog.
				return dialog.InputBox.Text;
			}
		}
	}
}
