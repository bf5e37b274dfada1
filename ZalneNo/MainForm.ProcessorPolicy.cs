/*
 * Drives the processor-policy part of the main form: AC and DC throttle combos, the per-core
 * custom multiplier controls, the tray icon and profile menu checks, and the dynamic switch
 * settings. Throttle levels 0 to 3 are stored in PolicyManager, saved through Config, and applied
 * as MSR writes through VoltageControl, with PowerSource.OnAcPower choosing the AC or DC level
 * each time. InitializeCustomSettings loads and checks the dynamic switch values and only then
 * attaches the label click handlers. Those handlers share profileCombo and pendingAction, so each
 * one detaches the previous combo handlers before it moves and refills the combo.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Resources;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZalneNo
{
public partial class MainForm : System.Windows.Forms.Form
{

// Registry settings
private bool TryReadPolicyValue(string split,byte maximum,ref byte zeta)// Internal, gets last value from Registry, checks the upper limit and writes to the parameter "zeta"
{

  // Opens HKCU\Control Panel\PowerCfg\PowerPolicies\<active profile>\ProcessorPolicy; CreateSubKey
  // creates the key if it is absent, so a missing value reads as "" and Convert.ToByte then
  // throws, which yields false, as does any text outside 0 to 255.
  try
  {
    RegistryKey k1;
   
    k1=Registry.CurrentUser;
    string path="";
    path="Control Panel\\PowerCfg\\PowerPolicies\\"+
PolicyManager.ActivePowerProfile.ToString()+
@"\ProcessorPolicy";
    RegistryKey sk1;
    sk1=k1.CreateSubKey(path);
   
    string zb="";

    zb=sk1.GetValue(split,"").ToString();
    sk1.Close();
    string val; val=zb;

    zeta=Convert.ToByte(val);
    // zeta has already been overwritten at this point, so the caller gets the out-of-limit value
    // even when false is returned; for example, maximum 3 and stored "5" leave zeta at 5.
    if (zeta>maximum) {return false;}
    return true;
  }
  catch {return false;}
}

private void WritePolicyValue(string split,byte val)// Internal, writes a settings value to the Registry
{

  // Writes the byte as a decimal string under the same per-profile key; any failure is swallowed,
  // so the caller cannot tell whether the write happened.
  try
  {
    RegistryKey rk;
   
    RegistryKey r;
    r=Registry.CurrentUser;
    string pp="";
    pp="Control Panel\\PowerCfg\\PowerPolicies\\"+
PolicyManager.ActivePowerProfile.ToString()+@"\ProcessorPolicy";
    rk=r.CreateSubKey(pp);
    rk.SetValue(split, val.ToString());
    rk.Close();
  }
  catch{}
}

// Internal, checks the selected throttle settings and writes them to the Registry
private void OnAcThrottleChanged(object sender, System.EventArgs e)
{
 // Indices 0 to 3 are throttle levels; an index of 4 or more is not stored, and the combo is put
 // back on DefaultAcState instead.
 if (acThrottleCombo.SelectedIndex<4)
 {
  // The AC choice goes into TargetState, which ApplyProcessorThrottle and
  // ApplyCustomPolicyIfEnabled read while on AC power; power status is refreshed before
  // LoadCPUSpeed(true), and the level is then saved as an int.
  PolicyManager.TargetState=(byte)acThrottleCombo.SelectedIndex;
  PowerSource.UpdatePowerStatus();
  LoadCPUSpeed(true);
  Config.WriteValue("ProcessorPolicy","ProcessorThrottleAC",(int)PolicyManager.TargetState);
 }
 else
 {
  acThrottleCombo.SelectedIndex=(int)PolicyManager.DefaultAcState;
 }
}

private void OnDcThrottleChanged(object sender, System.EventArgs e)
{
 // Same rule as the AC handler, but the DC choice is kept in CurrentState and the fallback is
 // DefaultDcState.
 if (dcThrottleCombo.SelectedIndex<4)
 {
  PolicyManager.CurrentState=(byte)dcThrottleCombo.SelectedIndex;
  PowerSource.UpdatePowerStatus();
  LoadCPUSpeed(true);
  Config.WriteValue("ProcessorPolicy",ProcessorThrottleDC,(int)PolicyManager.CurrentState);
 }
 else
 {
  dcThrottleCombo.SelectedIndex=(int)PolicyManager.DefaultDcState;
 }
}

private void OnLevel0Click(object sender, System.EventArgs e)
{
 // The four level handlers map to indices 0 to 3 through ApplyThrottleIndex.
 this.ApplyThrottleIndex(0);
}

private void OnLevel1Click(object sender, System.EventArgs e)
{
 this.ApplyThrottleIndex(1);
}

private void OnLevel2Click(object sender, System.EventArgs e)
{
 this.ApplyThrottleIndex(2);
}

private void OnLevel3Click(object sender, System.EventArgs e)
{
 this.ApplyThrottleIndex(3);
}

// Internal, handles selection of power scheme
private void ApplyThrottleIndex(int a8)
{
 // Power status is refreshed first so that only the combo for the current power source takes the
 // new index; the other source keeps its level.
 PowerSource.UpdatePowerStatus();
 if (PowerSource.OnAcPower)
 {
  acThrottleCombo.SelectedIndex=a8;
 }
 else
 {
  dcThrottleCombo.SelectedIndex=a8;
 }
}

// Internal, Registry handling for the custom multiplier Checkbox
private void OnCustomCheckChanged(object sender, System.EventArgs e)
{
 // Checking sets PendingApply and locks every per-core control; unchecking re-enables them
 // according to their own checkboxes and applies the active throttle at once; Config stores "1" or
 // "0".
 if (CustomMultiplierCheckBox.CheckState==CheckState.Checked)
 {
  VoltageControl.PendingApply=true;
  DisableCustomControls();
  Config.WriteValue("ProcessorPolicy",ProcessorCustomMultiplier,"1");
 }
 else
 {
  VoltageControl.PendingApply=false;
  UpdateCustomControlStates();
  Config.WriteValue("ProcessorPolicy",ProcessorCustomMultiplier,"0");
  ApplyProcessorThrottle();
 }
}

// Internal, Disables all per-core usercontrols
private void DisableCustomControls()
{
 // Combo A, combo B and the checkbox of each of cores 1 to 7 are disabled.
 Core1ComboB.Enabled=false;
 Core1ComboA.Enabled=false;
 Core1CheckBox.Enabled=false;
 Core2ComboB.Enabled=false;
 Core2ComboA.Enabled=false;
 Core2CheckBox.Enabled=false;
 Core3ComboB.Enabled=false;
 Core3ComboA.Enabled=false;
 Core3CheckBox.Enabled=false;
 Core4ComboB.Enabled=false;
 Core4ComboA.Enabled=false;
 Core4CheckBox.Enabled=false;
 Core5ComboB.Enabled=false;
 Core5ComboA.Enabled=false;
 Core5CheckBox.Enabled=false;
 Core6ComboA.Enabled=false;
 Core6ComboB.Enabled=false;
 Core6CheckBox.Enabled=false;
 Core7ComboA.Enabled=false;
 Core7ComboB.Enabled=false;
 Core7CheckBox.Enabled=false;
}

// Internal, Enables per-core usercontrols according to their Checkboxes
private void UpdateCustomControlStates()
{
 // Each core's checkbox is always re-enabled, but its two combos are only enabled when it is
 // checked; combos of unchecked cores are left as they were, not disabled.
 if (Core1CheckBox.CheckState==CheckState.Checked)
 {
  Core1ComboB.Enabled=true;
  Core1ComboA.Enabled=true;
 }
 Core1CheckBox.Enabled=true;

 if (Core2CheckBox.CheckState==CheckState.Checked)
 {
  Core2ComboB.Enabled=true;
  Core2ComboA.Enabled=true;
 }
 Core2CheckBox.Enabled=true;

 if (Core3CheckBox.CheckState==CheckState.Checked)
 {
  Core3ComboB.Enabled=true;
  Core3ComboA.Enabled=true;
 }
 Core3CheckBox.Enabled=true;

 if (Core4CheckBox.CheckState==CheckState.Checked)
 {
  Core4ComboB.Enabled=true;
  Core4ComboA.Enabled=true;
 }
 Core4CheckBox.Enabled=true;

 if (Core5CheckBox.CheckState==CheckState.Checked)
 {
  Core5ComboB.Enabled=true;
  Core5ComboA.Enabled=true;
 }
 Core5CheckBox.Enabled=true;

 if (Core6CheckBox.CheckState==CheckState.Checked)
 {
  Core6ComboA.Enabled=true;
  Core6ComboB.Enabled=true;
 }
 Core6CheckBox.Enabled=true;

 if (Core7CheckBox.CheckState==CheckState.Checked)
 {
  Core7ComboA.Enabled=true;
  Core7ComboB.Enabled=true;
 }
 Core7CheckBox.Enabled=true;
}

// Internal, handles CPU Management for the active throttle state
private void ApplyProcessorThrottle()
{
 // AC power reads TargetState and battery reads CurrentState; level 0 writes the StartIndex/MaxVid
 // pair, level 3 chooses by CPU load, and every other level writes CurrentVid/MinVid.
 byte state;
 if (PowerSource.OnAcPower)
 {
  state=PolicyManager.TargetState;
 }
 else
 {
  state=PolicyManager.CurrentState;
 }

 if (state==0)
 {
  VoltageControl.WriteMsrPair(VoltageControl.StartIndex,VoltageControl.MaxVid);
  return;
 }
 if (state==3)
 {
  // The measured load is kept in CpuSpeed; for example, 60 is below 75 and writes the low
  // CurrentVid/MinVid pair, while 80 writes the high StartIndex/MaxVid pair.
  CpuSpeed=QueryCpuLoad();
  if (CpuSpeed<75)
  {
   VoltageControl.WriteMsrPair(VoltageControl.CurrentVid,VoltageControl.MinVid);
   return;
  }
  VoltageControl.WriteMsrPair(VoltageControl.StartIndex,VoltageControl.MaxVid);
  return;
 }
 VoltageControl.WriteMsrPair(VoltageControl.CurrentVid,VoltageControl.MinVid);
}

private void SetTrayIcon(byte color)// Internal, sets active Tray Icon
{
 // 0 is red, 1 blue, 2 green, 3 yellow, each loaded as an embedded resource scoped to this type's
 // namespace; any other value leaves the icon unchanged.
 switch (color)
 {
  case 0:
   trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_red_16x16.ico");
   return;
  case 1:
   trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_blue_16x16.ico");
   return;
  case 2:
   trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_green_16x16.ico");
   return;
  case 3:
   trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_yellow_16x16.ico");
   return;
  default:
   return;
 }
}

// Internal, checks and sets the menu checks and the Tray Icon
private void UpdateTrayState(byte x)
{
 // hddAlert caches the last state, so a repeated call with the same value does nothing; on a
 // change all four menu checks are cleared and the one for the new state is set: 0 to E, 1 to D, 2
 // to C, 3 to B.
 if (hddAlert!=x)
 {
  hddAlert=x;
  profileMenuItemE.Checked=false;
  profileMenuItemC.Checked=false;
  profileMenuItemD.Checked=false;
  profileMenuItemB.Checked=false;
  
  // A value above 3 is still cached in hddAlert but leaves every menu item unchecked and the icon
  // unchanged.
  switch(x)
  {
   case 0:
    profileMenuItemE.Checked=true;
    trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_red_16x16.ico");
    return;
   case 1:
    profileMenuItemD.Checked=true;
    trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_blue_16x16.ico");
    return;
   case 2:
    profileMenuItemC.Checked=true;
    trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_green_16x16.ico");
    return;
   case 3:
    profileMenuItemB.Checked=true;
    trayIconB.Icon=new Icon(this.GetType(),"app_gifs.flag_yellow_16x16.ico");
    return;
   default:
    return;
  }
 }
}

private void OnTrayCheckChanged(object sender, System.EventArgs e)
{
  
   // Icon visibility, the saved ShowCPUspeedIcon flag and policyIconShown are kept in step with
   // the checkbox.
   if (policyIconCheckBox.CheckState==CheckState.Checked)
   {
    trayIconB.Visible=true;
    Config.WriteValue("ProcessorPolicy",ShowCPUspeedIcon, "1");
    policyIconShown=true;
   }
   else
   {
    trayIconB.Visible=false;
    Config.WriteValue("ProcessorPolicy",ShowCPUspeedIcon, "0");
    policyIconShown=false;
   }
}

private void ApplyCustomPolicyIfEnabled()
{
 // Internal, Sets the MSR-Bank
 if ((VoltageControl.CpuModel!=0)&&(PolicyManager.CanWritePolicy))
 {
  // Reached only when CpuModel is nonzero and CanWritePolicy holds; the level for the current
  // power source is passed on.
  if (PowerSource.OnAcPower)
  {
   ApplyPolicyLevel(PolicyManager.TargetState);
  }
  else
  {
   ApplyPolicyLevel(PolicyManager.CurrentState);
  }
 }
}

// Internal, Serviceroutine to ApplyCustomPolicyIfEnabled
private void ApplyPolicyLevel(byte s)
{
 // The MSRs are read first so that StepCode is current; a write happens only when StepCode differs
 // from the target, and levels 3 and above write nothing here.
 VoltageControl.ReadMsrRegisters();
 switch (s)
 {
  case 0:
   if (VoltageControl.StepCode!=VoltageControl.MaxVid)
   {
    VoltageControl.WriteMsrPair(VoltageControl.StartIndex,VoltageControl.MaxVid);
   }
   return;
  case 1:
  case 2:
   if (VoltageControl.StepCode!=VoltageControl.MinVid)
   {
    VoltageControl.WriteMsrPair(VoltageControl.CurrentVid,VoltageControl.MinVid);
   }
   return;
  default:
   return;
 }
}

// Internal, Population of the dynamic switch values
private void InitializeCustomSettings()
{
 string x; 
 string xx;
 bool err=false;

 PolicyManager.ApplyMode();
 x=Config.ReadValue(CustDynSwitch,"CustDynSwitchEnable","");
 // Only an exact "1" or "0" is taken as is; anything else, including a missing value, disables
 // switching and writes "0" back.
 if (x=="1")
 {
  PolicyManager.IsSwitchPending=true;
 }
 else if (x=="0")
 {
  PolicyManager.IsSwitchPending=false;
 }
 else
 {
  PolicyManager.IsSwitchPending=false;
  Config.WriteValue(CustDynSwitch,"CustDynSwitchEnable","0");
 }

 x=Config.ReadValue(CustDynSwitch,CustDynSwitchMinMulti,"");
 xx=Config.ReadValue(CustDynSwitch,"CustDynSwitchMaxMulti","");
 // A parse failure or a failed ContainsBothLevels check resets both multiplier thresholds to
 // MinVid and MaxVid and saves them.
 try
 {
  PolicyManager.LowThreshold=Convert.ToByte(x);
  PolicyManager.HighThreshold=Convert.ToByte(xx);
  if (PolicyManager.ContainsBothLevels(PolicyManager.LowThreshold,PolicyManager.HighThreshold))
  {
   err=false;
  }
  else
  {
   err=true;
  }
 }
 catch
 {
  err=true;
 }
 if (err)
 {
  Config.WriteValue(CustDynSwitch,CustDynSwitchMinMulti,VoltageControl.MinVid.ToString());
  Config.WriteValue(CustDynSwitch,"CustDynSwitchMaxMulti",VoltageControl.MaxVid.ToString());
  PolicyManager.LowThreshold=VoltageControl.MinVid;
  PolicyManager.HighThreshold=VoltageControl.MaxVid;
 }

 x=Config.ReadValue(CustDynSwitch,CustDynSwitchMinLoad,"");
 xx=Config.ReadValue(CustDynSwitch,"CustDynSwitchMaxLoad","");
 // Invalid or missing load percentages fall back to 40 and 80, which are saved as well.
 try
 {
  PolicyManager.MinRatio=Convert.ToByte(x);
  PolicyManager.MaxRatio=Convert.ToByte(xx);
  if (PolicyManager.IsValidRange(PolicyManager.MinRatio,PolicyManager.MaxRatio))
  {
   err=false;
  }
  else
  {
   err=true;
  }
 }
 catch
 {
  err=true;
 }
 if (err)
 {
  Config.WriteValue(CustDynSwitch,CustDynSwitchMinLoad,"40");
  Config.WriteValue(CustDynSwitch,"CustDynSwitchMaxLoad","80");
  PolicyManager.MinRatio=40;
  PolicyManager.MaxRatio=80;
 }

 // The steps report and labels are built only after all four values are final.
 PolicyManager.BuildStepsReport();
 RefreshCustomLabels();
 if (PolicyManager.IsSwitchPending)
 {
  customSwitchingCheckBox.CheckState=CheckState.Checked;
  PowerSource.UpdatePowerStatus();
  PolicyManager.ApplyPolicy();
  SetCustomControlsEnabled(true);
 }
 else
 {
  customSwitchingCheckBox.CheckState=CheckState.Unchecked;
  SetCustomControlsEnabled(false);
 }
 StyleVoltageCombo();

 // Handlers are attached after CheckState has been set above, so that assignment does not run
 // OnCustomEnabledChanged during startup; a second call would attach each handler again.
 customSwitchingCheckBox.CheckedChanged+=new System.EventHandler(OnCustomEnabledChanged);
 SettingsLabelD.Click+=new System.EventHandler(OnLoadListClick);
 SettingsLabelE.Click+=new System.EventHandler(OnMinLoadClick);
 SettingsLabelH.Click+=new System.EventHandler(OnMaxLoadClick);
 LabelAnchor.Click+=new System.EventHandler(FillLoadCombo);
 TrayPictureBox.Click+=new System.EventHandler(ShowInfo);
}

private void SetCustomControlsEnabled(bool boy)
{
 // Eight settings labels are enabled or disabled together, and TrayPictureBox is shown only when
 // enabled.
 SettingsLabelD.Enabled=boy;
 SettingsLabelE.Enabled=boy;
 SettingsLabelC.Enabled=boy;
 SettingsLabelB.Enabled=boy;
 SettingsLabelH.Enabled=boy;
 LabelAnchor.Enabled=boy;
 SettingsLabelG.Enabled=boy;
 SettingsLabelF.Enabled=boy;
 TrayPictureBox.Visible=boy;
}

// Internal, Registry handling for the dynamic switch Checkbox
private void OnCustomEnabledChanged(object sender ,System.EventArgs e)
{
 // Unchecking clears IsSwitchPending and NeedsReapply before ApplyPolicy; checking rebuilds the
 // steps report first so that ApplyPolicy uses current steps.
 PowerSource.UpdatePowerStatus();
 if (customSwitchingCheckBox.CheckState==CheckState.Unchecked)
 {
  PolicyManager.IsSwitchPending=false;
  PolicyManager.NeedsReapply=false;
  PolicyManager.ApplyPolicy();
  SetCustomControlsEnabled(false);
  Config.WriteValue(CustDynSwitch,"CustDynSwitchEnable","0");
 }
 else
 {
  PolicyManager.IsSwitchPending=true;
  PolicyManager.BuildStepsReport();
  PolicyManager.ApplyPolicy();
  SetCustomControlsEnabled(true);
  Config.WriteValue(CustDynSwitch,"CustDynSwitchEnable","1");
 }
}

// Internal, show and refresh the dynamic switch values
private void RefreshCustomLabels()
{
// Multiplier thresholds are shown with an "x" suffix and load percentages with "%".
SettingsLabelD.Text=PolicyManager.LowThreshold.ToString()+"x";
SettingsLabelE.Text=PolicyManager.HighThreshold.ToString()+"x";
SettingsLabelH.Text=PolicyManager.MinRatio.ToString()+"%";
LabelAnchor.Text=PolicyManager.MaxRatio.ToString()+"%";
}

// Internal, Setup of the lower multiplier - Label-Click
private void OnLoadListClick(object sender, System.EventArgs e)
{
 // pendingAction records what profileCombo is editing: 1 the low multiplier, 2 the high
 // multiplier, 3 the low load; the previous handlers are detached before reuse.
 if (pendingAction!=0)
 {
  DetachComboHandlers();
  pendingAction=0;
 }

 profileCombo.Location=SettingsLabelD.Location;
 profileCombo.Top-=4;
 profileCombo.Width=40;
 profileCombo.Items.Clear();
 int selected=0;
 // Samples are added in order until HighThreshold is met, so the item index equals i; for example,
 // samples {6,7,8,9} with low 7 and high 9 give items 6, 7, 8 with index 1 selected, and 0 is
 // selected when LowThreshold is absent.
 for (int i=0;i<PolicyManager.LoadSamples.Length;i++)
 {
  if (PolicyManager.LoadSamples[i]==PolicyManager.HighThreshold)
  {
   break;
  }
  profileCombo.Items.Add(PolicyManager.LoadSamples[i]);
  if (PolicyManager.LoadSamples[i]==PolicyManager.LowThreshold)
  {
   selected=i;
  }
 }
 profileCombo.SelectedIndex=selected;
 pendingAction=1;
 AttachComboHandlers();
}

// Internal, Setup of the upper multiplier - Label-Click
private void OnMinLoadClick(object sender, System.EventArgs e)
{
 if (pendingAction!=0)
 {
  DetachComboHandlers();
  pendingAction=0;
 }

 profileCombo.Location=SettingsLabelE.Location;
 profileCombo.Top-=4;
 profileCombo.Width=40;
 profileCombo.Items.Clear();
 int selected=0;
 int count=0;
 // Starts at index 1 and lists only samples strictly above LowThreshold, counting added items to
 // find HighThreshold's position; for example, {6,7,8,9} with low 7 and high 9 give items 8, 9
 // with index 1 selected.
 for (int i=1;i<PolicyManager.LoadSamples.Length;i++)
 {
  if (PolicyManager.LoadSamples[i]>PolicyManager.LowThreshold)
  {
   profileCombo.Items.Add(PolicyManager.LoadSamples[i]);
   count++;
   if (PolicyManager.LoadSamples[i]==PolicyManager.HighThreshold)
   {
    selected=count-1;
   }
  }
 }
 profileCombo.SelectedIndex=selected;
 pendingAction=2;
 AttachComboHandlers();
}

// Internal, Setup of the lower load threshold - Label-Click
private void OnMaxLoadClick(object sender, System.EventArgs e)
{
 if (pendingAction!=0)
 {
  DetachComboHandlers();
  pendingAction=0;
 }

 profileCombo.Location=SettingsLabelH.Location;
 profileCombo.Top-=4;
 profileCombo.Width=45;
 profileCombo.Items.Clear();
 int selected=0;
 // Items run from 0 to MaxRatio-10, which keeps the low load at least 10 below the high one;
 // because each index equals its value, selected becomes MinRatio, for example 40 of 0 to 70 when
 // MaxRatio is 80, or 0 if MinRatio is above the range.
 int last=PolicyManager.MaxRatio-10;
 for (int i=0;i<=last;i++)
 {
  profileCombo.Items.Add(i);
  if (i==PolicyManager.MinRatio)
  {
   selected=i;
  }
 }
 profileCombo.SelectedIndex=selected;
 pendingAction=3;
 AttachComboHandlers();
}

}
}
