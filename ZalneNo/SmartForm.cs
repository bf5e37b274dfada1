/*
 * Shows the SMART attributes of the drive held by the shared main form, reached through
 * MainForm.Instance. On load it fills in the drive name and syncs the balloon checkbox. It then
 * reads a correction factor from the config, checks it and calls UpdateSmartInfo, which rebuilds
 * the attribute list and the status, temperature and power-on time displays. Clicking the
 * correction label asks for a new factor, checks it against the same range, saves it and
 * refreshes. The only mutable state the methods share is correctionValue, which UpdateSmartInfo
 * reads each time it runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalneNo
{
	public partial class SmartForm : Form
	{
		private const string strSMART_ERROR = "ERROR";

		private const string strSMART_OK = "OK";

		internal const string strSMART_BALLOON_WARNINGTEXT = "WARNING!! -> SMART reported problem!";

		private const string strSMART_BALLOON_OKTEXT = "SMART reported good status.";

		private const string strSMART_MSG_INPUTBOX_CAPTION = "Correction value:  ";

		private const string strSMART_MSG_INPUTBOX_MSG = "Set new correction value";

		private const string strSMART_MSG_INPUTBOX_EXAMPLE = "default: 1  (example: 10 | 0,1)";

		private const string strSMART_MSG_INPUTBOX_INFO = "Correction value for Power-On Time Count";

		private Label label_smartStatusText;

		private GroupBox groupBox1;

		private ListView listView1;

		private ColumnHeader id;

		private ColumnHeader attributeName;

		private ColumnHeader type;

		private ColumnHeader value;

		private ColumnHeader worst;

		private ColumnHeader status;

		private ColumnHeader rawData;

		private ColumnHeader rawHex;

		public Label AttributesLabel;

		private GroupBox groupBox2;

		public Label SmartStatusLabel;

		public Label TemperatureLabel;

		private PictureBox pictureBox_HDTemp;

		public Label DriveNameLabel;

		private PictureBox pictureBox_HDIcon_OK;

		private PictureBox pictureBox_HDIcon_ERROR;

		private PictureBox pictureBox_smartOK;

		private PictureBox pictureBox_smartERROR;

		private GroupBox groupBox3;

		private Label label_ShowBalloonMessage;

		private CheckBox checkBox_ShowBalloonMessage;

		private GroupBox groupBox4;

		private Label label_HDLifeTime;

		private Label label_HDLifeTimeText;

		private Label label_correctionValue;

		private ToolTip toolTip1;

		private IContainer components;

		/// <summary>
		/// Captured when the form is constructed, so MainForm.Instance must already be set by then;
		/// every handler reaches the drive and config through it.
		/// </summary>
		private MainForm mainForm = MainForm.Instance;

		/// <summary>
		/// Multiplier for the raw value of attribute 9, kept above 0 and at most 1E10; it falls
		/// back to 1 when the stored value fails to parse or is out of range.
		/// </summary>
		private float correctionValue = 1f;

		public SmartForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// components owns toolTip1, because the tooltip is created with that container, so
		/// disposing it here also releases the tooltip.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Each OK/ERROR picture pair shares one location, and UpdateSmartInfo shows exactly one of
		/// each pair; the Load and Click handlers are wired at the end of this method.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ZalneNo.SmartForm));
			label_smartStatusText = new System.Windows.Forms.Label();
			groupBox1 = new System.Windows.Forms.GroupBox();
			AttributesLabel = new System.Windows.Forms.Label();
			listView1 = new System.Windows.Forms.ListView();
			id = new System.Windows.Forms.ColumnHeader();
			attributeName = new System.Windows.Forms.ColumnHeader();
			type = new System.Windows.Forms.ColumnHeader();
			value = new System.Windows.Forms.ColumnHeader();
			worst = new System.Windows.Forms.ColumnHeader();
			status = new System.Windows.Forms.ColumnHeader();
			rawData = new System.Windows.Forms.ColumnHeader();
			rawHex = new System.Windows.Forms.ColumnHeader();
			groupBox2 = new System.Windows.Forms.GroupBox();
			SmartStatusLabel = new System.Windows.Forms.Label();
			TemperatureLabel = new System.Windows.Forms.Label();
			pictureBox_HDTemp = new System.Windows.Forms.PictureBox();
			DriveNameLabel = new System.Windows.Forms.Label();
			pictureBox_smartERROR = new System.Windows.Forms.PictureBox();
			pictureBox_smartOK = new System.Windows.Forms.PictureBox();
			pictureBox_HDIcon_ERROR = new System.Windows.Forms.PictureBox();
			pictureBox_HDIcon_OK = new System.Windows.Forms.PictureBox();
			groupBox3 = new System.Windows.Forms.GroupBox();
			label_ShowBalloonMessage = new System.Windows.Forms.Label();
			checkBox_ShowBalloonMessage = new System.Windows.Forms.CheckBox();
			groupBox4 = new System.Windows.Forms.GroupBox();
			label_correctionValue = new System.Windows.Forms.Label();
			label_HDLifeTime = new System.Windows.Forms.Label();
			label_HDLifeTimeText = new System.Windows.Forms.Label();
			toolTip1 = new System.Windows.Forms.ToolTip(components);
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			groupBox3.SuspendLayout();
			groupBox4.SuspendLayout();
			SuspendLayout();
			label_smartStatusText.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label_smartStatusText.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			label_smartStatusText.ForeColor = System.Drawing.Color.Red;
			label_smartStatusText.Location = new System.Drawing.Point(8, 418);
			label_smartStatusText.Name = "label_smartStatusText";
			label_smartStatusText.Size = new System.Drawing.Size(400, 14);
			label_smartStatusText.TabIndex = 209;
			label_smartStatusText.Text = "SMART reported ERROR!";
			groupBox1.Controls.Add(AttributesLabel);
			groupBox1.Controls.Add(listView1);
			groupBox1.Controls.Add(label_smartStatusText);
			groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			groupBox1.Location = new System.Drawing.Point(8, 48);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(672, 436);
			groupBox1.TabIndex = 210;
			groupBox1.TabStop = false;
			AttributesLabel.Cursor = System.Windows.Forms.Cursors.Default;
			AttributesLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			AttributesLabel.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			AttributesLabel.ForeColor = System.Drawing.Color.Black;
			AttributesLabel.Location = new System.Drawing.Point(8, 12);
			AttributesLabel.Name = "label1";
			AttributesLabel.Size = new System.Drawing.Size(320, 14);
			AttributesLabel.TabIndex = 211;
			AttributesLabel.Text = "SMART attributes";
			toolTip1.SetToolTip(AttributesLabel, "Information about SMART attributes for current drive");
			listView1.BackColor = System.Drawing.Color.White;
			listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[8]
			{
				id,
				attributeName,
				type,
				value,
				worst,
				status,
				rawData,
				rawHex
			});
			listView1.ForeColor = System.Drawing.Color.Black;
			listView1.Location = new System.Drawing.Point(8, 30);
			listView1.Name = "listView1";
			listView1.Size = new System.Drawing.Size(656, 384);
			listView1.TabIndex = 210;
			listView1.View = System.Windows.Forms.View.Details;
			id.Text = "ID";
			id.Width = 30;
			attributeName.Text = "Attribute name";
			attributeName.Width = 200;
			type.Text = "Theshold";
			type.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			value.Text = "Value";
			value.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			value.Width = 50;
			worst.Text = "Worst";
			worst.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			worst.Width = 50;
			status.Text = "Status";
			status.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			rawData.Text = "Raw Data";
			rawData.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			rawData.Width = 100;
			rawHex.Text = "Raw Hex";
			rawHex.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			rawHex.Width = 100;
			groupBox2.Controls.Add(SmartStatusLabel);
			groupBox2.Controls.Add(TemperatureLabel);
			groupBox2.Controls.Add(pictureBox_HDTemp);
			groupBox2.Controls.Add(DriveNameLabel);
			groupBox2.Controls.Add(pictureBox_smartERROR);
			groupBox2.Controls.Add(pictureBox_smartOK);
			groupBox2.Controls.Add(pictureBox_HDIcon_ERROR);
			groupBox2.Controls.Add(pictureBox_HDIcon_OK);
			groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			groupBox2.Location = new System.Drawing.Point(8, 0);
			groupBox2.Name = "groupBox2";
			groupBox2.Size = new System.Drawing.Size(672, 48);
			groupBox2.TabIndex = 211;
			groupBox2.TabStop = false;
			SmartStatusLabel.Cursor = System.Windows.Forms.Cursors.Default;
			SmartStatusLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			SmartStatusLabel.Font = new System.Drawing.Font("Verdana", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			SmartStatusLabel.ForeColor = System.Drawing.Color.Red;
			SmartStatusLabel.Location = new System.Drawing.Point(608, 18);
			SmartStatusLabel.Name = "label_smartSTATUS";
			SmartStatusLabel.Size = new System.Drawing.Size(56, 16);
			SmartStatusLabel.TabIndex = 211;
			SmartStatusLabel.Text = ". . .";
			toolTip1.SetToolTip(SmartStatusLabel, "Actual SMART status");
			TemperatureLabel.Cursor = System.Windows.Forms.Cursors.Default;
			TemperatureLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			TemperatureLabel.Font = new System.Drawing.Font("Verdana", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			TemperatureLabel.Location = new System.Drawing.Point(512, 18);
			TemperatureLabel.Name = "label_HDTemp";
			TemperatureLabel.Size = new System.Drawing.Size(40, 16);
			TemperatureLabel.TabIndex = 210;
			TemperatureLabel.Text = "20°C";
			toolTip1.SetToolTip(TemperatureLabel, "Actual Hard Drive temperature");
			pictureBox_HDTemp.Image = (System.Drawing.Image)resources.GetObject("pictureBox_HDTemp.Image");
			pictureBox_HDTemp.Location = new System.Drawing.Point(488, 14);
			pictureBox_HDTemp.Name = "pictureBox_HDTemp";
			pictureBox_HDTemp.Size = new System.Drawing.Size(16, 30);
			pictureBox_HDTemp.TabIndex = 209;
			pictureBox_HDTemp.TabStop = false;
			DriveNameLabel.Cursor = System.Windows.Forms.Cursors.Default;
			DriveNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			DriveNameLabel.Font = new System.Drawing.Font("Verdana", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			DriveNameLabel.ForeColor = System.Drawing.Color.FromArgb(128, 128, 255);
			DriveNameLabel.Location = new System.Drawing.Point(61, 18);
			DriveNameLabel.Name = "label_HDName";
			DriveNameLabel.Size = new System.Drawing.Size(403, 16);
			DriveNameLabel.TabIndex = 208;
			DriveNameLabel.Text = "Hard Disk";
			pictureBox_HDIcon_ERROR.Image = (System.Drawing.Image)resources.GetObject("pictureBox_HDIcon_ERROR.Image");
			pictureBox_HDIcon_ERROR.Location = new System.Drawing.Point(13, 10);
			pictureBox_HDIcon_ERROR.Name = "pictureBox_HDIcon_ERROR";
			pictureBox_HDIcon_ERROR.Size = new System.Drawing.Size(35, 32);
			pictureBox_HDIcon_ERROR.TabIndex = 213;
			pictureBox_HDIcon_ERROR.TabStop = false;
			pictureBox_HDIcon_OK.Image = (System.Drawing.Image)resources.GetObject("pictureBox_HDIcon_OK.Image");
			pictureBox_HDIcon_OK.Location = new System.Drawing.Point(13, 10);
			pictureBox_HDIcon_OK.Name = "pictureBox_HDIcon_OK";
			pictureBox_HDIcon_OK.Size = new System.Drawing.Size(35, 32);
			pictureBox_HDIcon_OK.TabIndex = 207;
			pictureBox_HDIcon_OK.TabStop = false;
			pictureBox_smartOK.Image = (System.Drawing.Image)resources.GetObject("pictureBox_smartOK.Image");
			pictureBox_smartOK.Location = new System.Drawing.Point(584, 18);
			pictureBox_smartOK.Name = "pictureBox_smartOK";
			pictureBox_smartOK.Size = new System.Drawing.Size(24, 22);
			pictureBox_smartOK.TabIndex = 212;
			pictureBox_smartOK.TabStop = false;
			pictureBox_smartERROR.Image = (System.Drawing.Image)resources.GetObject("pictureBox_smartERROR.Image");
			pictureBox_smartERROR.Location = new System.Drawing.Point(584, 18);
			pictureBox_smartERROR.Name = "pictureBox_smartERROR";
			pictureBox_smartERROR.Size = new System.Drawing.Size(24, 22);
			pictureBox_smartERROR.TabIndex = 214;
			pictureBox_smartERROR.TabStop = false;
			groupBox3.Controls.Add(label_ShowBalloonMessage);
			groupBox3.Controls.Add(checkBox_ShowBalloonMessage);
			groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			groupBox3.Location = new System.Drawing.Point(8, 528);
			groupBox3.Name = "groupBox3";
			groupBox3.Size = new System.Drawing.Size(672, 40);
			groupBox3.TabIndex = 212;
			groupBox3.TabStop = false;
			label_ShowBalloonMessage.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label_ShowBalloonMessage.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			label_ShowBalloonMessage.ForeColor = System.Drawing.Color.Black;
			label_ShowBalloonMessage.Location = new System.Drawing.Point(28, 17);
			label_ShowBalloonMessage.Name = "label_ShowBalloonMessage";
			label_ShowBalloonMessage.Size = new System.Drawing.Size(344, 16);
			label_ShowBalloonMessage.TabIndex = 210;
			label_ShowBalloonMessage.Text = "Show Balloon Tip on SMART error (recommended)";
			checkBox_ShowBalloonMessage.FlatStyle = System.Windows.Forms.FlatStyle.System;
			checkBox_ShowBalloonMessage.Location = new System.Drawing.Point(8, 16);
			checkBox_ShowBalloonMessage.Name = "checkBox_ShowBalloonMessage";
			checkBox_ShowBalloonMessage.Size = new System.Drawing.Size(16, 16);
			checkBox_ShowBalloonMessage.TabIndex = 209;
			groupBox4.Controls.Add(label_correctionValue);
			groupBox4.Controls.Add(label_HDLifeTime);
			groupBox4.Controls.Add(label_HDLifeTimeText);
			groupBox4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			groupBox4.Location = new System.Drawing.Point(8, 488);
			groupBox4.Name = "groupBox4";
			groupBox4.Size = new System.Drawing.Size(672, 40);
			groupBox4.TabIndex = 213;
			groupBox4.TabStop = false;
			label_correctionValue.Cursor = System.Windows.Forms.Cursors.Hand;
			label_correctionValue.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label_correctionValue.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			label_correctionValue.ForeColor = System.Drawing.Color.Black;
			label_correctionValue.Location = new System.Drawing.Point(448, 16);
			label_correctionValue.Name = "label_correctionValue";
			label_correctionValue.Size = new System.Drawing.Size(216, 16);
			label_correctionValue.TabIndex = 214;
			label_correctionValue.Text = ". . .";
			label_correctionValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
			toolTip1.SetToolTip(label_correctionValue, "Use the correction value to correct Power-On Time Count values (example: 0,1 | 0,01 | 10 ...)");
			label_correctionValue.Click += new System.EventHandler(label_correctionValue_Click);
			label_HDLifeTime.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label_HDLifeTime.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			label_HDLifeTime.ForeColor = System.Drawing.Color.Black;
			label_HDLifeTime.Location = new System.Drawing.Point(148, 16);
			label_HDLifeTime.Name = "label_HDLifeTime";
			label_HDLifeTime.Size = new System.Drawing.Size(248, 16);
			label_HDLifeTime.TabIndex = 213;
			label_HDLifeTime.Text = ". . .";
			label_HDLifeTimeText.FlatStyle = System.Windows.Forms.FlatStyle.System;
			label_HDLifeTimeText.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			label_HDLifeTimeText.ForeColor = System.Drawing.Color.Black;
			label_HDLifeTimeText.Location = new System.Drawing.Point(8, 16);
			label_HDLifeTimeText.Name = "label_HDLifeTimeText";
			label_HDLifeTimeText.Size = new System.Drawing.Size(136, 16);
			label_HDLifeTimeText.TabIndex = 212;
			label_HDLifeTimeText.Text = "Power-On Time Count:";
			base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			BackColor = System.Drawing.Color.WhiteSmoke;
			base.ClientSize = new System.Drawing.Size(690, 576);
			base.Controls.Add(groupBox4);
			base.Controls.Add(groupBox3);
			base.Controls.Add(groupBox2);
			base.Controls.Add(groupBox1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.Name = "smart";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "View SMART";
			base.Load += new System.EventHandler(smart_Load);
			groupBox1.ResumeLayout(false);
			groupBox2.ResumeLayout(false);
			groupBox3.ResumeLayout(false);
			groupBox4.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Ids not listed return a single space rather than an empty string, and a few names appear
		/// under two ids (for example 193 and 225).
		/// </summary>
		private string GetAttributeName(byte attributeId)
		{
			switch (attributeId)
			{
			case 1:
				return "Raw Read Error Rate";
			case 2:
				return "Throughput Performance";
			case 3:
				return "Spin Up Time";
			case 4:
				return "Start/Stop Count";
			case 5:
				return "Reallocated Sector Count";
			case 6:
				return "Read Channel Margin";
			case 7:
				return "Seek Error Rate";
			case 8:
				return "Seek Time Performance";
			case 9:
				return "Power-On Hours Count";
			case 10:
				return "Spin-up Retry Count";
			case 11:
				return "Calibration Retry Count";
			case 12:
				return "Power Cycle Count";
			case 13:
				return "Soft Read Error Rate";
			case 191:
				return "G-Sense Error Rate";
			case 192:
				return "Power-Off Retract Cycle";
			case 193:
				return "Load/Unload Cycle Count";
			case 194:
				return "HDA Temperature";
			case 195:
				return "Hardware ECC Recovered";
			case 196:
				return "Reallocated Event Count";
			case 197:
				return "Current Pending Sector Count";
			case 198:
				return "Off-line Scan Uncorrectable Count";
			case 199:
				return "UltraDMA CRC Error Rate";
			case 200:
				return "Write Error Rate";
			case 201:
				return "Soft Read Error Rate";
			case 202:
				return "Data Address Mark Errors";
			case 203:
				return "Run Out Cancel";
			case 204:
				return "Soft ECC Correction";
			case 205:
				return "Thermal Asperity Rate";
			case 206:
				return "Flying Height";
			case 207:
				return "Spin High Current";
			case 208:
				return "Spin Buzz";
			case 209:
				return "Offline Seek Performance";
			case 220:
				return "Disk Shift";
			case 221:
				return "G-Sense Error Rate";
			case 222:
				return "Loaded Hours";
			case 223:
				return "Load/Unload Retry Count";
			case 224:
				return "Load Friction";
			case 225:
				return "Load/Unload Cycle Count";
			case 226:
				return "Load-in Time";
			case 227:
				return "Torque Amplification Count";
			case 228:
				return "Power-Off Retract Count";
			case 230:
				return "GMR Head Amplitude";
			case 231:
				return "Temperature";
			case 240:
				return "Head Flying Hours";
			case 250:
				return "Read Error Retry Rate";
			default:
				return " ";
			}
		}

		private void smart_Load(object sender, System.EventArgs e)
		{
			DriveNameLabel.Text = mainForm.DiskDrive.DriveName + " (" + mainForm.DiskDrive.DriveSize + ")";
			if (mainForm.DiskDrive.SmartBalloonEnabled)
			{
				checkBox_ShowBalloonMessage.CheckState = CheckState.Checked;
			}
			else
			{
				checkBox_ShowBalloonMessage.CheckState = CheckState.Unchecked;
			}
			// Attached only after the initial state is set, because changing CheckState in code
			// raises CheckedChanged and would otherwise call SetSmartErrorVisible during load.
			checkBox_ShowBalloonMessage.CheckedChanged += new System.EventHandler(checkBox_ShowBalloonMessage_CheckedChanged);
			string text = mainForm.Config.ReadValue("SMART", "CorrectionValue", "");
			bool invalid = false;
			try
			{
				// Convert.ToSingle parses with the current culture, so "0,1" reads as 0.1 only
				// where the comma is the decimal separator.
				correctionValue = Convert.ToSingle(text);
				if (correctionValue > 1E+10f || correctionValue <= 0f)
				{
					invalid = true;
				}
			}
			catch
			{
				invalid = true;
			}
			// Writing the reset value back means the config holds a usable value the next time the
			// form opens.
			if (invalid)
			{
				correctionValue = 1f;
				mainForm.Config.WriteValue("SMART", "CorrectionValue", correctionValue.ToString());
			}
			// Must run after correctionValue is settled, because the power-on time display
			// multiplies by it.
			UpdateSmartInfo();
		}

		public void UpdateSmartInfo()
		{
			PhysicalDrive drive = mainForm.DiskDrive;
			// BeginUpdate suppresses repainting while the list is cleared and refilled; EndUpdate
			// below redraws it once.
			listView1.BeginUpdate();
			listView1.Items.Clear();
			// Stays 0 if the drive reports no attribute 9; if several rows have id 9, the last one
			// wins.
			ulong powerOnHours = 0;
			foreach (PhysicalDrive.SmartAttribute attribute in drive.Attributes)
			{
				// A threshold of 0 never marks a row failing; with threshold 36, a value of 36 is
				// ERROR and 37 is OK.
				bool failing = attribute.Threshold != 0 && attribute.Value <= attribute.Threshold;
				ListViewItem item = new ListViewItem(attribute.Id.ToString());
				item.SubItems.Add(GetAttributeName(attribute.Id));
				item.SubItems.Add(attribute.Threshold.ToString());
				item.SubItems.Add(attribute.Value.ToString());
				item.SubItems.Add(attribute.Worst.ToString());
				item.SubItems.Add(failing ? strSMART_ERROR : strSMART_OK);
				item.SubItems.Add(attribute.Raw.ToString());
				// Uppercase hex padded to 12 digits, so a raw value of 255 shows as 0000000000FF.
				item.SubItems.Add(attribute.Raw.ToString("X12"));
				if (failing)
				{
					item.ForeColor = System.Drawing.Color.Red;
				}
				listView1.Items.Add(item);
				if (attribute.Id == 9)
				{
					powerOnHours = attribute.Raw;
				}
			}
			listView1.EndUpdate();
			TemperatureLabel.Text = drive.Temperature + "°C";
			TemperatureLabel.ForeColor = mainForm.GetHeatColor(drive.Temperature, 20, drive.TemperatureLimit);
			SmartStatusLabel.Text = drive.SmartStatusOk ? strSMART_OK : strSMART_ERROR;
			SmartStatusLabel.ForeColor = drive.SmartStatusOk ? System.Drawing.Color.ForestGreen : System.Drawing.Color.Red;
			pictureBox_smartOK.Visible = drive.SmartStatusOk;
			pictureBox_HDIcon_OK.Visible = drive.SmartStatusOk;
			pictureBox_smartERROR.Visible = !drive.SmartStatusOk;
			pictureBox_HDIcon_ERROR.Visible = !drive.SmartStatusOk;
			label_smartStatusText.Visible = !drive.SmartStatusOk;
			// The product is a float; for example, raw 12000 with a correction of 0.1 gives "1200
			// hours", and "0.##" shows at most two decimals.
			label_HDLifeTime.Text = (powerOnHours * correctionValue).ToString("0.##") + " hours";
			label_correctionValue.Text = strSMART_MSG_INPUTBOX_CAPTION + correctionValue;
		}

		private void checkBox_ShowBalloonMessage_CheckedChanged(object sender, System.EventArgs e)
		{
			// The new state is only forwarded; this form does not store it.
			if (checkBox_ShowBalloonMessage.CheckState == CheckState.Checked)
			{
				mainForm.SetSmartErrorVisible(true);
			}
			else
			{
				mainForm.SetSmartErrorVisible(false);
			}
		}

		private void label_correctionValue_Click(object sender, System.EventArgs e)
		{
			string text = InputDialog.Prompt("Set new correction value", "default: 1  (example: 10 | 0,1)", "Correction value for Power-On Time Count", correctionValue.ToString());
			// An empty reply leaves the value and the display unchanged.
			if (text != "")
			{
				try
				{
					float num = Convert.ToSingle(text);
					// Same range rule as smart_Load, but input that is out of range or fails to
					// parse is dropped silently and the old value stays in place.
					if (!(num > 1E+10f) && !(num <= 0f))
					{
						correctionValue = num;
						mainForm.Config.WriteValue("SMART", "CorrectionValue", correctionValue.ToString());
						UpdateSmartInfo();
					}
				}
				catch
				{
				}
			}
		}
	}
}
