/*
 * Runs a monitor window for a panoramic device object. It shows the device's state, versions,
 * errors, calibration flags and images, and sends the user's choices back as property writes or as
 * signals to the control-module manager. A static threading timer, created when the form is
 * activated, calls OnStateTimeout every two seconds. That callback reads device values on the
 * timer thread and passes one batch of control updates to the UI thread with BeginInvoke. Debug
 * events from the control-module and real-time channels reach the UI the same way. Image and
 * profile buttons take turns covering the status panel with a picture box or an XY plot, and
 * closing the form detaches the handler, disposes the timer and sets the device's TestToolClose
 * flag.
 */
namespace SolriDor.ProductPAN
{
    using SolriDor;
    using SolriDor.Common;
    using SolriDor.Filters;
    using SolriDor.Panoramic;
    using SolriDor.Panoramic.ControlModuleManager;
    using SolriDor.Panoramic.Rtc;
    using SolriDor.Panoramic.Stm;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using System.Windows.Media.Imaging;

    public class ImgPanel : Form
    {
        private IContainer components = null;
        private string axis = "X";
        /// <summary>
        /// Public copy of the filter XML name. OnXMLTextChanged keeps it equal to tbXmlName's text,
        /// including the default text the constructor assigns.
        /// </summary>
        public string XMLName = "";
        /// <summary>
        /// Starts true in the constructor. OnFormClosing waits on FilterTestToolThread only while
        /// this flag is false and the thread exists, and sets it back to true before it waits.
        /// </summary>
        public bool FilterToolClose;
        /// <summary>
        /// Worker thread that OnFormClosing joins for up to 2000 ms while closing. Nothing in the
        /// shown code starts it.
        /// </summary>
        private Thread FilterTestToolThread;
        private Label label1;
        private Label label10;
        private Label label11;
        private Label label12;
        private Label label13;
        private Label label14;
        private Label label15;
        private Label label16;
        private Label label17;
        private Label label18;
        private Label label19;
        private Button cbSubProcedure3;
        private Label label2;
        private Label label20;
        private Label label21;
        private Label label22;
        private Label label23;
        private Label label24;
        private Label label25;
        private Label label26;
        private Label label27;
        private Label label3;
        private Label label30;
        private Label label31;
        private Label label32;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Panel panel4;
        private Panel pAECPanel;
        private PictureBox pAECPlot;
        private Panel pImageContainer;
        private Panel pImagepanel;
        private Panel pImageViewControls;
        private GroupBox gbCollimSubproc;
        private GroupBox gbProc;
        private Panel StateMachinePanel;
        private PictureBox ImageDisplay;
        private Button pbAECProfile;
        private Button pbApplyFilters;
        private Button pbCalibrateAngle;
        private Button pbCollimatorBypass;
        private Button pbConnection;
        private Button pbDrawAECSensorJitter;
        private Button pbEndSubProcedure;
        private Button pbExitProcedure;
        private Button pbExpnd;
        private Button pbFinal;
        private Button pbHeartbit;
        private Button pbImageProfile;
        /// <summary>
        /// True when the wide layout with the right-hand cbShowImg panel is shown. pbExpnd_Click
        /// flips it and then sets that panel's visibility to match.
        /// </summary>
        private bool PanelExpansion;
        private Button pbPCJitter;
        private Button pbPreview;
        private Button pbPrefiltered;
        private Button pbRaw;
        private Button pbSaveRaw;
        private Button pbSend;
        private Button pbSetCollimator;
        private Button pbStartProcedure;
        private Button pbSubProcedure;
        private Button pbSubProcedure1;
        private Button pbSubProcedure2;
        private Button pbTMJ1;
        private Button pbVerifyCalibration;
        private Button pbZoom;
        /// <summary>
        /// Static, so every instance of the form shares one timer. OnTestToolActivated creates it
        /// only while it is null. Dispose, OnFormClosing and the close path in OnStateTimeout each
        /// dispose it and set it back to null, so a later activation can create a fresh one.
        /// </summary>
        private static System.Threading.Timer statusTimer;
        private Panel cbShowImg;
        private TextBox tbCalWidth;
        private CheckBox cbCorrType;
        private CheckBox cbGain;
        private CheckBox cbPrefilters;
        private CheckBox cbShowImage;
        private ComboBox cbProcedure;
        private ComboBox cbErrorCode;
        private ComboBox cbSensorBypass;
        private TextBox tbD0;
        private TextBox tbD1;
        private TextBox tbD10;
        private TextBox tbD11;
        private TextBox tbD12;
        private TextBox tbD13;
        private TextBox tbD14;
        private TextBox tbD15;
        private TextBox tbD2;
        private TextBox tbD3;
        private TextBox tbD4;
        private TextBox tbD5;
        private TextBox tbD6;
        private TextBox tbD7;
        private TextBox tbD8;
        private TextBox tbD9;
        /// <summary>
        /// The 16 boxes tbD0 to tbD15 in index order, filled by the constructor.
        /// UpdateProtocolMonitor writes incoming byte i into entry i.
        /// </summary>
        private TextBox[] ScreenDataIn;
        /// <summary>
        /// The 8 boxes tbP0 to tbP7. UpdateProtocolMonitor writes outgoing byte i into entry i.
        /// </summary>
        private TextBox[] ScreenDataOut;
        private TextBox tbData1;
        private TextBox tbData2;
        private TextBox tbData3;
        private TextBox tbData4;
        private Button tbDataSet;
        private TextBox tbFilterSeq;
        private TextBox tbP0;
        private TextBox tbP1;
        private TextBox tbP2;
        private TextBox tbP3;
        private TextBox tbP4;
        private TextBox tbP5;
        private TextBox tbP6;
        private TextBox tbP7;
        private TextBox tbParam1;
        private TextBox tbParam2;
        private TextBox tbParam3;
        private TextBox tbParam4;
        private TextBox tbPCJitter;
        private TextBox tbSeq;
        private TextBox tbSJitter;
        private TextBox tbXmlName;
        private TextBox tbUserAction;
        private TextBox tbSensorSt;
        private TextBox tbRTCState;
        private TextBox tbDriverState;
        private TextBox tbCMtate;
        private TextBox tbRTCVerson;
        private TextBox tbRTCError;
        private TextBox tbRTCSuberror;
        private TextBox tbSensorError;
        private TextBox tbSensorSerialNumber;
        private TextBox tbSensorVersion;
        private TextBox tbCMVersion;
        private TextBox tbCMError;
        private TextBox tbDriverVersion;
        private TextBox tbDriverError;
        private TextBox tbSensorType;
        private RadioButton C_Segment;
        private RadioButton L_Segment;
        private RadioButton LM_Segment;
        private RadioButton R_Segment;
        private RadioButton RM_Segment;
        private RadioButton rbCalBypass;
        private RadioButton rbRemoteBypass;
        /// <summary>
        /// Acquisition voltage and current, read once in the constructor from the last system state
        /// the STM manager reported.
        /// </summary>
        private int voltage;
        private int current;
        private StmStateManager stmstate;
        private CommRealTimeManager rtcstate;
        private CMManager cmmanager;
        /// <summary>
        /// Copy of the image most recently passed to DisplayImage. Zoom, Apply Filters and the
        /// picture-box double-click save all work from this copy rather than from the device's
        /// stored images.
        /// </summary>
        public SolriDor.Filters.PFImage LastViewedImage;
        private ProductPANDevice pandevice;
        /// <summary>
        /// Flipped on every real-time debug event that arrives after the form is shown, so only
        /// every other event updates the screen.
        /// </summary>
        private bool SkipStatus;
        /// <summary>
        /// Holds the device's IsPanConnected value from the moment remote bypass was switched on,
        /// so switching it off can restore that value.
        /// </summary>
        private bool RemoteBypass;
        /// <summary>
        /// While this is true, DisplayImage sends each newly displayed image to ZoomDlg, and
        /// pbZoom_Click will not open a second zoom window.
        /// </summary>
        public bool ZoomWindowOpened;
        private Zoom ZoomDlg;
        private Button pbKvPlot;
        private Button pbMaPlot;
        private Button pbKvMaSave;
        private Label lbImgOffset;
        /// <summary>
        /// Form size with the right-hand panel shown. The constructor captures it before the Load
        /// handler collapses the form, and pbExpnd_Click restores it when the form is expanded
        /// again.
        /// </summary>
        private System.Drawing.Size OrgToolSize;
        /// <summary>
        /// Stays false until the Shown event. Until then rtcstate_DebugRtcEvent drops events, so
        /// nothing is passed to BeginInvoke before the form is on screen.
        /// </summary>
        private bool AllowEvents;
        private Label lbCenterX;
        private Label lbCenterY;
        private Label lbAngle;
        private Button pbReset;
        private Button pbClearRaw;
        private Button pbClear;
        private Button pbCalibration;
        private Label label66;

        /// <summary>
        /// Builds the controls and replaces the designer's plot panel with an XYPlot. When a device
        /// is given, it also links the device's three state managers and loads the current gain,
        /// collimator width, service level and correction type into the controls.
        /// </summary>
        public ImgPanel(ProductPANDevice parent)
        {
            this.InitializeComponent();
            // Selecting index 0 raises SelectedIndexChanged, but pandevice is still null at this
            // point. Both handlers test for null and so leave the device untouched. The first
            // sensor-bypass entry is "Live Sensor".
            this.cbSensorBypass.SelectedIndex = 0;
            this.cbErrorCode.SelectedIndex = 0;
            this.rbCalBypass.Checked = false;
            this.rbRemoteBypass.Checked = false;
            // Starts expanded so OrgToolSize records the full width. OnTestToolLoad then calls
            // pbExpnd_Click once, so the form first appears collapsed.
            this.PanelExpansion = true;
            this.cbShowImg.Visible = this.PanelExpansion;
            // Clears the shared static reference so that OnTestToolActivated creates a timer bound
            // to this form's OnStateTimeout.
            statusTimer = null;
            // Replaces the designer's plain Panel with an XYPlot and wires the double-click
            // handler to it again. Every plot handler casts pAECPanel to XYPlot, and that cast
            // works only because of this assignment.
            this.pAECPanel = new XYPlot(System.Drawing.Color.Blue, System.Drawing.Color.Black);
            this.pAECPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnSavePlot);
            // Parented to the form itself rather than panel1, so the plot handlers can move it
            // over the status panel's location and size.
            this.pAECPanel.Parent = this;
            this.pAECPanel.BackColor = this.StateMachinePanel.BackColor;
            this.pAECPanel.Visible = false;
            this.pbKvPlot.Enabled = false;
            this.pbMaPlot.Enabled = false;
            this.pImagepanel.Visible = false;
            // The image view takes the status panel's size, so showing an image covers exactly the
            // area the status panel occupied. DisplayImage centres wide images with this size.
            this.pImagepanel.Size = this.StateMachinePanel.Size;
            this.ImageDisplay.Visible = false;
            // Default XML name and filter sequence for Apply Filters. Setting this text fires
            // OnXMLTextChanged, so XMLName takes the same value.
            this.tbXmlName.Text = "Vantage Pan";
            this.tbSeq.Text = "InstClahe";
            // With a null parent the device and manager fields stay null. Handlers that test
            // pandevice then do nothing, and OnStateTimeout skips its update.
            if (parent != null)
            {
                this.pandevice = parent;
                this.stmstate = this.pandevice.GetStmState();
                this.cmmanager = this.pandevice.GetCMState();
                this.rtcstate = this.pandevice.GetRtcState();
                // A DigitalGain of 10 checks the "1x Gain" box, and any other value leaves it
                // unchecked. Checking raises cbGain_CheckedChanged, which writes 10 back, the same
                // value. Unchecked is already the starting state, so no event fires and a gain of
                // 20 stays as it is.
                if (this.pandevice.DigitalGain != 10)
                {
                    this.cbGain.CheckState = CheckState.Unchecked;
                }
                else
                {
                    this.cbGain.CheckState = CheckState.Checked;
                }
                this.voltage = this.stmstate.LastSystemState.AcquisitionParameters.CurrentAcquisitionVoltage;
                this.current = this.stmstate.LastSystemState.AcquisitionParameters.CurrentAcquisitionCurrent;
                // Detached again in OnFormClosing and in the close path of OnStateTimeout.
                this.cmmanager.DebugStmEvent += new EventHandler<StmToControlModuleEventArgs>(this.cmmanager_DebugStmEvent);
                this.tbCalWidth.Text = this.pandevice.CollimatorWidth.ToString();
                // pbSaveRaw's colour shows the global service level. The button's click handler
                // switches that level between "FullDev" and "Development".
                if (PanoramicConfiguration.PanServerProperties.ServiceLevel == "FullDev")
                {
                    this.pbSaveRaw.BackColor = System.Drawing.Color.LightGreen;
                }
                else
                {
                    this.pbSaveRaw.BackColor = System.Drawing.Color.Bisque;
                }
                // Setting the check state raises cbCorrChanged_CheckedChanged now that pandevice
                // is assigned, and the handler writes the same correction type straight back to
                // the device.
                this.SetCorrectionType(this.pandevice.ImageCorrectionType);
            }
            // Taken after InitializeComponent and before the Load handler runs, so this is the
            // expanded size.
            this.OrgToolSize = this.Size;
            this.cbShowImage.CheckState = CheckState.Unchecked;
            this.FilterToolClose = true;
            // Sizes match the monitor boxes, 16 for incoming and 8 for outgoing bytes.
            // UpdateProtocolMonitor indexes these arrays directly with byte positions.
            this.ScreenDataIn = new TextBox[0x10];
            this.ScreenDataOut = new TextBox[8];
            this.ScreenDataIn[0] = this.tbD0;
            this.ScreenDataIn[1] = this.tbD1;
            this.ScreenDataIn[2] = this.tbD2;
            this.ScreenDataIn[3] = this.tbD3;
            this.ScreenDataIn[4] = this.tbD4;
            this.ScreenDataIn[5] = this.tbD5;
            this.ScreenDataIn[6] = this.tbD6;
            this.ScreenDataIn[7] = this.tbD7;
            this.ScreenDataIn[8] = this.tbD8;
            this.ScreenDataIn[9] = this.tbD9;
            this.ScreenDataIn[10] = this.tbD10;
            this.ScreenDataIn[11] = this.tbD11;
            this.ScreenDataIn[12] = this.tbD12;
            this.ScreenDataIn[13] = this.tbD13;
            this.ScreenDataIn[14] = this.tbD14;
            this.ScreenDataIn[15] = this.tbD15;
            this.ScreenDataOut[0] = this.tbP0;
            this.ScreenDataOut[1] = this.tbP1;
            this.ScreenDataOut[2] = this.tbP2;
            this.ScreenDataOut[3] = this.tbP3;
            this.ScreenDataOut[4] = this.tbP4;
            this.ScreenDataOut[5] = this.tbP5;
            this.ScreenDataOut[6] = this.tbP6;
            this.ScreenDataOut[7] = this.tbP7;
            // The parameter boxes stay disabled until Start Procedure enables them, and Exit
            // Procedure disables them again.
            this.tbParam1.Enabled = false;
            this.tbParam2.Enabled = false;
        }

