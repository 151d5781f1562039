/*
 * Edits the two sets of tube limits held in ModuleConfiguration.VoltageLimits: the plain kV/mA
 * fields when psPANTMJ is on Value1 and the _TMJ fields when it is on Value2. Tapping one of the
 * four value labels selects it and moves the up/down buttons around it. Each press steps the
 * selected value by 2 kV or 1 mA, checks it against fixed bounds, the opposite limit of the same
 * set and the values in ModuleConfiguration.ProfileProperties, then writes both the shared field
 * and the label. Reset restores fixed defaults for both sets. Close sends all eight limits to the
 * control module as one caret-separated message, reports that the panel closed and returns the
 * display to the Value1 set.
 */
using System;
using System.Windows.Forms;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    public partial class ScreenkVmAProperties : UserControl
    {
        /// <summary>
        /// The label last passed to SelectVoltageAmpValue with a non-null argument. The increment
        /// handlers read its Text, TextSuffix and Name. Passing null hides the buttons but leaves
        /// this field pointing at the previous label.
        /// </summary>
        private VoltageCurrent currentSelection;

        #region ctor
        /// <summary>
        /// InitializeComponent has to run first, because it creates the labels and buttons that the
        /// following lines assign to.
        /// </summary>
        public ScreenkVmAProperties()
        {
            InitializeComponent();

            // Any exception is swallowed, so a failing lookup skips the remaining statements and
            // leaves those controls with their designer resource values, while the control still
            // constructs.
            try
            {
                lblMaximum.Text = Translator.GetString("UI_LBL_MAX");
                lblMinimum.Text = Translator.GetString("UI_LBL_MIN");
                lblProfileCheck.Text = Translator.GetString("UI_LBL_KVMACONFLICT");

                // Only btnClose and panbuttonReset take the shared wide-button images for the
                // normal, pressed and not-selected states; the increment buttons keep the images
                // loaded from resources in InitializeComponent.
                this.btnClose.Image = VTouchCommon.ImageButtonWide;
                this.btnClose.ImagePressed = VTouchCommon.ImageButtonWidePressed;
                this.btnClose.ImageNotSelected = VTouchCommon.ImageButtonWideNotSelected;
                this.panbuttonReset.Image = VTouchCommon.ImageButtonWide;
                this.panbuttonReset.ImagePressed = VTouchCommon.ImageButtonWidePressed;
                this.panbuttonReset.ImageNotSelected = VTouchCommon.ImageButtonWideNotSelected;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Moves both increment buttons to the chosen label and shows them. Example: a label at
        /// (100, 200) with width 80 and 40-pixel-high buttons puts the up button at (120, 160) and
        /// the down button at (120, 243).
        /// </summary>
        private void SelectVoltageAmpValue(VoltageCurrent selecteditem)
        {
            // With null, the buttons are hidden and currentSelection keeps its old value.
            if (selecteditem == null)
            {
                this.btnIncrementDown.Visible = false;
                this.btnIncrementUp.Visible = false;
                return;
            }

            this.btnIncrementDown.Visible = false;
            this.btnIncrementUp.Visible = false;
            // Both buttons are indented by a quarter of the label width. The up button's bottom
            // edge meets the label's top edge, and the down button starts one button height plus 3
            // pixels below the label's top edge.
            this.btnIncrementUp.Location = 
            new System.Drawing.Point(selecteditem.Location.X + selecteditem.Width / 4, selecteditem.Location.Y - btnIncrementUp.Height);
            this.btnIncrementDown.Location =
            new System.Drawing.Point(selecteditem.Location.X + selecteditem.Width / 4, selecteditem.Location.Y + btnIncrementDown.Height + 3);
            this.btnIncrementDown.Visible = true;
            this.btnIncrementUp.Visible = true;
            // Recorded only after the buttons are placed, so the next up/down press acts on this
            // label.
            this.currentSelection = selecteditem;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Switches the toggle to Value1 and shows the plain limits. It only reads VoltageLimits
        /// and never changes them, so it refreshes the display only.
        /// </summary>
        public void SetToDefaultSelectionType()
        {
            this.psPANTMJ.ChangeSelection(PanSwitch.SelectionType.Value1);
            this.lblMax_kV.Text = ModuleConfiguration.VoltageLimits.Max_kV.ToString();
            this.lblMax_mA.Text = ModuleConfiguration.VoltageLimits.Max_mA.ToString();
            this.lblMin_kV.Text = ModuleConfiguration.VoltageLimits.Min_kV.ToString();
            this.lblMin_mA.Text = ModuleConfiguration.VoltageLimits.Min_mA.ToString();
        }

        #endregion

        #region Events

        /// <summary>
        /// Order matters here. The screen change is sent first, then the limits of both sets are
        /// sent whatever the switch position, then the panel is reset for its next opening and the
        /// closed notice goes out. After a reset the message reads
        /// "Max_kV=84^Max_mA=14^Min_kV=64^Min_mA=4^Max_kV_TMJ=84^Max_mA_TMJ=14^Min_kV_TMJ=54^Min_mA_TMJ=4".
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Screens.CurrentScreen = PanScreens.OptionsScreen;
            Screens.SendPanelChange();
            // commit these changes to the control module
            string cmd = "Max_kV=" + ModuleConfiguration.VoltageLimits.Max_kV;
            cmd += "^Max_mA=" + ModuleConfiguration.VoltageLimits.Max_mA;
            cmd += "^Min_kV=" + ModuleConfiguration.VoltageLimits.Min_kV;
            cmd += "^Min_mA=" + ModuleConfiguration.VoltageLimits.Min_mA;
            cmd += "^Max_kV_TMJ=" + ModuleConfiguration.VoltageLimits.Max_kV_TMJ;
            cmd += "^Max_mA_TMJ=" + ModuleConfiguration.VoltageLimits.Max_mA_TMJ;
            cmd += "^Min_kV_TMJ=" + ModuleConfiguration.VoltageLimits.Min_kV_TMJ;
            cmd += "^Min_mA_TMJ=" + ModuleConfiguration.VoltageLimits.Min_mA_TMJ;

            CMManager.ControlModule.SendMessage(cmd);
            // Runs after the limits have been sent, so it changes only what the panel shows next
            // time.
            this.SetToDefaultSelectionType();
            CMManager.ControlModule.SendMessage("ModuleAction=kVmAPropertiesClosed");
            // Hides the increment buttons; currentSelection still refers to the last label.
            this.SelectVoltageAmpValue(null);
            this.btnIncrementDown.Visible = false;
            this.btnIncrementUp.Visible = false;
        }

        /// <summary>
        /// Each of the four label handlers passes its own label, and that label becomes the target
        /// of the increment buttons.
        /// </summary>
        private void lblMax_kV_Click(object sender, EventArgs e)
        {
            SelectVoltageAmpValue(lblMax_kV);
        }

        private void lblMax_mA_Click(object sender, EventArgs e)
        {
            SelectVoltageAmpValue(lblMax_mA);
        }

        private void lblMin_kV_Click(object sender, EventArgs e)
        {
            SelectVoltageAmpValue(lblMin_kV);
        }

        private void lblMin_mA_Click(object sender, EventArgs e)
        {
            SelectVoltageAmpValue(lblMin_mA);
        }

        /// <summary>
        /// Convert.ToInt16 parses the label text, so text that is not a number or is outside the
        /// Int16 range throws here. A kV value steps by 2, an mA value steps by 1, and any other
        /// suffix leaves the value unchanged.
        /// </summary>
        private void btnIncrementUp_MouseDown(object sender, MouseEventArgs e)
        {
            int _value = Convert.ToInt16(currentSelection.Text);
            if (currentSelection.TextSuffix == "kV")
                _value = Convert.ToInt16(currentSelection.Text) + 2;
            else if (currentSelection.TextSuffix == "mA")
                _value = Convert.ToInt16(currentSelection.Text) + 1;

            // Dispatch depends on the designer Name strings, so renaming a label in the designer
            // stops its presses from having any effect.
            switch (currentSelection.Name)
            {
                case "lblMax_kV":
                    // A switch position other than Value1 or Value2 changes nothing.
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:                   
                            // Raising a maximum is capped at 84 kV in both sets. It cannot
                            // conflict with a profile, so any warning is cleared. Example: 82
                            // becomes 84 and is accepted, then the next press gives 86, which is
                            // rejected, and the label stays at 84.
                            if (_value <= 84)
                            {
                                ModuleConfiguration.VoltageLimits.Max_kV = _value;
                                lblMax_kV.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value <= 84)
                            {
                                ModuleConfiguration.VoltageLimits.Max_kV_TMJ = _value;
                                lblMax_kV.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                    }
                    break;

                case "lblMax_mA":
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:                            
                            // The cap for the maximum mA is 14 in both sets.
                            if (_value <= 14)
                            {
                                ModuleConfiguration.VoltageLimits.Max_mA = _value;
                                lblMax_mA.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value <= 14)
                            {
                                ModuleConfiguration.VoltageLimits.Max_mA_TMJ = _value;
                                lblMax_mA.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                    }
                    break;

                case "lblMin_kV":
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:
                            // Raising a minimum may reach but not pass the maximum of the same
                            // set. It must also stay at or below the smallest profile kV, and
                            // CheckMinKVUp shows or clears the warning to match. Example: min 64,
                            // max 84 and smallest profile 66 give 66, which is accepted, then 68,
                            // which is rejected and shows the warning. When the value is above the
                            // maximum, the check is never called and the warning keeps its state.
                            if (_value <= ModuleConfiguration.VoltageLimits.Max_kV)
                                if (this.CheckMinKVUp(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Min_kV = _value;
                                    lblMin_kV.Text = _value.ToString();
                                }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value <= ModuleConfiguration.VoltageLimits.Max_kV_TMJ)
                                if (this.CheckMinKVUp(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Min_kV_TMJ = _value;
                                    lblMin_kV.Text = _value.ToString();
                                }
                            break;
                    }
                    break;

                case "lblMin_mA":
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:
                            // Same rule for mA, checked against the set's maximum mA and the
                            // smallest profile mA.
                            if (_value <= ModuleConfiguration.VoltageLimits.Max_mA)
                                if (this.CheckMinMAUp(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Min_mA = _value;
                                    lblMin_mA.Text = _value.ToString();
                                }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value <= ModuleConfiguration.VoltageLimits.Max_mA_TMJ)
                                if (this.CheckMinMAUp(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Min_mA_TMJ = _value;
                                    lblMin_mA.Text = _value.ToString();
                                }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirror of the up handler. It subtracts 2 kV or 1 mA from the parsed label text, with the
        /// same parsing and Name-dispatch rules.
        /// </summary>
        private void btnIncrementDown_MouseDown(object sender, MouseEventArgs e)
        {
            int _value = Convert.ToInt16(currentSelection.Text);
            if (currentSelection.TextSuffix == "kV")
                _value = Convert.ToInt16(currentSelection.Text) - 2;
            else if (currentSelection.TextSuffix == "mA")
                _value = Convert.ToInt16(currentSelection.Text) - 1;

            switch (currentSelection.Name)
            {
                case "lblMax_kV":
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:
                            // Lowering a maximum must keep it at or above the same set's minimum.
                            // It must also stay at or above the largest profile kV, checked by
                            // CheckMaxKVDown, which sets the warning to match.
                            if (_value >= ModuleConfiguration.VoltageLimits.Min_kV)
                                if (this.CheckMaxKVDown(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Max_kV = _value;
                                    lblMax_kV.Text = _value.ToString();
                                }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value >= ModuleConfiguration.VoltageLimits.Min_kV_TMJ)
                                if (this.CheckMaxKVDown(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Max_kV_TMJ = _value;
                                    lblMax_kV.Text = _value.ToString();
                                }
                            break;
                    }
                    break;

                case "lblMax_mA":
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:
                            // Same rule for mA, using the set's minimum mA and the largest profile
                            // mA from CheckMaxMADown.
                            if (_value >= ModuleConfiguration.VoltageLimits.Min_mA)
                                if (this.CheckMaxMADown(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Max_mA = _value;
                                    lblMax_mA.Text = _value.ToString();
                                }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value >= ModuleConfiguration.VoltageLimits.Min_mA_TMJ)
                                if (this.CheckMaxMADown(_value))
                                {
                                    ModuleConfiguration.VoltageLimits.Max_mA_TMJ = _value;
                                    lblMax_mA.Text = _value.ToString();
                                }
                            break;
                    }
                    break;

                case "lblMin_kV":
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:
                            // Lowering a minimum must keep it strictly below the maximum. The
                            // floor is 64 kV on Value1 and 54 kV on Value2. It cannot conflict
                            // with a profile, so the warning is cleared. Example: Value2 at 56
                            // goes to 54 and is accepted, then 52 is rejected.
                            if (_value < ModuleConfiguration.VoltageLimits.Max_kV && _value >= 64)
                            {
                                ModuleConfiguration.VoltageLimits.Min_kV = _value;
                                lblMin_kV.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value < ModuleConfiguration.VoltageLimits.Max_kV_TMJ && _value >= 54)
                            {
                                ModuleConfiguration.VoltageLimits.Min_kV_TMJ = _value;
                                lblMin_kV.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                    }
                    break;

                case "lblMin_mA":
                    switch (psPANTMJ.CurrentSelection)
                    {
                        case PanSwitch.SelectionType.Value1:
                            // The floor for the minimum mA is 4 in both sets, and the value must
                            // stay strictly below the set's maximum mA.
                            if (_value < ModuleConfiguration.VoltageLimits.Max_mA && _value >= 4)
                            {
                                ModuleConfiguration.VoltageLimits.Min_mA = _value;
                                lblMin_mA.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                        case PanSwitch.SelectionType.Value2:
                            if (_value < ModuleConfiguration.VoltageLimits.Max_mA_TMJ && _value >= 4)
                            {
                                ModuleConfiguration.VoltageLimits.Min_mA_TMJ = _value;
                                lblMin_mA.Text = _value.ToString();
                                ShowProfilePropertiesWarning(false);
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the defaults for both sets, whichever set is shown, and uses the same bounds as
        /// the increment handlers. Nothing is sent to the control module until Close. The warning
        /// and the increment buttons keep their current state.
        /// </summary>
        private void panbuttonReset_MouseDown(object sender, MouseEventArgs e)
        {
            ModuleConfiguration.VoltageLimits.Max_kV = 84;
            ModuleConfiguration.VoltageLimits.Max_mA = 14;
            ModuleConfiguration.VoltageLimits.Min_kV = 64;
            ModuleConfiguration.VoltageLimits.Min_mA = 4;

            ModuleConfiguration.VoltageLimits.Max_kV_TMJ = 84;
            ModuleConfiguration.VoltageLimits.Max_mA_TMJ = 14;
            ModuleConfiguration.VoltageLimits.Min_kV_TMJ = 54;
            ModuleConfiguration.VoltageLimits.Min_mA_TMJ = 4;

            // The labels are refilled from the set that matches the switch position, so the
            // display agrees with the values just written.
            switch (psPANTMJ.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                        lblMax_kV.Text = ModuleConfiguration.VoltageLimits.Max_kV.ToString();
                        lblMax_mA.Text = ModuleConfiguration.VoltageLimits.Max_mA.ToString();
                        lblMin_kV.Text = ModuleConfiguration.VoltageLimits.Min_kV.ToString();
                        lblMin_mA.Text = ModuleConfiguration.VoltageLimits.Min_mA.ToString();
                    break;
                case PanSwitch.SelectionType.Value2:
                        lblMax_kV.Text = ModuleConfiguration.VoltageLimits.Max_kV_TMJ.ToString();
                        lblMax_mA.Text = ModuleConfiguration.VoltageLimits.Max_mA_TMJ.ToString();
                        lblMin_kV.Text = ModuleConfiguration.VoltageLimits.Min_kV_TMJ.ToString();
                        lblMin_mA.Text = ModuleConfiguration.VoltageLimits.Min_mA_TMJ.ToString();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The warning label and its icon are always shown or hidden together.
        /// </summary>
        private void ShowProfilePropertiesWarning(bool show)
        {
            if (show)
            {
                lblProfileCheck.Visible = true;
                pbWarning.Visible = true;
            }
            else
            {
                lblProfileCheck.Visible = false;
                pbWarning.Visible = false;
            }
        }

        /// <summary>
        /// Accepts a new maximum mA only if it is at least the largest mA of the four profiles in
        /// the current set. Example: profiles 8, 10, 6 and 7 give 10, so 10 is accepted and 9 is
        /// rejected and shows the warning. Any other switch position reaches the end, shows the
        /// warning and returns false.
        /// </summary>
        private bool CheckMaxMADown(int value)
        {
            int maxMA;
            int maxMATMJ;
            switch (psPANTMJ.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                    maxMA = Math.Max(ModuleConfiguration.ProfileProperties.Adult_mA, ModuleConfiguration.ProfileProperties.LargeAdult_mA);
                    maxMA = Math.Max(maxMA, Math.Max(ModuleConfiguration.ProfileProperties.Pedo_mA, ModuleConfiguration.ProfileProperties.SmallAdult_mA));

                    if (value >= maxMA)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
                case PanSwitch.SelectionType.Value2:
                    maxMATMJ = Math.Max(ModuleConfiguration.ProfileProperties.Adult_mA_TMJ, ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ);
                    maxMATMJ = Math.Max(maxMATMJ, Math.Max(ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ, ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ));

                    if (value >= maxMATMJ)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
            }
            
            ShowProfilePropertiesWarning(true);
            return false;
        }

        /// <summary>
        /// Same test for kV: a new maximum must be at least the largest of the four profile kV
        /// values in the current set. Otherwise the warning is shown and false is returned.
        /// </summary>
        private bool CheckMaxKVDown(int value)
        {
            int maxKV;
            int maxKVTMJ;
            switch (psPANTMJ.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                    maxKV = Math.Max(ModuleConfiguration.ProfileProperties.Adult_kV, ModuleConfiguration.ProfileProperties.LargeAdult_kV);
                    maxKV = Math.Max(maxKV, Math.Max(ModuleConfiguration.ProfileProperties.Pedo_kV, ModuleConfiguration.ProfileProperties.SmallAdult_kV));

                    if (value >= maxKV)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
                case PanSwitch.SelectionType.Value2:
                    maxKVTMJ = Math.Max(ModuleConfiguration.ProfileProperties.Adult_kV_TMJ, ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ);
                    maxKVTMJ = Math.Max(maxKVTMJ, Math.Max(ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ, ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ));

                    if (value >= maxKVTMJ)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
            }
            
            ShowProfilePropertiesWarning(true);
            return false;
        }

        /// <summary>
        /// Accepts a new minimum mA only if it is at most the smallest mA of the four profiles.
        /// Example: profiles 8, 10, 6 and 7 give 6, so 6 is accepted and 7 is rejected and shows
        /// the warning.
        /// </summary>
        private bool CheckMinMAUp(int value)
        {
            int minMA;
            int minMATMJ;
            switch (psPANTMJ.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                    minMA = Math.Min(ModuleConfiguration.ProfileProperties.Adult_mA, ModuleConfiguration.ProfileProperties.LargeAdult_mA);
                    minMA = Math.Min(minMA, Math.Min(ModuleConfiguration.ProfileProperties.Pedo_mA, ModuleConfiguration.ProfileProperties.SmallAdult_mA));
                    if (value <= minMA)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
                case PanSwitch.SelectionType.Value2:
                    minMATMJ = Math.Min(ModuleConfiguration.ProfileProperties.Adult_mA_TMJ, ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ);
                    minMATMJ = Math.Min(minMATMJ, Math.Min(ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ, ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ));
                    if (value <= minMATMJ)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
            }
            
            ShowProfilePropertiesWarning(true);
            return false;
        }

        /// <summary>
        /// Same test for kV: a new minimum must not exceed the smallest profile kV of the current
        /// set. A switch position other than Value1 or Value2 always fails.
        /// </summary>
        private bool CheckMinKVUp(int value)
        {
            int minKV;
            int minKVTMJ;
            switch (psPANTMJ.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                    minKV = Math.Min(ModuleConfiguration.ProfileProperties.Adult_kV, ModuleConfiguration.ProfileProperties.LargeAdult_kV);
                    minKV = Math.Min(minKV, Math.Min(ModuleConfiguration.ProfileProperties.Pedo_kV, ModuleConfiguration.ProfileProperties.SmallAdult_kV));
                    if (value <= minKV)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
                case PanSwitch.SelectionType.Value2:
                    minKVTMJ = Math.Min(ModuleConfiguration.ProfileProperties.Adult_kV_TMJ, ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ);
                    minKVTMJ = Math.Min(minKVTMJ, Math.Min(ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ, ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ));
                    if (value <= minKVTMJ)
                    {
                        ShowProfilePropertiesWarning(false);
                        return true;
                    }
                    break;
            }
            
            ShowProfilePropertiesWarning(true);
            return false;
        }

        #endregion
    }
}
