/*
 * Reads the processor policy of the active Windows power scheme through powrprof.dll, sets its AC
 * and DC throttle levels from TargetState and CurrentState, then writes the scheme back and
 * reactivates it. LoadPolicy fills ActivePowerProfile and CurrentPolicy, and ApplyPolicy edits and
 * writes them; on failure either method shows a message box and calls the main form's
 * ExitApplication. ApplyMode picks the LoadSamples and StepCodes tables from the CPU model and
 * MaxVid held by MainForm's VoltageControl. BuildStepsReport then keeps only the samples inside
 * LowThreshold to HighThreshold, builds parallel frequency, label and ratio tables from them and
 * writes a text report.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalneNo
{
	public class ProcessorPowerManager
	{
		/// <summary>
		/// Sequential layout with Pack = 1 puts the fields in declared order with no padding, so
		/// the marshalled bytes follow the field sequence exactly; reordering or retyping a field
		/// changes what the native calls read and write.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ProcessorPowerPolicy
		{
			public uint Flags;
			/// <summary>
			/// The AC and DC copies hold the settings used on mains and on battery; ApplyPolicy
			/// writes Level in both.
			/// </summary>
			public ProcessorPolicyInfo AcSettings;
			public ProcessorPolicyInfo DcSettings;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ProcessorPolicyInfo
		{
			public uint Reserved;
			/// <summary>
			/// Level is the only field this class changes, and it only uses values 0 to 3.
			/// </summary>
			public byte Level;
			public byte MinLevel;
			public byte MaxLevel;
			public byte Options;
			public uint TimeCheck;
			public uint TimeWindow;
			public ThrottlePolicy IdleThrottle;
			public ThrottlePolicy BusyThrottle;
			public ThrottlePolicy ThrottleDefault;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ThrottlePolicy
		{
			public uint TargetFrequency;
			public uint CurrentFrequency;
			public uint Threshold;
			public byte MinPercent;
			public byte MaxPercent;
			public byte PolicyFlags;
			public byte Mode;
			public uint Hysteresis;
		}

		#region Functii Power Management

		/// <summary>
		/// Gets the id of the active scheme; LoadPolicy passes ActivePowerProfile by ref, so the
		/// field is updated in place.
		/// </summary>
		[DllImport("powrprof.dll")]
		public static extern bool GetActivePwrScheme(ref uint activePowerProfile);

		[DllImport("powrprof.dll")]
		public static extern bool ReadProcessorPwrScheme(uint activePowerProfile,
			ref ProcessorPowerPolicy ProcessorPolicy);

		[DllImport("powrprof.dll")]
		public static extern bool WriteProcessorPwrScheme(uint activePowerProfile,
			ref ProcessorPowerPolicy ProcessorPolicy);

		/// <summary>
		/// Passing null for both policy pointers activates the scheme by id with its stored
		/// settings, which is why every write below is followed by this call.
		/// </summary>
		[DllImport("powrprof.dll")]
		private static extern bool SetActivePwrScheme(uint activePowerProfile,
			IntPtr PGLOBAL_POWER_POLICY, IntPtr PPOWER_POLICY);

		[DllImport("powrprof.dll")]
		private static extern bool CanUserWritePwrScheme();

		#endregion

		#region Campuri

		private const string ReadPolicyFailedMessage = "ERROR -> Read Processor Policy failed!";
		private const string ChangePolicyFailedMessage = "ERROR -> Processor Policy change failed!";
		private const string StepsReportHeader = "Custom dynamic switching steps:\n";

		/// <summary>
		/// Read when the instance is constructed, so MainForm.Instance must already exist at that
		/// point.
		/// </summary>
		private MainForm mainForm = MainForm.Instance;

		public const byte PolicyLevelZero = 0;
		public const byte PolicyLevelOne = 1;
		public const byte PolicyLevelTwo = 2;
		public const byte PolicyLevelThree = 3;
		private const byte PolicyLevelFour = 4;

		/// <summary>
		/// Set by the constructor from CanUserWritePwrScheme, or false if that call throws.
		/// </summary>
		public bool CanWritePolicy = false;
		/// <summary>
		/// LoadSamples and StepCodes are parallel: BuildStepsReport pairs index i of one with index
		/// i of the other, so each pair the loaders assign has equal length.
		/// </summary>
		public byte[] LoadSamples;
		public byte[] StepCodes;
		/// <summary>
		/// FrequencyTable, LabelCodes and RatioTable are rebuilt by BuildStepsReport, with one
		/// entry for each LoadSamples value inside the inclusive range LowThreshold to
		/// HighThreshold.
		/// </summary>
		public byte[] FrequencyTable;
		public byte[] LabelCodes;
		public byte[] RatioTable;

		/// <summary>
		/// ApplyPolicy's final write puts TargetState into AcSettings.Level and CurrentState into
		/// DcSettings.Level.
		/// </summary>
		public byte TargetState = PolicyLevelZero;

		public byte CurrentState = PolicyLevelZero;

		public byte DefaultAcState = PolicyLevelZero;

		public byte DefaultDcState = PolicyLevelZero;

		/// <summary>
		/// Only a starting value; LoadPolicy overwrites ActivePowerProfile through
		/// GetActivePwrScheme.
		/// </summary>
		public uint DefaultSchemeId = 65535;

		public uint ActivePowerProfile = 65535;

		/// <summary>
		/// When set, ApplyPolicy performs an intermediate step before its final write;
		/// ReapplyIfPending clears it.
		/// </summary>
		public bool IsSwitchPending = false;

		/// <summary>
		/// Set by LoadPolicy when a switch is pending and the level for the current power source is
		/// 3. ApplyPolicy then skips its reset pass, and ReapplyIfPending runs ApplyPolicy a second
		/// time.
		/// </summary>
		public bool NeedsReapply = false;

		public byte LowThreshold = PolicyLevelZero;

		public byte HighThreshold = PolicyLevelZero;

		public byte MinRatio = PolicyLevelZero;

		public byte MaxRatio = PolicyLevelZero;

		public ProcessorPowerPolicy CurrentPolicy;

		public string StepsReport = "";
		public ProcessorPowerManager()
		{
			try
			{
				CanWritePolicy = ProcessorPowerManager.CanUserWritePwrScheme();
			}
			catch
			{
				CanWritePolicy = false;
			}
		}
		#endregion

		#region Administrare Pocessor Policy DMTF
		public bool LoadPolicy()
		{
			try
			{
				// Both calls must succeed, and && makes the read run only after the scheme id is
				// known.
				if (ProcessorPowerManager.GetActivePwrScheme(ref ActivePowerProfile) &&
					ProcessorPowerManager.ReadProcessorPwrScheme(ActivePowerProfile, ref CurrentPolicy))
				{
					NeedsReapply = false;
					// Which state is checked depends on the power source: TargetState, the AC
					// level, on mains, and CurrentState, the DC level, on battery. For example, on
					// battery with CurrentState 3 and a pending switch, NeedsReapply becomes true.
					if (IsSwitchPending)
					{
						if (mainForm.PowerSource.OnAcPower)
						{
							if (TargetState == 3)
								NeedsReapply = true;
						}
						else if (CurrentState == 3)
							NeedsReapply = true;
					}
					return true;
				}
			}
			catch
			{
			}
			// Reached when either call returns false or throws; once the box is dismissed,
			// ExitApplication is called and false is returned.
			MessageBox.Show(ReadPolicyFailedMessage, MainForm.Instance.Text,
				MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
			mainForm.ExitApplication();
			return false;
		}

		public void ApplyPolicy()
		{
			try
			{
				// If LoadPolicy fails, it has already shown its own message, and execution then
				// also falls through to the change-failed message below.
				if (LoadPolicy())
				{
					if (IsSwitchPending)
					{
						// When the active side's level is 3, that side is set to 0 and the other
						// side keeps its state. This happens only in memory, and the final write
						// stores it. Example: on AC with TargetState 3, the write stores AC 0 and
						// DC CurrentState.
						if (mainForm.PowerSource.OnAcPower && TargetState == 3)
						{
							CurrentPolicy.AcSettings.Level = 0;
							CurrentPolicy.DcSettings.Level = CurrentState;
						}
						else if (!mainForm.PowerSource.OnAcPower && CurrentState == 3)
						{
							CurrentPolicy.AcSettings.Level = TargetState;
							CurrentPolicy.DcSettings.Level = 0;
						}
						else
						{
							// Otherwise both sides are first written and activated at level 3,
							// then set back to TargetState and CurrentState in memory for the
							// final write.
							CurrentPolicy.AcSettings.Level = 3;
							CurrentPolicy.DcSettings.Level = 3;
							if (ProcessorPowerManager.WriteProcessorPwrScheme(ActivePowerProfile, ref CurrentPolicy))
							{
								ProcessorPowerManager.SetActivePwrScheme(ActivePowerProfile,
									IntPtr.Zero, IntPtr.Zero);
							}
							CurrentPolicy.AcSettings.Level = TargetState;
							CurrentPolicy.DcSettings.Level = CurrentState;
						}
					}
					// Skipped when LoadPolicy flagged a reapply, so the 0 set by the branch above
					// reaches the final write unchanged.
					if (!NeedsReapply)
					{
						bool reset = false;
						if (mainForm.PowerSource.OnAcPower)
						{
							// Moving to level 3 from a stored level of 1 or 2 first writes 0 on
							// both sides. For example, on AC with TargetState 3 and a stored AC
							// level of 2, the scheme is written as 0/0 and activated, then
							// rewritten as 3/CurrentState.
							if (TargetState == 3 && (CurrentPolicy.AcSettings.Level == 2 ||
								CurrentPolicy.AcSettings.Level == 1))
								reset = true;
						}
						else if (CurrentState == 3 && (CurrentPolicy.DcSettings.Level == 2 ||
							CurrentPolicy.DcSettings.Level == 1))
							reset = true;
						if (reset)
						{
							CurrentPolicy.AcSettings.Level = 0;
							CurrentPolicy.DcSettings.Level = 0;
							if (ProcessorPowerManager.WriteProcessorPwrScheme(ActivePowerProfile, ref CurrentPolicy))
							{
								ProcessorPowerManager.SetActivePwrScheme(ActivePowerProfile,
									IntPtr.Zero, IntPtr.Zero);
							}
						}
						CurrentPolicy.AcSettings.Level = TargetState;
						CurrentPolicy.DcSettings.Level = CurrentState;
					}
					// Writes whatever levels CurrentPolicy now holds; the method returns without a
					// message only if both the write and the activation succeed.
					if (ProcessorPowerManager.WriteProcessorPwrScheme(ActivePowerProfile, ref CurrentPolicy) &&
						ProcessorPowerManager.SetActivePwrScheme(ActivePowerProfile,
							IntPtr.Zero, IntPtr.Zero))
					{
						return;
					}
				}
			}
			catch
			{
			}
			MessageBox.Show(ChangePolicyFailedMessage, MainForm.Instance.Text,
				MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
			mainForm.ExitApplication();
		}

		#endregion

		#region Calculare C-states
		/// <summary>
		/// For any other CpuModel, LoadSamples and StepCodes keep their previous contents, which
		/// are null before the first successful call; ContainsBothLevels and BuildStepsReport read
		/// them.
		/// </summary>
		public void ApplyMode()
		{
			if (mainForm.VoltageControl.CpuModel == 1)
				LoadFirstFamilySteps();
			else if (mainForm.VoltageControl.CpuModel == 2)
				LoadSecondFamilySteps();
		}

		private void LoadSecondFamilySteps()
		{
			// Each case assigns two equal-length tables with LoadSamples in ascending order, its
			// last sample equal to MaxVid. The default case covers every unlisted value and ends
			// at 21.
			switch (mainForm.VoltageControl.MaxVid)
			{
				case 10:
					LoadSamples = new byte[] { 6, 8, 9, 10 };
					StepCodes = new byte[] { 7, 11, 13, 15 };
					return;
				case 11:
					LoadSamples = new byte[] { 6, 8, 9, 10, 11 };
					StepCodes = new byte[] { 7, 11, 12, 14, 15 };
					return;
				case 14:
					LoadSamples = new byte[] { 6, 8, 9, 10, 11, 12, 13, 14 };
					StepCodes = new byte[] { 18, 20, 21, 22, 23, 25, 26, 26 };
					return;
				case 15:
					LoadSamples = new byte[] { 6, 8, 10, 12, 15 };
					// For StartIndex 36, 38 and 39, the last StepCodes entry equals StartIndex;
					// any other StartIndex gets the table ending in 40.
					switch (mainForm.VoltageControl.StartIndex)
					{
						case 36:
							StepCodes = new byte[] { 18, 22, 26, 30, 36 };
							return;
						case 38:
							StepCodes = new byte[] { 18, 23, 27, 32, 38 };
							return;
						case 39:
							StepCodes = new byte[] { 18, 23, 28, 32, 39 };
							return;
						default:
							StepCodes = new byte[] { 18, 23, 28, 33, 40 };
							return;
					}
				case 16:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 16 };
					switch (mainForm.VoltageControl.StartIndex)
					{
						case 36:
							StepCodes = new byte[] { 18, 22, 26, 29, 33, 36 };
							return;
						case 38:
							StepCodes = new byte[] { 18, 22, 26, 30, 34, 38 };
							return;
						case 39:
							StepCodes = new byte[] { 18, 23, 27, 31, 35, 39 };
							return;
						default:
							StepCodes = new byte[] { 18, 23, 27, 32, 36, 40 };
							return;
					}
				case 17:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 17 };
					switch (mainForm.VoltageControl.StartIndex)
					{
						case 36:
							StepCodes = new byte[] { 18, 22, 25, 28, 32, 36 };
							return;
						case 38:
							StepCodes = new byte[] { 18, 22, 26, 29, 33, 38 };
							return;
						case 39:
							StepCodes = new byte[] { 18, 22, 26, 30, 34, 39 };
							return;
						default:
							StepCodes = new byte[] { 18, 22, 26, 30, 34, 40 };
							return;
					}
				case 18:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 16, 18 };
					switch (mainForm.VoltageControl.StartIndex)
					{
						case 36:
							StepCodes = new byte[] { 18, 21, 24, 27, 30, 33, 36 };
							return;
						case 38:
							StepCodes = new byte[] { 18, 22, 25, 28, 32, 35, 38 };
							return;
						case 39:
							StepCodes = new byte[] { 18, 22, 25, 29, 32, 36, 39 };
							return;
						default:
							StepCodes = new byte[] { 18, 22, 26, 29, 33, 37, 40 };
							return;
					}
				case 20:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 16, 18, 20 };
					switch (mainForm.VoltageControl.StartIndex)
					{
						case 36:
							StepCodes = new byte[] { 18, 21, 24, 26, 29, 31, 34, 36 };
							return;
						case 38:
							StepCodes = new byte[] { 18, 21, 24, 27, 30, 33, 36, 38 };
							return;
						case 39:
							StepCodes = new byte[] { 18, 21, 24, 27, 30, 33, 36, 39 };
							return;
						default:
							StepCodes = new byte[] { 18, 22, 25, 28, 31, 34, 37, 40 };
							return;
					}
				default:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 16, 18, 21 };
					// Here the listed StartIndex values are 38, 39 and 41, each ending its table
					// with that value; any other value gets the table ending in 40.
					switch (mainForm.VoltageControl.StartIndex)
					{
						case 38:
							StepCodes = new byte[] { 18, 21, 24, 26, 29, 32, 34, 38 };
							return;
						case 39:
							StepCodes = new byte[] { 18, 21, 24, 27, 30, 32, 35, 39 };
							return;
						case 41:
							StepCodes = new byte[] { 18, 22, 25, 28, 31, 34, 37, 41 };
							return;
						default:
							StepCodes = new byte[] { 18, 21, 24, 27, 30, 33, 36, 40 };
							return;
					}
			}
		}

		private void LoadFirstFamilySteps()
		{
			// Uses the same pairing for the first family. MaxVid 9 to 16 each have their own
			// tables, whose last sample equals MaxVid; any other value takes the default, which
			// ends at sample 17.
			switch (mainForm.VoltageControl.MaxVid)
			{
				case 9:
					LoadSamples = new byte[] { 6, 8, 9 };
					StepCodes = new byte[] { 9, 18, 19 };
					return;
				case 10:
					LoadSamples = new byte[] { 6, 8, 9, 10 };
					StepCodes = new byte[] { 9, 17, 18, 19 };
					return;
				case 11:
					LoadSamples = new byte[] { 6, 8, 9, 10, 11 };
					StepCodes = new byte[] { 16, 20, 25, 29, 30 };
					return;
				case 12:
					LoadSamples = new byte[] { 6, 8, 9, 10, 11, 12 };
					StepCodes = new byte[] { 16, 19, 20, 25, 29, 30 };
					return;
				case 13:
					LoadSamples = new byte[] { 6, 8, 10, 12, 13 };
					StepCodes = new byte[] { 16, 35, 37, 41, 43 };
					return;
				case 14:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14 };
					StepCodes = new byte[] { 16, 30, 38, 46, 49 };
					return;
				case 15:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 15 };
					StepCodes = new byte[] { 16, 26, 33, 41, 47, 49 };
					return;
				case 16:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 16 };
					StepCodes = new byte[] { 16, 21, 29, 36, 45, 49 };
					return;
				default:
					LoadSamples = new byte[] { 6, 8, 10, 12, 14, 17 };
					StepCodes = new byte[] { 16, 19, 26, 33, 38, 49 };
					return;
			}
		}
		#endregion

		#region Control actiuni utilizator
		/// <summary>
		/// True only when lowLevel is below highLevel and the two values together match exactly two
		/// samples. With samples {6, 8, 9, 10}, (8, 10) counts 2 and returns true, while (8, 11)
		/// counts 1 and returns false.
		/// </summary>
		public bool ContainsBothLevels(byte lowLevel, byte highLevel)
		{
			if (lowLevel >= highLevel)
				return false;

			int i = 0;
			for (int k = 0; k < LoadSamples.Length; k++)
			{
				if (lowLevel == LoadSamples[k])
					++i;
				if (highLevel == LoadSamples[k])
					++i;
			}
			if (i == 2)
				return true;
			return false;
		}

		/// <summary>
		/// Requires high to be at most 100 and at least 10 above low; (20, 30) passes, while (25,
		/// 30) and (0, 101) fail. low + 10 is computed as int, so a high low value does not wrap.
		/// </summary>
		public bool IsValidRange(byte low, byte high)
		{
			if (high > 100)
				return false;
			else if ((low + 10) > high)
				return false;
			return true;
		}

		/// <summary>
		/// Needs ApplyMode to have filled LoadSamples and StepCodes first, and MinRatio and
		/// MaxRatio to be set.
		/// </summary>
		public void BuildStepsReport()
		{
			int count = 0;
			for (int i = 0; i < LoadSamples.Length; ++i)
			{
				// The first pass only counts the samples in range, so the three tables can be
				// sized before the second pass fills them.
				if (LoadSamples[i] >= LowThreshold && LoadSamples[i] <= HighThreshold)
					++count;
			}
			RatioTable = new byte[count];
			FrequencyTable = new byte[count];
			LabelCodes = new byte[count];
			count = 0;
			for (int i = 0; i < LoadSamples.Length; ++i)
			{
				if (LoadSamples[i] < LowThreshold || LoadSamples[i] > HighThreshold)
					continue;

				FrequencyTable[count] = LoadSamples[i];

				bool flag = false;
				// The label comes from VidTable at the first of the eight slots that is valid and
				// whose offset equals this sample. Otherwise it comes from StepCodes at the
				// sample's original index i, not at the filtered index count.
				for (int j = 0; j < 8; ++j)
				{
					if (mainForm.VoltageControl.TableValid[j] &&
						mainForm.VoltageControl.VidTableOffsets[j] == LoadSamples[i])
					{
						LabelCodes[count] = mainForm.VoltageControl.VidTable[j];
						flag = true;
						break;
					}
				}
				if (!flag)
					LabelCodes[count] = StepCodes[i];
				++count;
			}
			int last = RatioTable.Length - 1;
			// The end ratios come straight from MinRatio and MaxRatio; with a single matching
			// sample, both assignments hit index 0 and MaxRatio wins.
			RatioTable[0] = MinRatio;
			RatioTable[last] = MaxRatio;
			string text = "";
			string text2 = "";
			string text3 = "";
			// The band starting at 0% appears only when MinRatio is non-zero; MinRatio 20 with a
			// first frequency of 8 gives "0%   -   19%    -->    800MHz".
			if (RatioTable[0] != 0)
			{
				object[] parts = new object[5] { "\n0%   -   ", RatioTable[0] - 1,
					"%    -->    ", FrequencyTable[0] * 100, "MHz" };
				text = String.Concat(parts);
			}
			object[] objArray2 = new object[5] { "\n", RatioTable[last],
				"%   -   100%    -->    ", FrequencyTable[last] * 100, "MHz" };
			text3 = String.Concat(objArray2);
			// With two entries (last is 1) there are no interior bands, and the report holds only
			// the optional lower band and the top band.
			if (last > 1)
			{
				// Interior ratios step by (MaxRatio - MinRatio) / (last - 1) from MinRatio. For
				// example, MinRatio 10, MaxRatio 70 and last 4 give a step of 20, so entries 1 to
				// 3 become 30, 50 and 70. Each band line runs from the previous entry to this
				// entry minus one.
				float single = (float)(MaxRatio - MinRatio) / (last - 1);
				float single2 = MinRatio + single;
				for (int j = 1; j < last; ++j)
				{
					RatioTable[j] = RoundToByte(single2);
					object[] objArray = new object[8] { text2, "\n", RatioTable[j - 1],
						"%   -   ", RatioTable[j] - 1, "%    -->    ", FrequencyTable[j] * 100, "MHz" };
					text2 = String.Concat(objArray);
					single2 += single;
				}
			}
			StepsReport = String.Concat(StepsReportHeader,
				text, text2, text3);
		}

		/// <summary>
		/// Rounds half up for non-negative values by comparing the fractional part with 0.5; 36.5
		/// gives 37 and 36.4 gives 36.
		/// </summary>
		private byte RoundToByte(float x)
		{
			float single = x - (byte)(x);
			if (single < 0.5f)
				return (byte)(x);
			return (byte)(x + 1f);
		}

		/// <summary>
		/// Clearing IsSwitchPending first makes the second ApplyPolicy take the plain path, so
		/// LoadPolicy resets NeedsReapply to false and the final write stores TargetState and
		/// CurrentState.
		/// </summary>
		public void ReapplyIfPending()
		{
			if (NeedsReapply)
			{
				IsSwitchPending = false;
				ApplyPolicy();
			}
		}
		#endregion
	}
}