        /// <summary>
        /// Disposes the shared static timer along with the form's components, so no timer callback
        /// reaches a disposed form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (statusTimer != null)
            {
                statusTimer.Dispose();
                statusTimer = null;
            }
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. StateMachinePanel holds the state, error and version grid. panel2 holds
        /// the bypass, correction, gain, segment and drop-target controls. cbShowImg holds the byte
        /// monitor, the collimator and procedure groups and the centre labels. panel1 holds the AEC
        /// buttons, pImageViewControls the image buttons, pImagepanel the picture box, and panel4
        /// the filter engine. The bypass and segment radio buttons have AutoCheck turned off, so
        /// only code changes their state. cbCorrType is three-state.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImgPanel));
            this.StateMachinePanel = new Panel();
            this.pbConnection = new Button();
            this.tbSensorType = new TextBox();
            this.label23 = new Label();
            this.tbFilterSeq = new TextBox();
            this.label22 = new Label();
            this.pbExpnd = new Button();
            this.pbClear = new Button();
            this.pbHeartbit = new Button();
            this.tbCMVersion = new TextBox();
            this.tbCMError = new TextBox();
            this.tbDriverVersion = new TextBox();
            this.tbDriverError = new TextBox();
            this.pbCalibration = new Button();
            this.tbSensorVersion = new TextBox();
            this.tbSensorError = new TextBox();
            this.label10 = new Label();
            this.tbSensorSerialNumber = new TextBox();
            this.label5 = new Label();
            this.tbRTCSuberror = new TextBox();
            this.label4 = new Label();
            this.label3 = new Label();
            this.label2 = new Label();
            this.tbRTCError = new TextBox();
            this.tbRTCVerson = new TextBox();
            this.tbUserAction = new TextBox();
            this.label9 = new Label();
            this.tbSensorSt = new TextBox();
            this.label8 = new Label();
            this.tbRTCState = new TextBox();
            this.label7 = new Label();
            this.tbDriverState = new TextBox();
            this.label66 = new Label();
            this.tbCMtate = new TextBox();
            this.label6 = new Label();
            this.rbCalBypass = new RadioButton();
            this.ImageDisplay = new PictureBox();
            this.panel2 = new Panel();
            this.lbImgOffset = new Label();
            this.RM_Segment = new RadioButton();
            this.R_Segment = new RadioButton();
            this.C_Segment = new RadioButton();
            this.L_Segment = new RadioButton();
            this.LM_Segment = new RadioButton();
            this.rbRemoteBypass = new RadioButton();
            this.cbGain = new CheckBox();
            this.cbCorrType = new CheckBox();
            this.cbErrorCode = new ComboBox();
            this.label15 = new Label();
            this.cbSensorBypass = new ComboBox();
            this.label14 = new Label();
            this.cbPrefilters = new CheckBox();
            this.pImageContainer = new Panel();
            this.label12 = new Label();
            this.cbShowImg = new Panel();
            this.label18 = new Label();
            this.gbCollimSubproc = new GroupBox();
            this.pbSetCollimator = new Button();
            this.pbCalibrateAngle = new Button();
            this.pbVerifyCalibration = new Button();
            this.pbCollimatorBypass = new Button();
            this.tbCalWidth = new TextBox();
            this.gbProc = new GroupBox();
            this.label25 = new Label();
            this.tbDataSet = new Button();
            this.tbParam1 = new TextBox();
            this.cbSubProcedure3 = new Button();
            this.tbParam2 = new TextBox();
            this.pbSubProcedure2 = new Button();
            this.tbData1 = new TextBox();
            this.pbSubProcedure1 = new Button();
            this.label21 = new Label();
            this.pbEndSubProcedure = new Button();
            this.tbParam3 = new TextBox();
            this.pbSubProcedure = new Button();
            this.label24 = new Label();
            this.tbParam4 = new TextBox();
            this.cbProcedure = new ComboBox();
            this.tbData2 = new TextBox();
            this.pbStartProcedure = new Button();
            this.label27 = new Label();
            this.pbExitProcedure = new Button();
            this.label16 = new Label();
            this.tbData4 = new TextBox();
            this.label19 = new Label();
            this.label17 = new Label();
            this.tbData3 = new TextBox();
            this.label20 = new Label();
            this.lbCenterY = new Label();
            this.lbAngle = new Label();
            this.lbCenterX = new Label();
            this.panel3 = new Panel();
            this.tbD15 = new TextBox();
            this.label11 = new Label();
            this.tbP7 = new TextBox();
            this.tbP2 = new TextBox();
            this.pbSend = new Button();
            this.tbP6 = new TextBox();
            this.tbP5 = new TextBox();
            this.tbP4 = new TextBox();
            this.pbReset = new Button();
            this.tbP0 = new TextBox();
            this.tbP3 = new TextBox();
            this.tbP1 = new TextBox();
            this.tbD14 = new TextBox();
            this.tbD13 = new TextBox();
            this.tbD12 = new TextBox();
            this.tbD11 = new TextBox();
            this.tbD10 = new TextBox();
            this.tbD9 = new TextBox();
            this.tbD8 = new TextBox();
            this.tbD7 = new TextBox();
            this.tbD2 = new TextBox();
            this.tbD6 = new TextBox();
            this.tbD5 = new TextBox();
            this.tbD4 = new TextBox();
            this.tbD0 = new TextBox();
            this.tbD3 = new TextBox();
            this.tbD1 = new TextBox();
            this.label13 = new Label();
            this.panel1 = new Panel();
            this.pbKvMaSave = new Button();
            this.pbMaPlot = new Button();
            this.pbKvPlot = new Button();
            this.pAECPanel = new Panel();
            this.cbShowImage = new CheckBox();
            this.pbImageProfile = new Button();
            this.tbPCJitter = new TextBox();
            this.tbSJitter = new TextBox();
            this.pbAECProfile = new Button();
            this.pbPCJitter = new Button();
            this.pbDrawAECSensorJitter = new Button();
            this.label1 = new Label();
            this.label26 = new Label();
            this.pImageViewControls = new Panel();
            this.pbClearRaw = new Button();
            this.pbZoom = new Button();
            this.pbTMJ1 = new Button();
            this.pbPreview = new Button();
            this.pbSaveRaw = new Button();
            this.pbRaw = new Button();
            this.pbPrefiltered = new Button();
            this.pbFinal = new Button();
            this.pImagepanel = new Panel();
            this.pAECPlot = new PictureBox();
            this.panel4 = new Panel();
            this.label32 = new Label();
            this.label31 = new Label();
            this.label30 = new Label();
            this.tbSeq = new TextBox();
            this.tbXmlName = new TextBox();
            this.pbApplyFilters = new Button();
            this.StateMachinePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImageDisplay)).BeginInit();
            this.panel2.SuspendLayout();
            this.pImageContainer.SuspendLayout();
            this.cbShowImg.SuspendLayout();
            this.gbCollimSubproc.SuspendLayout();
            this.gbProc.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pImageViewControls.SuspendLayout();
            this.pImagepanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pAECPlot)).BeginInit();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // StateMachinePanel
            // 
            this.StateMachinePanel.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.StateMachinePanel.Controls.Add(this.pbConnection);
            this.StateMachinePanel.Controls.Add(this.tbSensorType);
            this.StateMachinePanel.Controls.Add(this.label23);
            this.StateMachinePanel.Controls.Add(this.tbFilterSeq);
            this.StateMachinePanel.Controls.Add(this.label22);
            this.StateMachinePanel.Controls.Add(this.pbExpnd);
            this.StateMachinePanel.Controls.Add(this.pbClear);
            this.StateMachinePanel.Controls.Add(this.pbHeartbit);
            this.StateMachinePanel.Controls.Add(this.tbCMVersion);
            this.StateMachinePanel.Controls.Add(this.tbCMError);
            this.StateMachinePanel.Controls.Add(this.tbDriverVersion);
            this.StateMachinePanel.Controls.Add(this.tbDriverError);
            this.StateMachinePanel.Controls.Add(this.pbCalibration);
            this.StateMachinePanel.Controls.Add(this.tbSensorVersion);
            this.StateMachinePanel.Controls.Add(this.tbSensorError);
            this.StateMachinePanel.Controls.Add(this.label10);
            this.StateMachinePanel.Controls.Add(this.tbSensorSerialNumber);
            this.StateMachinePanel.Controls.Add(this.label5);
            this.StateMachinePanel.Controls.Add(this.tbRTCSuberror);
            this.StateMachinePanel.Controls.Add(this.label4);
            this.StateMachinePanel.Controls.Add(this.label3);
            this.StateMachinePanel.Controls.Add(this.label2);
            this.StateMachinePanel.Controls.Add(this.tbRTCError);
            this.StateMachinePanel.Controls.Add(this.tbRTCVerson);
            this.StateMachinePanel.Controls.Add(this.tbUserAction);
            this.StateMachinePanel.Controls.Add(this.label9);
            this.StateMachinePanel.Controls.Add(this.tbSensorSt);
            this.StateMachinePanel.Controls.Add(this.label8);
            this.StateMachinePanel.Controls.Add(this.tbRTCState);
            this.StateMachinePanel.Controls.Add(this.label7);
            this.StateMachinePanel.Controls.Add(this.tbDriverState);
            this.StateMachinePanel.Controls.Add(this.label66);
            this.StateMachinePanel.Controls.Add(this.tbCMtate);
            this.StateMachinePanel.Controls.Add(this.label6);
            this.StateMachinePanel.Location = new System.Drawing.Point(8, 8);
            this.StateMachinePanel.Name = "StateMachinePanel";
            this.StateMachinePanel.Size = new System.Drawing.Size(538, 269);
            this.StateMachinePanel.TabIndex = 0;
            // 
            // pbConnection
            // 
            this.pbConnection.BackColor = System.Drawing.Color.Silver;
            this.pbConnection.Enabled = false;
            this.pbConnection.FlatStyle = FlatStyle.Flat;
            this.pbConnection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pbConnection.Location = new System.Drawing.Point(189, 183);
            this.pbConnection.Name = "pbConnection";
            this.pbConnection.Size = new System.Drawing.Size(33, 23);
            this.pbConnection.TabIndex = 61;
            this.pbConnection.Text = "R";
            this.pbConnection.UseVisualStyleBackColor = false;
            // 
            // tbSensorType
            // 
            this.tbSensorType.BackColor = System.Drawing.Color.Wheat;
            this.tbSensorType.Location = new System.Drawing.Point(484, 186);
            this.tbSensorType.Name = "tbSensorType";
            this.tbSensorType.Size = new System.Drawing.Size(40, 20);
            this.tbSensorType.TabIndex = 60;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(447, 189);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(31, 13);
            this.label23.TabIndex = 59;
            this.label23.Text = "Type";
            // 
            // tbFilterSeq
            // 
            this.tbFilterSeq.BackColor = System.Drawing.Color.PaleTurquoise;
            this.tbFilterSeq.Location = new System.Drawing.Point(334, 230);
            this.tbFilterSeq.Name = "tbFilterSeq";
            this.tbFilterSeq.Size = new System.Drawing.Size(110, 20);
            this.tbFilterSeq.TabIndex = 57;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(274, 237);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(54, 13);
            this.label22.TabIndex = 56;
            this.label22.Text = "Filter Seq.";
            // 
            // pbExpnd
            // 
            this.pbExpnd.BackColor = System.Drawing.Color.LightGray;
            this.pbExpnd.Location = new System.Drawing.Point(508, 246);
            this.pbExpnd.Name = "pbExpnd";
            this.pbExpnd.Size = new System.Drawing.Size(28, 20);
            this.pbExpnd.TabIndex = 54;
            this.pbExpnd.Text = ">>";
            this.pbExpnd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pbExpnd.UseVisualStyleBackColor = false;
            this.pbExpnd.Click += new System.EventHandler(this.pbExpnd_Click);
            // 
            // pbClear
            // 
            this.pbClear.BackColor = System.Drawing.Color.LightGray;
            this.pbClear.Location = new System.Drawing.Point(99, 118);
            this.pbClear.Name = "pbClear";
            this.pbClear.Size = new System.Drawing.Size(85, 20);
            this.pbClear.TabIndex = 33;
            this.pbClear.Text = "Clear error";
            this.pbClear.UseVisualStyleBackColor = false;
            this.pbClear.Click += new System.EventHandler(this.pbClear_Click);
            // 
            // pbHeartbit
            // 
            this.pbHeartbit.BackColor = System.Drawing.Color.Silver;
            this.pbHeartbit.Enabled = false;
            this.pbHeartbit.FlatStyle = FlatStyle.Flat;
            this.pbHeartbit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pbHeartbit.Location = new System.Drawing.Point(99, 183);
            this.pbHeartbit.Name = "pbHeartbit";
            this.pbHeartbit.Size = new System.Drawing.Size(39, 23);
            this.pbHeartbit.TabIndex = 53;
            this.pbHeartbit.Text = "HB";
            this.pbHeartbit.UseVisualStyleBackColor = false;
            // 
            // tbCMVersion
            // 
            this.tbCMVersion.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbCMVersion.Location = new System.Drawing.Point(450, 23);
            this.tbCMVersion.Name = "tbCMVersion";
            this.tbCMVersion.Size = new System.Drawing.Size(73, 20);
            this.tbCMVersion.TabIndex = 52;
            // 
            // tbCMError
            // 
            this.tbCMError.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbCMError.Location = new System.Drawing.Point(274, 23);
            this.tbCMError.Name = "tbCMError";
            this.tbCMError.Size = new System.Drawing.Size(170, 20);
            this.tbCMError.TabIndex = 51;
            // 
            // tbDriverVersion
            // 
            this.tbDriverVersion.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbDriverVersion.Location = new System.Drawing.Point(450, 49);
            this.tbDriverVersion.Name = "tbDriverVersion";
            this.tbDriverVersion.Size = new System.Drawing.Size(73, 20);
            this.tbDriverVersion.TabIndex = 50;
            // 
            // tbDriverError
            // 
            this.tbDriverError.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbDriverError.Location = new System.Drawing.Point(274, 49);
            this.tbDriverError.Name = "tbDriverError";
            this.tbDriverError.Size = new System.Drawing.Size(170, 20);
            this.tbDriverError.TabIndex = 49;
            // 
            // pbCalibration
            // 
            this.pbCalibration.BackColor = System.Drawing.Color.Silver;
            this.pbCalibration.Enabled = false;
            this.pbCalibration.FlatStyle = FlatStyle.Flat;
            this.pbCalibration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pbCalibration.Location = new System.Drawing.Point(144, 183);
            this.pbCalibration.Name = "pbCalibration";
            this.pbCalibration.Size = new System.Drawing.Size(40, 23);
            this.pbCalibration.TabIndex = 48;
            this.pbCalibration.Text = "Cal";
            this.pbCalibration.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.pbCalibration.UseVisualStyleBackColor = false;
            // 
            // tbSensorVersion
            // 
            this.tbSensorVersion.BackColor = System.Drawing.Color.Wheat;
            this.tbSensorVersion.Location = new System.Drawing.Point(450, 160);
            this.tbSensorVersion.Name = "tbSensorVersion";
            this.tbSensorVersion.Size = new System.Drawing.Size(73, 20);
            this.tbSensorVersion.TabIndex = 47;
            // 
            // tbSensorError
            // 
            this.tbSensorError.BackColor = System.Drawing.Color.Wheat;
            this.tbSensorError.Location = new System.Drawing.Point(274, 160);
            this.tbSensorError.Name = "tbSensorError";
            this.tbSensorError.Size = new System.Drawing.Size(170, 20);
            this.tbSensorError.TabIndex = 46;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(274, 189);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(27, 13);
            this.label10.TabIndex = 45;
            this.label10.Text = "S/N";
            // 
            // tbSensorSerialNumber
            // 
            this.tbSensorSerialNumber.BackColor = System.Drawing.Color.Wheat;
            this.tbSensorSerialNumber.Location = new System.Drawing.Point(307, 185);
            this.tbSensorSerialNumber.Name = "tbSensorSerialNumber";
            this.tbSensorSerialNumber.Size = new System.Drawing.Size(137, 20);
            this.tbSensorSerialNumber.TabIndex = 44;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(202, 122);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(51, 13);
            this.label5.TabIndex = 43;
            this.label5.Text = "Sub Error";
            // 
            // tbRTCSuberror
            // 
            this.tbRTCSuberror.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbRTCSuberror.Location = new System.Drawing.Point(274, 119);
            this.tbRTCSuberror.Name = "tbRTCSuberror";
            this.tbRTCSuberror.Size = new System.Drawing.Size(170, 20);
            this.tbRTCSuberror.TabIndex = 42;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(153, 7);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(67, 13);
            this.label4.TabIndex = 41;
            this.label4.Text = "Current state";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(351, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 40;
            this.label3.Text = "Error";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(481, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 13);
            this.label2.TabIndex = 39;
            this.label2.Text = "Version";
            // 
            // tbRTCError
            // 
            this.tbRTCError.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbRTCError.Location = new System.Drawing.Point(274, 93);
            this.tbRTCError.Name = "tbRTCError";
            this.tbRTCError.Size = new System.Drawing.Size(170, 20);
            this.tbRTCError.TabIndex = 38;
            // 
            // tbRTCVerson
            // 
            this.tbRTCVerson.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbRTCVerson.Location = new System.Drawing.Point(450, 93);
            this.tbRTCVerson.Name = "tbRTCVerson";
            this.tbRTCVerson.Size = new System.Drawing.Size(73, 20);
            this.tbRTCVerson.TabIndex = 37;
            // 
            // tbUserAction
            // 
            this.tbUserAction.BackColor = System.Drawing.Color.PaleTurquoise;
            this.tbUserAction.Location = new System.Drawing.Point(111, 231);
            this.tbUserAction.Name = "tbUserAction";
            this.tbUserAction.Size = new System.Drawing.Size(157, 20);
            this.tbUserAction.TabIndex = 36;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(14, 231);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(65, 13);
            this.label9.TabIndex = 35;
            this.label9.Text = "User Action:";
            // 
            // tbSensorSt
            // 
            this.tbSensorSt.BackColor = System.Drawing.Color.Wheat;
            this.tbSensorSt.Location = new System.Drawing.Point(99, 160);
            this.tbSensorSt.Name = "tbSensorSt";
            this.tbSensorSt.Size = new System.Drawing.Size(169, 20);
            this.tbSensorSt.TabIndex = 34;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(14, 160);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(71, 13);
            this.label8.TabIndex = 33;
            this.label8.Text = "Sensor State:";
            // 
            // tbRTCState
            // 
            this.tbRTCState.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbRTCState.Location = new System.Drawing.Point(99, 93);
            this.tbRTCState.Name = "tbRTCState";
            this.tbRTCState.Size = new System.Drawing.Size(169, 20);
            this.tbRTCState.TabIndex = 32;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(14, 93);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(60, 13);
            this.label7.TabIndex = 31;
            this.label7.Text = "RTC State:";
            // 
            // tbDriverState
            // 
            this.tbDriverState.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbDriverState.Location = new System.Drawing.Point(99, 49);
            this.tbDriverState.Name = "tbDriverState";
            this.tbDriverState.Size = new System.Drawing.Size(169, 20);
            this.tbDriverState.TabIndex = 30;
            // 
            // label66
            // 
            this.label66.AutoSize = true;
            this.label66.Location = new System.Drawing.Point(14, 49);
            this.label66.Name = "label66";
            this.label66.Size = new System.Drawing.Size(66, 13);
            this.label66.TabIndex = 29;
            this.label66.Text = "Driver State:";
            // 
            // tbCMtate
            // 
            this.tbCMtate.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.tbCMtate.Location = new System.Drawing.Point(99, 23);
            this.tbCMtate.Name = "tbCMtate";
            this.tbCMtate.Size = new System.Drawing.Size(169, 20);
            this.tbCMtate.TabIndex = 28;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(14, 23);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(54, 13);
            this.label6.TabIndex = 27;
            this.label6.Text = "CM State:";
            // 
            // rbCalBypass
            // 
            this.rbCalBypass.AutoCheck = false;
            this.rbCalBypass.AutoSize = true;
            this.rbCalBypass.Location = new System.Drawing.Point(189, 29);
            this.rbCalBypass.Name = "rbCalBypass";
            this.rbCalBypass.Size = new System.Drawing.Size(80, 17);
            this.rbCalBypass.TabIndex = 58;
            this.rbCalBypass.TabStop = true;
            this.rbCalBypass.Text = "Cal. Bypass";
            this.rbCalBypass.UseVisualStyleBackColor = true;
            this.rbCalBypass.MouseClick += new System.Windows.Forms.MouseEventHandler(this.rbCheck_Changed);
            // 
            // ImageDisplay
            // 
            this.ImageDisplay.Location = new System.Drawing.Point(3, 230);
            this.ImageDisplay.Name = "ImageDisplay";
            this.ImageDisplay.Size = new System.Drawing.Size(39, 19);
            this.ImageDisplay.TabIndex = 62;
            this.ImageDisplay.TabStop = false;
            this.ImageDisplay.Visible = false;
            this.ImageDisplay.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ImageDisplay_MouseDoubleClick);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel2.Controls.Add(this.lbImgOffset);
            this.panel2.Controls.Add(this.RM_Segment);
            this.panel2.Controls.Add(this.R_Segment);
            this.panel2.Controls.Add(this.C_Segment);
            this.panel2.Controls.Add(this.L_Segment);
            this.panel2.Controls.Add(this.LM_Segment);
            this.panel2.Controls.Add(this.rbRemoteBypass);
            this.panel2.Controls.Add(this.cbGain);
            this.panel2.Controls.Add(this.cbCorrType);
            this.panel2.Controls.Add(this.cbErrorCode);
            this.panel2.Controls.Add(this.label15);
            this.panel2.Controls.Add(this.rbCalBypass);
            this.panel2.Controls.Add(this.cbSensorBypass);
            this.panel2.Controls.Add(this.label14);
            this.panel2.Controls.Add(this.cbPrefilters);
            this.panel2.Controls.Add(this.pImageContainer);
            this.panel2.Location = new System.Drawing.Point(8, 283);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(539, 107);
            this.panel2.TabIndex = 33;
            // 
            // lbImgOffset
            // 
            this.lbImgOffset.AutoSize = true;
            this.lbImgOffset.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.lbImgOffset.Location = new System.Drawing.Point(424, 88);
            this.lbImgOffset.Name = "lbImgOffset";
            this.lbImgOffset.Size = new System.Drawing.Size(29, 13);
            this.lbImgOffset.TabIndex = 67;
            this.lbImgOffset.Text = "Offs:";
            // 
            // RM_Segment
            // 
            this.RM_Segment.AutoCheck = false;
            this.RM_Segment.AutoSize = true;
            this.RM_Segment.Enabled = false;
            this.RM_Segment.Location = new System.Drawing.Point(504, 13);
            this.RM_Segment.Name = "RM_Segment";
            this.RM_Segment.Size = new System.Drawing.Size(14, 13);
            this.RM_Segment.TabIndex = 65;
            this.RM_Segment.TabStop = true;
            this.RM_Segment.UseVisualStyleBackColor = true;
            // 
            // R_Segment
            // 
            this.R_Segment.AutoCheck = false;
            this.R_Segment.AutoSize = true;
            this.R_Segment.Enabled = false;
            this.R_Segment.Location = new System.Drawing.Point(484, 13);
            this.R_Segment.Name = "R_Segment";
            this.R_Segment.Size = new System.Drawing.Size(14, 13);
            this.R_Segment.TabIndex = 64;
            this.R_Segment.TabStop = true;
            this.R_Segment.UseVisualStyleBackColor = true;
            // 
            // C_Segment
            // 
            this.C_Segment.AutoCheck = false;
            this.C_Segment.AutoSize = true;
            this.C_Segment.Enabled = false;
            this.C_Segment.Location = new System.Drawing.Point(464, 13);
            this.C_Segment.Name = "C_Segment";
            this.C_Segment.Size = new System.Drawing.Size(14, 13);
            this.C_Segment.TabIndex = 63;
            this.C_Segment.TabStop = true;
            this.C_Segment.UseVisualStyleBackColor = true;
            // 
            // L_Segment
            // 
            this.L_Segment.AutoCheck = false;
            this.L_Segment.AutoSize = true;
            this.L_Segment.Enabled = false;
            this.L_Segment.Location = new System.Drawing.Point(444, 13);
            this.L_Segment.Name = "L_Segment";
            this.L_Segment.Size = new System.Drawing.Size(14, 13);
            this.L_Segment.TabIndex = 62;
            this.L_Segment.TabStop = true;
            this.L_Segment.UseVisualStyleBackColor = true;
            // 
            // LM_Segment
            // 
            this.LM_Segment.AutoCheck = false;
            this.LM_Segment.AutoSize = true;
            this.LM_Segment.Enabled = false;
            this.LM_Segment.Location = new System.Drawing.Point(424, 13);
            this.LM_Segment.Name = "LM_Segment";
            this.LM_Segment.Size = new System.Drawing.Size(14, 13);
            this.LM_Segment.TabIndex = 61;
            this.LM_Segment.TabStop = true;
            this.LM_Segment.UseVisualStyleBackColor = true;
            // 
            // rbRemoteBypass
            // 
            this.rbRemoteBypass.AutoCheck = false;
            this.rbRemoteBypass.AutoSize = true;
            this.rbRemoteBypass.Location = new System.Drawing.Point(189, 47);
            this.rbRemoteBypass.Name = "rbRemoteBypass";
            this.rbRemoteBypass.Size = new System.Drawing.Size(84, 17);
            this.rbRemoteBypass.TabIndex = 60;
            this.rbRemoteBypass.TabStop = true;
            this.rbRemoteBypass.Text = "Rem Bypass";
            this.rbRemoteBypass.UseVisualStyleBackColor = true;
            this.rbRemoteBypass.MouseClick += new System.Windows.Forms.MouseEventHandler(this.rbRemoteBypass_CheckedChanged);
            // 
            // cbGain
            // 
            this.cbGain.AutoSize = true;
            this.cbGain.Location = new System.Drawing.Point(297, 68);
            this.cbGain.Name = "cbGain";
            this.cbGain.Size = new System.Drawing.Size(62, 17);
            this.cbGain.TabIndex = 59;
            this.cbGain.Text = "1x Gain";
            this.cbGain.UseVisualStyleBackColor = true;
            this.cbGain.CheckedChanged += new System.EventHandler(this.cbGain_CheckedChanged);
            // 
            // cbCorrType
            // 
            this.cbCorrType.AutoSize = true;
            this.cbCorrType.Location = new System.Drawing.Point(297, 48);
            this.cbCorrType.Name = "cbCorrType";
            this.cbCorrType.Size = new System.Drawing.Size(101, 17);
            this.cbCorrType.TabIndex = 50;
            this.cbCorrType.Text = "Correction Type";
            this.cbCorrType.ThreeState = true;
            this.cbCorrType.UseVisualStyleBackColor = true;
            this.cbCorrType.CheckStateChanged += new System.EventHandler(this.cbCorrChanged_CheckedChanged);
            // 
            // cbErrorCode
            // 
            this.cbErrorCode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbErrorCode.FormattingEnabled = true;
            this.cbErrorCode.Items.AddRange(new object[] {
            "None",
            "CalibrationRequired",
            "IncorrectImageLength",
            "ConsumerRequired",
            "VoltageIncreaseRequired",
            "VoltageDecreaseRequired"});
            this.cbErrorCode.Location = new System.Drawing.Point(17, 68);
            this.cbErrorCode.MaxDropDownItems = 3;
            this.cbErrorCode.Name = "cbErrorCode";
            this.cbErrorCode.Size = new System.Drawing.Size(149, 21);
            this.cbErrorCode.TabIndex = 49;
            this.cbErrorCode.SelectedIndexChanged += new System.EventHandler(this.cbErrorCode_SelectedIndexChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(64, 52);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(48, 13);
            this.label15.TabIndex = 48;
            this.label15.Text = "Err Code";
            // 
            // cbSensorBypass
            // 
            this.cbSensorBypass.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSensorBypass.FormattingEnabled = true;
            this.cbSensorBypass.Items.AddRange(new object[] {
            "Live Sensor",
            "Unknown",
            "Offline",
            "Idle",
            "Clear",
            "WaitXRay",
            "Processing",
            "ImageReady",
            "ImageAcquired",
            "ProcedureComplete",
            "ProcedureFailed",
            "SensorError"});
            this.cbSensorBypass.Location = new System.Drawing.Point(17, 28);
            this.cbSensorBypass.MaxDropDownItems = 3;
            this.cbSensorBypass.Name = "cbSensorBypass";
            this.cbSensorBypass.Size = new System.Drawing.Size(149, 21);
            this.cbSensorBypass.TabIndex = 45;
            this.cbSensorBypass.SelectedIndexChanged += new System.EventHandler(this.cbSensorBuypass_SelectedIndexChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(53, 12);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(76, 13);
            this.label14.TabIndex = 44;
            this.label14.Text = "Sensor bypass";
            // 
            // cbPrefilters
            // 
            this.cbPrefilters.AutoSize = true;
            this.cbPrefilters.Location = new System.Drawing.Point(297, 28);
            this.cbPrefilters.Name = "cbPrefilters";
            this.cbPrefilters.Size = new System.Drawing.Size(117, 17);
            this.cbPrefilters.TabIndex = 4;
            this.cbPrefilters.Text = "Apply HW Prefilters";
            this.cbPrefilters.UseVisualStyleBackColor = true;
            // 
            // pImageContainer
            // 
            this.pImageContainer.AllowDrop = true;
            this.pImageContainer.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.pImageContainer.BackgroundImageLayout = ImageLayout.Stretch;
            this.pImageContainer.BorderStyle = BorderStyle.FixedSingle;
            this.pImageContainer.Controls.Add(this.label12);
            this.pImageContainer.ForeColor = System.Drawing.SystemColors.ControlText;
            this.pImageContainer.Location = new System.Drawing.Point(420, 32);
            this.pImageContainer.Name = "pImageContainer";
            this.pImageContainer.Size = new System.Drawing.Size(103, 53);
            this.pImageContainer.TabIndex = 2;
            this.pImageContainer.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDropFile);
            this.pImageContainer.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.pImageContainer.DoubleClick += new System.EventHandler(this.OnImageBrowse);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.Location = new System.Drawing.Point(3, 5);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(85, 13);
            this.label12.TabIndex = 3;
            this.label12.Text = "Drop image here";
            // 
            // cbShowImg
            // 
            this.cbShowImg.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.cbShowImg.Controls.Add(this.label18);
            this.cbShowImg.Controls.Add(this.gbCollimSubproc);
            this.cbShowImg.Controls.Add(this.gbProc);
            this.cbShowImg.Controls.Add(this.lbCenterY);
            this.cbShowImg.Controls.Add(this.lbAngle);
            this.cbShowImg.Controls.Add(this.lbCenterX);
            this.cbShowImg.Controls.Add(this.panel3);
            this.cbShowImg.Location = new System.Drawing.Point(552, 8);
            this.cbShowImg.Name = "cbShowImg";
            this.cbShowImg.Size = new System.Drawing.Size(525, 590);
            this.cbShowImg.TabIndex = 34;
            this.cbShowImg.Paint += new System.Windows.Forms.PaintEventHandler(this.cbShowImg_Paint);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(204, 173);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(137, 13);
            this.label18.TabIndex = 61;
            this.label18.Text = "Collimator Calibration Status";
            // 
            // gbCollimSubproc
            // 
            this.gbCollimSubproc.Controls.Add(this.pbSetCollimator);
            this.gbCollimSubproc.Controls.Add(this.pbCalibrateAngle);
            this.gbCollimSubproc.Controls.Add(this.pbVerifyCalibration);
            this.gbCollimSubproc.Controls.Add(this.pbCollimatorBypass);
            this.gbCollimSubproc.Controls.Add(this.tbCalWidth);
            this.gbCollimSubproc.Location = new System.Drawing.Point(12, 160);
            this.gbCollimSubproc.Name = "gbCollimSubproc";
            this.gbCollimSubproc.Size = new System.Drawing.Size(160, 100);
            this.gbCollimSubproc.TabIndex = 55;
            this.gbCollimSubproc.TabStop = false;
            this.gbCollimSubproc.Text = "Collimator Sub-procedures";
            // 
            // pbSetCollimator
            // 
            this.pbSetCollimator.Location = new System.Drawing.Point(130, 69);
            this.pbSetCollimator.Name = "pbSetCollimator";
            this.pbSetCollimator.Size = new System.Drawing.Size(22, 20);
            this.pbSetCollimator.TabIndex = 98;
            this.pbSetCollimator.Text = "||";
            this.pbSetCollimator.UseVisualStyleBackColor = true;
            this.pbSetCollimator.Click += new System.EventHandler(this.pbSetCollimator_Click);
            // 
            // pbCalibrateAngle
            // 
            this.pbCalibrateAngle.BackColor = System.Drawing.Color.Bisque;
            this.pbCalibrateAngle.Location = new System.Drawing.Point(7, 13);
            this.pbCalibrateAngle.Name = "pbCalibrateAngle";
            this.pbCalibrateAngle.Size = new System.Drawing.Size(149, 22);
            this.pbCalibrateAngle.TabIndex = 45;
            this.pbCalibrateAngle.Text = "Calibrate Angle";
            this.pbCalibrateAngle.UseVisualStyleBackColor = false;
            this.pbCalibrateAngle.Click += new System.EventHandler(this.pbCalibrateAngle_Click);
            // 
            // pbVerifyCalibration
            // 
            this.pbVerifyCalibration.BackColor = System.Drawing.Color.Bisque;
            this.pbVerifyCalibration.Location = new System.Drawing.Point(6, 41);
            this.pbVerifyCalibration.Name = "pbVerifyCalibration";
            this.pbVerifyCalibration.Size = new System.Drawing.Size(149, 22);
            this.pbVerifyCalibration.TabIndex = 46;
            this.pbVerifyCalibration.Text = "Verify Calibration";
            this.pbVerifyCalibration.UseVisualStyleBackColor = false;
            this.pbVerifyCalibration.Click += new System.EventHandler(this.pbVerifyCalibration_Click);
            // 
            // pbCollimatorBypass
            // 
            this.pbCollimatorBypass.Location = new System.Drawing.Point(7, 65);
            this.pbCollimatorBypass.Name = "pbCollimatorBypass";
            this.pbCollimatorBypass.Size = new System.Drawing.Size(54, 24);
            this.pbCollimatorBypass.TabIndex = 98;
            this.pbCollimatorBypass.Text = "Pass";
            this.pbCollimatorBypass.UseVisualStyleBackColor = true;
            this.pbCollimatorBypass.Click += new System.EventHandler(this.pbCollimatorBypass_Click);
            // 
            // tbCalWidth
            // 
            this.tbCalWidth.Location = new System.Drawing.Point(96, 68);
            this.tbCalWidth.Name = "tbCalWidth";
            this.tbCalWidth.Size = new System.Drawing.Size(28, 20);
            this.tbCalWidth.TabIndex = 98;
            // 
            // gbProc
            // 
            this.gbProc.Controls.Add(this.label25);
            this.gbProc.Controls.Add(this.tbDataSet);
            this.gbProc.Controls.Add(this.tbParam1);
            this.gbProc.Controls.Add(this.cbSubProcedure3);
            this.gbProc.Controls.Add(this.tbParam2);
            this.gbProc.Controls.Add(this.pbSubProcedure2);
            this.gbProc.Controls.Add(this.tbData1);
            this.gbProc.Controls.Add(this.pbSubProcedure1);
            this.gbProc.Controls.Add(this.label21);
            this.gbProc.Controls.Add(this.pbEndSubProcedure);
            this.gbProc.Controls.Add(this.tbParam3);
            this.gbProc.Controls.Add(this.pbSubProcedure);
            this.gbProc.Controls.Add(this.label24);
            this.gbProc.Controls.Add(this.tbParam4);
            this.gbProc.Controls.Add(this.cbProcedure);
            this.gbProc.Controls.Add(this.tbData2);
            this.gbProc.Controls.Add(this.pbStartProcedure);
            this.gbProc.Controls.Add(this.label27);
            this.gbProc.Controls.Add(this.pbExitProcedure);
            this.gbProc.Controls.Add(this.label16);
            this.gbProc.Controls.Add(this.tbData4);
            this.gbProc.Controls.Add(this.label19);
            this.gbProc.Controls.Add(this.label17);
            this.gbProc.Controls.Add(this.tbData3);
            this.gbProc.Controls.Add(this.label20);
            this.gbProc.Location = new System.Drawing.Point(12, 275);
            this.gbProc.Name = "gbProc";
            this.gbProc.Size = new System.Drawing.Size(505, 307);
            this.gbProc.TabIndex = 52;
            this.gbProc.TabStop = false;
            this.gbProc.Text = "New Maintanance Procedure";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label25.Location = new System.Drawing.Point(403, 53);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(21, 13);
            this.label25.TabIndex = 77;
            this.label25.Text = "D2";
            // 
            // tbDataSet
            // 
            this.tbDataSet.Location = new System.Drawing.Point(250, 79);
            this.tbDataSet.Name = "tbDataSet";
            this.tbDataSet.Size = new System.Drawing.Size(53, 22);
            this.tbDataSet.TabIndex = 115;
            this.tbDataSet.Text = "Set";
            this.tbDataSet.UseVisualStyleBackColor = true;
            this.tbDataSet.Click += new System.EventHandler(this.tbDataSet_Click);
            // 
            // tbParam1
            // 
            this.tbParam1.Location = new System.Drawing.Point(345, 21);
            this.tbParam1.Name = "tbParam1";
            this.tbParam1.Size = new System.Drawing.Size(52, 20);
            this.tbParam1.TabIndex = 55;
            this.tbParam1.TextChanged += new System.EventHandler(this.OnParam1TextChanged);
            // 
            // cbSubProcedure3
            // 
            this.cbSubProcedure3.BackColor = System.Drawing.Color.Bisque;
            this.cbSubProcedure3.Location = new System.Drawing.Point(9, 131);
            this.cbSubProcedure3.Name = "cbSubProcedure3";
            this.cbSubProcedure3.Size = new System.Drawing.Size(123, 22);
            this.cbSubProcedure3.TabIndex = 82;
            this.cbSubProcedure3.Text = "Start SubProcedure 3";
            this.cbSubProcedure3.UseVisualStyleBackColor = false;
            this.cbSubProcedure3.Click += new System.EventHandler(this.cbSubProcedure3_Click);
            // 
            // tbParam2
            // 
            this.tbParam2.Location = new System.Drawing.Point(345, 50);
            this.tbParam2.Name = "tbParam2";
            this.tbParam2.Size = new System.Drawing.Size(52, 20);
            this.tbParam2.TabIndex = 59;
            this.tbParam2.TextChanged += new System.EventHandler(this.OnParam2TextChanged);
            // 
            // pbSubProcedure2
            // 
            this.pbSubProcedure2.BackColor = System.Drawing.Color.Bisque;
            this.pbSubProcedure2.Location = new System.Drawing.Point(9, 103);
            this.pbSubProcedure2.Name = "pbSubProcedure2";
            this.pbSubProcedure2.Size = new System.Drawing.Size(123, 22);
            this.pbSubProcedure2.TabIndex = 81;
            this.pbSubProcedure2.Text = "Start SubProcedure 2";
            this.pbSubProcedure2.UseVisualStyleBackColor = false;
            this.pbSubProcedure2.Click += new System.EventHandler(this.pbSubProcedure2_Click);
            // 
            // tbData1
            // 
            this.tbData1.Enabled = false;
            this.tbData1.Location = new System.Drawing.Point(430, 21);
            this.tbData1.Name = "tbData1";
            this.tbData1.Size = new System.Drawing.Size(52, 20);
            this.tbData1.TabIndex = 72;
            // 
            // pbSubProcedure1
            // 
            this.pbSubProcedure1.BackColor = System.Drawing.Color.Bisque;
            this.pbSubProcedure1.Location = new System.Drawing.Point(9, 79);
            this.pbSubProcedure1.Name = "pbSubProcedure1";
            this.pbSubProcedure1.Size = new System.Drawing.Size(123, 22);
            this.pbSubProcedure1.TabIndex = 80;
            this.pbSubProcedure1.Text = "Start SubProcedure 1";
            this.pbSubProcedure1.UseVisualStyleBackColor = false;
            this.pbSubProcedure1.Click += new System.EventHandler(this.pbSubProcedure1_Click);
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label21.Location = new System.Drawing.Point(403, 112);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(21, 13);
            this.label21.TabIndex = 79;
            this.label21.Text = "D4";
            // 
            // pbEndSubProcedure
            // 
            this.pbEndSubProcedure.BackColor = System.Drawing.Color.Bisque;
            this.pbEndSubProcedure.Location = new System.Drawing.Point(9, 193);
            this.pbEndSubProcedure.Name = "pbEndSubProcedure";
            this.pbEndSubProcedure.Size = new System.Drawing.Size(123, 40);
            this.pbEndSubProcedure.TabIndex = 58;
            this.pbEndSubProcedure.Text = "End SubProcedure";
            this.pbEndSubProcedure.UseVisualStyleBackColor = false;
            this.pbEndSubProcedure.Click += new System.EventHandler(this.pbEndSubProcedure_Click);
            // 
            // tbParam3
            // 
            this.tbParam3.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.tbParam3.Location = new System.Drawing.Point(345, 81);
            this.tbParam3.Name = "tbParam3";
            this.tbParam3.Size = new System.Drawing.Size(52, 20);
            this.tbParam3.TabIndex = 60;
            this.tbParam3.TextChanged += new System.EventHandler(this.OnParam3TextChanged);
            // 
            // pbSubProcedure
            // 
            this.pbSubProcedure.BackColor = System.Drawing.Color.Bisque;
            this.pbSubProcedure.Location = new System.Drawing.Point(9, 53);
            this.pbSubProcedure.Name = "pbSubProcedure";
            this.pbSubProcedure.Size = new System.Drawing.Size(123, 22);
            this.pbSubProcedure.TabIndex = 56;
            this.pbSubProcedure.Text = "Start SubProcedure";
            this.pbSubProcedure.UseVisualStyleBackColor = false;
            this.pbSubProcedure.Click += new System.EventHandler(this.pbSubProcedure_Click);
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label24.Location = new System.Drawing.Point(403, 84);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(21, 13);
            this.label24.TabIndex = 78;
            this.label24.Text = "D3";
            // 
            // tbParam4
            // 
            this.tbParam4.Location = new System.Drawing.Point(345, 109);
            this.tbParam4.Name = "tbParam4";
            this.tbParam4.Size = new System.Drawing.Size(52, 20);
            this.tbParam4.TabIndex = 61;
            // 
            // cbProcedure
            // 
            this.cbProcedure.FormattingEnabled = true;
            this.cbProcedure.Items.AddRange(new object[] {
            "ServiceXRay"});
            this.cbProcedure.Location = new System.Drawing.Point(137, 19);
            this.cbProcedure.Name = "cbProcedure";
            this.cbProcedure.Size = new System.Drawing.Size(166, 21);
            this.cbProcedure.TabIndex = 54;
            // 
            // tbData2
            // 
            this.tbData2.Enabled = false;
            this.tbData2.Location = new System.Drawing.Point(430, 50);
            this.tbData2.Name = "tbData2";
            this.tbData2.Size = new System.Drawing.Size(52, 20);
            this.tbData2.TabIndex = 73;
            // 
            // pbStartProcedure
            // 
            this.pbStartProcedure.BackColor = System.Drawing.Color.Bisque;
            this.pbStartProcedure.Location = new System.Drawing.Point(9, 19);
            this.pbStartProcedure.Name = "pbStartProcedure";
            this.pbStartProcedure.Size = new System.Drawing.Size(123, 22);
            this.pbStartProcedure.TabIndex = 33;
            this.pbStartProcedure.Text = "Start Procedure";
            this.pbStartProcedure.UseVisualStyleBackColor = false;
            this.pbStartProcedure.Click += new System.EventHandler(this.pbServiceSystem_Click);
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label27.Location = new System.Drawing.Point(403, 27);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(21, 13);
            this.label27.TabIndex = 76;
            this.label27.Text = "D1";
            // 
            // pbExitProcedure
            // 
            this.pbExitProcedure.BackColor = System.Drawing.Color.Bisque;
            this.pbExitProcedure.Location = new System.Drawing.Point(8, 247);
            this.pbExitProcedure.Name = "pbExitProcedure";
            this.pbExitProcedure.Size = new System.Drawing.Size(124, 44);
            this.pbExitProcedure.TabIndex = 37;
            this.pbExitProcedure.Text = "Exit Procedure";
            this.pbExitProcedure.UseVisualStyleBackColor = false;
            this.pbExitProcedure.Click += new System.EventHandler(this.pbCancelProcedure_Click);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label16.Location = new System.Drawing.Point(318, 27);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(20, 13);
            this.label16.TabIndex = 68;
            this.label16.Text = "P1";
            // 
            // tbData4
            // 
            this.tbData4.Enabled = false;
            this.tbData4.Location = new System.Drawing.Point(430, 109);
            this.tbData4.Name = "tbData4";
            this.tbData4.Size = new System.Drawing.Size(52, 20);
            this.tbData4.TabIndex = 75;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label19.Location = new System.Drawing.Point(318, 84);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(20, 13);
            this.label19.TabIndex = 70;
            this.label19.Text = "P3";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label17.Location = new System.Drawing.Point(318, 53);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(20, 13);
            this.label17.TabIndex = 69;
            this.label17.Text = "P2";
            // 
            // tbData3
            // 
            this.tbData3.Enabled = false;
            this.tbData3.Location = new System.Drawing.Point(430, 81);
            this.tbData3.Name = "tbData3";
            this.tbData3.Size = new System.Drawing.Size(52, 20);
            this.tbData3.TabIndex = 74;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label20.Location = new System.Drawing.Point(318, 112);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(20, 13);
            this.label20.TabIndex = 71;
            this.label20.Text = "P4";
            // 
            // lbCenterY
            // 
            this.lbCenterY.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.lbCenterY.BorderStyle = BorderStyle.Fixed3D;
            this.lbCenterY.Location = new System.Drawing.Point(198, 212);
            this.lbCenterY.Name = "lbCenterY";
            this.lbCenterY.Size = new System.Drawing.Size(170, 22);
            this.lbCenterY.TabIndex = 48;
            this.lbCenterY.Text = "Y = ";
            this.lbCenterY.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbAngle
            // 
            this.lbAngle.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.lbAngle.BorderStyle = BorderStyle.Fixed3D;
            this.lbAngle.Location = new System.Drawing.Point(198, 235);
            this.lbAngle.Name = "lbAngle";
            this.lbAngle.Size = new System.Drawing.Size(170, 22);
            this.lbAngle.TabIndex = 49;
            this.lbAngle.Text = "Angle =  ";
            this.lbAngle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbCenterX
            // 
            this.lbCenterX.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.lbCenterX.BorderStyle = BorderStyle.Fixed3D;
            this.lbCenterX.Location = new System.Drawing.Point(198, 190);
            this.lbCenterX.Name = "lbCenterX";
            this.lbCenterX.Size = new System.Drawing.Size(170, 22);
            this.lbCenterX.TabIndex = 47;
            this.lbCenterX.Text = "X = ";
            this.lbCenterX.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.panel3.Controls.Add(this.tbD15);
            this.panel3.Controls.Add(this.label11);
            this.panel3.Controls.Add(this.tbP7);
            this.panel3.Controls.Add(this.tbP2);
            this.panel3.Controls.Add(this.pbSend);
            this.panel3.Controls.Add(this.tbP6);
            this.panel3.Controls.Add(this.tbP5);
            this.panel3.Controls.Add(this.tbP4);
            this.panel3.Controls.Add(this.pbReset);
            this.panel3.Controls.Add(this.tbP0);
            this.panel3.Controls.Add(this.tbP3);
            this.panel3.Controls.Add(this.tbP1);
            this.panel3.Controls.Add(this.tbD14);
            this.panel3.Controls.Add(this.tbD13);
            this.panel3.Controls.Add(this.tbD12);
            this.panel3.Controls.Add(this.tbD11);
            this.panel3.Controls.Add(this.tbD10);
            this.panel3.Controls.Add(this.tbD9);
            this.panel3.Controls.Add(this.tbD8);
            this.panel3.Controls.Add(this.tbD7);
            this.panel3.Controls.Add(this.tbD2);
            this.panel3.Controls.Add(this.tbD6);
            this.panel3.Controls.Add(this.tbD5);
            this.panel3.Controls.Add(this.tbD4);
            this.panel3.Controls.Add(this.tbD0);
            this.panel3.Controls.Add(this.tbD3);
            this.panel3.Controls.Add(this.tbD1);
            this.panel3.Controls.Add(this.label13);
            this.panel3.Location = new System.Drawing.Point(11, 7);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(511, 132);
            this.panel3.TabIndex = 98;
            // 
            // tbD15
            // 
            this.tbD15.Location = new System.Drawing.Point(477, 26);
            this.tbD15.Name = "tbD15";
            this.tbD15.Size = new System.Drawing.Size(29, 20);
            this.tbD15.TabIndex = 114;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(196, 53);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(47, 13);
            this.label11.TabIndex = 113;
            this.label11.Text = "PC Data";
            // 
            // tbP7
            // 
            this.tbP7.Location = new System.Drawing.Point(228, 69);
            this.tbP7.Name = "tbP7";
            this.tbP7.Size = new System.Drawing.Size(29, 20);
            this.tbP7.TabIndex = 112;
            // 
            // tbP2
            // 
            this.tbP2.Location = new System.Drawing.Point(69, 69);
            this.tbP2.Name = "tbP2";
            this.tbP2.Size = new System.Drawing.Size(29, 20);
            this.tbP2.TabIndex = 107;
            // 
            // pbSend
            // 
            this.pbSend.Location = new System.Drawing.Point(441, 101);
            this.pbSend.Name = "pbSend";
            this.pbSend.Size = new System.Drawing.Size(65, 27);
            this.pbSend.TabIndex = 88;
            this.pbSend.Text = "Send";
            this.pbSend.UseVisualStyleBackColor = true;
            this.pbSend.Click += new System.EventHandler(this.pbSend_Click);
            // 
            // tbP6
            // 
            this.tbP6.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbP6.Location = new System.Drawing.Point(196, 69);
            this.tbP6.Name = "tbP6";
            this.tbP6.Size = new System.Drawing.Size(29, 20);
            this.tbP6.TabIndex = 111;
            // 
            // tbP5
            // 
            this.tbP5.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbP5.Location = new System.Drawing.Point(164, 69);
            this.tbP5.Name = "tbP5";
            this.tbP5.Size = new System.Drawing.Size(29, 20);
            this.tbP5.TabIndex = 110;
            // 
            // tbP4
            // 
            this.tbP4.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbP4.Location = new System.Drawing.Point(132, 69);
            this.tbP4.Name = "tbP4";
            this.tbP4.Size = new System.Drawing.Size(29, 20);
            this.tbP4.TabIndex = 109;
            // 
            // pbReset
            // 
            this.pbReset.Location = new System.Drawing.Point(386, 101);
            this.pbReset.Name = "pbReset";
            this.pbReset.Size = new System.Drawing.Size(50, 26);
            this.pbReset.TabIndex = 89;
            this.pbReset.Text = "X";
            this.pbReset.UseVisualStyleBackColor = true;
            this.pbReset.Click += new System.EventHandler(this.pbReset_Click);
            // 
            // tbP0
            // 
            this.tbP0.Location = new System.Drawing.Point(6, 69);
            this.tbP0.Name = "tbP0";
            this.tbP0.Size = new System.Drawing.Size(29, 20);
            this.tbP0.TabIndex = 105;
            // 
            // tbP3
            // 
            this.tbP3.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbP3.Location = new System.Drawing.Point(101, 69);
            this.tbP3.Name = "tbP3";
            this.tbP3.Size = new System.Drawing.Size(29, 20);
            this.tbP3.TabIndex = 108;
            // 
            // tbP1
            // 
            this.tbP1.Location = new System.Drawing.Point(37, 69);
            this.tbP1.Name = "tbP1";
            this.tbP1.Size = new System.Drawing.Size(29, 20);
            this.tbP1.TabIndex = 106;
            // 
            // tbD14
            // 
            this.tbD14.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbD14.Location = new System.Drawing.Point(447, 26);
            this.tbD14.Name = "tbD14";
            this.tbD14.Size = new System.Drawing.Size(29, 20);
            this.tbD14.TabIndex = 104;
            // 
            // tbD13
            // 
            this.tbD13.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbD13.Location = new System.Drawing.Point(417, 26);
            this.tbD13.Name = "tbD13";
            this.tbD13.Size = new System.Drawing.Size(29, 20);
            this.tbD13.TabIndex = 103;
            // 
            // tbD12
            // 
            this.tbD12.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbD12.Location = new System.Drawing.Point(386, 26);
            this.tbD12.Name = "tbD12";
            this.tbD12.Size = new System.Drawing.Size(29, 20);
            this.tbD12.TabIndex = 102;
            // 
            // tbD11
            // 
            this.tbD11.BackColor = System.Drawing.SystemColors.ControlLight;
            this.tbD11.Location = new System.Drawing.Point(354, 26);
            this.tbD11.Name = "tbD11";
            this.tbD11.Size = new System.Drawing.Size(29, 20);
            this.tbD11.TabIndex = 101;
            // 
            // tbD10
            // 
            this.tbD10.BackColor = System.Drawing.Color.Gold;
            this.tbD10.Location = new System.Drawing.Point(323, 26);
            this.tbD10.Name = "tbD10";
            this.tbD10.Size = new System.Drawing.Size(29, 20);
            this.tbD10.TabIndex = 100;
            // 
            // tbD9
            // 
            this.tbD9.BackColor = System.Drawing.Color.Bisque;
            this.tbD9.Location = new System.Drawing.Point(291, 26);
            this.tbD9.Name = "tbD9";
            this.tbD9.Size = new System.Drawing.Size(29, 20);
            this.tbD9.TabIndex = 99;
            // 
            // tbD8
            // 
            this.tbD8.BackColor = System.Drawing.Color.Bisque;
            this.tbD8.Location = new System.Drawing.Point(260, 26);
            this.tbD8.Name = "tbD8";
            this.tbD8.Size = new System.Drawing.Size(29, 20);
            this.tbD8.TabIndex = 98;
            // 
            // tbD7
            // 
            this.tbD7.BackColor = System.Drawing.Color.Bisque;
            this.tbD7.Location = new System.Drawing.Point(228, 26);
            this.tbD7.Name = "tbD7";
            this.tbD7.Size = new System.Drawing.Size(29, 20);
            this.tbD7.TabIndex = 97;
            // 
            // tbD2
            // 
            this.tbD2.BackColor = System.Drawing.Color.Bisque;
            this.tbD2.Location = new System.Drawing.Point(69, 26);
            this.tbD2.Name = "tbD2";
            this.tbD2.Size = new System.Drawing.Size(29, 20);
            this.tbD2.TabIndex = 92;
            // 
            // tbD6
            // 
            this.tbD6.BackColor = System.Drawing.Color.Bisque;
            this.tbD6.Location = new System.Drawing.Point(196, 26);
            this.tbD6.Name = "tbD6";
            this.tbD6.Size = new System.Drawing.Size(29, 20);
            this.tbD6.TabIndex = 96;
            // 
            // tbD5
            // 
            this.tbD5.BackColor = System.Drawing.Color.Bisque;
            this.tbD5.Location = new System.Drawing.Point(164, 26);
            this.tbD5.Name = "tbD5";
            this.tbD5.Size = new System.Drawing.Size(29, 20);
            this.tbD5.TabIndex = 95;
            // 
            // tbD4
            // 
            this.tbD4.BackColor = System.Drawing.Color.Bisque;
            this.tbD4.Location = new System.Drawing.Point(132, 26);
            this.tbD4.Name = "tbD4";
            this.tbD4.Size = new System.Drawing.Size(29, 20);
            this.tbD4.TabIndex = 94;
            // 
            // tbD0
            // 
            this.tbD0.Location = new System.Drawing.Point(6, 26);
            this.tbD0.Name = "tbD0";
            this.tbD0.Size = new System.Drawing.Size(29, 20);
            this.tbD0.TabIndex = 90;
            // 
            // tbD3
            // 
            this.tbD3.BackColor = System.Drawing.Color.Bisque;
            this.tbD3.Location = new System.Drawing.Point(101, 26);
            this.tbD3.Name = "tbD3";
            this.tbD3.Size = new System.Drawing.Size(29, 20);
            this.tbD3.TabIndex = 93;
            // 
            // tbD1
            // 
            this.tbD1.Location = new System.Drawing.Point(37, 26);
            this.tbD1.Name = "tbD1";
            this.tbD1.Size = new System.Drawing.Size(29, 20);
            this.tbD1.TabIndex = 91;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(196, 10);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(55, 13);
            this.label13.TabIndex = 33;
            this.label13.Text = "RTC Data";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel1.Controls.Add(this.pbKvMaSave);
            this.panel1.Controls.Add(this.pbMaPlot);
            this.panel1.Controls.Add(this.pbKvPlot);
            this.panel1.Controls.Add(this.pAECPanel);
            this.panel1.Controls.Add(this.cbShowImage);
            this.panel1.Controls.Add(this.pbImageProfile);
            this.panel1.Controls.Add(this.tbPCJitter);
            this.panel1.Controls.Add(this.tbSJitter);
            this.panel1.Controls.Add(this.pbAECProfile);
            this.panel1.Controls.Add(this.pbPCJitter);
            this.panel1.Controls.Add(this.pbDrawAECSensorJitter);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(8, 468);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(314, 130);
            this.panel1.TabIndex = 35;
            // 
            // pbKvMaSave
            // 
            this.pbKvMaSave.BackColor = System.Drawing.Color.Bisque;
            this.pbKvMaSave.Location = new System.Drawing.Point(99, 71);
            this.pbKvMaSave.Name = "pbKvMaSave";
            this.pbKvMaSave.Size = new System.Drawing.Size(54, 48);
            this.pbKvMaSave.TabIndex = 67;
            this.pbKvMaSave.Text = "Save";
            this.pbKvMaSave.UseVisualStyleBackColor = false;
            this.pbKvMaSave.Click += new System.EventHandler(this.pbKvMaSave_Click);
            // 
            // pbMaPlot
            // 
            this.pbMaPlot.BackColor = System.Drawing.Color.Bisque;
            this.pbMaPlot.Location = new System.Drawing.Point(11, 97);
            this.pbMaPlot.Name = "pbMaPlot";
            this.pbMaPlot.Size = new System.Drawing.Size(85, 22);
            this.pbMaPlot.TabIndex = 66;
            this.pbMaPlot.Text = "mA Profile";
            this.pbMaPlot.UseVisualStyleBackColor = false;
            this.pbMaPlot.Click += new System.EventHandler(this.pbMaPlot_Click);
            // 
            // pbKvPlot
            // 
            this.pbKvPlot.BackColor = System.Drawing.Color.Bisque;
            this.pbKvPlot.Location = new System.Drawing.Point(11, 71);
            this.pbKvPlot.Name = "pbKvPlot";
            this.pbKvPlot.Size = new System.Drawing.Size(85, 22);
            this.pbKvPlot.TabIndex = 65;
            this.pbKvPlot.Text = "kV Profile";
            this.pbKvPlot.UseVisualStyleBackColor = false;
            this.pbKvPlot.Click += new System.EventHandler(this.pbKvPlot_Click);
            // 
            // pAECPanel
            // 
            this.pAECPanel.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.pAECPanel.Location = new System.Drawing.Point(304, 2);
            this.pAECPanel.Name = "pAECPanel";
            this.pAECPanel.Size = new System.Drawing.Size(10, 95);
            this.pAECPanel.TabIndex = 64;
            this.pAECPanel.Visible = false;
            this.pAECPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnSavePlot);
            // 
            // cbShowImage
            // 
            this.cbShowImage.AutoSize = true;
            this.cbShowImage.Location = new System.Drawing.Point(256, 22);
            this.cbShowImage.Name = "cbShowImage";
            this.cbShowImage.Size = new System.Drawing.Size(42, 17);
            this.cbShowImage.TabIndex = 61;
            this.cbShowImage.Text = "img";
            this.cbShowImage.UseVisualStyleBackColor = true;
            this.cbShowImage.CheckedChanged += new System.EventHandler(this.cbShowImage_CheckedChanged);
            // 
            // pbImageProfile
            // 
            this.pbImageProfile.BackColor = System.Drawing.Color.Bisque;
            this.pbImageProfile.Location = new System.Drawing.Point(168, 19);
            this.pbImageProfile.Name = "pbImageProfile";
            this.pbImageProfile.Size = new System.Drawing.Size(85, 22);
            this.pbImageProfile.TabIndex = 64;
            this.pbImageProfile.Text = "Image Profile";
            this.pbImageProfile.UseVisualStyleBackColor = false;
            this.pbImageProfile.Click += new System.EventHandler(this.pbImageProfile_Click);
            // 
            // tbPCJitter
            // 
            this.tbPCJitter.BackColor = System.Drawing.Color.Wheat;
            this.tbPCJitter.Location = new System.Drawing.Point(102, 43);
            this.tbPCJitter.Name = "tbPCJitter";
            this.tbPCJitter.Size = new System.Drawing.Size(51, 20);
            this.tbPCJitter.TabIndex = 63;
            // 
            // tbSJitter
            // 
            this.tbSJitter.BackColor = System.Drawing.Color.Wheat;
            this.tbSJitter.Location = new System.Drawing.Point(102, 19);
            this.tbSJitter.Name = "tbSJitter";
            this.tbSJitter.Size = new System.Drawing.Size(51, 20);
            this.tbSJitter.TabIndex = 62;
            // 
            // pbAECProfile
            // 
            this.pbAECProfile.BackColor = System.Drawing.Color.Bisque;
            this.pbAECProfile.Location = new System.Drawing.Point(168, 43);
            this.pbAECProfile.Name = "pbAECProfile";
            this.pbAECProfile.Size = new System.Drawing.Size(85, 22);
            this.pbAECProfile.TabIndex = 58;
            this.pbAECProfile.Text = "AEC Profile";
            this.pbAECProfile.UseVisualStyleBackColor = false;
            this.pbAECProfile.Click += new System.EventHandler(this.pbAECProfile_Click);
            // 
            // pbPCJitter
            // 
            this.pbPCJitter.BackColor = System.Drawing.Color.Bisque;
            this.pbPCJitter.Location = new System.Drawing.Point(11, 43);
            this.pbPCJitter.Name = "pbPCJitter";
            this.pbPCJitter.Size = new System.Drawing.Size(85, 22);
            this.pbPCJitter.TabIndex = 57;
            this.pbPCJitter.Text = "PC Jitter";
            this.pbPCJitter.UseVisualStyleBackColor = false;
            this.pbPCJitter.Click += new System.EventHandler(this.pbPCJitter_Click);
            // 
            // pbDrawAECSensorJitter
            // 
            this.pbDrawAECSensorJitter.BackColor = System.Drawing.Color.Bisque;
            this.pbDrawAECSensorJitter.Location = new System.Drawing.Point(11, 19);
            this.pbDrawAECSensorJitter.Name = "pbDrawAECSensorJitter";
            this.pbDrawAECSensorJitter.Size = new System.Drawing.Size(85, 22);
            this.pbDrawAECSensorJitter.TabIndex = 56;
            this.pbDrawAECSensorJitter.Text = "Sensor Jitter";
            this.pbDrawAECSensorJitter.UseVisualStyleBackColor = false;
            this.pbDrawAECSensorJitter.Click += new System.EventHandler(this.pbDrawAEC_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(141, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 55;
            this.label1.Text = "AEC Controls";
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label26.Location = new System.Drawing.Point(14, 4);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(101, 13);
            this.label26.TabIndex = 63;
            this.label26.Text = "Image view controls";
            // 
            // pImageViewControls
            // 
            this.pImageViewControls.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.pImageViewControls.Controls.Add(this.pbClearRaw);
            this.pImageViewControls.Controls.Add(this.pbZoom);
            this.pImageViewControls.Controls.Add(this.pbTMJ1);
            this.pImageViewControls.Controls.Add(this.pbPreview);
            this.pImageViewControls.Controls.Add(this.label26);
            this.pImageViewControls.Controls.Add(this.pbSaveRaw);
            this.pImageViewControls.Controls.Add(this.pbRaw);
            this.pImageViewControls.Controls.Add(this.pbPrefiltered);
            this.pImageViewControls.Controls.Add(this.pbFinal);
            this.pImageViewControls.Location = new System.Drawing.Point(8, 392);
            this.pImageViewControls.Name = "pImageViewControls";
            this.pImageViewControls.Size = new System.Drawing.Size(538, 70);
            this.pImageViewControls.TabIndex = 65;
            // 
            // pbClearRaw
            // 
            this.pbClearRaw.BackColor = System.Drawing.Color.Bisque;
            this.pbClearRaw.Location = new System.Drawing.Point(450, 14);
            this.pbClearRaw.Name = "pbClearRaw";
            this.pbClearRaw.Size = new System.Drawing.Size(73, 22);
            this.pbClearRaw.TabIndex = 67;
            this.pbClearRaw.Text = "Clear Raw";
            this.pbClearRaw.UseVisualStyleBackColor = false;
            this.pbClearRaw.Click += new System.EventHandler(this.pbClearRaw_Click);
            // 
            // pbZoom
            // 
            this.pbZoom.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.pbZoom.Location = new System.Drawing.Point(368, 40);
            this.pbZoom.Name = "pbZoom";
            this.pbZoom.Size = new System.Drawing.Size(51, 23);
            this.pbZoom.TabIndex = 66;
            this.pbZoom.Text = "Zoom";
            this.pbZoom.UseVisualStyleBackColor = false;
            this.pbZoom.Click += new System.EventHandler(this.pbZoom_Click);
            // 
            // pbTMJ1
            // 
            this.pbTMJ1.BackColor = System.Drawing.Color.Bisque;
            this.pbTMJ1.Location = new System.Drawing.Point(226, 41);
            this.pbTMJ1.Name = "pbTMJ1";
            this.pbTMJ1.Size = new System.Drawing.Size(51, 22);
            this.pbTMJ1.TabIndex = 65;
            this.pbTMJ1.Text = "TMJ1";
            this.pbTMJ1.UseVisualStyleBackColor = false;
            this.pbTMJ1.Click += new System.EventHandler(this.pbTMJ1_Click);
            // 
            // pbPreview
            // 
            this.pbPreview.BackColor = System.Drawing.Color.Bisque;
            this.pbPreview.Location = new System.Drawing.Point(67, 41);
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.Size = new System.Drawing.Size(70, 22);
            this.pbPreview.TabIndex = 64;
            this.pbPreview.Text = "Preview";
            this.pbPreview.UseVisualStyleBackColor = false;
            this.pbPreview.Click += new System.EventHandler(this.pbPreview_Click);
            // 
            // pbSaveRaw
            // 
            this.pbSaveRaw.BackColor = System.Drawing.Color.Bisque;
            this.pbSaveRaw.Location = new System.Drawing.Point(449, 40);
            this.pbSaveRaw.Name = "pbSaveRaw";
            this.pbSaveRaw.Size = new System.Drawing.Size(74, 22);
            this.pbSaveRaw.TabIndex = 59;
            this.pbSaveRaw.Text = "Save Raw";
            this.pbSaveRaw.UseVisualStyleBackColor = false;
            this.pbSaveRaw.Click += new System.EventHandler(this.pbSave_Click);
            // 
            // pbRaw
            // 
            this.pbRaw.BackColor = System.Drawing.Color.Bisque;
            this.pbRaw.Location = new System.Drawing.Point(11, 41);
            this.pbRaw.Name = "pbRaw";
            this.pbRaw.Size = new System.Drawing.Size(51, 22);
            this.pbRaw.TabIndex = 56;
            this.pbRaw.Text = "Raw";
            this.pbRaw.UseVisualStyleBackColor = false;
            this.pbRaw.Click += new System.EventHandler(this.pbRaw_Click);
            // 
            // pbPrefiltered
            // 
            this.pbPrefiltered.BackColor = System.Drawing.Color.Bisque;
            this.pbPrefiltered.Location = new System.Drawing.Point(143, 41);
            this.pbPrefiltered.Name = "pbPrefiltered";
            this.pbPrefiltered.Size = new System.Drawing.Size(75, 22);
            this.pbPrefiltered.TabIndex = 57;
            this.pbPrefiltered.Text = "PreFilter";
            this.pbPrefiltered.UseVisualStyleBackColor = false;
            this.pbPrefiltered.Click += new System.EventHandler(this.pbPrefiltered_Click);
            // 
            // pbFinal
            // 
            this.pbFinal.BackColor = System.Drawing.Color.Bisque;
            this.pbFinal.Location = new System.Drawing.Point(283, 41);
            this.pbFinal.Name = "pbFinal";
            this.pbFinal.Size = new System.Drawing.Size(51, 22);
            this.pbFinal.TabIndex = 58;
            this.pbFinal.Text = "Final";
            this.pbFinal.UseVisualStyleBackColor = false;
            this.pbFinal.Click += new System.EventHandler(this.pbFinal_Click);
            // 
            // pImagepanel
            // 
            this.pImagepanel.Controls.Add(this.pAECPlot);
            this.pImagepanel.Controls.Add(this.ImageDisplay);
            this.pImagepanel.Location = new System.Drawing.Point(8, 8);
            this.pImagepanel.Name = "pImagepanel";
            this.pImagepanel.Size = new System.Drawing.Size(48, 266);
            this.pImagepanel.TabIndex = 36;
            // 
            // pAECPlot
            // 
            this.pAECPlot.Location = new System.Drawing.Point(3, 192);
            this.pAECPlot.Name = "pAECPlot";
            this.pAECPlot.Size = new System.Drawing.Size(39, 19);
            this.pAECPlot.TabIndex = 63;
            this.pAECPlot.TabStop = false;
            this.pAECPlot.Visible = false;
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.panel4.Controls.Add(this.label32);
            this.panel4.Controls.Add(this.label31);
            this.panel4.Controls.Add(this.label30);
            this.panel4.Controls.Add(this.tbSeq);
            this.panel4.Controls.Add(this.tbXmlName);
            this.panel4.Controls.Add(this.pbApplyFilters);
            this.panel4.Location = new System.Drawing.Point(329, 468);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(218, 130);
            this.panel4.TabIndex = 68;
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point(12, 48);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(26, 13);
            this.label32.TabIndex = 69;
            this.label32.Text = "Seq";
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(12, 24);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(29, 13);
            this.label31.TabIndex = 62;
            this.label31.Text = "XML";
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(89, 3);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(64, 13);
            this.label30.TabIndex = 57;
            this.label30.Text = "Filter engine";
            // 
            // tbSeq
            // 
            this.tbSeq.Location = new System.Drawing.Point(47, 48);
            this.tbSeq.Name = "tbSeq";
            this.tbSeq.Size = new System.Drawing.Size(157, 20);
            this.tbSeq.TabIndex = 68;
            // 
            // tbXmlName
            // 
            this.tbXmlName.Location = new System.Drawing.Point(47, 19);
            this.tbXmlName.Name = "tbXmlName";
            this.tbXmlName.Size = new System.Drawing.Size(157, 20);
            this.tbXmlName.TabIndex = 67;
            this.tbXmlName.TextChanged += new System.EventHandler(this.OnXMLTextChanged);
            // 
            // pbApplyFilters
            // 
            this.pbApplyFilters.BackColor = System.Drawing.Color.Bisque;
            this.pbApplyFilters.Location = new System.Drawing.Point(129, 84);
            this.pbApplyFilters.Name = "pbApplyFilters";
            this.pbApplyFilters.Size = new System.Drawing.Size(74, 22);
            this.pbApplyFilters.TabIndex = 66;
            this.pbApplyFilters.Text = "Apply Filters";
            this.pbApplyFilters.UseVisualStyleBackColor = false;
            this.pbApplyFilters.Click += new System.EventHandler(this.pbApplyFilters_Click);
            // 
            // ImgPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.ClientSize = new System.Drawing.Size(1081, 602);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.pImagepanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pImageViewControls);
            this.Controls.Add(this.cbShowImg);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.StateMachinePanel);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ImgPanel";
            this.Text = "PAN Device Monitor";
            this.TopMost = true;
            this.Activated += new System.EventHandler(this.OnTestToolActivated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnTestToolLoad);
            this.Shown += new System.EventHandler(this.OnFormShown);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDropForm);
            this.StateMachinePanel.ResumeLayout(false);
            this.StateMachinePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImageDisplay)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pImageContainer.ResumeLayout(false);
            this.pImageContainer.PerformLayout();
            this.cbShowImg.ResumeLayout(false);
            this.cbShowImg.PerformLayout();
            this.gbCollimSubproc.ResumeLayout(false);
            this.gbCollimSubproc.PerformLayout();
            this.gbProc.ResumeLayout(false);
            this.gbProc.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pImageViewControls.ResumeLayout(false);
            this.pImageViewControls.PerformLayout();
            this.pImagepanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pAECPlot)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Handles one real-time debug event. It passes the raw incoming and outgoing bytes to the
        /// monitor boxes and fills the D1–D4 boxes and the RTC version through BeginInvoke.
        /// </summary>
        public void rtcstate_DebugRtcEvent(object sender, StmFromRealTimeEventArgs Args, byte[] datain, byte[] dataout)
        {
            // Events that arrive before OnFormShown are dropped.
            if (this.AllowEvents)
            {
                // Throttles updates to half the events. The first event after Shown finds
                // SkipStatus false, sets it to true and updates the screen. The second finds it
                // true, resets it and skips. So events 1, 3 and 5 update the screen and events 2
                // and 4 do not.
                if (this.SkipStatus)
                {
                    this.SkipStatus = false;
                }
                else
                {
                    this.SkipStatus = true;
                    try
                    {
                        MethodInvoker method = null;
                        if (method == null)
                        {
                            method = delegate
                            {
                                this.UpdateProtocolMonitor(datain, dataout);
                                // Reads datain bytes 11 to 14 into D1–D4, so the incoming packet
                                // must hold at least 15 bytes.
                                this.tbData1.Text = datain[11].ToString();
                                this.tbData2.Text = datain[12].ToString();
                                this.tbData3.Text = datain[13].ToString();
                                this.tbData4.Text = datain[14].ToString();
                                // The version is written only while the box is empty or shows
                                // "0/0", so the first real version is kept afterwards. Version
                                // appears in hex and protocol in decimal: version 0x1A with
                                // protocol 3 gives "1A/3".
                                if ((this.tbRTCVerson.Text == "") || this.tbRTCVerson.Text.Contains("0/0"))
                                {
                                    this.tbRTCVerson.Text = Args.CurrentParameters.CurrentRealTimeParameters.Version.ToString("X") + "/" + Args.CurrentParameters.CurrentRealTimeParameters.ProtocolVersion.ToString();
                                }
                            };
                        }
                        // The update runs later on the UI thread. The catch covers only queuing
                        // the delegate, not errors raised while the delegate runs.
                        base.BeginInvoke(method);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Shows each incoming byte in hex in ScreenDataIn and each outgoing byte in ScreenDataOut,
        /// so 255 appears as "FF". The arrays must be at least as long as the byte arrays passed
        /// in, 16 and 8 entries.
        /// </summary>
        private void UpdateProtocolMonitor(byte[] datain, byte[] dataout)
        {
            int index;
            if (datain != null)
            {
                for (index = 0; index < datain.Length; index++)
                {
                    this.ScreenDataIn[index].Text = datain[index].ToString("X");
                }
                // Clears the input boxes past the end of the packet. A 12-byte packet fills
                // tbD0–tbD11 and blanks tbD12–tbD15. The output boxes get no such clearing, so
                // longer earlier output stays visible.
                for (; index < this.ScreenDataIn.Length; index++)
                {
                    this.ScreenDataIn[index].Text = "";
                }
            }
            if (dataout != null)
            {
                for (index = 0; index < dataout.Length; index++)
                {
                    this.ScreenDataOut[index].Text = dataout[index].ToString("X");
                }
            }
        }

        /// <summary>
        /// Runs the error update on the UI thread. Only a nonzero system error code overwrites the
        /// RTC error and sub-error boxes. A later zero code leaves the last error on screen until
        /// Clear error empties the boxes.
        /// </summary>
        private void cmmanager_DebugStmEvent(object sender, StmToControlModuleEventArgs args)
        {
            base.BeginInvoke((MethodInvoker)delegate
            {
                StmDeviceParameters currentParameters = args.CurrentParameters;
                if (currentParameters.SystemErrorCode != 0)
                {
                    this.tbRTCError.Text = currentParameters.SystemErrorCode.ToString();
                    this.tbRTCSuberror.Text = currentParameters.SubSystemErrorCode.ToString();
                }
            });
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread every 2000 ms. It copies device properties
        /// into locals first, then queues a single delegate that writes all the controls on the UI
        /// thread. Any exception raised while reading the device is traced as a warning rather than
        /// thrown, so later ticks still run.
        /// </summary>
        public void OnStateTimeout(object e)
        {
            uint firmwareValue;
            uint fwByte3;
            uint fwByte2;
            uint fwByte1;
            uint fwByte0;
            MethodInvoker method = null;
            string text = "";
            string serialNumber = "";
            string firmwareVersion = "";
            string stmVersion = "";
            string sensorError = "";
            string sequence = "";
            string version = "";
            string sensortype = "";
            bool isDkCalibration = false;
            bool isSensorCalibrated = false;
            bool isPanConnected = false;
            bool isHeartbitReceived = false;
            bool isAngleCalibration = false;
            bool verifycal = false;
            bool collimatorBypass = false;
            try
            {
                if (this.pandevice != null)
                {
                    // When the device reports that the tool should close, this tick detaches the
                    // STM handler, disposes the shared timer and closes the form instead of
                    // updating it.
                    if (this.pandevice.TestToolClose)
                    {
                        this.cmmanager.DebugStmEvent -= new EventHandler<StmToControlModuleEventArgs>(this.cmmanager_DebugStmEvent);
                        statusTimer.Dispose();
                        statusTimer = null;
                        base.Close();
                    }
                    else
                    {
                        sequence = this.pandevice.PreFilterButtons.DefaultSequence;
                        isDkCalibration = this.pandevice.IsDkCalibration;
                        serialNumber = this.pandevice.SerialNumber;
                        firmwareVersion = this.pandevice.SensorFirmwareVersion;
                        version = "13";
                        sensortype = this.pandevice.Sensortype;
                        collimatorBypass = this.pandevice.CollimatorCalBypass;
                        int zoomFactor = this.pandevice.ZoomFactor;
                        int imageOffset = this.pandevice.ImageOffset;
                        // The firmware version arrives as a decimal number whose four bytes form
                        // "b3.b2/b1.b0". For example, "16909060" is 0x01020304 and gives
                        // "1.2/3.4". Text that is not numeric or does not fit a uint shows
                        // "INVALID", and an empty string stays empty.
                        if (firmwareVersion != "")
                        {
                            try
                            {
                                firmwareValue = Convert.ToUInt32(firmwareVersion);
                                fwByte3 = (firmwareValue >> 0x18) & 0xff;
                                fwByte2 = (firmwareValue >> 0x10) & 0xff;
                                fwByte1 = (firmwareValue >> 8) & 0xff;
                                fwByte0 = firmwareValue & 0xff;
                                firmwareVersion = fwByte3.ToString() + "." + fwByte2.ToString() + "/" + fwByte1.ToString() + "." + fwByte0.ToString();
                            }
                            catch (Exception)
                            {
                                firmwareVersion = "INVALID";
                            }
                        }
                        stmVersion = this.pandevice.StmVersion;
                        text = this.pandevice.SensorCalibrationState.ToString();
                        sensorError = this.pandevice.SensorErrorState.ToString();
                        SolriDor.Filters.PFImage darkCurrentImage = this.pandevice.DarkCurrentImage;
                        SolriDor.Filters.PFImage gainOffsetImage = this.pandevice.GainOffsetImage;
                        bool isGainCalibration = this.pandevice.IsGainCalibration;
                        isSensorCalibrated = this.pandevice.IsSensorCalibrated;
                        isPanConnected = this.pandevice.IsPanConnected;
                        isHeartbitReceived = this.pandevice.IsHeartbitReceived;
                        int digitalGain = this.pandevice.DigitalGain;
                        isAngleCalibration = this.pandevice.IsAngleCalibration;
                        verifycal = this.pandevice.IsVerifyCalibration;
                        this.pandevice.SensorCal.numcalpoints.ToString();
                        if (this.pandevice.SensorCal.numcalpoints > 0)
                        {
                            this.pandevice.SensorCal.gainprofile[this.pandevice.SensorCal.numcalpoints - 1].targetgain.ToString();
                            this.pandevice.SensorCal.numblemishes.ToString();
                            string.Concat(new object[] { this.pandevice.SensorCal.gapstart, "-", this.pandevice.SensorCal.gapend });
                        }
                        int numblemishes = this.pandevice.SensorCal.numblemishes;
                        int numcalpoints = this.pandevice.SensorCal.numcalpoints;
                        if (method == null)
                        {
                            method = () =>
                            {
                                if (this.pandevice != null)
                                {
                                    // Each view button is enabled only while its image exists, so
                                    // Raw, Preview, PreFilter, Final and TMJ1 cannot be pressed
                                    // with nothing to show.
                                    if (this.pandevice.ImageSnapshot1 != null)
                                    {
                                        this.pbRaw.Enabled = true;
                                    }
                                    else
                                    {
                                        this.pbRaw.Enabled = false;
                                    }
                                    if (this.pandevice.PreviewImage != null)
                                    {
                                        this.pbPreview.Enabled = true;
                                    }
                                    else
                                    {
                                        this.pbPreview.Enabled = false;
                                    }
                                    if (this.pandevice.ImageSnapshot2 != null)
                                    {
                                        this.pbPrefiltered.Enabled = true;
                                    }
                                    else
                                    {
                                        this.pbPrefiltered.Enabled = false;
                                    }
                                    if (this.pandevice.ImageSnapshot3 != null)
                                    {
                                        this.pbFinal.Enabled = true;
                                    }
                                    else
                                    {
                                        this.pbFinal.Enabled = false;
                                    }
                                    if (this.pandevice.TMJImage != null)
                                    {
                                        this.pbTMJ1.Enabled = true;
                                    }
                                    else
                                    {
                                        this.pbTMJ1.Enabled = false;
                                    }
                                    // SegmentMap bits drive the five indicators: bit 0 for RM, 1
                                    // for R, 2 for C, 3 for L and 4 for LM. A set bit checks the
                                    // indicator and colours it light green; a clear bit unchecks
                                    // it and colours it bisque. A map of 0x05 lights RM and C.
                                    if ((this.pandevice.SegmentMap & (ushort)1) == 1)
                                    {
                                        this.RM_Segment.ForeColor = System.Drawing.Color.LightGreen;
                                        this.RM_Segment.Checked = true;
                                    }
                                    else
                                    {
                                        this.RM_Segment.ForeColor = System.Drawing.Color.Bisque;
                                        this.RM_Segment.Checked = false;
                                    }
                                    if ((this.pandevice.SegmentMap & 2) == 2)
                                    {
                                        this.R_Segment.ForeColor = System.Drawing.Color.LightGreen;
                                        this.R_Segment.Checked = true;
                                    }
                                    else
                                    {
                                        this.R_Segment.ForeColor = System.Drawing.Color.Bisque;
                                        this.R_Segment.Checked = false;
                                    }
                                    if ((this.pandevice.SegmentMap & 4) == 4)
                                    {
                                        this.C_Segment.ForeColor = System.Drawing.Color.LightGreen;
                                        this.C_Segment.Checked = true;
                                    }
                                    else
                                    {
                                        this.C_Segment.ForeColor = System.Drawing.Color.Bisque;
                                        this.C_Segment.Checked = false;
                                    }
                                    if ((this.pandevice.SegmentMap & 8) == 8)
                                    {
                                        this.L_Segment.ForeColor = System.Drawing.Color.LightGreen;
                                        this.L_Segment.Checked = true;
                                    }
                                    else
                                    {
                                        this.L_Segment.ForeColor = System.Drawing.Color.Bisque;
                                        this.L_Segment.Checked = false;
                                    }
                                    if ((this.pandevice.SegmentMap & 0x10) == 0x10)
                                    {
                                        this.LM_Segment.ForeColor = System.Drawing.Color.LightGreen;
                                        this.LM_Segment.Checked = true;
                                    }
                                    else
                                    {
                                        this.LM_Segment.ForeColor = System.Drawing.Color.Bisque;
                                        this.LM_Segment.Checked = false;
                                    }
                                    this.lbImgOffset.Text = "Offs:" + imageOffset.ToString();
                                    // Driver, user action, RTC and control-module states come from
                                    // the STM manager's last system state rather than from the
                                    // device object.
                                    this.tbDriverState.Text = this.stmstate.LastSystemState.DriverState.ToString();
                                    this.tbDriverVersion.Text = stmVersion;
                                    this.tbUserAction.Text = this.stmstate.LastSystemState.UserAction.ToString();
                                    this.tbRTCState.Text = this.stmstate.LastSystemState.RealTimeState.ToString();
                                    this.tbCMtate.Text = this.stmstate.LastSystemState.ControlModuleState.ToString();
                                    // While the dark-current calibration flag is set, the sensor
                                    // box shows the sensor calibration state instead of the STM
                                    // sensor state.
                                    if (isDkCalibration)
                                    {
                                        this.tbSensorSt.Text = text;
                                    }
                                    else
                                    {
                                        this.tbSensorSt.Text = this.stmstate.LastSystemState.SensorState.ToString();
                                    }
                                    this.tbSensorSerialNumber.Text = serialNumber;
                                    this.tbSensorVersion.Text = firmwareVersion;
                                    // Each status button is coloured light green when its flag is
                                    // true and silver when it is false. The calibrate-angle and
                                    // verify buttons further down use bisque for false.
                                    if (isSensorCalibrated)
                                    {
                                        this.pbCalibration.BackColor = System.Drawing.Color.LightGreen;
                                    }
                                    else
                                    {
                                        this.pbCalibration.BackColor = System.Drawing.Color.Silver;
                                    }
                                    if (isPanConnected)
                                    {
                                        this.pbConnection.BackColor = System.Drawing.Color.LightGreen;
                                    }
                                    else
                                    {
                                        this.pbConnection.BackColor = System.Drawing.Color.Silver;
                                    }
                                    if (isHeartbitReceived)
                                    {
                                        this.pbHeartbit.BackColor = System.Drawing.Color.LightGreen;
                                    }
                                    else
                                    {
                                        this.pbHeartbit.BackColor = System.Drawing.Color.Silver;
                                    }
                                    if (collimatorBypass)
                                    {
                                        this.pbCollimatorBypass.BackColor = System.Drawing.Color.LightGreen;
                                    }
                                    else
                                    {
                                        this.pbCollimatorBypass.BackColor = System.Drawing.Color.Silver;
                                    }
                                    this.tbSensorError.Text = sensorError;
                                    if (isAngleCalibration)
                                    {
                                        this.pbCalibrateAngle.BackColor = System.Drawing.Color.LightGreen;
                                    }
                                    else
                                    {
                                        this.pbCalibrateAngle.BackColor = System.Drawing.Color.Bisque;
                                    }
                                    if (verifycal)
                                    {
                                        this.pbVerifyCalibration.BackColor = System.Drawing.Color.LightGreen;
                                    }
                                    else
                                    {
                                        this.pbVerifyCalibration.BackColor = System.Drawing.Color.Bisque;
                                    }
                                    // The kV and mA plot buttons are enabled once an AEC profile
                                    // exists. This handler does not disable them again.
                                    if (this.pandevice.ImageAECProfile != null)
                                    {
                                        this.pbKvPlot.Enabled = true;
                                        this.pbMaPlot.Enabled = true;
                                    }
                                    // Collimator geometry labels: left, centre and right X on one
                                    // line, then top, centre and bottom on the next.
                                    Label lbCenterX = this.lbCenterX;
                                    string[] strArray = new string[6];
                                    strArray[0] = "LX=";
                                    strArray[1] = this.pandevice.CollimatorLX.ToString();
                                    strArray[2] = " CX=";
                                    strArray[3] = this.pandevice.CenterX.ToString();
                                    strArray[4] = " RX=";
                                    strArray[5] = this.pandevice.CollimatorRX.ToString();
                                    lbCenterX.Text = string.Concat(strArray);
                                    this.lbCenterY.Text = "T=" + this.pandevice.CollimatorLY.ToString() + " C=" + this.pandevice.CenterY.ToString() + " B=" + this.pandevice.CollimatorRY.ToString();
                                    // The "F" format uses the current culture's default decimal
                                    // digits, so under a two-digit culture an angle of 12.5 shows
                                    // as "Angle = 12.50 ".
                                    string str = string.Format("Angle = {0:F} ", this.pandevice.AngleX);
                                    this.lbAngle.Text = str;
                                    this.tbFilterSeq.Text = sequence;
                                    this.tbCMVersion.Text = version;
                                    // Shows sensor type and zoom factor as "type/zoom". Both were
                                    // read on the timer thread before the delegate was queued.
                                    this.tbSensorType.Text = sensortype + "/" + zoomFactor.ToString();
                                }
                            };
                        }
                        base.BeginInvoke(method);
                    }
                }
            }
            catch (Exception exception)
            {
                MelraviaTrace.TraceWarning("InvokeSCMessageHandler Error: " + exception.Message);
            }
        }

        /// <summary>
        /// Detaches the STM handler and disposes the shared timer first, so no further event or
        /// tick arrives while the form closes. It then handles the zoom dialog and the filter
        /// thread, and finally tells the device the tool has closed.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            this.cmmanager.DebugStmEvent -= new EventHandler<StmToControlModuleEventArgs>(this.cmmanager_DebugStmEvent);
            if (statusTimer != null)
            {
                statusTimer.Dispose();
                statusTimer = null;
            }
            if (!this.ZoomWindowOpened && (this.ZoomDlg != null))
            {
                this.ZoomDlg.Close();
            }
            if (!this.FilterToolClose && (this.FilterTestToolThread != null))
            {
                this.FilterToolClose = true;
                // Waits up to 2000 ms for the filter thread to finish before falling back to
                // Abort.
                if (!this.FilterTestToolThread.Join(0x7d0))
                {
                    this.FilterTestToolThread.Abort();
                }
            }
            // Sets the device's TestToolClose flag. OnStateTimeout reads the same flag to decide
            // that the form should close.
            this.pandevice.TestToolClose = true;
        }

        /// <summary>
        /// Turns dropped TIFF files into completed monochrome device messages and passes each one
        /// to the device's message handler, just as if the image had come from the service.
        /// IsCorrect follows the "Apply HW Prefilters" box.
        /// </summary>
        private void OnDropFile(object sender, DragEventArgs e)
        {
            // Expects a file-drop payload, which OnDragEnter is the only path to admit.
            string[] data = (string[])e.Data.GetData(DataFormats.FileDrop);
            DeviceMessageArgs args = new DeviceMessageArgs();
            try
            {
                // Files are handled in drop order. An exception in any file stops the loop
                // silently, so dropping a.tif and then b.tif where a.tif fails to load sends
                // neither.
                foreach (string str in data)
                {
                    string upper = str.ToUpper();
                    // The test uses the upper-cased full path, and ".TIF" alone already matches
                    // ".tiff" names. Files of other types, such as .png, are skipped.
                    if (upper.Contains(".TIF") || upper.Contains(".TIFF"))
                    {
                        SolriDor.Filters.PDSImage image = new SolriDor.Filters.PDSImage();
                        // Opened read-only with shared reading, so other readers can keep the file
                        // open at the same time.
                        Stream stream = new FileStream(str, FileMode.Open, FileAccess.Read, FileShare.Read);
                        if (image != null)
                        {
                            args.SrvMessage = new DeviceMessage();
                            args.SrvMessage.IsImage = true;
                            args.SrvMessage.IsCorrect = this.cbPrefilters.Checked;
                            args.SrvMessage.IsImageCompleted = true;
                            args.SrvMessage.PdsImage = new SolriDor.Filters.PDSImage();
                            args.SrvMessage.PdsImage.FilterImage = new SolriDor.Filters.PFImage(stream, "TIFF");
                            args.SrvMessage.PdsImage.Chromaticity = SolriDor.Filters.ImageChromaticity.MONOCHROME;
                            // The image header sizes come from the decoded TIFF, so the message
                            // describes the picture it actually carries.
                            args.SrvMessage.PdsImage.ImageHeight = (uint)args.SrvMessage.PdsImage.FilterImage.Height;
                            args.SrvMessage.PdsImage.ImageWidth = (uint)args.SrvMessage.PdsImage.FilterImage.Width;
                            args.SrvMessage.PdsImage.ImgMode = SolriDor.Filters.ImageMode.SINGLEPIX;
                            args.SrvMessage.PdsImage.SensorSerialNumber = "";
                            args.SrvMessage.PdsImage.UnitSerialNumber = "";
                            stream.Close();
                        }
                        if (this.pandevice != null)
                        {
                            this.pandevice.InvokeSCMessageHandler(null, args);
                        }
                        stream.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Accepts only file drops. Text or other payloads show the no-drop cursor, so OnDropFile
        /// never runs for them.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void pbFindOffsets_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends the calibrate-angle request first and then NextStep, so the procedure is selected
        /// before it is told to advance.
        /// </summary>
        private void pbCalibrateAngle_Click(object sender, EventArgs e)
        {
            this.pandevice.GetCMState().OnSignalToStm(MaintenanceProcedure.StartCalibrateAngle);
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.NextStep);
        }

        /// <summary>
        /// Same two-signal order as Calibrate Angle, with the verify-calibration request.
        /// </summary>
        private void pbVerifyCalibration_Click(object sender, EventArgs e)
        {
            this.pandevice.GetCMState().OnSignalToStm(MaintenanceProcedure.StartVerifyCalibration);
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.NextStep);
        }

        private void pbCalibrate_Click(object sender, EventArgs e)
        {
            MethodInvoker method = null;
            if (this.pandevice != null)
            {
                if (method == null)
                {
                    method = delegate
                    {
                        SolriDor.Panoramic.SensorController.SensorCalibrationErrors errors = this.pandevice.CalibrateSensor();
                        this.tbSensorError.Text = errors.ToString();
                    };
                }
                base.BeginInvoke(method);
            }
        }

        /// <summary>
        /// Maps the selected bypass entry to a simulated sensor state. Any listed state turns
        /// SensorBypass on and sets SensorBypassState. "Live Sensor" is not a key in the table, so
        /// it falls through and turns bypass off. For example, "WaitXRay" looks up 4, which sets
        /// bypass on with state WaitXRay.
        /// </summary>
        private void cbSensorBuypass_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                string str;
                if ((str = this.cbSensorBypass.SelectedItem.ToString()) != null)
                {
                    // The table is rebuilt on each change. Its eleven keys match every combo entry
                    // except "Live Sensor".
                    Dictionary<string, int> dictionary = new Dictionary<string, int>(11)
                    {
                        { 
                            "Unknown",
                            0
                        },
                        { 
                            "Offline",
                            1
                        },
                        { 
                            "Idle",
                            2
                        },
                        { 
                            "Clear",
                            3
                        },
                        { 
                            "WaitXRay",
                            4
                        },
                        { 
                            "Processing",
                            5
                        },
                        { 
                            "ImageReady",
                            6
                        },
                        { 
                            "ImageAcquired",
                            7
                        },
                        { 
                            "ProcedureComplete",
                            8
                        },
                        { 
                            "ProcedureFailed",
                            9
                        },
                        { 
                            "SensorError",
                            10
                        }
                    };
                    int num;
                    if (dictionary.TryGetValue(str, out num))
                    {
                        switch (num)
                        {
                            case 0:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.Unknown;
                                return;

                            case 1:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.Offline;
                                return;

                            case 2:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.Idle;
                                return;

                            case 3:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.Clear;
                                return;

                            case 4:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.WaitXRay;
                                return;

                            case 5:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.Processing;
                                return;

                            case 6:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.ImageReady;
                                return;

                            case 7:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.ImageAcquired;
                                return;

                            case 8:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.ProcedureComplete;
                                return;

                            case 9:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.ProcedureFailed;
                                return;

                            // The entry text "SensorError" maps to the state named Error.
                            case 10:
                                this.pandevice.SensorBypass = true;
                                this.pandevice.SensorBypassState = SolriDor.ProductPAN.StmSensorState.Error;
                                return;
                        }
                    }
                }
                // Reached only when no table entry matched, which in practice means "Live Sensor"
                // was chosen.
                this.pandevice.SensorBypass = false;
            }
        }

        private void pbResend_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.DeviceParameterGet("LASTIMAGE");
            }
        }

        /// <summary>
        /// Forces the sensor error the device reports. "None", and any text that matches no case,
        /// clears it to None.
        /// </summary>
        private void cbErrorCode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                switch (this.cbErrorCode.SelectedItem.ToString())
                {
                    case "CalibrationRequired":
                        this.pandevice.SensorError = StmSensorError.CalibrationRequired;
                        break;

                    case "IncorrectImageLength":
                        this.pandevice.SensorError = StmSensorError.IncorrectImageLength;
                        break;

                    case "ConsumerRequired":
                        this.pandevice.SensorError = StmSensorError.ConsumerRequired;
                        break;

                    case "VoltageIncreaseRequired":
                        this.pandevice.SensorError = StmSensorError.VoltageIncreaseRequired;
                        break;

                    case "VoltageDecreaseRequired":
                        this.pandevice.SensorError = StmSensorError.VoltageDecreaseRequired;
                        break;

                    default:
                        this.pandevice.SensorError = StmSensorError.None;
                        break;
                }
            }
        }

        /// <summary>
        /// The three-state box cycles Checked → Indeterminate → Unchecked on clicks, so the device
        /// steps DYNAMIC → NONE → STATIC. Each state also relabels the box.
        /// </summary>
        private void cbCorrChanged_CheckedChanged(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                if (this.cbCorrType.CheckState == CheckState.Checked)
                {
                    this.pandevice.ImageCorrectionType = SolriDor.Filters.ImageCorrection.DYNAMIC;
                    this.cbCorrType.Text = "Corr: Dynamic";
                }
                if (this.cbCorrType.CheckState == CheckState.Unchecked)
                {
                    this.pandevice.ImageCorrectionType = SolriDor.Filters.ImageCorrection.STATIC;
                    this.cbCorrType.Text = "Corr: Static";
                }
                if (this.cbCorrType.CheckState == CheckState.Indeterminate)
                {
                    this.pandevice.ImageCorrectionType = SolriDor.Filters.ImageCorrection.NONE;
                    this.cbCorrType.Text = "Corr: Dyn. Est.";
                }
            }
        }

        /// <summary>
        /// Moves the checkbox to match a device correction type. Because pandevice is already set
        /// when this is called, the state change fires cbCorrChanged_CheckedChanged, which writes
        /// the same type back. For NONE, that handler then replaces the "Corr: Dyn.Est" set here
        /// with "Corr: Dyn. Est.". Any other type leaves the box unchanged.
        /// </summary>
        private void SetCorrectionType(SolriDor.Filters.ImageCorrection type)
        {
            if (type == SolriDor.Filters.ImageCorrection.DYNAMIC)
            {
                this.cbCorrType.Text = "Corr: Dynamic";
                this.cbCorrType.CheckState = CheckState.Checked;
            }
            if (type == SolriDor.Filters.ImageCorrection.STATIC)
            {
                this.cbCorrType.Text = "Corr: Static";
                this.cbCorrType.CheckState = CheckState.Unchecked;
            }
            if (type == SolriDor.Filters.ImageCorrection.NONE)
            {
                this.cbCorrType.Text = "Corr: Dyn.Est";
                this.cbCorrType.CheckState = CheckState.Indeterminate;
            }
        }

        /// <summary>
        /// Empties only the two RTC error boxes. The next STM debug event with a nonzero code fills
        /// them again.
        /// </summary>
        private void pbClear_Click(object sender, EventArgs e)
        {
            this.tbRTCError.Text = "";
            this.tbRTCSuberror.Text = "";
        }

        /// <summary>
        /// Toggles between the collapsed and expanded layouts. Collapsed keeps the height and sets
        /// the width to the status panel's width plus 30, 538 + 30 = 568 with the designer sizes.
        /// Expanded restores OrgToolSize. The right-hand panel's visibility follows PanelExpansion.
        /// </summary>
        private void pbExpnd_Click(object sender, EventArgs e)
        {
            System.Drawing.Size size = new System.Drawing.Size();
            size.Height = this.Size.Height;
            if (this.PanelExpansion)
            {
                this.PanelExpansion = false;
                this.pbExpnd.Text = ">>";
                size.Width = this.StateMachinePanel.Size.Width + 30;
                this.Size = size;
            }
            else
            {
                this.PanelExpansion = true;
                this.pbExpnd.Text = "<<";
                this.Size = this.OrgToolSize;
            }
            this.cbShowImg.Visible = this.PanelExpansion;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            StmToSensorEventArgs args = new StmToSensorEventArgs();
            args.CurrentCommand = SolriDor.ProductPAN.StmCommandToSensor.SET_CXB_REG;
            args.CommandLingerTime = 0;
            this.pandevice.commandQueue.Enqueue(args);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            StmToSensorEventArgs args = new StmToSensorEventArgs();
            args.CurrentCommand = SolriDor.ProductPAN.StmCommandToSensor.SET_CXB_REG;
            args.CommandLingerTime = 0;
            this.pandevice.commandQueue.Enqueue(args);
        }

        private void pbCalReload_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.ReloadCalibrationFiles();
            }
        }

        /// <summary>
        /// The radio button has AutoCheck off, so this click handler toggles it by hand. Turning
        /// bypass on marks the sensor as calibrated without calibrating it. Turning it off reloads
        /// the calibration files, which is how the real calibration state comes back.
        /// </summary>
        private void rbCheck_Changed(object sender, MouseEventArgs e)
        {
            if (this.pandevice != null)
            {
                if (this.rbCalBypass.Checked)
                {
                    this.pandevice.ReloadCalibrationFiles();
                    this.rbCalBypass.Checked = false;
                }
                else
                {
                    this.rbCalBypass.Checked = true;
                    this.pandevice.IsSensorCalibrated = true;
                }
            }
        }

        private void pbLifeTest_Click(object sender, EventArgs e)
        {
            MaintenanceProcedure request = MaintenanceProcedure.StartLifeCycleTest;
            this.pandevice.GetCMState().OnSignalToStm(request);
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.NoAction);
        }

        /// <summary>
        /// Activated fires each time the form regains focus. The null check creates only one timer,
        /// which first fires after 2000 ms and then every 2000 ms.
        /// </summary>
        private void OnTestToolActivated(object sender, EventArgs e)
        {
            if (statusTimer == null)
            {
                statusTimer = new System.Threading.Timer(new TimerCallback(this.OnStateTimeout), null, 0x7d0, 0x7d0);
            }
        }

        private void OnDragDropForm(object sender, DragEventArgs e)
        {
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            // Opens the gate for real-time debug events. The form is on screen by now, so
            // BeginInvoke has a window to post to.
            this.AllowEvents = true;
        }

        /// <summary>
        /// Toggles the image view. If any image is showing, this press hides it and brings back the
        /// status panel, whichever button opened it. Otherwise it shows the raw snapshot. So
        /// pressing Final while Raw is displayed returns to the status view, and a second press
        /// shows Final.
        /// </summary>
        private void pbRaw_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ImageDisplay.Visible)
                {
                    this.ImageDisplay.Visible = false;
                    this.pImagepanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                }
                else
                {
                    this.ImageDisplay.Visible = true;
                    this.pImagepanel.Visible = true;
                    this.StateMachinePanel.Visible = false;
                    // With no raw snapshot, the empty picture box is shown over the status area.
                    // The Raw button is only enabled once the timer sees a snapshot.
                    if ((this.pandevice != null) && (this.pandevice.ImageSnapshot1 != null))
                    {
                        this.DisplayImage(this.pandevice.ImageSnapshot1, 0, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same toggle as Raw, using the second snapshot.
        /// </summary>
        private void pbPrefiltered_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ImageDisplay.Visible)
                {
                    this.ImageDisplay.Visible = false;
                    this.pImagepanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                }
                else
                {
                    this.ImageDisplay.Visible = true;
                    this.pImagepanel.Visible = true;
                    this.StateMachinePanel.Visible = false;
                    if ((this.pandevice != null) && (this.pandevice.ImageSnapshot2 != null))
                    {
                        this.DisplayImage(this.pandevice.ImageSnapshot2, 0, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same toggle, using the TMJ image.
        /// </summary>
        private void pbTMJ1_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ImageDisplay.Visible)
                {
                    this.ImageDisplay.Visible = false;
                    this.pImagepanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                }
                else
                {
                    this.ImageDisplay.Visible = true;
                    this.pImagepanel.Visible = true;
                    this.StateMachinePanel.Visible = false;
                    if ((this.pandevice != null) && (this.pandevice.TMJImage != null))
                    {
                        this.DisplayImage(this.pandevice.TMJImage, 0, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same toggle, using the third snapshot. Image Profile also reads that snapshot.
        /// </summary>
        private void pbFinal_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ImageDisplay.Visible)
                {
                    this.ImageDisplay.Visible = false;
                    this.pImagepanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                }
                else
                {
                    this.ImageDisplay.Visible = true;
                    this.pImagepanel.Visible = true;
                    this.StateMachinePanel.Visible = false;
                    if ((this.pandevice != null) && (this.pandevice.ImageSnapshot3 != null))
                    {
                        this.DisplayImage(this.pandevice.ImageSnapshot3, 0, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same toggle, using the preview image.
        /// </summary>
        private void pbPreview_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ImageDisplay.Visible)
                {
                    this.ImageDisplay.Visible = false;
                    this.pImagepanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                }
                else
                {
                    this.ImageDisplay.Visible = true;
                    this.pImagepanel.Visible = true;
                    this.StateMachinePanel.Visible = false;
                    if ((this.pandevice != null) && (this.pandevice.PreviewImage != null))
                    {
                        this.DisplayImage(this.pandevice.PreviewImage, 0, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows an image in the picture box and records a copy of it in LastViewedImage. When
        /// refresh is true, the box is fitted inside pImagepanel and its aspect ratio matched to
        /// the image. The bitmap is then scaled to that client size and, if the zoom window is
        /// open, sent on to it.
        /// </summary>
        private void DisplayImage(SolriDor.Filters.PFImage image, int offset, bool refresh)
        {
            // The copy is made before any layout work, so zoom, filter and save all see this exact
            // image.
            this.LastViewedImage = new SolriDor.Filters.PFImage(image);
            this.SuspendLayout();
            this.ImageDisplay.SizeMode = PictureBoxSizeMode.StretchImage;
            if (image == null)
            {
                this.ImageDisplay.BackgroundImage = this.ImageDisplay.InitialImage;
                this.ImageDisplay.Update();
            }
            else
            {
                double widthRatio;
                double heightRatio;
                if (refresh)
                {
                    // Leaves a 2-pixel border plus the offset. For a 538×269 panel with offset 0,
                    // the box is 534×265 at (2,2).
                    this.ImageDisplay.Size = new System.Drawing.Size((this.pImagepanel.Size.Width - 4) - offset, this.pImagepanel.Size.Height - 4);
                    this.ImageDisplay.Top = 2;
                    this.ImageDisplay.Left = 2;
                    // A tall image keeps the box height and narrows the width, then centres
                    // horizontally. A 1000-wide by 2000-tall image gives a ratio of 0.5, a client
                    // size of 132×265, and Left = 538/2 − 132/2 = 203.
                    if (image.Size.H > image.Size.W)
                    {
                        widthRatio = image.Size.W / ((double)image.Size.H);
                        this.ImageDisplay.ClientSize = new System.Drawing.Size((int)(this.ImageDisplay.Size.Height * widthRatio), this.ImageDisplay.Size.Height);
                        this.ImageDisplay.Left = (this.StateMachinePanel.Size.Width / 2) - (this.ImageDisplay.ClientSize.Width / 2);
                    }
                    else
                    {
                        // A wide or square image keeps the width and shortens the height, then
                        // centres vertically. A 3000×1000 image gives a ratio of about 0.333, a
                        // client size of 534×178, and Top = 269/2 − 178/2 = 134 − 89 = 45.
                        heightRatio = image.Size.H / ((double)image.Size.W);
                        this.ImageDisplay.ClientSize = new System.Drawing.Size(this.ImageDisplay.Size.Width, (int)(this.ImageDisplay.Size.Width * heightRatio));
                        this.ImageDisplay.Top = (this.pImagepanel.Size.Height / 2) - (this.ImageDisplay.ClientSize.Height / 2);
                    }
                }
                Bitmap bitmap = image.ToBitmap(PixelFormat.Format32bppRgb, 0);
                // The background bitmap is resized to the client size computed above, so the
                // picture fills the box as drawn.
                this.ImageDisplay.BackgroundImage = new Bitmap(bitmap, this.ImageDisplay.ClientSize);
                this.ImageDisplay.BringToFront();
                this.ImageDisplay.Update();
                if (this.ZoomWindowOpened)
                {
                    this.ZoomDlg.UpdateImage(this.LastViewedImage);
                }
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Switches the global service level between "FullDev" and "Development". The button colour
        /// shows the new level: light green for "FullDev", bisque for "Development".
        /// </summary>
        private void pbSave_Click(object sender, EventArgs e)
        {
            if (PanoramicConfiguration.PanServerProperties.ServiceLevel == "FullDev")
            {
                PanoramicConfiguration.PanServerProperties.ServiceLevel = "Development";
                this.pbSaveRaw.BackColor = System.Drawing.Color.Bisque;
            }
            else
            {
                PanoramicConfiguration.PanServerProperties.ServiceLevel = "FullDev";
                this.pbSaveRaw.BackColor = System.Drawing.Color.LightGreen;
            }
        }

        /// <summary>
        /// Plots the local time between successive AEC rows. Pressing it while the plot is showing
        /// only hides the plot. The profile ends at its first row with a negative aecvalue. Each
        /// row becomes 6 plot points, stored as interleaved x,y pairs, so 3 valid rows give 18
        /// points in a 36-entry array with Xmax = 18.
        /// </summary>
        private void pbPCJitter_Click(object sender, EventArgs e)
        {
            int cellsizex = 6;
            int[] array = null;
            int maxValue = 0;
            XYPlot plot = (XYPlot)this.pAECPanel;
            try
            {
                int index;
                int point;
                if (this.pandevice == null)
                {
                    return;
                }
                if (this.pandevice.ImageAECProfile == null)
                {
                    return;
                }
                if (this.pAECPanel.Visible)
                {
                    this.pAECPanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                    this.pAECPanel.SendToBack();
                    return;
                }
                this.pAECPanel.Location = this.StateMachinePanel.Location;
                this.pAECPanel.Size = this.StateMachinePanel.Size;
                this.StateMachinePanel.Visible = false;
                this.pAECPanel.Visible = true;
                this.pAECPanel.BringToFront();
                for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                {
                    if (this.pandevice.ImageAECProfile[index].aecvalue < 0)
                    {
                        break;
                    }
                }
                array = new int[(index * cellsizex) * 2];
                for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                {
                    if (this.pandevice.ImageAECProfile[index].aecvalue < 0)
                    {
                        break;
                    }
                    for (point = index * cellsizex; point < ((index + 1) * cellsizex); point++)
                    {
                        array[point * 2] = point;
                        if (index > 0)
                        {
                            // The local timestamp difference is read as a DateTime binary value
                            // and only its Millisecond part is kept. A difference of 250000 gives
                            // 25. Row 0 has no predecessor, so its points are 0.
                            array[(point * 2) + 1] = (int)(this.pandevice.ImageAECProfile[index].timestamp - this.pandevice.ImageAECProfile[index - 1].timestamp);
                            DateTime time = DateTime.FromBinary(array[(point * 2) + 1]);
                            array[(point * 2) + 1] = time.Millisecond;
                        }
                        else
                        {
                            array[(point * 2) + 1] = 0;
                        }
                        if (array[(point * 2) + 1] > 0x2710)
                        {
                            array[(point * 2) + 1] = 0;
                        }
                        if (maxValue < array[(point * 2) + 1])
                        {
                            maxValue = array[(point * 2) + 1];
                        }
                    }
                }
                // The largest jitter goes to the PC jitter box. The Y axis is padded by 10 above
                // it.
                this.tbPCJitter.Text = maxValue.ToString();
                plot.LabelX = "Rows";
                plot.LabelY = "Ms";
                plot.Xmin = 0.0;
                plot.Xmax = index * cellsizex;
                plot.Ymin = 0.0;
                plot.Ymax = maxValue + 10;
                plot.NumTicsX = 10;
                plot.NumTicsY = 10;
                plot.AddGraph(array);
                plot.Invalidate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Plots the device-side timing between AEC rows and shows the largest value in the sensor
        /// jitter box. Pressing it while the plot is showing hides the plot. Rows and points are
        /// built as in PC Jitter: rows stop at the first negative aecvalue, and each row gives 6
        /// points.
        /// </summary>
        private void pbDrawAEC_Click(object sender, EventArgs e)
        {
            int cellsizex = 6;
            int[] array = null;
            int maxValue = 0;
            XYPlot plot = (XYPlot)this.pAECPanel;
            try
            {
                int index;
                int point;
                if (this.pandevice == null)
                {
                    return;
                }
                if (this.pandevice.ImageAECProfile == null)
                {
                    return;
                }
                if (this.pAECPanel.Visible && (this.pandevice.ImageAECProfile != null))
                {
                    this.pAECPanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                    this.pAECPanel.SendToBack();
                    return;
                }
                this.pAECPanel.Location = this.StateMachinePanel.Location;
                this.pAECPanel.Size = this.StateMachinePanel.Size;
                this.StateMachinePanel.Visible = false;
                this.pAECPanel.Visible = true;
                this.pAECPanel.BringToFront();
                for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                {
                    if (this.pandevice.ImageAECProfile[index].aecvalue < 0)
                    {
                        break;
                    }
                }
                array = new int[(index * cellsizex) * 2];
                for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                {
                    if (this.pandevice.ImageAECProfile[index].aecvalue < 0)
                    {
                        break;
                    }
                    for (point = index * cellsizex; point < ((index + 1) * cellsizex); point++)
                    {
                        array[point * 2] = point;
                        if (index > 0)
                        {
                            // The remote timestamp difference is multiplied by 10: a difference of
                            // 3 plots as 30. Any value above 10000 is replaced by 0, so outliers
                            // do not stretch the axis.
                            array[(point * 2) + 1] = (int)((this.pandevice.ImageAECProfile[index].remotetimestamp - this.pandevice.ImageAECProfile[index - 1].remotetimestamp) * 10L);
                        }
                        else
                        {
                            array[(point * 2) + 1] = 0;
                        }
                        if (array[(point * 2) + 1] > 0x2710)
                        {
                            array[(point * 2) + 1] = 0;
                        }
                        if (maxValue < array[(point * 2) + 1])
                        {
                            maxValue = array[(point * 2) + 1];
                        }
                    }
                }
                this.tbSJitter.Text = maxValue.ToString();
                plot.LabelX = "Rows";
                plot.LabelY = "Ms";
                plot.Xmin = 0.0;
                plot.Xmax = index * cellsizex;
                plot.Ymin = 0.0;
                plot.Ymax = maxValue + 10;
                plot.NumTicsX = 10;
                plot.NumTicsY = 10;
                plot.AddGraph(array);
                plot.Invalidate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Plots each AEC row's aecvalue as a flat run of 6 points, labelled luminosity. Pressing
        /// it while the plot is showing hides the plot instead.
        /// </summary>
        private void pbAECProfile_Click(object sender, EventArgs e)
        {
            int cellsizex = 6;
            int[] array = null;
            int maxValue = 0;
            XYPlot plot = (XYPlot)this.pAECPanel;
            try
            {
                if (this.pandevice == null)
                {
                    return;
                }
                if (this.pandevice.ImageAECProfile == null)
                {
                    return;
                }
                if (this.pAECPanel.Visible && (this.pandevice.ImageAECProfile != null))
                {
                    this.pAECPanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                    this.pAECPanel.SendToBack();
                }
                else
                {
                    this.pAECPanel.Location = this.StateMachinePanel.Location;
                    this.pAECPanel.Size = this.StateMachinePanel.Size;
                    this.StateMachinePanel.Visible = false;
                    this.pAECPanel.Visible = true;
                    this.pAECPanel.BringToFront();
                    int index = 0;
                    // Counts the rows up to the first negative aecvalue, which marks the end of
                    // the profile. That count sizes the interleaved x,y array.
                    while (index < this.pandevice.ImageAECProfile.Length)
                    {
                        if (this.pandevice.ImageAECProfile[index].aecvalue < 0)
                        {
                            break;
                        }
                        index++;
                    }
                    array = new int[(index * cellsizex) * 2];
                    for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                    {
                        if (this.pandevice.ImageAECProfile[index].aecvalue < 0)
                        {
                            break;
                        }
                        for (int i = index * cellsizex; i < ((index + 1) * cellsizex); i++)
                        {
                            array[i * 2] = i;
                            array[(i * 2) + 1] = this.pandevice.ImageAECProfile[index].aecvalue;
                            if (maxValue < array[(i * 2) + 1])
                            {
                                maxValue = array[(i * 2) + 1];
                            }
                        }
                    }
                    plot.LabelX = "Rows";
                    plot.LabelY = "Luminosity";
                    plot.Xmin = 0.0;
                    plot.Xmax = index * cellsizex;
                    plot.Ymin = 0.0;
                    plot.Ymax = maxValue + 10;
                    plot.NumTicsX = 10;
                    plot.NumTicsY = 10;
                    plot.AddGraph(array);
                    plot.Invalidate();
                }
            }
            catch (Exception)
            {
            }
        }

        private void pbRightUp_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorLX = (short)(this.pandevice.CollimatorLX + 1);
                if (this.pandevice.CollimatorLX >= this.pandevice.CenterX)
                {
                    this.pandevice.CollimatorLX = (short)(this.pandevice.CenterX - 1);
                }
            }
            this.lbCenterX.Text = "LX=" + this.pandevice.CollimatorLX.ToString() + " CX=" + this.pandevice.CenterX.ToString() + " RX=" + this.pandevice.CollimatorRX.ToString();
        }

        private void pbRightDown_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorLX = (short)(this.pandevice.CollimatorLX - 1);
                if (this.pandevice.CollimatorLX < 0)
                {
                    this.pandevice.CollimatorLX = 0;
                }
            }
            this.lbCenterX.Text = "LX=" + this.pandevice.CollimatorLX.ToString() + " CX=" + this.pandevice.CenterX.ToString() + " RX=" + this.pandevice.CollimatorRX.ToString();
        }

        private void pbLeftUp_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorRX = (short)(this.pandevice.CollimatorRX + 1);
                if (this.pandevice.CollimatorRX >= this.pandevice.CenterX)
                {
                    this.pandevice.CollimatorRX = (short)(this.pandevice.CenterX - 1);
                }
            }
            this.lbCenterX.Text = "LX=" + this.pandevice.CollimatorLX.ToString() + " CX=" + this.pandevice.CenterX.ToString() + " RX=" + this.pandevice.CollimatorRX.ToString();
        }

        private void pbLeftDown_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorRX = (short)(this.pandevice.CollimatorRX - 1);
                if (this.pandevice.CollimatorRX < -this.pandevice.CenterX)
                {
                    this.pandevice.CollimatorRX = (short)(-this.pandevice.CenterX);
                }
            }
            this.lbCenterX.Text = "LX=" + this.pandevice.CollimatorLX.ToString() + " CX=" + this.pandevice.CenterX.ToString() + " RX=" + this.pandevice.CollimatorRX.ToString();
        }

        private void pbCenterUp_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CenterX = (ushort)(this.pandevice.CenterX + 1);
                if (this.pandevice.CenterX >= this.pandevice.CollimatorLX)
                {
                    this.pandevice.CenterX = (ushort)(this.pandevice.CollimatorLX - 1);
                }
            }
            this.lbCenterX.Text = "LX=" + this.pandevice.CollimatorLX.ToString() + " CX=" + this.pandevice.CenterX.ToString() + " RX=" + this.pandevice.CollimatorRX.ToString();
        }

        private void pbCenterDown_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CenterX = (ushort)(this.pandevice.CenterX - 1);
                if (this.pandevice.CenterX <= this.pandevice.CollimatorRX)
                {
                    this.pandevice.CenterX = (ushort)(this.pandevice.CollimatorRX - 1);
                }
            }
            this.lbCenterX.Text = "LX=" + this.pandevice.CollimatorLX.ToString() + " CX=" + this.pandevice.CenterX.ToString() + " RX=" + this.pandevice.CollimatorRX.ToString();
        }

        private void pbTopUp_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorLY = (short)(this.pandevice.CollimatorLY + 1);
                if (this.pandevice.CollimatorLY >= 0x7f)
                {
                    this.pandevice.CollimatorLY = 0x7f;
                }
            }
            this.lbCenterY.Text = "T=" + this.pandevice.CollimatorLY.ToString() + " C=" + this.pandevice.CenterY.ToString() + " B=" + this.pandevice.CollimatorRY.ToString();
        }

        private void pbTopDown_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorLY = (short)(this.pandevice.CollimatorLY - 1);
                if (this.pandevice.CollimatorLY < -127)
                {
                    this.pandevice.CollimatorLY = -127;
                }
            }
            this.lbCenterY.Text = "T=" + this.pandevice.CollimatorLY.ToString() + " C=" + this.pandevice.CenterY.ToString() + " B=" + this.pandevice.CollimatorRY.ToString();
        }

        private void pbBottomUp_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorRY = (short)(this.pandevice.CollimatorRY + 1);
                if (this.pandevice.CollimatorRY >= 0x7f)
                {
                    this.pandevice.CollimatorRY = 0x7f;
                }
            }
            this.lbCenterY.Text = "T=" + this.pandevice.CollimatorLY.ToString() + " C=" + this.pandevice.CenterY.ToString() + " B=" + this.pandevice.CollimatorRY.ToString();
        }

        private void pbBottomDown_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorRY = (short)(this.pandevice.CollimatorRY - 1);
                if (this.pandevice.CollimatorRY < -127)
                {
                    this.pandevice.CollimatorRY = -127;
                }
            }
            this.lbCenterY.Text = "T=" + this.pandevice.CollimatorLY.ToString() + " C=" + this.pandevice.CenterY.ToString() + " B=" + this.pandevice.CollimatorRY.ToString();
        }

        /// <summary>
        /// Blanks all 24 protocol monitor boxes. The next real-time event that passes the throttle
        /// fills them again.
        /// </summary>
        private void pbReset_Click(object sender, EventArgs e)
        {
            this.tbD0.Text = "";
            this.tbP0.Text = "";
            this.tbD1.Text = "";
            this.tbP1.Text = "";
            this.tbD2.Text = "";
            this.tbP2.Text = "";
            this.tbD3.Text = "";
            this.tbP3.Text = "";
            this.tbD4.Text = "";
            this.tbP4.Text = "";
            this.tbD5.Text = "";
            this.tbP5.Text = "";
            this.tbD6.Text = "";
            this.tbP6.Text = "";
            this.tbD7.Text = "";
            this.tbP7.Text = "";
            this.tbD8.Text = "";
            this.tbD9.Text = "";
            this.tbD10.Text = "";
            this.tbD11.Text = "";
            this.tbD12.Text = "";
            this.tbD13.Text = "";
            this.tbD14.Text = "";
            this.tbD15.Text = "";
        }

        private void pbSend_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only sets the collimator calibration bypass. The next status tick colours the Pass
        /// button light green, and nothing in this form clears the bypass again.
        /// </summary>
        private void pbCollimatorBypass_Click(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                this.pandevice.CollimatorCalBypass = true;
            }
        }

        /// <summary>
        /// Checked writes a digital gain of 10 and unchecked writes 20. This matches the
        /// constructor, which checks the box only when the device gain is 10.
        /// </summary>
        private void cbGain_CheckedChanged(object sender, EventArgs e)
        {
            if (this.pandevice != null)
            {
                if (this.cbGain.Checked)
                {
                    this.pandevice.DigitalGain = 10;
                }
                else
                {
                    this.pandevice.DigitalGain = 20;
                }
            }
        }

        /// <summary>
        /// Writes one image frame to the stream through a WPF encoder. Clearing the frames first
        /// means the encoder holds only this image. The pixel buffer is used with a stride of
        /// NumLineDWords × 4 bytes, as 16-bit grey when raw16bit is set and 8-bit grey otherwise.
        /// The stream is left open for the caller to close.
        /// </summary>
        public void SaveFrame(SolriDor.Filters.PFImage pfimage, BitmapEncoder encoder, Stream stream, double dpiX, double dpiY, bool raw16bit)
        {
            encoder.Frames.Clear();
            if (raw16bit)
            {
                encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create((int)pfimage.Size.W, (int)pfimage.Size.H, dpiX, dpiY, System.Windows.Media.PixelFormats.Gray16, null, pfimage.Pixels, pfimage.NumLineDWords * 4)));
            }
            else
            {
                encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create((int)pfimage.Size.W, (int)pfimage.Size.H, dpiX, dpiY, System.Windows.Media.PixelFormats.Gray8, null, pfimage.Pixels, pfimage.NumLineDWords * 4)));
            }
            encoder.Save(stream);
        }

        /// <summary>
        /// Double-clicking the picture saves LastViewedImage through a file dialog. Every format is
        /// written with the 16-bit grey option. The encoder is chosen by substring in the file
        /// name. A name containing none of ".jpg", ".tiff" or ".bmp", such as "x.tif", still
        /// creates the file but writes no frame into it.
        /// </summary>
        private void ImageDisplay_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.LastViewedImage != null)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                double dpiX = 264.58333333333331;
                double dpiY = 264.58333333333331;
                dialog.Filter = "16bit Tiff image(*.tiff)|*.tiff|JPeg image(*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp|All files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Stream stream = dialog.OpenFile();
                    try
                    {
                        if (dialog.FileName.Contains(".jpg"))
                        {
                            this.SaveFrame(this.LastViewedImage, new JpegBitmapEncoder(), stream, dpiX, dpiY, true);
                        }
                        if (dialog.FileName.Contains(".tiff"))
                        {
                            this.SaveFrame(this.LastViewedImage, new TiffBitmapEncoder(), stream, dpiX, dpiY, true);
                        }
                        if (dialog.FileName.Contains(".bmp"))
                        {
                            this.SaveFrame(this.LastViewedImage, new BmpBitmapEncoder(), stream, dpiX, dpiY, true);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Encoder errors are traced rather than shown, and the stream is closed
                        // after the try block in both cases.
                        MelraviaTrace.TraceException("SaveClick failed", exception);
                    }
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Runs the device's filter helper on LastViewedImage with the XML name and sequence from
        /// the filter engine boxes, then displays the result. DisplayImage makes the result the new
        /// LastViewedImage, so pressing the button again filters the already filtered image.
        /// </summary>
        private void pbApplyFilters_Click(object sender, EventArgs e)
        {
            SolriDor.Filters.PFImage lastViewedImage = null;
            if (this.pandevice != null)
            {
                try
                {
                    if (this.LastViewedImage != null)
                    {
                        lastViewedImage = this.pandevice.Helper_ApplyFilter(this.LastViewedImage, this.tbXmlName.Text, this.tbSeq.Text);
                    }
                    this.DisplayImage(lastViewedImage, 0, true);
                }
                catch (Exception exception)
                {
                    MelraviaTrace.TraceException("Filter engine failed", exception);
                }
            }
        }

        /// <summary>
        /// AutoCheck is off, so this handler toggles the button by hand. Switching it on saves the
        /// device's connection flag and forces it to true. Switching it off restores the saved
        /// value. If the device was disconnected, on stores false and forces true, and off puts
        /// false back.
        /// </summary>
        private void rbRemoteBypass_CheckedChanged(object sender, MouseEventArgs e)
        {
            if (this.pandevice != null)
            {
                if (this.rbRemoteBypass.Checked)
                {
                    this.rbRemoteBypass.Checked = false;
                    this.pandevice.IsPanConnected = this.RemoteBypass;
                }
                else
                {
                    this.rbRemoteBypass.Checked = true;
                    this.RemoteBypass = this.pandevice.IsPanConnected;
                    this.pandevice.IsPanConnected = true;
                }
            }
        }

        /// <summary>
        /// Turns each char into one byte with Convert.ToByte, so the output length equals the
        /// string length. OnSavePlot relies on that equality when it writes str.Length bytes. The
        /// text written there is digits, dots, a comma and a newline.
        /// </summary>
        public static byte[] ToByteArray(string StringToConvert)
        {
            char[] chArray = StringToConvert.ToCharArray();
            byte[] buffer = new byte[chArray.Length];
            for (int i = 0; i < chArray.Length; i++)
            {
                buffer[i] = Convert.ToByte(chArray[i]);
            }
            return buffer;
        }

        /// <summary>
        /// Double-clicking the plot writes its current data to a CSV file. The data is read as
        /// interleaved x,y pairs, one line per pair, so it must hold an even number of entries.
        /// Each integer is formatted with F02, so the pair 5,30 becomes "5.00,30.00".
        /// </summary>
        private void OnSavePlot(object sender, MouseEventArgs e)
        {
            XYPlot plot = (XYPlot)this.pAECPanel;
            int[] currentPlotData = plot.GetCurrentPlotData();
            if ((this.pandevice != null) && (currentPlotData != null))
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Comma separated file(*.csv)|*.csv|All files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Stream stream = dialog.OpenFile();
                    for (int i = 0; i < currentPlotData.Length; i += 2)
                    {
                        string str = currentPlotData[i].ToString("F02");
                        str = str + ",";
                        str = str + currentPlotData[i + 1].ToString("F02");
                        str = str + "\n";
                        stream.Write(ToByteArray(str), 0, str.Length);
                    }
                    stream.Close();
                    dialog.Dispose();
                }
            }
        }

        /// <summary>
        /// Plots the values the third snapshot's Average(0, 0, 0) call returns, one point per
        /// entry, under the image shown as a bitmap. The "img" checkbox decides the flag passed
        /// along with that bitmap. Pressing it while the plot is showing hides the plot instead.
        /// </summary>
        private void pbImageProfile_Click(object sender, EventArgs e)
        {
            double[] output = null;
            double maxValue = 0.0;
            XYPlot plot = (XYPlot)this.pAECPanel;
            try
            {
                if (this.pandevice == null)
                {
                    return;
                }
                if (this.pandevice.ImageSnapshot3 == null)
                {
                    return;
                }
                if (this.pAECPanel.Visible && (this.pandevice.ImageSnapshot3 != null))
                {
                    this.pAECPanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                    this.pAECPanel.SendToBack();
                }
                else
                {
                    this.pAECPanel.Location = this.StateMachinePanel.Location;
                    this.pAECPanel.Size = this.StateMachinePanel.Size;
                    this.StateMachinePanel.Visible = false;
                    this.pAECPanel.Visible = true;
                    this.pAECPanel.BringToFront();
                    output = this.pandevice.ImageSnapshot3.Average(0, 0, 0);
                    for (int i = 0; i < output.Length; i++)
                    {
                        if (output[i] > maxValue)
                        {
                            maxValue = output[i];
                        }
                    }
                    plot.LabelX = "Rows";
                    plot.LabelY = "Value";
                    plot.Xmin = 0.0;
                    plot.Xmax = output.Length;
                    plot.Ymin = 0.0;
                    // The Y axis is padded 10 percent above the peak and capped at 65535. A peak
                    // of 40000 gives 44000, and a peak of 62000 would give 68200, which the cap
                    // reduces to 65535.
                    plot.Ymax = Math.Min((maxValue + (0.1 * maxValue)), 65535.0);
                    plot.NumTicsX = 10;
                    plot.NumTicsY = 10;
                    plot.showvalue = true;
                    plot.AddGraph(output);
                    plot.AddImage(this.pandevice.ImageSnapshot3.ToBitmap(PixelFormat.Format32bppRgb, 0), this.cbShowImage.Checked);
                    plot.Invalidate();
                }
            }
            catch (Exception)
            {
            }
        }

        private void cbShowImage_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens a zoom window on LastViewedImage only when one is not already open and an image
        /// has been viewed.
        /// </summary>
        private void pbZoom_Click(object sender, EventArgs e)
        {
            if (!this.ZoomWindowOpened && (this.LastViewedImage != null))
            {
                this.ZoomDlg = new Zoom(this, this.LastViewedImage);
                this.ZoomDlg.Show();
            }
        }

        /// <summary>
        /// The width is accepted only from 30 to 62. Text that is not a number is ignored.
        /// </summary>
        private void pbSetCollimator_Click(object sender, EventArgs e)
        {
            int width;
            // Both bounds are strict: "45" sets the width to 45, while "29" and "63" are ignored.
            // Nothing is changed without a device.
            if ((this.pandevice != null) && int.TryParse(this.tbCalWidth.Text, out width) && ((width > 29) && (width < 0x3f)))
            {
                this.pandevice.CollimatorWidth = width;
            }
        }

        /// <summary>
        /// Asks for confirmation before telling the device to delete its raw image cache. Answering
        /// No leaves the cache as it is.
        /// </summary>
        private void pbClearRaw_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show(this, "All images in raw image cash will be deleted, continue?", Rules.ApplicationTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if (result == DialogResult.Yes)
            {
                this.pandevice.DeleteRawImageCash();
            }
        }

        /// <summary>
        /// Plots one kV point per AEC row, with no 6-point expansion. The profile ends at its first
        /// row with a negative kV. Pressing it while the plot is showing hides the plot instead.
        /// </summary>
        private void pbKvPlot_Click(object sender, EventArgs e)
        {
            int index;
            this.pandevice.kvScanRate.ToString();
            int[] array = null;
            int maxValue = 0;
            XYPlot plot = (XYPlot)this.pAECPanel;
            try
            {
                if (this.pandevice == null)
                {
                    return;
                }
                if (this.pandevice.ImageAECProfile == null)
                {
                    return;
                }
                if (this.pAECPanel.Visible && (this.pandevice.ImageAECProfile != null))
                {
                    this.pAECPanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                    this.pAECPanel.SendToBack();
                }
                else
                {
                    this.pAECPanel.Location = this.StateMachinePanel.Location;
                    this.pAECPanel.Size = this.StateMachinePanel.Size;
                    this.StateMachinePanel.Visible = false;
                    this.pAECPanel.Visible = true;
                    this.pAECPanel.BringToFront();
                    for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                    {
                        if (this.pandevice.ImageAECProfile[index].kV < 0f)
                        {
                            break;
                        }
                    }
                    // With no valid rows, the method returns after the plot panel has already
                    // covered the status panel, so the panel keeps showing whatever graph it last
                    // held.
                    if (index == 0)
                    {
                        return;
                    }
                    array = new int[index * 2];
                    for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                    {
                        if (this.pandevice.ImageAECProfile[index].kV < 0f)
                        {
                            break;
                        }
                        array[index * 2] = index;
                        // kV is truncated to an int, so 69.8 plots as 69. The Y axis is the peak
                        // plus 10 percent: a peak of 70 gives 77.
                        array[(index * 2) + 1] = (int)this.pandevice.ImageAECProfile[index].kV;
                        if (maxValue < array[(index * 2) + 1])
                        {
                            maxValue = array[(index * 2) + 1];
                        }
                    }
                    plot.LabelX = "Rows";
                    plot.LabelY = "kV";
                    plot.Xmin = 0.0;
                    plot.Xmax = index;
                    plot.Ymin = 0.0;
                    plot.Ymax = maxValue + (0.1 * maxValue);
                    plot.NumTicsX = 10;
                    plot.NumTicsY = 10;
                    plot.showvalue = true;
                    plot.AddGraph(array);
                    plot.Invalidate();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same single-point-per-row plot as kV Profile, using the mA column. The profile ends at
        /// the first negative mA, and an empty profile leaves the previous graph showing.
        /// </summary>
        private void pbMaPlot_Click(object sender, EventArgs e)
        {
            int index;
            this.pandevice.kvScanRate.ToString();
            int[] array = null;
            int maxValue = 0;
            XYPlot plot = (XYPlot)this.pAECPanel;
            try
            {
                if (this.pandevice == null)
                {
                    return;
                }
                if (this.pandevice.ImageAECProfile == null)
                {
                    return;
                }
                if (this.pAECPanel.Visible && (this.pandevice.ImageAECProfile != null))
                {
                    this.pAECPanel.Visible = false;
                    this.StateMachinePanel.Visible = true;
                    this.pAECPanel.SendToBack();
                }
                else
                {
                    this.pAECPanel.Location = this.StateMachinePanel.Location;
                    this.pAECPanel.Size = this.StateMachinePanel.Size;
                    this.StateMachinePanel.Visible = false;
                    this.pAECPanel.Visible = true;
                    this.pAECPanel.BringToFront();
                    for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                    {
                        if (this.pandevice.ImageAECProfile[index].mA < 0f)
                        {
                            break;
                        }
                    }
                    if (index == 0)
                    {
                        return;
                    }
                    array = new int[index * 2];
                    for (index = 0; index < this.pandevice.ImageAECProfile.Length; index++)
                    {
                        if (this.pandevice.ImageAECProfile[index].mA < 0f)
                        {
                            break;
                        }
                        array[index * 2] = index;
                        // mA is truncated to an int before plotting and before the peak search.
                        array[(index * 2) + 1] = (int)this.pandevice.ImageAECProfile[index].mA;
                        if (maxValue < array[(index * 2) + 1])
                        {
                            maxValue = array[(index * 2) + 1];
                        }
                    }
                    plot.LabelX = "Rows";
                    plot.LabelY = "mA";
                    plot.Xmin = 0.0;
                    plot.Xmax = index;
                    plot.Ymin = 0.0;
                    plot.Ymax = maxValue + (0.1 * maxValue);
                    plot.NumTicsX = 10;
                    plot.NumTicsY = 10;
                    plot.showvalue = true;
                    plot.AddGraph(array);
                    plot.Invalidate();
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnXMLTextChanged(object sender, EventArgs e)
        {
            this.XMLName = this.tbXmlName.Text;
        }

        /// <summary>
        /// Toggles the constructor's expanded state once, so the form opens collapsed with the
        /// "&gt;&gt;" button.
        /// </summary>
        private void OnTestToolLoad(object sender, EventArgs e)
        {
            this.pbExpnd_Click(sender, e);
        }

        /// <summary>
        /// Starts a maintenance procedure when an entry is selected. The service X-ray request is
        /// sent only when the entry's text contains that procedure's name. Both custom parameters
        /// are then reset to 0 and NoAction is sent.
        /// </summary>
        private void pbServiceSystem_Click(object sender, EventArgs e)
        {
            if (this.cbProcedure.SelectedIndex >= 0)
            {
                if (this.cbProcedure.Items[this.cbProcedure.SelectedIndex].ToString().Contains(MaintenanceProcedure.AcquireXRaysService.ToString()))
                {
                    this.pandevice.GetCMState().OnSignalToStm(MaintenanceProcedure.AcquireXRaysService);
                }
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterOne, 0);
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterTwo, 0);
                this.pandevice.GetCMState().OnSignalToStm(StmUserAction.NoAction);
                // Setting the text raises OnParam1TextChanged and OnParam2TextChanged, which send
                // 50 and 4, each followed by UpdateParameters, right after the zeros above. If a
                // box already held that text, no event fires for it and its parameter stays 0.
                this.tbParam1.Text = "50";
                this.tbParam2.Text = "4";
                this.tbParam1.Enabled = true;
                this.tbParam2.Enabled = true;
            }
        }

        private void pbSubProcedure_Click(object sender, EventArgs e)
        {
            // Boxes that are empty or hold no number fall back to 60 and 4. Both parameters are
            // sent before NextStep, so the step starts with them.
            int value;
            if (int.TryParse(this.tbParam1.Text, out value))
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterOne, value);
            }
            else
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterOne, 60);
            }
            if (int.TryParse(this.tbParam2.Text, out value))
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterTwo, value);
            }
            else
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterTwo, 4);
            }
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.NextStep);
        }

        /// <summary>
        /// Each sub-procedure button sends one user action and changes no parameters.
        /// </summary>
        private void pbSubProcedure1_Click(object sender, EventArgs e)
        {
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.SubProcedure1);
        }

        private void pbSubProcedure2_Click(object sender, EventArgs e)
        {
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.SubProcedure2);
        }

        private void cbSubProcedure3_Click(object sender, EventArgs e)
        {
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.SubProcedure3);
        }

        private void pbEndSubProcedure_Click(object sender, EventArgs e)
        {
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.EndSubprocedure);
        }

        /// <summary>
        /// Every edit sends the value and an UpdateParameters action. A box that is empty or holds
        /// no number sends only the update, so the previous value stays.
        /// </summary>
        private void OnParam1TextChanged(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(this.tbParam1.Text, out value))
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterOne, value);
            }
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.UpdateParameters);
        }

        /// <summary>
        /// Same pattern as parameter one, for custom parameter two.
        /// </summary>
        private void OnParam2TextChanged(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(this.tbParam2.Text, out value))
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SubProcedureCustomParameterTwo, value);
            }
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.UpdateParameters);
        }

        /// <summary>
        /// Same pattern, for custom parameter three. Unlike the first two boxes, tbParam3 is never
        /// disabled by the procedure buttons, so its edits send at any time.
        /// </summary>
        private void OnParam3TextChanged(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(this.tbParam3.Text, out value))
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SPCustomParameter3, value);
            }
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.UpdateParameters);
        }

        /// <summary>
        /// Sends −1 for parameter three whenever tbParam3 holds any text, whatever that text is,
        /// and then sends UpdateParameters. An empty box sends only the update.
        /// </summary>
        private void tbDataSet_Click(object sender, EventArgs e)
        {
            if (this.tbParam3.Text != "")
            {
                this.pandevice.GetCMState().OnSignalToStm(StmControlModuleUpdateType.SPCustomParameter3, -1);
            }
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.UpdateParameters);
        }

        /// <summary>
        /// Clears the procedure request before sending the abort action. It then disables the
        /// parameter boxes so that later edits stop sending values.
        /// </summary>
        private void pbCancelProcedure_Click(object sender, EventArgs e)
        {
            this.pandevice.GetCMState().OnSignalToStm(MaintenanceProcedure.NoRequest);
            this.pandevice.GetCMState().OnSignalToStm(StmUserAction.AbortRequest);
            this.tbParam1.Enabled = false;
            this.tbParam2.Enabled = false;
        }

        /// <summary>
        /// Writes every AEC profile entry as a "kV,mA" line, including entries after the negative
        /// end marker the plots stop at. Values use current-culture formatting. GetBytes adds no
        /// byte-order mark, so each line is plain UTF-8 bytes. A write error ends the loop quietly,
        /// and the stream is still closed.
        /// </summary>
        private void pbKvMaSave_Click(object sender, EventArgs e)
        {
            if (this.pandevice.ImageAECProfile != null)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "CSV File(*.csv)|*.csv|All files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Stream stream = dialog.OpenFile();
                    try
                    {
                        for (int i = 0; i < this.pandevice.ImageAECProfile.Length; i++)
                        {
                            string s = string.Format("{0},{1}\n", this.pandevice.ImageAECProfile[i].kV, this.pandevice.ImageAECProfile[i].mA);
                            byte[] bytes = new System.Text.UTF8Encoding(true).GetBytes(s);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Does what OnDropFile does for one TIFF chosen in an open dialog. The upper-cased path is
        /// used to open the file, and the result goes to the device's message handler as a
        /// completed monochrome image.
        /// </summary>
        private void OnImageBrowse(object sender, EventArgs e)
        {
            try
            {
                DeviceMessageArgs args = new DeviceMessageArgs();
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "TIFF File(*.tiff)|*.tiff|All files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    string upper = dialog.FileName.ToUpper();
                    if (upper.Contains(".TIF") || upper.Contains(".TIFF"))
                    {
                        SolriDor.Filters.PDSImage image = new SolriDor.Filters.PDSImage();
                        Stream stream = new FileStream(upper, FileMode.Open, FileAccess.Read, FileShare.Read);
                        if (image != null)
                        {
                            args.SrvMessage = new DeviceMessage();
                            args.SrvMessage.IsImage = true;
                            args.SrvMessage.IsCorrect = this.cbPrefilters.Checked;
                            args.SrvMessage.IsImageCompleted = true;
                            args.SrvMessage.PdsImage = new SolriDor.Filters.PDSImage();
                            args.SrvMessage.PdsImage.FilterImage = new SolriDor.Filters.PFImage(stream, "TIFF");
                            args.SrvMessage.PdsImage.Chromaticity = SolriDor.Filters.ImageChromaticity.MONOCHROME;
                            args.SrvMessage.PdsImage.ImageHeight = (uint)args.SrvMessage.PdsImage.FilterImage.Height;
                            args.SrvMessage.PdsImage.ImageWidth = (uint)args.SrvMessage.PdsImage.FilterImage.Width;
                            args.SrvMessage.PdsImage.ImgMode = SolriDor.Filters.ImageMode.SINGLEPIX;
                            args.SrvMessage.PdsImage.SensorSerialNumber = "";
                            args.SrvMessage.PdsImage.UnitSerialNumber = "";
                            stream.Close();
                        }
                        if (this.pandevice != null)
                        {
                            this.pandevice.InvokeSCMessageHandler(null, args);
                        }
                        stream.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void cbShowImg_Paint(object sender, PaintEventArgs e)
        {
        }
    }
}
