/*
 * Runs the collimator service screen: the operator picks the X or Y axis, watches motor, keypad
 * and X-ray indicators, and in calibration mode runs verify or calibrate tasks with adjustable kV
 * and mA. Button handlers only build ServiceMessageArgs and pass them to
 * Service.FireServiceMessage. OnStmServiceMessage reacts to the replies and alone moves the screen
 * into an axis procedure or a task, by setting CurrentProcedure, CurrentSubProcedure and
 * CurrentTask and calling SetProcedureSelection and SetTaskSelection. The mode chosen in the
 * constructor (Procedure) is echoed in every outgoing message, and the Sensor, Aligned and
 * Calibrated states gathered from replies gate the verify and calibrate buttons.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using SolriDor.ProductPAN;

using PProduct = SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// A service screen control implementing IServiceScreen; it is driven from outside through
    /// OnStmServiceMessage, OnServiceMessage and StartProcedure, and from inside by its own button
    /// handlers.
    /// </summary>
    public class srvc_Collimator : UserControl, IServiceScreen
    {
        #region Local Enums
        /// <summary>
        /// Indicators that TurnOnOffStatistic can light or dim; each maps to one status label,
        /// except ButtonUp and ButtonDown, which drive the on-screen arrow buttons.
        /// </summary>
        public enum ServiceStatistics
        {
            Pending = 0,
            Home,
            Center,
            Calibrated,
            Moving,
            Ready,
            Cooling,
            Exposing,
            Aligned,
            ButtonUp,
            ButtonDown,
        }

        /// <summary>
        /// The task running inside an axis procedure; None means no task is running, so the task
        /// buttons are enabled.
        /// </summary>
        public enum ServiceTask
        {
            None = 0,
            ReturnToFlag,
            VerifyCalibration,
            Calibrate,
        }
        #endregion

        #region Local Variables
        /// <summary>
        /// When true, pbCollimator_Paint draws the calibration offsets and angle; it is set only by
        /// ShowParameters.
        /// </summary>
        private bool IsShowingOffsets;
        /// <summary>
        /// Tracks whether pnlVoltageCurrent is widened; it picks the expander arrow image and
        /// whether a click opens or closes the panel.
        /// </summary>
        private bool PanelExpanded;
        /// <summary>
        /// Screen mode fixed by the constructor: Collimator or CollimatorCalibration. It is copied
        /// into every ServiceMessageArgs sent.
        /// </summary>
        private ServiceProcedure Procedure = ServiceProcedure.None;
        /// <summary>
        /// Changed only when the STM reports a sub-procedure, or by FinishTask, which resets it to
        /// None.
        /// </summary>
        private ServiceTask CurrentTask = ServiceTask.None;
        /// <summary>
        /// Active axis procedure as confirmed by the STM; NotValid means no axis is active, and
        /// FinishProcedure then ends the whole service procedure instead of returning to axis
        /// selection.
        /// </summary>
        private PProduct.MaintenanceProcedure CurrentProcedure = PProduct.MaintenanceProcedure.NotValid;
        /// <summary>
        /// STM sub-procedure of the current task; the Continue button resends it, and
        /// ProcedureCompleted and ProcedureFailed branch on it.
        /// </summary>
        private PProduct.MaintenanceProcedure CurrentSubProcedure = PProduct.MaintenanceProcedure.NotValid;
        /// <summary>
        /// Calibration status of the active axis motor, taken from EquipmentStatus messages;
        /// verification is refused unless it is Yes.
        /// </summary>
        private PProduct.StmDeviceComponentStatus Calibrated = PProduct.StmDeviceComponentStatus.Unknown;
        /// <summary>
        /// X-ray alignment status from EquipmentStatus messages; both verify and calibrate are
        /// refused unless it is Yes.
        /// </summary>
        private PProduct.StmDeviceComponentStatus Aligned = PProduct.StmDeviceComponentStatus.Unknown;
        /// <summary>
        /// Sensor calibration flag taken when the STM confirms an axis procedure; both verify and
        /// calibrate require it.
        /// </summary>
        private bool SensorCalibrated = false;
        /// <summary>
        /// Latest calibration results from the STM, drawn over pbCollimator; it is replaced whole
        /// on each statistics message and reset when the task returns to None.
        /// </summary>
        private PProduct.CollimatorCalibrationParameters CurrentParameters = new PProduct.CollimatorCalibrationParameters();
        /// <summary>
        /// Starting kV and mA, loaded from ModuleConfiguration only in CollimatorCalibration mode;
        /// in Collimator mode they stay 0, and SetTaskSelection(None) still writes them into lblkV
        /// and lblmA.
        /// </summary>
        private int InitialVoltage;
        private int InitialCurrent;
        #endregion

        #region Controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pbCollimator;
        public PanButton panbuttonYAxisUp;
        public PanButton panbuttonYAxisDown;
        public PanButton panbuttonXAxisRight;
        public PanButton panbuttonXAxisLeft;
        private System.Windows.Forms.PictureBox pbAxesSelectorDivider;
        private PanButton panbuttonReturnToHome;
        private PanButton panbuttonCalibrateAxis;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Panel pnlTasks;
        private PanButton panbuttonX;
        private PanButton panbuttonY;
        private System.Windows.Forms.Label lblTasks;
        private PanButton panbuttonVerifyCalibration;
        private System.Windows.Forms.Panel pnlStatistics;
        private System.Windows.Forms.Label lblCenter;
        private System.Windows.Forms.Label lblHome;
        private System.Windows.Forms.Label lblCalibrated;
        private System.Windows.Forms.Label lblMoving;
        private System.Windows.Forms.Label lblPending;
        private System.Windows.Forms.PictureBox pictureBox4;
        private PanButton panbuttonFinish;
        private System.Windows.Forms.Label lblExposing;
        private System.Windows.Forms.Label lblCooling;
        private System.Windows.Forms.Label lblReady;
        private PanButton panbuttonContinue;
        private System.Windows.Forms.Panel pnlVoltageCurrent;
        private System.Windows.Forms.PictureBox pbPanelExpander;
        public PanButton btnmADown;
        public PanButton btnmAUp;
        public VoltageCurrent lblkV;
        public PanButton btnkVDown;
        public PanButton btnkVUp;
        public VoltageCurrent lblmA;
        private ScrollingText scrollingText1;
        private PanSwitch pswOffset;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblAngle;
        private System.Windows.Forms.Label lblAngleValue;
        private System.Windows.Forms.Label lblAligned;
        private ScrollingTextBorder stbStatus;
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Builds and lays out every child control from resources and wires events. The four axis
        /// arrow buttons get no click handlers and are toggle buttons; their pressed look is set
        /// only from keypad status through TurnOnOffStatistic.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(srvc_Collimator));
            this.pbCollimator = new System.Windows.Forms.PictureBox();
            this.pbAxesSelectorDivider = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.pnlTasks = new System.Windows.Forms.Panel();
            this.panbuttonVerifyCalibration = new PanButton();
            this.lblTasks = new System.Windows.Forms.Label();
            this.panbuttonReturnToHome = new PanButton();
            this.panbuttonCalibrateAxis = new PanButton();
            this.pnlStatistics = new System.Windows.Forms.Panel();
            this.lblAligned = new System.Windows.Forms.Label();
            this.lblReady = new System.Windows.Forms.Label();
            this.lblExposing = new System.Windows.Forms.Label();
            this.lblCooling = new System.Windows.Forms.Label();
            this.lblCenter = new System.Windows.Forms.Label();
            this.lblHome = new System.Windows.Forms.Label();
            this.lblCalibrated = new System.Windows.Forms.Label();
            this.lblMoving = new System.Windows.Forms.Label();
            this.lblPending = new System.Windows.Forms.Label();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pnlVoltageCurrent = new System.Windows.Forms.Panel();
            this.btnkVDown = new PanButton();
            this.btnkVUp = new PanButton();
            this.btnmADown = new PanButton();
            this.btnmAUp = new PanButton();
            this.lblkV = new VoltageCurrent();
            this.pbPanelExpander = new System.Windows.Forms.PictureBox();
            this.lblmA = new VoltageCurrent();
            this.label1 = new System.Windows.Forms.Label();
            this.lblAngle = new System.Windows.Forms.Label();
            this.lblAngleValue = new System.Windows.Forms.Label();
            this.pswOffset = new PanSwitch();
            this.scrollingText1 = new ScrollingText();
            this.panbuttonYAxisUp = new PanButton();
            this.panbuttonYAxisDown = new PanButton();
            this.panbuttonContinue = new PanButton();
            this.panbuttonFinish = new PanButton();
            this.panbuttonXAxisRight = new PanButton();
            this.panbuttonXAxisLeft = new PanButton();
            this.panbuttonX = new PanButton();
            this.panbuttonY = new PanButton();
            this.stbStatus = new ScrollingTextBorder();
            this.pnlTasks.SuspendLayout();
            this.pnlStatistics.SuspendLayout();
            this.pnlVoltageCurrent.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbCollimator
            // 
            resources.ApplyResources(this.pbCollimator, "pbCollimator");
            this.pbCollimator.Name = "pbCollimator";
            this.pbCollimator.Paint += new System.Windows.Forms.PaintEventHandler(this.pbCollimator_Paint);
            // 
            // pbAxesSelectorDivider
            // 
            resources.ApplyResources(this.pbAxesSelectorDivider, "pbAxesSelectorDivider");
            this.pbAxesSelectorDivider.Name = "pbAxesSelectorDivider";
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.ForeColor = System.Drawing.Color.White;
            this.label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.ForeColor = System.Drawing.Color.White;
            this.label9.Name = "label9";
            // 
            // pnlTasks
            // 
            this.pnlTasks.BackColor = System.Drawing.Color.Black;
            this.pnlTasks.Controls.Add(this.panbuttonVerifyCalibration);
            this.pnlTasks.Controls.Add(this.lblTasks);
            this.pnlTasks.Controls.Add(this.panbuttonReturnToHome);
            this.pnlTasks.Controls.Add(this.panbuttonCalibrateAxis);
            resources.ApplyResources(this.pnlTasks, "pnlTasks");
            this.pnlTasks.Name = "pnlTasks";
            // 
            // panbuttonVerifyCalibration
            // 
            this.panbuttonVerifyCalibration.BackColor = System.Drawing.Color.Black;
            this.panbuttonVerifyCalibration.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonVerifyCalibration, "panbuttonVerifyCalibration");
            this.panbuttonVerifyCalibration.ForeColor = System.Drawing.Color.White;
            this.panbuttonVerifyCalibration.Name = "panbuttonVerifyCalibration";
            this.panbuttonVerifyCalibration.Selected = true;
            this.panbuttonVerifyCalibration.ShowKnob = true;
            this.panbuttonVerifyCalibration.TextShadow = true;
            this.panbuttonVerifyCalibration.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonVerifyCalibration_MouseDown);
            // 
            // lblTasks
            // 
            resources.ApplyResources(this.lblTasks, "lblTasks");
            this.lblTasks.ForeColor = System.Drawing.Color.White;
            this.lblTasks.Name = "lblTasks";
            // 
            // panbuttonReturnToHome
            // 
            this.panbuttonReturnToHome.BackColor = System.Drawing.Color.Black;
            this.panbuttonReturnToHome.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonReturnToHome, "panbuttonReturnToHome");
            this.panbuttonReturnToHome.ForeColor = System.Drawing.Color.White;
            this.panbuttonReturnToHome.Name = "panbuttonReturnToHome";
            this.panbuttonReturnToHome.Selected = true;
            this.panbuttonReturnToHome.ShowKnob = true;
            this.panbuttonReturnToHome.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonReturnToHome_MouseDown);
            // 
            // panbuttonCalibrateAxis
            // 
            this.panbuttonCalibrateAxis.BackColor = System.Drawing.Color.Black;
            this.panbuttonCalibrateAxis.BorderColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panbuttonCalibrateAxis, "panbuttonCalibrateAxis");
            this.panbuttonCalibrateAxis.ForeColor = System.Drawing.Color.White;
            this.panbuttonCalibrateAxis.Name = "panbuttonCalibrateAxis";
            this.panbuttonCalibrateAxis.Selected = true;
            this.panbuttonCalibrateAxis.ShowKnob = true;
            this.panbuttonCalibrateAxis.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonCalibrateAxis_MouseDown);
            // 
            // pnlStatistics
            // 
            this.pnlStatistics.BackColor = System.Drawing.Color.Black;
            this.pnlStatistics.Controls.Add(this.lblAligned);
            this.pnlStatistics.Controls.Add(this.lblReady);
            this.pnlStatistics.Controls.Add(this.lblExposing);
            this.pnlStatistics.Controls.Add(this.lblCooling);
            this.pnlStatistics.Controls.Add(this.lblCenter);
            this.pnlStatistics.Controls.Add(this.lblHome);
            this.pnlStatistics.Controls.Add(this.lblCalibrated);
            this.pnlStatistics.Controls.Add(this.lblMoving);
            this.pnlStatistics.Controls.Add(this.lblPending);
            this.pnlStatistics.Controls.Add(this.pictureBox4);
            resources.ApplyResources(this.pnlStatistics, "pnlStatistics");
            this.pnlStatistics.Name = "pnlStatistics";
            // 
            // lblAligned
            // 
            resources.ApplyResources(this.lblAligned, "lblAligned");
            this.lblAligned.ForeColor = System.Drawing.Color.Gray;
            this.lblAligned.Name = "lblAligned";
            // 
            // lblReady
            // 
            resources.ApplyResources(this.lblReady, "lblReady");
            this.lblReady.ForeColor = System.Drawing.Color.Gray;
            this.lblReady.Name = "lblReady";
            // 
            // lblExposing
            // 
            resources.ApplyResources(this.lblExposing, "lblExposing");
            this.lblExposing.ForeColor = System.Drawing.Color.Gray;
            this.lblExposing.Name = "lblExposing";
            // 
            // lblCooling
            // 
            resources.ApplyResources(this.lblCooling, "lblCooling");
            this.lblCooling.ForeColor = System.Drawing.Color.Gray;
            this.lblCooling.Name = "lblCooling";
            // 
            // lblCenter
            // 
            resources.ApplyResources(this.lblCenter, "lblCenter");
            this.lblCenter.ForeColor = System.Drawing.Color.Gray;
            this.lblCenter.Name = "lblCenter";
            // 
            // lblHome
            // 
            resources.ApplyResources(this.lblHome, "lblHome");
            this.lblHome.ForeColor = System.Drawing.Color.Gray;
            this.lblHome.Name = "lblHome";
            // 
            // lblCalibrated
            // 
            resources.ApplyResources(this.lblCalibrated, "lblCalibrated");
            this.lblCalibrated.ForeColor = System.Drawing.Color.Gray;
            this.lblCalibrated.Name = "lblCalibrated";
            // 
            // lblMoving
            // 
            resources.ApplyResources(this.lblMoving, "lblMoving");
            this.lblMoving.ForeColor = System.Drawing.Color.Gray;
            this.lblMoving.Name = "lblMoving";
            // 
            // lblPending
            // 
            resources.ApplyResources(this.lblPending, "lblPending");
            this.lblPending.ForeColor = System.Drawing.Color.Gray;
            this.lblPending.Name = "lblPending";
            // 
            // pictureBox4
            // 
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            // 
            // pnlVoltageCurrent
            // 
            this.pnlVoltageCurrent.BackColor = System.Drawing.Color.Black;
            this.pnlVoltageCurrent.Controls.Add(this.btnkVDown);
            this.pnlVoltageCurrent.Controls.Add(this.btnkVUp);
            this.pnlVoltageCurrent.Controls.Add(this.btnmADown);
            this.pnlVoltageCurrent.Controls.Add(this.btnmAUp);
            this.pnlVoltageCurrent.Controls.Add(this.lblkV);
            this.pnlVoltageCurrent.Controls.Add(this.pbPanelExpander);
            this.pnlVoltageCurrent.Controls.Add(this.lblmA);
            resources.ApplyResources(this.pnlVoltageCurrent, "pnlVoltageCurrent");
            this.pnlVoltageCurrent.Name = "pnlVoltageCurrent";
            // 
            // btnkVDown
            // 
            this.btnkVDown.BackColor = System.Drawing.Color.Black;
            this.btnkVDown.BorderColor = System.Drawing.Color.Red;
            this.btnkVDown.BorderWidth = 1;
            this.btnkVDown.ColorEnd = System.Drawing.Color.Blue;
            this.btnkVDown.ColorStart = System.Drawing.Color.Red;
            this.btnkVDown.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnkVDown, "btnkVDown");
            this.btnkVDown.ForeColor = System.Drawing.Color.White;
            this.btnkVDown.Image = ((System.Drawing.Image)(resources.GetObject("btnkVDown.Image")));
            this.btnkVDown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnkVDown.ImagePressed")));
            this.btnkVDown.Name = "btnkVDown";
            this.btnkVDown.OffsetEnd = 0;
            this.btnkVDown.OffsetStart = 0;
            this.btnkVDown.Selected = true;
            this.btnkVDown.ShowKnob = false;
            this.btnkVDown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnkVDown.TextSecondary = "";
            this.btnkVDown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnkVDown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnkVDown.Click += new System.EventHandler(this.btnkVDown_Click);
            // 
            // btnkVUp
            // 
            this.btnkVUp.BackColor = System.Drawing.Color.Black;
            this.btnkVUp.BorderColor = System.Drawing.Color.Red;
            this.btnkVUp.BorderWidth = 1;
            this.btnkVUp.ColorEnd = System.Drawing.Color.Blue;
            this.btnkVUp.ColorStart = System.Drawing.Color.Red;
            this.btnkVUp.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnkVUp, "btnkVUp");
            this.btnkVUp.ForeColor = System.Drawing.Color.White;
            this.btnkVUp.Image = ((System.Drawing.Image)(resources.GetObject("btnkVUp.Image")));
            this.btnkVUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnkVUp.ImagePressed")));
            this.btnkVUp.Name = "btnkVUp";
            this.btnkVUp.OffsetEnd = 0;
            this.btnkVUp.OffsetStart = 0;
            this.btnkVUp.Selected = true;
            this.btnkVUp.ShowKnob = false;
            this.btnkVUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnkVUp.TextSecondary = "";
            this.btnkVUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnkVUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnkVUp.Click += new System.EventHandler(this.btnkVUp_Click);
            // 
            // btnmADown
            // 
            this.btnmADown.BackColor = System.Drawing.Color.Black;
            this.btnmADown.BorderColor = System.Drawing.Color.Red;
            this.btnmADown.BorderWidth = 1;
            this.btnmADown.ColorEnd = System.Drawing.Color.Blue;
            this.btnmADown.ColorStart = System.Drawing.Color.Red;
            this.btnmADown.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnmADown, "btnmADown");
            this.btnmADown.ForeColor = System.Drawing.Color.White;
            this.btnmADown.Image = ((System.Drawing.Image)(resources.GetObject("btnmADown.Image")));
            this.btnmADown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnmADown.ImagePressed")));
            this.btnmADown.Name = "btnmADown";
            this.btnmADown.OffsetEnd = 0;
            this.btnmADown.OffsetStart = 0;
            this.btnmADown.Selected = true;
            this.btnmADown.ShowKnob = false;
            this.btnmADown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnmADown.TextSecondary = "";
            this.btnmADown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnmADown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnmADown.Click += new System.EventHandler(this.btnmADown_Click);
            // 
            // btnmAUp
            // 
            this.btnmAUp.BackColor = System.Drawing.Color.Black;
            this.btnmAUp.BorderColor = System.Drawing.Color.Red;
            this.btnmAUp.BorderWidth = 1;
            this.btnmAUp.ColorEnd = System.Drawing.Color.Blue;
            this.btnmAUp.ColorStart = System.Drawing.Color.Red;
            this.btnmAUp.DarkenAmount = 0.33;
            resources.ApplyResources(this.btnmAUp, "btnmAUp");
            this.btnmAUp.ForeColor = System.Drawing.Color.White;
            this.btnmAUp.Image = ((System.Drawing.Image)(resources.GetObject("btnmAUp.Image")));
            this.btnmAUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnmAUp.ImagePressed")));
            this.btnmAUp.Name = "btnmAUp";
            this.btnmAUp.OffsetEnd = 0;
            this.btnmAUp.OffsetStart = 0;
            this.btnmAUp.Selected = true;
            this.btnmAUp.ShowKnob = false;
            this.btnmAUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.btnmAUp.TextSecondary = "";
            this.btnmAUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.btnmAUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.btnmAUp.Click += new System.EventHandler(this.btnmAUp_Click);
            // 
            // lblkV
            // 
            this.lblkV.AutoSize = false;
            this.lblkV.BackColor = System.Drawing.Color.Black;
            this.lblkV.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblkV.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblkV.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblkV, "lblkV");
            this.lblkV.ForeColor = System.Drawing.Color.Lime;
            this.lblkV.Index = 0;
            this.lblkV.IsPressed = false;
            this.lblkV.Name = "lblkV";
            this.lblkV.PressedColor = System.Drawing.Color.Lime;
            this.lblkV.TextDefault = "";
            this.lblkV.TextSuffix = "kV";
            // 
            // pbPanelExpander
            // 
            resources.ApplyResources(this.pbPanelExpander, "pbPanelExpander");
            this.pbPanelExpander.Name = "pbPanelExpander";
            this.pbPanelExpander.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbPanelExpander_MouseDown);
            this.pbPanelExpander.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbPanelExpander_MouseUp);
            // 
            // lblmA
            // 
            this.lblmA.AutoSize = false;
            this.lblmA.BackColor = System.Drawing.Color.Black;
            this.lblmA.BorderColor = System.Drawing.Color.DarkGreen;
            this.lblmA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblmA.ChangedColor = System.Drawing.Color.Lime;
            resources.ApplyResources(this.lblmA, "lblmA");
            this.lblmA.ForeColor = System.Drawing.Color.Lime;
            this.lblmA.Index = 0;
            this.lblmA.IsPressed = false;
            this.lblmA.Name = "lblmA";
            this.lblmA.PressedColor = System.Drawing.Color.Lime;
            this.lblmA.TextDefault = "";
            this.lblmA.TextSuffix = "mA";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // lblAngle
            // 
            resources.ApplyResources(this.lblAngle, "lblAngle");
            this.lblAngle.ForeColor = System.Drawing.Color.White;
            this.lblAngle.Name = "lblAngle";
            // 
            // lblAngleValue
            // 
            resources.ApplyResources(this.lblAngleValue, "lblAngleValue");
            this.lblAngleValue.ForeColor = System.Drawing.Color.White;
            this.lblAngleValue.Name = "lblAngleValue";
            // 
            // pswOffset
            // 
            this.pswOffset.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.pswOffset, "pswOffset");
            this.pswOffset.ForeColor = System.Drawing.Color.SteelBlue;
            this.pswOffset.Name = "pswOffset";
            this.pswOffset.TextSecondary = "OFF";
            this.pswOffset.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pswOffset.OnSelectionChanged += new System.EventHandler(this.pswOffset_OnSelectionChanged);
            // 
            // scrollingText1
            // 
            this.scrollingText1.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.scrollingText1, "scrollingText1");
            this.scrollingText1.ForeColor = System.Drawing.Color.White;
            this.scrollingText1.Name = "scrollingText1";
            this.scrollingText1.ScrollPixelAmount = 15;
            this.scrollingText1.ScrollTimeInterval = 150;
            this.scrollingText1.TextScroll = "";
            // 
            // panbuttonYAxisUp
            // 
            this.panbuttonYAxisUp.BackColor = System.Drawing.Color.Black;
            this.panbuttonYAxisUp.BorderColor = System.Drawing.Color.Red;
            this.panbuttonYAxisUp.BorderWidth = 1;
            this.panbuttonYAxisUp.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonYAxisUp.ColorStart = System.Drawing.Color.Red;
            this.panbuttonYAxisUp.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonYAxisUp, "panbuttonYAxisUp");
            this.panbuttonYAxisUp.EnableSound = false;
            this.panbuttonYAxisUp.ForeColor = System.Drawing.Color.White;
            this.panbuttonYAxisUp.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonYAxisUp.Image")));
            this.panbuttonYAxisUp.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonYAxisUp.ImagePressed")));
            this.panbuttonYAxisUp.Name = "panbuttonYAxisUp";
            this.panbuttonYAxisUp.OffsetEnd = 0;
            this.panbuttonYAxisUp.OffsetStart = 0;
            this.panbuttonYAxisUp.Selected = true;
            this.panbuttonYAxisUp.ShowKnob = false;
            this.panbuttonYAxisUp.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonYAxisUp.TextSecondary = "";
            this.panbuttonYAxisUp.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonYAxisUp.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonYAxisUp.ToggleButton = true;
            // 
            // panbuttonYAxisDown
            // 
            this.panbuttonYAxisDown.BackColor = System.Drawing.Color.Black;
            this.panbuttonYAxisDown.BorderColor = System.Drawing.Color.Red;
            this.panbuttonYAxisDown.BorderWidth = 1;
            this.panbuttonYAxisDown.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonYAxisDown.ColorStart = System.Drawing.Color.Red;
            this.panbuttonYAxisDown.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonYAxisDown, "panbuttonYAxisDown");
            this.panbuttonYAxisDown.EnableSound = false;
            this.panbuttonYAxisDown.ForeColor = System.Drawing.Color.White;
            this.panbuttonYAxisDown.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonYAxisDown.Image")));
            this.panbuttonYAxisDown.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonYAxisDown.ImagePressed")));
            this.panbuttonYAxisDown.Name = "panbuttonYAxisDown";
            this.panbuttonYAxisDown.OffsetEnd = 0;
            this.panbuttonYAxisDown.OffsetStart = 0;
            this.panbuttonYAxisDown.Selected = true;
            this.panbuttonYAxisDown.ShowKnob = false;
            this.panbuttonYAxisDown.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonYAxisDown.TextSecondary = "";
            this.panbuttonYAxisDown.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonYAxisDown.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonYAxisDown.ToggleButton = true;
            // 
            // panbuttonContinue
            // 
            this.panbuttonContinue.BackColor = System.Drawing.Color.Black;
            this.panbuttonContinue.EnableSound = true;
            resources.ApplyResources(this.panbuttonContinue, "panbuttonContinue");
            this.panbuttonContinue.ForeColor = System.Drawing.Color.White;
            this.panbuttonContinue.Name = "panbuttonContinue";
            this.panbuttonContinue.Selected = true;
            this.panbuttonContinue.TextShadow = true;
            this.panbuttonContinue.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonContinue_MouseDown);
            // 
            // panbuttonFinish
            // 
            this.panbuttonFinish.BackColor = System.Drawing.Color.Black;
            this.panbuttonFinish.EnableSound = true;
            resources.ApplyResources(this.panbuttonFinish, "panbuttonFinish");
            this.panbuttonFinish.ForeColor = System.Drawing.Color.White;
            this.panbuttonFinish.Name = "panbuttonFinish";
            this.panbuttonFinish.Selected = true;
            this.panbuttonFinish.TextShadow = true;
            this.panbuttonFinish.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonFinish_MouseDown);
            // 
            // panbuttonXAxisRight
            // 
            this.panbuttonXAxisRight.BackColor = System.Drawing.Color.Black;
            this.panbuttonXAxisRight.BorderColor = System.Drawing.Color.Red;
            this.panbuttonXAxisRight.BorderWidth = 1;
            this.panbuttonXAxisRight.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonXAxisRight.ColorStart = System.Drawing.Color.Red;
            this.panbuttonXAxisRight.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonXAxisRight, "panbuttonXAxisRight");
            this.panbuttonXAxisRight.EnableSound = false;
            this.panbuttonXAxisRight.ForeColor = System.Drawing.Color.White;
            this.panbuttonXAxisRight.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonXAxisRight.Image")));
            this.panbuttonXAxisRight.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonXAxisRight.ImagePressed")));
            this.panbuttonXAxisRight.Name = "panbuttonXAxisRight";
            this.panbuttonXAxisRight.OffsetEnd = 0;
            this.panbuttonXAxisRight.OffsetStart = 0;
            this.panbuttonXAxisRight.Selected = true;
            this.panbuttonXAxisRight.ShowKnob = false;
            this.panbuttonXAxisRight.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonXAxisRight.TextSecondary = "";
            this.panbuttonXAxisRight.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonXAxisRight.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonXAxisRight.ToggleButton = true;
            // 
            // panbuttonXAxisLeft
            // 
            this.panbuttonXAxisLeft.BackColor = System.Drawing.Color.Black;
            this.panbuttonXAxisLeft.BorderColor = System.Drawing.Color.Red;
            this.panbuttonXAxisLeft.BorderWidth = 1;
            this.panbuttonXAxisLeft.ColorEnd = System.Drawing.Color.Blue;
            this.panbuttonXAxisLeft.ColorStart = System.Drawing.Color.Red;
            this.panbuttonXAxisLeft.DarkenAmount = 0.33;
            resources.ApplyResources(this.panbuttonXAxisLeft, "panbuttonXAxisLeft");
            this.panbuttonXAxisLeft.EnableSound = false;
            this.panbuttonXAxisLeft.ForeColor = System.Drawing.Color.White;
            this.panbuttonXAxisLeft.Image = ((System.Drawing.Image)(resources.GetObject("panbuttonXAxisLeft.Image")));
            this.panbuttonXAxisLeft.ImagePressed = ((System.Drawing.Image)(resources.GetObject("panbuttonXAxisLeft.ImagePressed")));
            this.panbuttonXAxisLeft.Name = "panbuttonXAxisLeft";
            this.panbuttonXAxisLeft.OffsetEnd = 0;
            this.panbuttonXAxisLeft.OffsetStart = 0;
            this.panbuttonXAxisLeft.Selected = true;
            this.panbuttonXAxisLeft.ShowKnob = false;
            this.panbuttonXAxisLeft.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.panbuttonXAxisLeft.TextSecondary = "";
            this.panbuttonXAxisLeft.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.panbuttonXAxisLeft.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.panbuttonXAxisLeft.ToggleButton = true;
            // 
            // panbuttonX
            // 
            this.panbuttonX.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.panbuttonX, "panbuttonX");
            this.panbuttonX.ForeColor = System.Drawing.Color.Gray;
            this.panbuttonX.Name = "panbuttonX";
            this.panbuttonX.Selected = true;
            this.panbuttonX.TextShadow = true;
            this.panbuttonX.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonX_MouseDown);
            // 
            // panbuttonY
            // 
            this.panbuttonY.BackColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.panbuttonY, "panbuttonY");
            this.panbuttonY.ForeColor = System.Drawing.Color.Gray;
            this.panbuttonY.Name = "panbuttonY";
            this.panbuttonY.Selected = true;
            this.panbuttonY.TextShadow = true;
            this.panbuttonY.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panbuttonY_MouseDown);
            // 
            // stbStatus
            // 
            resources.ApplyResources(this.stbStatus, "stbStatus");
            this.stbStatus.Name = "stbStatus";
            // 
            // srvc_Collimator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.lblAngleValue);
            this.Controls.Add(this.lblAngle);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pswOffset);
            this.Controls.Add(this.scrollingText1);
            this.Controls.Add(this.panbuttonYAxisUp);
            this.Controls.Add(this.panbuttonYAxisDown);
            this.Controls.Add(this.pnlVoltageCurrent);
            this.Controls.Add(this.panbuttonContinue);
            this.Controls.Add(this.panbuttonFinish);
            this.Controls.Add(this.pnlStatistics);
            this.Controls.Add(this.panbuttonXAxisRight);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.panbuttonXAxisLeft);
            this.Controls.Add(this.pbAxesSelectorDivider);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pbCollimator);
            this.Controls.Add(this.panbuttonX);
            this.Controls.Add(this.panbuttonY);
            this.Controls.Add(this.pnlTasks);
            this.Controls.Add(this.stbStatus);
            resources.ApplyResources(this, "$this");
            this.Name = "srvc_Collimator";
            this.pnlTasks.ResumeLayout(false);
            this.pnlStatistics.ResumeLayout(false);
            this.pnlVoltageCurrent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Constructor
        public srvc_Collimator()
        {
            // InitializeComponent must come first, because SetProcedureSelection below touches the
            // controls it creates.
            InitializeComponent();
            Procedure = ServiceProcedure.None;
            CurrentProcedure = PProduct.MaintenanceProcedure.NotValid;
            CurrentSubProcedure = PProduct.MaintenanceProcedure.NotValid;
            PanelExpanded = false;
            Calibrated = PProduct.StmDeviceComponentStatus.Unknown;
            Aligned = PProduct.StmDeviceComponentStatus.Unknown;
            SensorCalibrated = false;
            CurrentParameters.Reset();
            // With CurrentProcedure NotValid this applies the default layout: both axis selectors
            // enabled, task and statistics panels hidden, expander disabled.
            SetProcedureSelection(CurrentProcedure);
        }

        /// <summary>
        /// Configures the screen for one of the two supported modes; any other ServiceProcedure
        /// throws ArgumentException after the base setup has already run.
        /// </summary>
        public srvc_Collimator(ServiceProcedure procedure)
            : this()
        {
            switch (procedure)
            {
                // Plain collimator mode offers only Return to Home, hides offsets and the kV/mA
                // expander, and lets the operator choose the axis.
                case ServiceProcedure.Collimator:
                    panbuttonReturnToHome.Visible = true;
                    panbuttonVerifyCalibration.Visible = false;
                    panbuttonCalibrateAxis.Visible = false;
                    pbPanelExpander.Visible = false;
                    ShowParameters(false);
                    ShowAxisSelection(true);
                    Procedure = procedure;
                    break;
                // Calibration mode hides axis selection, so the axis comes from the STM's
                // CurrentProcedure reply. It shows verify, calibrate, the offsets and the
                // expander, and takes the starting kV and mA from the service setup.
                case ServiceProcedure.CollimatorCalibration:
                    panbuttonReturnToHome.Visible = false;
                    panbuttonVerifyCalibration.Visible = true;
                    panbuttonCalibrateAxis.Visible = true;
                    pbPanelExpander.Visible = true;
                    ShowParameters(true);
                    ShowAxisSelection(false);
                    InitialVoltage = PProduct.ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_kV;
                    InitialCurrent = PProduct.ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_mA;
                    Procedure = procedure;
                    break;
                default:
                    throw new ArgumentException("Incorrect Service Procedure", "procedure");
                  
            }
            // Runs after the switch so that SetTaskSelection(None) copies the InitialVoltage and
            // InitialCurrent just loaded into the kV and mA labels.
            CurrentTask = ServiceTask.None;
            SetTaskSelection(CurrentTask);
        }

        /// <summary>
        /// Full construction runs first through the chained constructors; the control is then
        /// attached to the given parent and docked.
        /// </summary>
        public srvc_Collimator(ServiceProcedure procedure, Control parent, DockStyle style)
            : this(procedure)
        {
            this.Parent = parent;
            this.Dock = style;
        }
        #endregion

        #region Private Functions
        private void ShowAxisSelection(bool show)
        {
            panbuttonX.Visible = show;
            panbuttonY.Visible = show;
            pbAxesSelectorDivider.Visible = show;
        }

        /// <summary>
        /// Lights an indicator white when turnon is true and gray otherwise. ButtonUp and
        /// ButtonDown each press one Y and one X arrow together, since SetProcedureSelection shows
        /// only the pair for the active axis. Update() repaints at once so quick status changes are
        /// visible.
        /// </summary>
        private void TurnOnOffStatistic(ServiceStatistics statistic, bool turnon)
        {
            System.Drawing.Color status;
            if (turnon) status = System.Drawing.Color.White;
            else status = System.Drawing.Color.Gray;
            switch (statistic)
            {
                case ServiceStatistics.Calibrated:
                    lblCalibrated.ForeColor = status;
                    break;

                case ServiceStatistics.Center:
                    lblCenter.ForeColor = status;
                    break;

                case ServiceStatistics.Home:
                    lblHome.ForeColor = status;
                    break;

                case ServiceStatistics.Pending:
                    lblPending.ForeColor = status;
                    break;

                case ServiceStatistics.Moving:
                    lblMoving.ForeColor = status;
                    break;

                case ServiceStatistics.Ready:
                    lblReady.ForeColor = status;
                    break;

                case ServiceStatistics.Cooling:
                    lblCooling.ForeColor = status;
                    break;

                case ServiceStatistics.Exposing:
                    lblExposing.ForeColor = status;
                    if (turnon)
                    {
                        // Only turning Exposing on sets a status; turning it off leaves the last
                        // status text in place.
                        SetStatus(Translator.GetString("SERVICE_STATUS_EXPOSURE"));
                    }
                    break;

                case ServiceStatistics.Aligned:
                    lblAligned.ForeColor = status;
                    break;

                case ServiceStatistics.ButtonUp:
                    panbuttonYAxisUp.DrawButton(turnon);
                    panbuttonXAxisLeft.DrawButton(turnon);
                    break;

                case ServiceStatistics.ButtonDown:
                    panbuttonYAxisDown.DrawButton(turnon);
                    panbuttonXAxisRight.DrawButton(turnon);
                    break;
            }
            Update();
        }

        /// <summary>
        /// Grays all indicators and hides and releases all four arrow buttons;
        /// SetProcedureSelection then shows only the pair for the chosen axis.
        /// </summary>
        private void ClearStatistics()
        {
            lblCalibrated.ForeColor = System.Drawing.Color.Gray;
            lblCenter.ForeColor = System.Drawing.Color.Gray;
            lblHome.ForeColor = System.Drawing.Color.Gray;
            lblMoving.ForeColor = System.Drawing.Color.Gray;
            lblPending.ForeColor = System.Drawing.Color.Gray;
            lblReady.ForeColor = System.Drawing.Color.Gray;
            lblCooling.ForeColor = System.Drawing.Color.Gray;
            lblExposing.ForeColor = System.Drawing.Color.Gray;
            lblAligned.ForeColor = System.Drawing.Color.Gray;
            panbuttonYAxisDown.Visible = false;
            panbuttonYAxisUp.Visible = false;
            panbuttonXAxisLeft.Visible = false;
            panbuttonXAxisRight.Visible = false;
            panbuttonYAxisDown.DrawButton(false);
            panbuttonYAxisUp.DrawButton(false);
            panbuttonXAxisLeft.DrawButton(false);
            panbuttonXAxisRight.DrawButton(false);
        }

        /// <summary>
        /// Lays the screen out for the given axis procedure after clearing the indicators. For X or
        /// Y it highlights that axis, disables both selectors so the axis cannot change
        /// mid-procedure, and shows the task and statistics panels and that axis's arrows. Any
        /// other value, NotValid included, restores axis selection and hides the panels.
        /// </summary>
        private void SetProcedureSelection(PProduct.MaintenanceProcedure procedure)
        {
            ClearStatistics();
            switch (procedure)
            {
                case PProduct.MaintenanceProcedure.CollimatorOpenCloseXAxis:
                    panbuttonX.ForeColor = System.Drawing.Color.White;
                    panbuttonY.ForeColor = System.Drawing.Color.Gray;
                    panbuttonX.Enabled = false;
                    panbuttonY.Enabled = false;
                    pnlTasks.Visible = true;
                    pnlStatistics.Visible = true;
                    panbuttonXAxisLeft.Visible = true;
                    panbuttonXAxisRight.Visible = true;
                    pbPanelExpander.Enabled = true;
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;

                case PProduct.MaintenanceProcedure.CollimatorOpenCloseYAxis:
                    panbuttonX.ForeColor = System.Drawing.Color.Gray;
                    panbuttonY.ForeColor = System.Drawing.Color.White;
                    panbuttonX.Enabled = false;
                    panbuttonY.Enabled = false;
                    pnlTasks.Visible = true;
                    pnlStatistics.Visible = true;
                    panbuttonYAxisUp.Visible = true;
                    panbuttonYAxisDown.Visible = true;
                    pbPanelExpander.Enabled = true;
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_START"));
                    break;
                
                default:
                    panbuttonX.ForeColor = System.Drawing.Color.Gray;
                    panbuttonY.ForeColor = System.Drawing.Color.Gray;
                    panbuttonX.Enabled = true;
                    panbuttonY.Enabled = true;
                    pnlTasks.Visible = false;
                    pnlStatistics.Visible = false;
                    pbPanelExpander.Enabled = false;
                    break;
            }
            Update();
        }

        /// <summary>
        /// Starts by hiding Continue and graying and disabling every task button, so while a task
        /// runs none can be started. A running task then highlights only its own button and shows
        /// its status. None re-enables the buttons, restores the starting kV and mA, resets the
        /// parameters and repaints the collimator so old offsets vanish.
        /// </summary>
        private void SetTaskSelection(ServiceTask task)
        {
            panbuttonContinue.Visible = false;
            panbuttonReturnToHome.ForeColor = System.Drawing.Color.Gray;
            panbuttonReturnToHome.Enabled = false;
            panbuttonVerifyCalibration.ForeColor = System.Drawing.Color.Gray;
            panbuttonVerifyCalibration.Enabled = false;
            panbuttonCalibrateAxis.ForeColor = System.Drawing.Color.Gray;
            panbuttonCalibrateAxis.Enabled = false;
            switch (task)
            {
                case ServiceTask.ReturnToFlag:
                    panbuttonReturnToHome.ForeColor = System.Drawing.Color.White;
                    SetStatus(Translator.GetString("SERVICE_STATUS_TO_HOME"));
                    break;

                case ServiceTask.VerifyCalibration:
                    panbuttonVerifyCalibration.ForeColor = System.Drawing.Color.White;
                    SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_VERIFY"));
                    break;

                case ServiceTask.Calibrate:
                    panbuttonCalibrateAxis.ForeColor = System.Drawing.Color.White;
                    SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL"));
                    break;

                default:
                    panbuttonReturnToHome.Enabled = true;
                    panbuttonCalibrateAxis.Enabled = true;
                    panbuttonVerifyCalibration.Enabled = true;
                    lblkV.Text = InitialVoltage.ToString();
                    lblmA.Text = InitialCurrent.ToString();
                    CurrentParameters.Reset();
                    pbCollimator.Invalidate();
                    break;

            }
            Update();
        }

        /// <summary>
        /// Shows text in the scrolling status line; a null or empty string hides the border control
        /// around it as well.
        /// </summary>
        private void SetStatus(string status)
        {
            scrollingText1.TextScroll = status;
            if (string.IsNullOrEmpty(status))
            {
                stbStatus.Visible = false;
            }
            else
            {
                stbStatus.Visible = true;
            }
        }

        /// <summary>
        /// Asks the STM to start the procedure of this screen's mode, using the Enter user action.
        /// </summary>
        public void StartProcedure()
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = PProduct.MaintenanceProcedure.StartProcedure;
            args.UserAction = PProduct.StmUserAction.Enter;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Two-level finish. If an axis procedure is active, it drops back to axis selection, ends
        /// any task and collapses the kV/mA panel without telling anyone else. Only when no axis is
        /// active does it fire FinishProcedure for the whole service procedure. So two Finish
        /// presses are needed when an axis is active.
        /// </summary>
        private void FinishProcedure()
        {
            if (CurrentProcedure != PProduct.MaintenanceProcedure.NotValid)
            {
                CurrentProcedure = PProduct.MaintenanceProcedure.NotValid;
                SetProcedureSelection(CurrentProcedure);
                FinishTask();
                CloseVCPanel();
            }
            else
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Command = ServiceCommand.FinishProcedure;
                args.Procedure = Procedure;
                Service.FireServiceMessage(this, args);
            }
        }

        /// <summary>
        /// Does nothing when no task is running; otherwise it clears the sub-procedure, so Continue
        /// no longer has a target, and restores the idle task layout.
        /// </summary>
        private void FinishTask()
        {
            if (CurrentTask != ServiceTask.None)
            {
                CurrentSubProcedure = PProduct.MaintenanceProcedure.NotValid;
                CurrentTask = ServiceTask.None;
                SetTaskSelection(CurrentTask);
            }
        }

        /// <summary>
        /// Asks for the mode's startup message; OnStmServiceMessage calls this in calibration mode
        /// once an axis is confirmed.
        /// </summary>
        private void ShowStartupMessage()
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.ShowMessage;
            args.Procedure = Procedure;
            Service.FireServiceMessage(this, args);
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Only requests the X axis procedure; the layout changes when the STM replies with
        /// CurrentProcedure, not here.
        /// </summary>
        private void panbuttonX_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Command = ServiceCommand.SignalToStm;
            args.Procedure = Procedure;
            args.StmProcedure = PProduct.MaintenanceProcedure.CollimatorOpenCloseXAxis;
            args.UserAction = PProduct.StmUserAction.Enter;
            Service.FireServiceMessage(this, args);
        }

        private void panbuttonY_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.StmProcedure = PProduct.MaintenanceProcedure.CollimatorOpenCloseYAxis;
            args.UserAction = PProduct.StmUserAction.Enter;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Picks the return-to-flag sub-procedure matching the active axis; with no axis active it
        /// returns without sending anything.
        /// </summary>
        private void panbuttonReturnToHome_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.UserAction = PProduct.StmUserAction.Exit;
            switch (CurrentProcedure)
            {
                case PProduct.MaintenanceProcedure.CollimatorOpenCloseXAxis:
                    args.StmProcedure = PProduct.MaintenanceProcedure.SXOpenCloseToFlag;
                    break;
                case PProduct.MaintenanceProcedure.CollimatorOpenCloseYAxis:
                    args.StmProcedure = PProduct.MaintenanceProcedure.SYOpenCloseToFlag;
                    break;
                default:
                    return;
            }
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Checks, in order, sensor calibration, X-ray alignment and axis calibration, and shows
        /// the status for the first that fails. Only when all three are Yes does it request
        /// CheckCalibration with the displayed kV and mA; int.Parse throws FormatException if a
        /// label does not hold a plain integer.
        /// </summary>
        private void panbuttonVerifyCalibration_MouseDown(object sender, MouseEventArgs e)
        {
            if (SensorCalibrated)
            {
                if (Aligned == PProduct.StmDeviceComponentStatus.Yes)
                {
                    if (Calibrated == PProduct.StmDeviceComponentStatus.Yes)
                    {
                        ServiceMessageArgs args = new ServiceMessageArgs();
                        args.Procedure = Procedure;
                        args.Command = ServiceCommand.SignalToStm;
                        args.Procedure_kV = int.Parse(lblkV.Text);
                        args.Procedure_mA = int.Parse(lblmA.Text);
                        args.StmProcedure = PProduct.MaintenanceProcedure.CheckCalibration;
                        args.UserAction = PProduct.StmUserAction.Exit;
                        Service.FireServiceMessage(this, args);
                    }
                    else
                    {
                        SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOCAL"));
                    }
                }
                else
                {
                    SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOALIGN"));
                }
            }
            else
            {
                SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOSCCAL"));
            }
        }

        /// <summary>
        /// Like verification, but axis calibration is not required, since calibrating is what sets
        /// it; only sensor calibration and alignment are checked.
        /// </summary>
        private void panbuttonCalibrateAxis_MouseDown(object sender, MouseEventArgs e)
        {
            if (SensorCalibrated)
            {
                if (Aligned == PProduct.StmDeviceComponentStatus.Yes)
                {
                    ServiceMessageArgs args = new ServiceMessageArgs();
                    args.Procedure = Procedure;
                    args.Command = ServiceCommand.SignalToStm;
                    args.Procedure_kV = int.Parse(lblkV.Text);
                    args.Procedure_mA = int.Parse(lblmA.Text);
                    args.StmProcedure = PProduct.MaintenanceProcedure.CollimatorCalibration;
                    args.UserAction = PProduct.StmUserAction.Exit;
                    Service.FireServiceMessage(this, args);
                }
                else
                {
                    SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOALIGN"));
                }
            }
            else
            {
                SetStatus(Translator.GetString("SERVICE_STATUS_COLCAL_NOSCCAL"));
            }
        }
        
        /// <summary>
        /// If an axis procedure is active, it first cancels it with the STM. It then always sends
        /// "ServiceFinishProcedure=" plus the enum name of Procedure to the control module before
        /// running the two-level FinishProcedure.
        /// </summary>
        private void panbuttonFinish_MouseDown(object sender, MouseEventArgs e)
        {
            if (CurrentProcedure != PProduct.MaintenanceProcedure.NotValid)
            {
                ServiceMessageArgs args = new ServiceMessageArgs();
                args.Procedure = Procedure;
                args.Command = ServiceCommand.SignalToStm;
                args.StmProcedure = CurrentProcedure;
                args.UserAction = PProduct.StmUserAction.Cancel;
                Service.FireServiceMessage(this, args);
            }
            ControlModuleManager.CMManager.ControlModule.SendMessage("ServiceFinishProcedure=" + Procedure);
            SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
            FinishProcedure();
        }

        /// <summary>
        /// Resends the current sub-procedure with the Exit action and the displayed kV and mA.
        /// After a successful calibration that sub-procedure has been switched to CheckCalibration,
        /// so Continue then starts verification; after a failed one it is still
        /// SXOpenCloseToDegrees, so Continue repeats calibration.
        /// </summary>
        private void panbuttonContinue_MouseDown(object sender, MouseEventArgs e)
        {
            ServiceMessageArgs args = new ServiceMessageArgs();
            args.Procedure = Procedure;
            args.Command = ServiceCommand.SignalToStm;
            args.Procedure_kV = int.Parse(lblkV.Text);
            args.Procedure_mA = int.Parse(lblmA.Text);
            args.StmProcedure = CurrentSubProcedure;
            args.UserAction = PProduct.StmUserAction.Exit;
            Service.FireServiceMessage(this, args);
        }

        /// <summary>
        /// Central reaction to STM messages, dispatched on MaintenanceMessageCode; codes not listed
        /// are ignored.
        /// </summary>
        public void OnStmServiceMessage(object sender, StmServiceMessageArgs args)
        {
            string status;
            switch (args.StmParameters.MaintenanceMessageCode)
            {
                case PProduct.MaintenanceMessageCode.CurrentProcedure:
                    switch (args.StmMaintenanceParameters.CurrentProcedure)
                    {
                        // An axis procedure confirmed by the STM becomes the active procedure; the
                        // sensor flag is taken at the same moment, and calibration mode then asks
                        // for its startup message.
                        case PProduct.MaintenanceProcedure.CollimatorOpenCloseXAxis:
                        case PProduct.MaintenanceProcedure.CollimatorOpenCloseYAxis:
                            SensorCalibrated = args.StmParameters.CurrentSensorParameters.Calibrated;
                            CurrentProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            SetProcedureSelection(CurrentProcedure);
                            if (Procedure == ServiceProcedure.CollimatorCalibration)
                            {
                                ShowStartupMessage();
                            }

                            break;

                        // Each reported sub-procedure becomes the running task.
                        // SXOpenCloseToDegrees is the report that marks the Calibrate task.
                        case PProduct.MaintenanceProcedure.SXOpenCloseToFlag:
                        case PProduct.MaintenanceProcedure.SYOpenCloseToFlag:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.ReturnToFlag;
                            SetTaskSelection(CurrentTask);
                            break;

                        case PProduct.MaintenanceProcedure.CheckCalibration:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.VerifyCalibration;
                            SetTaskSelection(CurrentTask);
                            break;

                        case PProduct.MaintenanceProcedure.SXOpenCloseToDegrees:
                            CurrentSubProcedure = args.StmMaintenanceParameters.CurrentProcedure;
                            CurrentTask = ServiceTask.Calibrate;
                            SetTaskSelection(CurrentTask);
                            break;
                    }
                    break;

                case PProduct.MaintenanceMessageCode.EquipmentStatus:
                    // Motor status is read only for the active axis. With no axis active the
                    // default branch returns, so keypad and X-ray status are skipped too.
                    switch(CurrentProcedure)
                    {
                        case PProduct.MaintenanceProcedure.CollimatorOpenCloseXAxis:
                            if (args.StmMaintenanceParameters.SXMotorStatus.IsValid())
                            {
                                TurnOnOffStatistic(ServiceStatistics.Pending, args.StmMaintenanceParameters.SXMotorStatus.MotionPending.ToBoolean());
                                TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.SXMotorStatus.Moving.ToBoolean());

                                TurnOnOffStatistic(ServiceStatistics.Home, args.StmMaintenanceParameters.SXMotorStatus.AtHome.ToBoolean());
                                TurnOnOffStatistic(ServiceStatistics.Center, args.StmMaintenanceParameters.SXMotorStatus.AtCenter.ToBoolean());
                                TurnOnOffStatistic(ServiceStatistics.Calibrated, args.StmMaintenanceParameters.SXMotorStatus.Calibrated.ToBoolean());
                                // The raw status is kept for the verification gate, not just the
                                // bool shown on the label.
                                Calibrated = args.StmMaintenanceParameters.SXMotorStatus.Calibrated;
                            }
                            break;

                        case PProduct.MaintenanceProcedure.CollimatorOpenCloseYAxis:
                            if (args.StmMaintenanceParameters.SYMotorStatus.IsValid())
                            {
                                TurnOnOffStatistic(ServiceStatistics.Pending, args.StmMaintenanceParameters.SYMotorStatus.MotionPending.ToBoolean());
                                TurnOnOffStatistic(ServiceStatistics.Moving, args.StmMaintenanceParameters.SYMotorStatus.Moving.ToBoolean());

                                TurnOnOffStatistic(ServiceStatistics.Home, args.StmMaintenanceParameters.SYMotorStatus.AtHome.ToBoolean());
                                TurnOnOffStatistic(ServiceStatistics.Center, args.StmMaintenanceParameters.SYMotorStatus.AtCenter.ToBoolean());
                                TurnOnOffStatistic(ServiceStatistics.Calibrated, args.StmMaintenanceParameters.SYMotorStatus.Calibrated.ToBoolean());
                                Calibrated = args.StmMaintenanceParameters.SYMotorStatus.Calibrated;
                            }
                            break;

                        default:
                            return;
                    }
                    // The column up and down keys are mirrored onto the visible arrow pair,
                    // pressed or released.
                    if (args.StmMaintenanceParameters.CurrentKeypadStatus.IsValid())
                    {
                        TurnOnOffStatistic(ServiceStatistics.ButtonUp, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnUp_Key.ToBoolean());
                        TurnOnOffStatistic(ServiceStatistics.ButtonDown, args.StmMaintenanceParameters.CurrentKeypadStatus.ColumnDown_Key.ToBoolean());
                    }

                    if (args.StmMaintenanceParameters.CurrentXRayStatus.IsValid())
                    {
                        TurnOnOffStatistic(ServiceStatistics.Ready, args.StmMaintenanceParameters.CurrentXRayStatus.Ready.ToBoolean());

                        TurnOnOffStatistic(ServiceStatistics.Cooling, args.StmMaintenanceParameters.CurrentXRayStatus.Cooling.ToBoolean());
                        TurnOnOffStatistic(ServiceStatistics.Exposing, args.StmMaintenanceParameters.CurrentXRayStatus.Exposing.ToBoolean());
                        TurnOnOffStatistic(ServiceStatistics.Aligned, args.StmMaintenanceParameters.CurrentXRayStatus.Aligned.ToBoolean());
                        // Stored for the verify and calibrate gates.
                        Aligned = args.StmMaintenanceParameters.CurrentXRayStatus.Aligned;
                    }
                    break;

                case PProduct.MaintenanceMessageCode.CollimatorCalibrationStatistics:
                    // Only stored; the new values appear when a later ProcedureCompleted or
                    // ProcedureFailed invalidates pbCollimator.
                    CurrentParameters = args.StmMaintenanceParameters.CollimatorParameters;
                    break;
                case PProduct.MaintenanceMessageCode.Starting:
                    status = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    SetStatus(status);
                    break;
                // These codes show their status and, if an axis is active, drop back to axis
                // selection. Because an axis is active in that case, FinishProcedure does not send
                // FinishProcedure onward.
                case PProduct.MaintenanceMessageCode.Sequencing:
                case PProduct.MaintenanceMessageCode.NoXRays:
                case PProduct.MaintenanceMessageCode.Canceling:
                    status = Translator.GetString(args.StmParameters.MaintenanceMessageCode);
                    SetStatus(status);
                    if (CurrentProcedure != PProduct.MaintenanceProcedure.NotValid)
                    {
                        FinishProcedure();
                    }
                    break;
                case PProduct.MaintenanceMessageCode.ProcedureCompleted:
                    switch(CurrentSubProcedure)
                    {
                        // A successful calibration leaves the Calibrate task running and shows
                        // Continue (SetTaskSelection had hidden it). It switches the sub-procedure
                        // so Continue will verify the result.
                        case PProduct.MaintenanceProcedure.SXOpenCloseToDegrees:
                            pbCollimator.Invalidate();
                            panbuttonContinue.Visible = true;
                            CurrentSubProcedure = PProduct.MaintenanceProcedure.CheckCalibration;
                            status = Translator.GetString("SERVICE_STATUS_COLCAL_SUCCESS");
                            SetStatus(status);
                            break;
                    
                        // Verification ends the task either way; other sub-procedures end it with
                        // a generic success status.
                        case PProduct.MaintenanceProcedure.CheckCalibration:
                            pbCollimator.Invalidate();
                            status = Translator.GetString("SERVICE_STATUS_COLCAL_VERIFY_SUCCESS");
                            SetStatus(status);
                            FinishTask();
                            break;

                        default:
                            status = Translator.GetString("SERVICE_STATUS_PROC_SUCCESS");
                            SetStatus(status);
                            FinishTask();
                            break;
                    }
                    break;

                case PProduct.MaintenanceMessageCode.ProcedureFailed:
                    switch (CurrentSubProcedure)
                    {
                        // A failed calibration keeps the task and sub-procedure and shows Continue
                        // so it can be repeated. The status inserts
                        // CurrentParameters.AngularAdjustment into the CW or CCW message by
                        // direction; with any other direction a plain failure text is used.
                        case PProduct.MaintenanceProcedure.SXOpenCloseToDegrees:
                            pbCollimator.Invalidate();
                            panbuttonContinue.Visible = true;
                            switch (CurrentParameters.AngularAdjustmentDirection)
                            {
                                case PProduct.AdjustmentDirection.CW:
                                    status = string.Format(Translator.GetString("SERVICE_STATUS_COLCAL_CW_FAILURE"), CurrentParameters.AngularAdjustment);
                                    break;
                                case PProduct.AdjustmentDirection.CCW:
                                    status = string.Format(Translator.GetString("SERVICE_STATUS_COLCAL_CCW_FAILURE"), CurrentParameters.AngularAdjustment);
                                    break;
                                default:
                                    status = Translator.GetString("SERVICE_STATUS_COLCAL_FAILURE");
                                    break;
                            }
                            SetStatus(status);
                            break;

                        // A failed verification, or any other failed sub-procedure, ends the task
                        // after showing its failure text.
                        case PProduct.MaintenanceProcedure.CheckCalibration:
                            pbCollimator.Invalidate();
                            status = Translator.GetString("SERVICE_STATUS_COLCAL_VERIFY_FAILURE");
                            SetStatus(status);
                            FinishTask();
                            break;

                        default:
                            status = Translator.GetString("SERVICE_STATUS_PROC_FAILURE");
                            SetStatus(status);
                            FinishTask();
                            break;
                    }
                    
                    break;

                case PProduct.MaintenanceMessageCode.ReadyForInput:
                    status = Translator.GetString("SERVICE_STATUS_RFI");
                    SetStatus(status);
                    break;
            }
        }

        /// <summary>
        /// Handles commands from the surrounding service framework. Voltage and current updates
        /// pass through the range checks, and out-of-range values are ignored without notice.
        /// </summary>
        public void OnServiceMessage(object sender, ServiceMessageArgs args)
        {
            switch (args.Command)
            {
                case ServiceCommand.FinishProcedure:
                    SetStatus(Translator.GetString("SERVICE_STATUS_PROC_END"));
                    FinishProcedure();
                    break;

                case ServiceCommand.UpdateVoltage:
                    Update_kV(args.Procedure_kV);
                    break;

                case ServiceCommand.UpdateCurrent:
                    Update_mA(args.Procedure_mA);
                    break;
            }
        }

        /// <summary>
        /// On press, shows the pressed form of the arrow currently displayed: right arrow when
        /// expanded, left when collapsed.
        /// </summary>
        private void pbPanelExpander_MouseDown(object sender, MouseEventArgs e)
        {
            if (PanelExpanded)
            {
                pbPanelExpander.Image = Service.PanelArrowRightPressed;
            }
            else
            {
                pbPanelExpander.Image = Service.PanelArrowLeftPressed;
            }
        }

        /// <summary>
        /// The release toggles the panel, and CloseVCPanel or OpenVCPanel replaces the pressed
        /// image with the resting one.
        /// </summary>
        private void pbPanelExpander_MouseUp(object sender, MouseEventArgs e)
        {
            if (PanelExpanded)
            {
                CloseVCPanel();
            }
            else
            {
                OpenVCPanel();
            }
        }

        /// <summary>
        /// Collapsing to 50 pixels leaves a strip wide enough for the expander; FinishProcedure
        /// also calls this when leaving an axis.
        /// </summary>
        public void CloseVCPanel()
        {
            pbPanelExpander.Image = Service.PanelArrowLeft;
            pnlVoltageCurrent.Width = 50;
            PanelExpanded = false;
        }

        public void OpenVCPanel()
        {
            pbPanelExpander.Image = Service.PanelArrowRight;
            // The expanded width is the 50-pixel collapsed strip plus 338 pixels for the kV and mA
            // controls.
            pnlVoltageCurrent.Width = 338 + 50;
            PanelExpanded = true;
        }

        /// <summary>
        /// Accepts values in the inclusive range Min_kV to Max_kV, writes the label and returns
        /// true. Otherwise it leaves the label unchanged and returns false. For example, with
        /// limits 60 to 90, 90 is shown and 92 is rejected.
        /// </summary>
        private bool Update_kV(int value)
        {
            bool valueSet;
            if (value > PProduct.ModuleConfiguration.VoltageLimits.Max_kV || value < PProduct.ModuleConfiguration.VoltageLimits.Min_kV)
            {
                valueSet = false;
            }
            else
            {
                lblkV.Text = value.ToString();

                valueSet = true;
            }
            return valueSet;
        }

        private bool Update_mA(int value)
        {
            bool valueSet;
            // The mA limits are read from VoltageLimits as well, through Max_mA and Min_mA.
            if (value > PProduct.ModuleConfiguration.VoltageLimits.Max_mA || value < PProduct.ModuleConfiguration.VoltageLimits.Min_mA)
            {
                valueSet = false;
            }
            else
            {
                lblmA.Text = value.ToString();

                valueSet = true;
            }
            return valueSet;
        }
#endregion
        /// <summary>
        /// Steps kV by 2 from the displayed value and tells the control module only if the range
        /// check accepted it. For example, 70 becomes 72 and sends "Service_kV=72". Convert.ToInt16
        /// throws if the label is not a number in short range.
        /// </summary>
        private void btnkVUp_Click(object sender, EventArgs e)
        {
            int newValue = Convert.ToInt16(lblkV.Text) + 2;
            if (Update_kV(newValue))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_kV=" + newValue);
            }
        }

        /// <summary>
        /// Same as the up handler, stepping kV down by 2; a value below Min_kV leaves the label as
        /// it was and sends nothing.
        /// </summary>
        private void btnkVDown_Click(object sender, EventArgs e)
        {
            int newValue = Convert.ToInt16(lblkV.Text) - 2;
            if (Update_kV(newValue))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_kV=" + newValue);
            }
        }

        /// <summary>
        /// Steps mA by 1 rather than 2, with the same range check before notifying the control
        /// module.
        /// </summary>
        private void btnmAUp_Click(object sender, EventArgs e)
        {
            int newValue = Convert.ToInt16(lblmA.Text) + 1;
            if (Update_mA(newValue))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_mA=" + newValue);
            }
        }

        /// <summary>
        /// Steps mA down by 1; a rejected value leaves the label unchanged and sends nothing.
        /// </summary>
        private void btnmADown_Click(object sender, EventArgs e)
        {
            int newValue = Convert.ToInt16(lblmA.Text) - 1;
            if (Update_mA(newValue))
            {
                ControlModuleManager.CMManager.ControlModule.SendMessage("Service_mA=" + newValue);
            }
        }

        /// <summary>
        /// Draws only while offsets are shown, and also refreshes the angle label with AngleX to
        /// two decimals. Each value is drawn twice: first in black shifted 2 pixels as a shadow,
        /// then in white. The values are placed at top centre, left middle, right middle, centre
        /// and bottom centre of the image.
        /// </summary>
        private void pbCollimator_Paint(object sender, PaintEventArgs e)
        {
            if (IsShowingOffsets)
            {
                lblAngleValue.Text = CurrentParameters.AngleX.ToString("N2");
                // Centres text horizontally by subtracting half its measured width. For example, a
                // 200-pixel box and 40-pixel text put the white text at x=80 and its shadow at
                // x=78.
                e.Graphics.DrawString(CurrentParameters.OffsetLeftY.ToString(), Font, new SolidBrush(System.Drawing.Color.Black), 
                    pbCollimator.Width/2 - e.Graphics.MeasureString(CurrentParameters.OffsetLeftY.ToString(), Font).Width/2 - 2, 
                    2);
                e.Graphics.DrawString(CurrentParameters.OffsetLeftY.ToString(), Font, new SolidBrush(System.Drawing.Color.White),
                    pbCollimator.Width/2 - e.Graphics.MeasureString(CurrentParameters.OffsetLeftY.ToString(), Font).Width/2,
                    0);
                e.Graphics.DrawString(CurrentParameters.OffsetLeftX.ToString(), Font, new SolidBrush(System.Drawing.Color.Black), 
                    -2,
                    pbCollimator.Height/2 - e.Graphics.MeasureString(CurrentParameters.OffsetLeftX.ToString(), Font).Height/2 + 2);
                e.Graphics.DrawString(CurrentParameters.OffsetLeftX.ToString(), Font, new SolidBrush(System.Drawing.Color.White),
                    0,
                    pbCollimator.Height/2 - e.Graphics.MeasureString(CurrentParameters.OffsetLeftX.ToString(), Font).Height/2);
                e.Graphics.DrawString(CurrentParameters.OffsetRightX.ToString(), Font, new SolidBrush(System.Drawing.Color.Black), 
                    pbCollimator.Width - e.Graphics.MeasureString(CurrentParameters.OffsetRightX.ToString(), Font).Width - 2, 
                    pbCollimator.Height/2 - e.Graphics.MeasureString(CurrentParameters.OffsetRightX.ToString(), Font).Height/2 + 2);
                e.Graphics.DrawString(CurrentParameters.OffsetRightX.ToString(), Font, new SolidBrush(System.Drawing.Color.White),
                    pbCollimator.Width - e.Graphics.MeasureString(CurrentParameters.OffsetRightX.ToString(), Font).Width, 
                    pbCollimator.Height/2 - e.Graphics.MeasureString(CurrentParameters.OffsetRightX.ToString(), Font).Height/2);
                e.Graphics.DrawString(CurrentParameters.InitialCenterX.ToString(), Font, new SolidBrush(System.Drawing.Color.Black),
                    pbCollimator.Width / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), Font).Width / 2 - 2,
                    pbCollimator.Height / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), Font).Height / 2 + 2);
                e.Graphics.DrawString(CurrentParameters.InitialCenterX.ToString(), Font, new SolidBrush(System.Drawing.Color.White),
                    pbCollimator.Width / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), Font).Width / 2,
                    pbCollimator.Height / 2 - e.Graphics.MeasureString(CurrentParameters.InitialCenterX.ToString(), Font).Height / 2);
                e.Graphics.DrawString(CurrentParameters.OffsetRightY.ToString(), Font, new SolidBrush(System.Drawing.Color.Black),
                    pbCollimator.Width / 2 - e.Graphics.MeasureString(CurrentParameters.OffsetRightY.ToString(), Font).Width / 2 - 2,
                    pbCollimator.Height - e.Graphics.MeasureString(CurrentParameters.OffsetRightY.ToString(), Font).Height + 2);
                e.Graphics.DrawString(CurrentParameters.OffsetRightY.ToString(), Font, new SolidBrush(System.Drawing.Color.White),
                    pbCollimator.Width / 2 - e.Graphics.MeasureString(CurrentParameters.OffsetRightY.ToString(), Font).Width / 2,
                    pbCollimator.Height - e.Graphics.MeasureString(CurrentParameters.OffsetRightY.ToString(), Font).Height);
            }
        }

        /// <summary>
        /// Value1 shows the offsets and Value2 hides them; other selections only trigger a repaint.
        /// </summary>
        private void pswOffset_OnSelectionChanged(object sender, EventArgs e)
        {
            switch (pswOffset.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                    ShowParameters(true);
                    break;
                case PanSwitch.SelectionType.Value2:
                    ShowParameters(false);
                    break;
            }
            this.pbCollimator.Invalidate();
        }

        /// <summary>
        /// Keeps the switch position, the paint flag and the angle labels in step, then invalidates
        /// pbCollimator so the offsets appear or disappear.
        /// </summary>
        private void ShowParameters(bool show)
        {
            pswOffset.CurrentSelection = show ? PanSwitch.SelectionType.Value1 : PanSwitch.SelectionType.Value2;
            IsShowingOffsets = show;
            pbCollimator.Invalidate();
            lblAngle.Visible = show;
            lblAngleValue.Visible = show;
        }
    }
}
