/*
 * Manages the per-core voltage rows of the main form and the timed stability check run against
 * them. Each core's check box turns its two combo boxes on or off through SetCoreState. Turning a
 * core off resets its table entry to defaults, re-applies the throttle and saves the value.
 * ReadCoreSettings runs CheckCoreSetting for every checked core and keeps and saves those whose
 * flag stays zero. During a check, RefreshTimer drives a 30-second countdown in checkWindow, and
 * OnProcessExited reacts to the check process's exit code; saveFlag and checkWindow.ControlBox
 * carry state between these handlers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZalneNo
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Enables the two combos of one core. An index outside 0 to 7 enables no combo, but the
		/// start button and HasVidTable are still switched on.
		/// </summary>
		private void EnableCoreControls(int index)
		{
			int aux = index;

			switch(aux)
			{
				case 0:
					Core0ComboA.Enabled=true;
					Core0ComboB.Enabled=true;
					break;
				case 1:
					Core1ComboB.Enabled=true;
					Core1ComboA.Enabled=true;
					break;
				case 2:
					Core2ComboB.Enabled=true;
					Core2ComboA.Enabled=true;
					break;
				case 3:
					Core3ComboB.Enabled=true;
					Core3ComboA.Enabled=true;
					break;
				case 4:
					Core4ComboB.Enabled=true;
					Core4ComboA.Enabled=true;
					break;
				case 5:
					Core5ComboB.Enabled=true;
					Core5ComboA.Enabled=true;
					break;
				case 6:
					Core6ComboA.Enabled=true;
					Core6ComboB.Enabled=true;
					break;
				case 7:
					Core7ComboA.Enabled=true;
					Core7ComboB.Enabled=true;
					break;
			}

			startButton.Enabled=true;
			VoltageControl.HasVidTable=true;
		}

		/// <summary>
		/// Any state other than Checked, including Indeterminate, takes the disable path; the seven
		/// handlers below follow the same pattern.
		/// </summary>
		private void OnCore0CheckChanged(object sender, System.EventArgs ea)
		{
			if(Core0CheckBox.CheckState==CheckState.Checked)
			{
				SetCoreState(0,true);
			}
			else
			{
				SetCoreState(0,false);
			}
		}

		private void OnCore1CheckChanged(object sender, System.EventArgs ea)
		{
			if(Core1CheckBox.CheckState==CheckState.Checked){SetCoreState(1,true);}
			else{SetCoreState(1,false);}
		}

		private void OnCore2CheckChanged(object sender, System.EventArgs e)
		{
			if(Core2CheckBox.CheckState==CheckState.Checked){SetCoreState(2,true);}
			else{SetCoreState(2,false);}
		}

		private void OnCore3CheckChanged(object sender, System.EventArgs e)
		{
			if(Core3CheckBox.CheckState==CheckState.Checked){SetCoreState(3,true);}
			else{SetCoreState(3,false);}
		}

		private void OnCore4CheckChanged(object sender, System.EventArgs e)
		{
			if(Core4CheckBox.CheckState==CheckState.Checked){SetCoreState(4,true);}
			else{SetCoreState(4,false);}
		}

		private void OnCore5CheckChanged(object sender, System.EventArgs e)
		{
			if(Core5CheckBox.CheckState==CheckState.Checked)
			{
				SetCoreState(5,true);
			}
			else{SetCoreState(5,false);}
		}

		private void OnCore6CheckChanged(object sender, System.EventArgs e)
		{
			if(Core6CheckBox.CheckState==CheckState.Checked){SetCoreState(6,true);}
			else{SetCoreState(6,false);}
		}

		private void OnCore7CheckChanged(object sender, System.EventArgs e)
		{
			if(Core7CheckBox.CheckState==CheckState.Checked){SetCoreState(7,true);}
			else{SetCoreState(7,false);}
		}

		/// <summary>
		/// Enabling only unlocks and highlights the core's combos and returns early. Disabling
		/// clears the core's valid flag, resets its table entry to defaults, re-applies the
		/// throttle and persists the result.
		/// </summary>
		private void SetCoreState(int index, bool enabled)
		{
			if(enabled)
			{
				EnableCoreControls(index);
				SetComboGreen(index);
				ApplyIfDirty();
				return;
			}

			VoltageControl.TableValid[index]=false;
			DisableCoreControls(index);

			// The start button and HasVidTable stay on while at least one of the 8 cores still has
			// a valid table entry.
			bool anyValid=false;
			for(int i=0;i<8;i++)
			{
				if(VoltageControl.TableValid[i]){anyValid=true;}
			}
			if(!anyValid)
			{
				startButton.Enabled=false;
				VoltageControl.HasVidTable=false;
			}

			// Core 0 falls back to CurrentVid and MinVid, while every other core falls back to
			// StartIndex and MaxVid; the combos are set to match the stored pair.
			if(index==0)
			{
				VoltageControl.VidTable[index]=VoltageControl.CurrentVid;
				VoltageControl.VidTableOffsets[index]=VoltageControl.MinVid;
				SetComboSelection(index,VoltageControl.CurrentVid,VoltageControl.MinVid);
			}
			else
			{
				VoltageControl.VidTable[index]=VoltageControl.StartIndex;
				VoltageControl.VidTableOffsets[index]=VoltageControl.MaxVid;
				SetComboSelection(index,VoltageControl.StartIndex,VoltageControl.MaxVid);
			}

			ApplyProcessorThrottle();

			// The custom multiplier option depends on core 0, so disabling core 0 also switches
			// that option off and writes "0" for it to the config.
			if(index==0)
			{
				CustomMultiplierCheckBox.Enabled=false;
				ApmHelpLabel.Enabled=false;
				// The handler is detached while the box is unchecked so that OnCustomCheckChanged
				// does not fire for this programmatic change, then it is reattached.
				CustomMultiplierCheckBox.CheckedChanged-=new EventHandler(this.OnCustomCheckChanged);
				CustomMultiplierCheckBox.CheckState=CheckState.Unchecked;
				CustomMultiplierCheckBox.CheckedChanged+=new EventHandler(this.OnCustomCheckChanged);
				VoltageControl.PendingApply=false;
				UpdateCustomControlStates();
				Config.WriteValue("ProcessorPolicy",ProcessorCustomMultiplier,"0");
			}

			ApplyIfDirty();
			SaveVoltageToConfig(index);
		}

		private void DisableCoreControls(int index)
		{
			int aux=index;
			
			switch(aux)
			{
				case 0:
					Core0ComboA.Enabled=false;
					Core0ComboB.Enabled=false;
					break;
				case 1:
					Core1ComboB.Enabled=false;
					Core1ComboA.Enabled=false;
					break;
				case 2:
					Core2ComboB.Enabled=false;
					Core2ComboA.Enabled=false;
					break;
				case 3:
					Core3ComboB.Enabled=false;
					Core3ComboA.Enabled=false;
					break;
				case 4:
					Core4ComboB.Enabled=false;
					Core4ComboA.Enabled=false;
					break;
				case 5:
					Core5ComboB.Enabled=false;
					Core5ComboA.Enabled=false;
					break;
				case 6:
					Core6ComboA.Enabled=false;
					Core6ComboB.Enabled=false;
					break;
				case 7:
					Core7ComboA.Enabled=false;
					Core7ComboB.Enabled=false;
					break;
			}
		}

		/// <summary>
		/// Every flag is cleared first, so a flag that is still zero after CheckCoreSetting counts
		/// as a pass. Unchecked cores are never tested and keep flag 0.
		/// </summary>
		private void ReadCoreSettings(object sender, System.EventArgs e)
		{
			for(int a=0;a<coreFlags.Length;a++)
			{
				coreFlags[a]=0;
			}

			if(Core0CheckBox.CheckState==CheckState.Checked)
			{
				// Only a passing core 0 re-enables the custom multiplier check box and its help
				// label, matching what SetCoreState turns off for core 0.
				CheckCoreSetting(0,(byte)Core0ComboB.SelectedIndex,(byte)Core0ComboA.SelectedIndex);
				if(coreFlags[0]==0)
				{
					VoltageControl.TableValid[0]=true;
					SetComboGray(0);
					CustomMultiplierCheckBox.Enabled=true;
					ApmHelpLabel.Enabled=true;
				}
			}
			if(Core1CheckBox.CheckState==CheckState.Checked)
			{
				CheckCoreSetting(1,(byte)Core1ComboA.SelectedIndex,(byte)Core1ComboB.SelectedIndex);
				if(coreFlags[1]==0){VoltageControl.TableValid[1]=true;SetComboGray(1);}
			}
			if(Core2CheckBox.CheckState==CheckState.Checked)
			{
				CheckCoreSetting(2,(byte)Core2ComboA.SelectedIndex,(byte)Core2ComboB.SelectedIndex);
				if(coreFlags[2]==0){VoltageControl.TableValid[2]=true;SetComboGray(2);}
			}
			if(Core3CheckBox.CheckState==CheckState.Checked)
			{
				CheckCoreSetting(3,(byte)Core3ComboA.SelectedIndex,(byte)Core3ComboB.SelectedIndex);
				if(coreFlags[3]==0){VoltageControl.TableValid[3]=true;SetComboGray(3);}
			}
			if(Core4CheckBox.CheckState==CheckState.Checked)
			{
				CheckCoreSetting(4,(byte)Core4ComboA.SelectedIndex,(byte)Core4ComboB.SelectedIndex);
				if(coreFlags[4]==0){VoltageControl.TableValid[4]=true;SetComboGray(4);}
			}
			if(Core5CheckBox.CheckState==CheckState.Checked)
			{
				CheckCoreSetting(5,(byte)Core5ComboA.SelectedIndex,(byte)Core5ComboB.SelectedIndex);
				if(coreFlags[5]==0){VoltageControl.TableValid[5]=true;SetComboGray(5);}
			}
			if(Core6CheckBox.CheckState==CheckState.Checked)
			{
				CheckCoreSetting(6,(byte)Core6ComboB.SelectedIndex,(byte)Core6ComboA.SelectedIndex);
				if(coreFlags[6]==0){VoltageControl.TableValid[6]=true;SetComboGray(6);}
			}
			if(Core7CheckBox.CheckState==CheckState.Checked)
			{
				CheckCoreSetting(7,(byte)Core7ComboB.SelectedIndex,(byte)Core7ComboA.SelectedIndex);
				if(coreFlags[7]==0){VoltageControl.TableValid[7]=true;SetComboGray(7);}
			}

			// This loop covers all 8 cores by flag only, so unchecked cores, whose flags stay
			// zero, are stored and saved as well as the checked cores that passed.
			for(int i=0;i<8;i++)
			{
				if(coreFlags[i]==0)
				{
					StoreComboValues(i);
					SaveVoltageToConfig(i);
				}
			}

			ApplyIfDirty();
		}

		/// <summary>
		/// Prepares the countdown. cpuIndex is the number of timer ticks per second and fanSpeed is
		/// the total tick count for 30 seconds. For example, an Interval of 100 ms gives cpuIndex
		/// 10 and fanSpeed 300. An Interval above 1000 gives 0 for both, so the first tick goes
		/// straight to the finishing branch.
		/// </summary>
		private void ResetCountdown()
		{
			checkWindow.label1.Text = "Check will finish in:  " + 30 + " seconds";
			checkWindow.label4.Text = ApmValueLabel.Text;
			checkWindow.label3.Text = StatusLabel.Text;
			checkWindow.label2.Text = SettingsLabelK.Text;

			cpuIndex = 1000 / RefreshTimer.Interval;
			fanSpeed = cpuIndex * 30;
			elapsedTicks = 0;
			maxClock = 0;
			minClock = 30;
		}

		/// <summary>
		/// The timer is stopped while this runs so that Application.DoEvents cannot re-enter the
		/// handler. Each branch that is not finishing turns it back on.
		/// </summary>
		private void OnCountdownTick(object sender, System.EventArgs e)
		{
			RefreshTimer.Enabled=false;

			if(elapsedTicks<fanSpeed)
			{
				elapsedTicks++;
				maxClock++;
				Application.DoEvents();
				// A ControlBox set to false means OnProcessExited is showing an error. The
				// counters are forced to their limits, so the block below drops minClock to 0 and
				// the next tick takes the finishing branch.
				if(!checkWindow.ControlBox)
				{
					maxClock=cpuIndex;
					minClock=1;
					elapsedTicks=fanSpeed;
				}

				// maxClock counts ticks within the current second. Once it reaches cpuIndex, one
				// second has passed: the displayed remaining time goes down by one and the labels
				// are refreshed.
				if(maxClock>=cpuIndex)
				{
					maxClock=0;
					minClock=minClock-1;
					checkWindow.label1.Text="Check will finish in:  "+minClock+" seconds";
					checkWindow.label4.Text = ApmValueLabel.Text;
					checkWindow.label3.Text = StatusLabel.Text;
					checkWindow.label2.Text = SettingsLabelK.Text;
				}

				RefreshTimer.Enabled=true;
				return;
			}

			Application.DoEvents();
			// The window is closed only while ControlBox is true. Otherwise the timer keeps
			// ticking in this branch until the error dialog has finished and ControlBox is
			// restored.
			if(checkWindow.ControlBox)
			{
				saveFlag=true;
				checkWindow.Close();
				return;
			}

			RefreshTimer.Enabled=true;
		}

		/// <summary>
		/// Marks the check as ended, so a later process exit does not report an error against a
		/// window that is already closing.
		/// </summary>
		private void OnFormClosing2(object sender, System.ComponentModel.CancelEventArgs e)
		{
			saveFlag=true;
		}

		/// <summary>
		/// The handler detaches itself so it runs only once per subscription. Exit codes -1 and 13
		/// mark the core at errorIndex as failed, show the matching message and close the window.
		/// Exit code 0 and any other code do nothing.
		/// </summary>
		private void OnProcessExited(object sender, System.EventArgs e)
		{
			try
			{
				CpuCheckProcess.Exited-=new EventHandler(OnProcessExited);

				switch(CpuCheckProcess.ExitCode)
				{
					case -1:
						Application.DoEvents();
						// saveFlag already set means the window is closing or closed, by the user
						// or by the countdown, so no failure is recorded.
						if(saveFlag){break;}
						// ControlBox is cleared while the modal message is shown. This is the
						// signal OnCountdownTick checks to stop the countdown.
						checkWindow.ControlBox=false;
						coreFlags[errorIndex]=1;
						MessageBox.Show("ERROR -> The CPU made calculation errors!\n\n!!!  THE CPU IS NOT STABLE WITH THIS VOLTAGE  !!!",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1,MessageBoxOptions.ServiceNotification);
						checkWindow.ControlBox=true;
						saveFlag=true;
						checkWindow.Close();
						break;
					case 0:
						break;
					case 13:
						Application.DoEvents();
						if(saveFlag){break;}
						checkWindow.ControlBox=false;
						coreFlags[errorIndex]=1;
						MessageBox.Show("ERROR -> cpucheck.dll not found!",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1,MessageBoxOptions.ServiceNotification);
						checkWindow.ControlBox=true;
						saveFlag=true;
						checkWindow.Close();
						break;
				}
			}
			catch{}
		}

		/// <summary>
		/// Both the index-changed and selection-changed events of each core route to SetComboGreen
		/// for that core.
		/// </summary>
		private void OnCore0IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(0);
		}

		private void OnCore0SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(0);
		}

		private void OnCore1IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(1);
		}

		private void OnCore1SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(1);
		}

		private void OnCore2IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(2);
		}

		private void OnCore2SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(2);
		}

		private void OnCore3IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(3);
		}

		private void OnCore3SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(3);
		}

		private void OnCore4IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(4);
		}

		private void OnCore4SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(4);
		}

		private void OnCore5IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(5);
		}

		private void OnCore5SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(5);
		}

		private void OnCore6IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(6);
		}

		private void OnCore6SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(6);
		}

		private void OnCore7IndexChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(7);
		}

		private void OnCore7SelectionChanged(object sender, System.EventArgs e)
		{
			SetComboGreen(7);
		}

		private void OnVoltageHelpClicked(object sender, System.EventArgs e)
		{
			ShowVoltageHelp();
		}

		private void OnVoltageHelpRequested(object sender, System.EventArgs e)
		{
			ShowVoltageHelp();
		}

		/// <summary>
		/// Opens a help page chosen by CpuModel values 1 to 3; any other value opens nothing.
		/// Exceptions from Process.Start are ignored.
		/// </summary>
		private void ShowVoltageHelp()
		{
			try
			{
				byte aux = VoltageControl.CpuModel;
				switch(aux)
				{
					case 1:
						Process.Start(baseUrl+"Voltage_Banias.htm");
						break;
					case 2:
						Process.Start(baseUrl+"Voltage_Dothan.htm");
						break;
					case 3:
						Process.Start(baseUrl+"Voltage_Sonoma.htm");
						break;
				}
			}
			catch{}
		}

	}
}
