/*
 * Runs the service screen. Whichever component is chosen in panSelector1 decides which task panel,
 * title text and title picture are shown. SetSelection and the Select* methods share
 * previousPanel: each new panel first hides the last one through HidePanel, then records itself so
 * the next change can hide it. Most task buttons work the same way: they send a
 * "ServiceLoadProcedure=" text to the control module, then fire a ServiceMessageArgs event through
 * Service. The Log and Message Center buttons instead switch the current screen. The two network
 * checkbox handlers record their states in public fields for other code to read.
 */
using System;
using System.Windows.Forms;

using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    public partial class ScreenService : UserControl
    {
        #region Enums
        /// <summary>
        /// The values run from 11 to 16 and are set explicitly. Anything that stores or compares
        /// them as numbers depends on these exact numbers, so changing or reordering members would
        /// change what they mean.
        /// </summary>
        public enum TaskGroup
        {
            Shipping = 11,
            Network  = 12,
            Update   = 13,
            LifeTest = 14,
            Messaging = 15,
            PatientEntry = 16,
        }

        #endregion
        /// <summary>
        /// Copies chkExternalCM.Checked whenever its check-state handler runs, and starts false.
        /// </summary>
        public Boolean IsExternalControlModule = false;
        /// <summary>
        /// Copies chkAlternateAddr.Checked whenever its check-state handler runs, and starts false.
        /// </summary>
        public Boolean IsAlternateAddressConfigured = false;
        /// <summary>
        /// Both checkbox handlers set this to true on any change, even one that restores the old
        /// state. Nothing in this class sets it back to false.
        /// </summary>
        public Boolean AddressChanged = false;

        /// <summary>
        /// Holds the panel shown most recently, so that the next selection can hide it. It is null
        /// until the first selection. Each Select* method and each case of SetSelection except None
        /// and default replaces it.
        /// </summary>
        private Panel previousPanel;

        /// <summary>
        /// Setting this from outside changes which panel HidePanel will hide on the next selection.
        /// </summary>
        public Panel PreviousPanel
        {
            get { return previousPanel; }
            set { previousPanel = value; }
        }

        public ScreenService()
        {
            // Builds all panels, buttons and pictures from the designer code and resources, and
            // wires the click and SelectionChanged handlers.
            InitializeComponent();
        }

        /// <summary>
        /// Hides all fourteen component pictures first, then shows only the one passed in, so at
        /// most one title image (or the overhead-arm pair) is visible at a time. A new title
        /// picture must be added to this list, or it will stay visible after another component is
        /// chosen.
        /// </summary>
        private void SetTitleImage(PictureBox image)
        {
            this.pbOverheadArm.Visible = false;
            this.pbOverheadArm2.Visible = false;
            this.pbPatientTable.Visible = false;
            this.pbSensor.Visible = false;
            this.pbTouchPanel.Visible = false;
            this.pbTubeHead.Visible = false;
            this.pbNetwork.Visible = false;
            this.pbColumn.Visible = false;
            this.pbLifeTest.Visible = false;
            this.pbLasersCheck.Visible = false;
            this.pbUpdate.Visible = false;
            this.pbReturnToShipping.Visible = false;
            this.pbMessaging.Visible = false;
            this.pbPatientEntry.Visible = false;
            
            // A null argument leaves every title picture hidden; the None selection relies on this
            // to clear the title area.
            if ( image == null )
                return;

            image.Visible = true;

            // The overhead arm title uses two pictures, so the second one is shown together with
            // the first.
            if (image == pbOverheadArm)
                this.pbOverheadArm2.Visible = true;
        }

        /// <summary>
        /// Only the last recorded panel is hidden, not every panel. Panels shown by other means are
        /// not touched.
        /// </summary>
        private void HidePanel()
        {
            // Hide any previous panel
            if (this.previousPanel != null)
            {
                // previousPanel is not cleared. Calling this twice in a row just hides the same
                // panel again.
                this.previousPanel.Visible = false;
                // Sending the old panel to the back keeps it from covering the next panel, which
                // is brought to the front.
                this.previousPanel.SendToBack();
            }
        }

        private void SetSelection()
        {
            // Runs before the switch, so the old panel is gone even when the new selection shows
            // no panel (None or default).
            HidePanel(); 

            // Display the approriate panel
            //
            switch (this.panSelector1.SelectedComponent)
            {
                // Every case below follows one pattern: title picture, title text, border, panel
                // shown and brought to front, Tasks label, then PreviousPanel recorded. Some
                // titles differ from the enum names: RTC shows "Overhead Arm", Control_Panel shows
                // "Touch Panel", LifeTest shows "System Test" and Messaging shows "Information".
                case PanSelector.Component.RTC:

                    //
                    // Overhead Arm
                    //
                    SetTitleImage(this.pbOverheadArm);
                    this.lblComponentTitle.Text = "Overhead Arm";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlOverheadArm.Visible = true;
                    this.pnlOverheadArm.BringToFront();
                    this.lblTasks.Visible = true;
                    // Recording the panel here is what lets the next HidePanel call remove it. If
                    // this line were left out, the panel would stay visible behind the next one.
                    this.PreviousPanel = this.pnlOverheadArm;

                    break;

                case PanSelector.Component.TubeHead:

                    //
                    // Tube Head
                    //
                    SetTitleImage(this.pbTubeHead);
                    this.lblComponentTitle.Text = "Tube Head";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlTubeHead.Visible = true;
                    this.pnlTubeHead.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlTubeHead;

                    break;
              
          
                case PanSelector.Component.Pan_Sensor:

                    //
                    // Sensor
                    //
                    SetTitleImage(this.pbSensor);
                    this.lblComponentTitle.Text = "Pan Sensor";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlSensor.Visible = true;
                    this.pnlSensor.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlSensor;

                    break;

                case PanSelector.Component.Control_Panel:

                    //
                    // Touch Panel
                    //
                    SetTitleImage(this.pbTouchPanel);
                    this.lblComponentTitle.Text = "Touch Panel";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlTouchPanel.Visible = true;
                    this.pnlTouchPanel.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlTouchPanel;

                    break;

                case PanSelector.Component.PatientTable:

                    //
                    // Patient Table
                    //
                    SetTitleImage(this.pbPatientTable);
                    this.lblComponentTitle.Text = "Patient Table";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlPatientTable.Visible = true;
                    this.pnlPatientTable.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlPatientTable;
                    break;

                case PanSelector.Component.Column:
                    //
                    // Column
                    //
                    SetTitleImage(this.pbColumn);
                    this.lblComponentTitle.Text = "Column";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlColumn.Visible = true;
                    this.pnlColumn.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlColumn;
                    break;


                case PanSelector.Component.ReturnToShipping:

                    //
                    // Return to Shipping
                    //
                    SetTitleImage(this.pbReturnToShipping);
                    // ReturnToShipping shows the title "Shipping", the same text SelectShipping
                    // uses.
                    this.lblComponentTitle.Text = "Shipping";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlReturnToShipping.Visible = true;
                    this.pnlReturnToShipping.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlReturnToShipping;
                    break;

                case PanSelector.Component.Network:

                    //
                    // Network
                    //
                    SetTitleImage(this.pbNetwork);
                    this.lblComponentTitle.Text = "Network Settings";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlNetwork.Visible = true;
                    this.pnlNetwork.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlNetwork;
                    break;

                case PanSelector.Component.Update:

                    //
                    // Update
                    //
                    SetTitleImage(this.pbUpdate);
                    this.lblComponentTitle.Text = "Update";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlUpdate.Visible = true;
                    this.pnlUpdate.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlUpdate;
                    break;

                case PanSelector.Component.LifeTest:

                    //
                    // Life Test
                    //
                    SetTitleImage(this.pbLifeTest);
                    // The life test component is titled "System Test" on screen.
                    this.lblComponentTitle.Text = "System Test";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlLifeTest.Visible = true;
                    this.pnlLifeTest.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlLifeTest;
                    break;

                case PanSelector.Component.Messaging:

                    //
                    // Messaging
                    //
                    SetTitleImage(this.pbMessaging);
                    // The messaging component is titled "Information", matching SelectMessaging.
                    this.lblComponentTitle.Text = "Information";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlMessaging.Visible = true;
                    this.pnlMessaging.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlMessaging;
                    break;

                case PanSelector.Component.PatientEntry:

                    //
                    // Patient Entry
                    //
                    SetTitleImage(this.pbPatientEntry);
                    this.lblComponentTitle.Text = "Patient Entry";
                    this.lblComponentTitle.Visible = true;
                    this.pbTitleBorder.Visible = true;
                    this.pnlPatientEntry.Visible = true;
                    this.pnlPatientEntry.BringToFront();
                    this.lblTasks.Visible = true;
                    this.PreviousPanel = this.pnlPatientEntry;

                    break;

                // Clears the title picture, title label, border and Tasks label. No panel is
                // shown, and PreviousPanel still points at the panel just hidden.
                case PanSelector.Component.None:

                    //
                    // None
                    //
                    SetTitleImage(null);
                    this.lblComponentTitle.Visible = false;
                    this.pbTitleBorder.Visible = false;
                    this.lblTasks.Visible = false;

                    break;

                // Any other component only has its panel hidden by HidePanel; the title text,
                // picture and border keep their earlier state. For example, after Network, such a
                // selection leaves "Network Settings" and its picture on screen with no panel
                // beneath them.
                default:
                    break;
            }
        
        }

        /// <summary>
        /// Handles the selector's own change event. It reports the choice to the control module
        /// before the screen is updated.
        /// </summary>
        private void panSelector1_SelectionChanged(object sender, EventArgs e)
        {
            
           // Concatenating the enum adds its member name, for example
           // "ServiceSelectComponent=TubeHead".
           CMManager.ControlModule.SendMessage("ServiceSelectComponent=" + this.panSelector1.SelectedComponent);  
            SetSelection();
        }

        /// <summary>
        /// Lets other code pick a component. It passes false as the last argument and then updates
        /// the panels itself. It sends no ServiceSelectComponent message from here.
        /// </summary>
        public void SelectComponent(PanSelector.Component component)
        {

            panSelector1.SelectComponent(component, this, null, false);
            SetSelection();
        }

        /// <summary>
        /// Shows the shipping panel without a component selected. The selector is cleared to None
        /// first, and then the same controls as the ReturnToShipping case are set here directly
        /// rather than through SetSelection.
        /// </summary>
        public void SelectShipping()
        {
            panSelector1.SelectComponent( PanSelector.Component.None, this, null, false);

            // The previous panel must be hidden before the shipping panel is recorded; otherwise
            // the old reference would be lost and that panel could stay visible.
            HidePanel();
            this.pnlReturnToShipping.Visible = true;
            this.pnlReturnToShipping.BringToFront();
            this.PreviousPanel = this.pnlReturnToShipping;
            this.lblTasks.Visible = true;
            this.lblComponentTitle.Visible = true;
            this.lblComponentTitle.Text = "Shipping";
            this.pbTitleBorder.Visible = true;
            SetTitleImage(this.pbReturnToShipping);
        }

        /// <summary>
        /// Same sequence as SelectShipping, but for the network panel and its "Network Settings"
        /// title.
        /// </summary>
        public void SelectNetwork()
        {
            panSelector1.SelectComponent( PanSelector.Component.None, this, null, false);

            HidePanel();
            this.pnlNetwork.Visible = true;
            this.pnlNetwork.BringToFront();
            this.PreviousPanel = this.pnlNetwork;
            this.lblTasks.Visible = true;
            this.lblComponentTitle.Visible = true;
            this.lblComponentTitle.Text = "Network Settings";
            this.pbTitleBorder.Visible = true;
            SetTitleImage(this.pbNetwork);

        }

        /// <summary>
        /// Same sequence as SelectShipping, but for the messaging panel and its "Information"
        /// title.
        /// </summary>
        public void SelectMessaging()
        {
            panSelector1.SelectComponent( PanSelector.Component.None, this, null, false);

            HidePanel();
            this.pnlMessaging.Visible = true;
            this.pnlMessaging.BringToFront();
            this.PreviousPanel = this.pnlMessaging;
            this.lblTasks.Visible = true;
            this.lblComponentTitle.Visible = true;
            this.lblComponentTitle.Text = "Information";
            this.pbTitleBorder.Visible = true;
            SetTitleImage(this.pbMessaging);
        }

        /// <summary>
        /// Clears the selection first, passing true as the last argument, then signals the state
        /// machine to turn the software off.
        /// </summary>
        private void panbuttonExit_Click(object sender, EventArgs e)
        {
            // Passes true, unlike SelectComponent and the Select* methods, which pass false.
            panSelector1.SelectComponent(PanSelector.Component.None, this, null, true);

            CMManager.ControlModule.OnSignalToStm(StmUserAction.TurnSoftwareOff);
        }

        /// <summary>
        /// Demo mode sets Selected to false on the collimator calibration, sensor calibration and
        /// sensor alignment buttons. Leaving demo mode sets it back to true, the value the designer
        /// gives them.
        /// </summary>
        public void SetDemoMode( bool demo )
        {
            if ( demo == true )
            {
                this.panbuttonCalibrateCollimator.Selected = false;
                this.panbuttonCalibrateSensor.Selected = false;
                this.panbuttonAlignSensor.Selected = false;
            }
            else
            {
                this.panbuttonCalibrateCollimator.Selected = true;
                this.panbuttonCalibrateSensor.Selected = true;
                this.panbuttonAlignSensor.Selected = true;
            }
        }

        /// <summary>
        /// The engineering life test button is shown only in development mode; the ordinary life
        /// test button is not affected.
        /// </summary>
        public void SetDevelopmentMode(bool development)
        {
            if (development)
            {
                panbuttonEngineeringLifeTest.Visible = true;
            }
            else
            {
                panbuttonEngineeringLifeTest.Visible = false;
            }
        }

        /// <summary>
        /// This and the following component buttons select a component in panSelector1, passing
        /// true as the last argument. They do not call SetSelection themselves.
        /// </summary>
        private void panbuttonShipping_Click(object sender, EventArgs e)
        {
            // The shipping button selects ReturnToShipping, which the switch titles "Shipping".
            panSelector1.SelectComponent(PanSelector.Component.ReturnToShipping, this, null, true);
        }

        private void panbuttonLaserCheck_Click(object sender, EventArgs e)
        {
        }

        private void panbuttonNetwork_Click(object sender, EventArgs e)
        {
            panSelector1.SelectComponent(PanSelector.Component.Network, this, null, true);
        }

        private void panbuttonUpdate_Click(object sender, EventArgs e)
        {
            panSelector1.SelectComponent(PanSelector.Component.Update, this, null, true);
        }

        private void panbuttonLifeTest_Click(object sender, EventArgs e)
        {
            panSelector1.SelectComponent(PanSelector.Component.LifeTest, this, null, true);
        }

        private void panbuttonPatientEntry_Click(object sender, EventArgs e)
        {
            panSelector1.SelectComponent(PanSelector.Component.PatientEntry, this, null, true);
        }

        private void panbuttonMessaging_Click(object sender, EventArgs e)
        {
            panSelector1.SelectComponent(PanSelector.Component.Messaging, this, null, true);
        }

        /// <summary>
        /// Each procedure button follows two steps in this order. First it sends the procedure name
        /// as text, here "ServiceLoadProcedure=PatientTablePeripherals". Then it fires a
        /// LoadProcedure service message carrying the same procedure, with the clicked button as
        /// sender.
        /// </summary>
        private void panbuttonPushButtonPanelTest_Click(object sender, EventArgs e)
        {
            
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.PatientTablePeripherals);

            // The Procedure must match the enum sent in the text above, or the control module and
            // the listeners would get different procedures.
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.PatientTablePeripherals;


            Service.FireServiceMessage(sender, args);
        }   
    
        private void panbuttonWandMotorCheck_Click(object sender, EventArgs e)
        {
            // Sends "ServiceLoadProcedure=Wands" and then fires the matching Wands LoadProcedure
            // message.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.Wands);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.Wands;

            Service.FireServiceMessage(sender, args);

        }

        /// <summary>
        /// Wired to the touch panel's test button. It loads the TestTouch procedure.
        /// </summary>
        private void btnTouchTest_Click(object sender, EventArgs e)
        {
           // Inform of request
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.TestTouch);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.TestTouch;

            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonColumnMotorCheck_Click(object sender, EventArgs e)
        {
            // The column motor check loads the Column procedure by both routes.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.Column);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.Column;

            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonNetworkInformation_Click(object sender, EventArgs e)
        {
            // The network information button loads the Network procedure. It does not change the
            // checkbox fields or AddressChanged.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.Network);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.Network;

            Service.FireServiceMessage(sender, args);
            
        }

        /// <summary>
        /// Loads SensorCalibration; SetDemoMode changes this button's Selected state.
        /// </summary>
        private void panbuttonCalibrateSensor_Click(object sender, EventArgs e)
        {
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.SensorCalibration);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.SensorCalibration;

            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonAlignSensor_Click(object sender, EventArgs e)
        {
            // Loads SensorAlignment; SetDemoMode also changes this button.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.SensorAlignment);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.SensorAlignment;

            Service.FireServiceMessage(sender, args);
           
        }

        private void panbuttonCollimator_Click(object sender, EventArgs e)
        {
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.Collimator);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.Collimator;

            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonCalibrateCollimator_Click(object sender, EventArgs e)
        {
            // Loads CollimatorCalibration, which is separate from the plain Collimator procedure
            // above; demo mode also changes this button.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.CollimatorCalibration);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.CollimatorCalibration;

            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonOverheadArm_Click(object sender, EventArgs e)
        {
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.OverheadArm);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.OverheadArm;

            Service.FireServiceMessage(sender, args);
        }

        /// <summary>
        /// Wired to the button inside the shipping panel. It loads the ReturnToShipping procedure,
        /// while the top-row shipping button only selects the panel.
        /// </summary>
        private void panbuttonReturnToShipping_Click(object sender, EventArgs e)
        {
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.ReturnToShipping);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.ReturnToShipping;

            Service.FireServiceMessage(sender, args);
        }

        /// <summary>
        /// Any check-state change marks the address as changed. For example, checking then
        /// unchecking leaves IsExternalControlModule false but AddressChanged true.
        /// </summary>
        private void chkExternalCM_CheckStateChanged(object sender, EventArgs e)
        {
            this.IsExternalControlModule = this.chkExternalCM.Checked;
            this.AddressChanged = true;
        }

        /// <summary>
        /// Works like the external control module handler: it copies the check state and sets
        /// AddressChanged.
        /// </summary>
        private void chkAlternateAddr_CheckStateChanged(object sender, EventArgs e)
        {
            this.IsAlternateAddressConfigured = this.chkAlternateAddr.Checked;
            this.AddressChanged = true;
        }

        private void panbuttonExposureKey_Click(object sender, EventArgs e)
        {
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.ExposureKey);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.ExposureKey;

            Service.FireServiceMessage(sender, args);
        }

        /// <summary>
        /// Sends the fixed text "ShowSystemCenter=Service" rather than a procedure name. The args
        /// carry only the ShowSystemCenter command, with no Procedure set.
        /// </summary>
        private void panbuttonSystemCenter_Click(object sender, EventArgs e)
        {
            CMManager.ControlModule.SendMessage("ShowSystemCenter=Service");

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.ShowSystemCenter;

            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonLog_Click(object sender, EventArgs e)
        {
            // No control module message here. The current screen is set first so that
            // SendPanelChange reports the log screen.
            Screens.CurrentScreen = PanScreens.LogScreen;
            Screens.SendPanelChange();
        }

        private void panbuttonMessageCenter_Click(object sender, EventArgs e)
        {
            // Same two steps as the log button, with the message center as the target screen.
            Screens.CurrentScreen = PanScreens.MessageCenter;
            Screens.SendPanelChange();
        }

        private void panbuttonLifeTestAction_Click(object sender, EventArgs e)
        {
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.LifeTest);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.LifeTest;


            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonEngineeringLifeTest_Click(object sender, EventArgs e)
        {
            // Wired to the engineering life test button, which SetDevelopmentMode shows only in
            // development mode.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.EngineeringTest);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.EngineeringTest;


            Service.FireServiceMessage(sender, args);
        }

        private void tskPatientEntry_Click(object sender, EventArgs e)
        {
            // Wired to the task button inside the patient entry panel, not the top-row patient
            // entry button, which only selects the component.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.PatientEntry);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.PatientEntry;


            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonXRayCalibration_Click(object sender, EventArgs e)
        {
            // The button named XRayCalibration loads the XRayPreheatCalibration procedure.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.XRayPreheatCalibration);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.XRayPreheatCalibration;

            Service.FireServiceMessage(sender, args);
        }

        private void panbuttonkVAdjustment_Click(object sender, EventArgs e)
        {
            // Loads XRaykVAdjustment by both routes, like the other tube head buttons.
            CMManager.ControlModule.SendMessage("ServiceLoadProcedure=" + ServiceProcedure.XRaykVAdjustment);

            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.LoadProcedure;
            args.Procedure = ServiceProcedure.XRaykVAdjustment;

            Service.FireServiceMessage(sender, args);
        }
           }
}
