/*
 * Runs the acquisition screen. It shows and edits the exposure settings: projection mode, patient
 * size, jaw shape, kV, mA and the five imaged segments. Each change is mirrored into
 * ModuleConfiguration.AcquisitionSetup and reported to the control module through
 * ControlModuleManager.CMManager.ControlModule, as OnSignalToStm calls and as text messages such
 * as "KV=70". Device-state commands arrive through IndicateDeviceState, which repaints the status
 * indicator, records the last position and sets isPassiveMode; while that flag is set, each
 * handler that checks it sends PassiveUserAction instead of applying the change. Many methods read
 * the current projection from configuration, so ChangeProjectionIndex stores it first. The kV and
 * mA arrow panels open and close with a stepwise animation, and a 5-second timer closes them
 * again.
 */
namespace SolriDor.Panoramic.WinCE
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  using SolriDor.Panoramic.ControlModuleManager;
  using SolriDor.ProductPAN;

  /// <summary>
  /// Touch screen control for exposure setup. Owners drive it through the public Show*, Enable*,
  /// Change* and Set* methods, and its own handlers react to taps.
  /// </summary>
  public class ScreenAcquisition : UserControl
  {
    /// <summary>
    /// Last position reported through IndicateDeviceState. The STOP_RUNNING and CANCEL commands
    /// read it to restore the matching indicator look after a run.
    /// </summary>
    private enum DevicePosition
    {
      /// <summary>
      /// Set by DISPLAY_UNKNOWN_POSITION; restored as a red indicator.
      /// </summary>
      Unknown,

      /// <summary>
      /// Initial value. It is also set by the DEFAULT and COMPLETING commands and shares the grey
      /// "off" look with Exit when a run stops.
      /// </summary>
      Default,

      Exit,

      /// <summary>
      /// Restored as a yellow indicator on dim grey.
      /// </summary>
      Entry,

      /// <summary>
      /// Restored as a green indicator on light green.
      /// </summary>
      Ready
    }

    /// <summary>
    /// Amount added or subtracted per kV arrow press; for example a shown "70kV" becomes 72 on up
    /// and 68 on down.
    /// </summary>
    private const int voltageStep = 2;
    /// <summary>
    /// Amount added or subtracted per mA arrow press; for example a shown "8mA" becomes 9 on up and
    /// 7 on down.
    /// </summary>
    private const int currentStep = 1;

    private IContainer components = null;
    private PictureBox pictureBox1;
    public PanButton btnRFI;
    private Label lblPatientName_en;
    private Label lblClinicName_en;
    public Label lblDosageValue_en;
    public Label lblTimingValue_en;
    public PictureBox pbJawA;
    public PictureBox pbJawB;
    public PictureBox pbJawE;
    public Panel panelKV;
    public PictureBox pbKV_UP;
    public PictureBox pbKV_DN;
    public ManButton butManA;
    public Panel panelMA;
    public PictureBox pbMA_UP;
    public PictureBox pbMA_DN;
    public ManButton butManD;
    public ManButton butManB;
    public ManButton butManC;
    private PictureBox pbSafeState;
    private Panel pnlOffline;
    private Panel pnlSegments;
    public SlidingImageSelector sisSegment1;
    public SlidingImageSelector sisSegment2;
    public SlidingImageSelector sisSegment5;
    public SlidingImageSelector sisSegment4;
    public SlidingImageSelector sisSegment3;
    public Label lblTimingTitle;
    public StatusIndicator Indicator;
    private VoltageCurrent vcCurrent;
    private VoltageCurrent vcVoltage;
    /// <summary>
    /// Started when the kV panel opens, with a 5000 ms interval. Its Tick runs vcVoltage_Click,
    /// which closes the open panel and leaves this timer off.
    /// </summary>
    private Timer timerCloseKV;
    /// <summary>
    /// Same role as timerCloseKV, for the mA panel through vcCurrent_Click.
    /// </summary>
    private Timer timerCloseMA;
    public PanButton panbuttonMessageCenter;
    public PanButton btnOptions;
    public PanButton btnTest;
    public Label lblDosageTitle;
    public ModeSelection modeSelection1;
    private ModeSelectionIndicator modeSelectionIndicator1;
    public Label lblTMJNumber;
    private PanButton panbuttonAbort;
    private Panel pnlBitewing;
    private PictureBox pictureBox2;
    public Label lblDemo;

    /// <summary>
    /// Swapped into the kV and mA up-arrow boxes by the mouse-down and mouse-up handlers to show a
    /// pressed state.
    /// </summary>
    public Bitmap UpArrowPressed;
    public Bitmap UpArrow;
    public Bitmap DownArrowPressed;
    public Bitmap DownArrow;
    public Bitmap bModeButtonUp;
    public Bitmap bModeButtonUpPressed;
    public Bitmap bModeButtonDown;
    public Bitmap bModeButtonDownPressed;
    public Bitmap Segment1_Selected;
    public Bitmap Segment1_NotSelected;
    public Bitmap Segment2_Selected;
    public Bitmap Segment2_NotSelected;
    public Bitmap Segment3_Selected;
    public Bitmap Segment3_NotSelected;
    public Bitmap Segment4_Selected;
    public Bitmap Segment4_NotSelected;
    public Bitmap Segment5_Selected;
    public Bitmap Segment5_NotSelected;
    /// <summary>
    /// Light and dark jaw pictures used by ChangeJawIndex: every jaw box first gets its dark image,
    /// then only the chosen one gets its light image.
    /// </summary>
    public Image bitmapJawNarrow_Light;
    public Image bitmapJawNarrow_Dark;
    public Image bitmapJawNormal_Light;
    public Image bitmapJawNormal_Dark;
    public Image bitmapJawWide_Light;
    public Image bitmapJawWide_Dark;

    /// <summary>
    /// Remembered between IndicateDeviceState calls, because the stop and cancel commands carry no
    /// position of their own.
    /// </summary>
    private ScreenAcquisition.DevicePosition CurrentPosition = ScreenAcquisition.DevicePosition.Default;

    /// <summary>
    /// Per-projection options, indexed with the current projection by ShowJaws,
    /// ChangeProjectionIndex and EnableSegments. A projection missing from it makes those lookups
    /// throw KeyNotFoundException.
    /// </summary>
    private Dictionary<ProjectionType, ProjectionMode> ProjectionModes = new Dictionary<ProjectionType, ProjectionMode>();

    /// <summary>
    /// These two flags are read and flipped only by RFITimerSimulation_Tick. Starting true/false,
    /// they make the first tick show the yellow look and the next the green one.
    /// </summary>
    private bool ReadyForEntryPosition = true;
    private bool ReadyForImagingPosition = false;
    /// <summary>
    /// True after the READY and COMPLETING commands, and false after OFFLINE, SAFE, DEFAULT and
    /// CANCEL. While true, the user handlers that check it forward PassiveUserAction and leave the
    /// settings unchanged.
    /// </summary>
    private bool isPassiveMode = false;

    private Timer RFITimerSimulation = new Timer();

    /// <summary>
    /// Creates a new instance of the <see cref="ScreenAcquisition"/> class.
    /// </summary>
    public ScreenAcquisition()
    {
      // Must run first: the rest of the constructor writes to labels and buttons that
      // InitializeComponent creates.
      this.InitializeComponent();

      // Any exception here is swallowed, so the control is still built. Work done before the
      // failing statement stays in place, and the steps after it are skipped.
      try
      {
        // Dictionary.Add throws on a repeated key, so each projection type can appear only once.
        // The five entries cover all the types switched on elsewhere in this class.
        this.ProjectionModes.Add(ProjectionType.PAN, new ProjectionMode("PAN", "Standard", true, true, true, true, true, true, true, true, true, true, true));
        this.ProjectionModes.Add(ProjectionType.PAN_Extremity, new ProjectionMode("PAN", "Enhanced", true, false, false, true, true, true, true, true, true, false, false));
        this.ProjectionModes.Add(ProjectionType.PAN_Bitewing, new ProjectionMode("PAN", "Bitewing", true, false, false, true, false, false, false, true, false, false, false));
        this.ProjectionModes.Add(ProjectionType.TMJ, new ProjectionMode("TMJ", string.Empty, false, true, false, false, false, false, false, false, false, true, false));
        this.ProjectionModes.Add(ProjectionType.Cephalometric, new ProjectionMode("Cephalometric", string.Empty, false, false, false, false, false, false, false, false, false, false, false));

        // Replaces the designer texts with translated ones looked up by key.
        this.lblDosageTitle.Text = Translator.GetString("UI_LBL_ESTDAP");
        this.lblTimingTitle.Text = Translator.GetString("UI_LBL_EXPTIME");
        this.lblDemo.Text = Translator.GetString("UI_LBL_DEMOMODE");

        // Button images come from shared static VTouchCommon images, so these two buttons look
        // like other screens' buttons.
        this.btnTest.Image = VTouchCommon.ImageButtonStandard;
        this.btnTest.ImagePressed = VTouchCommon.ImageButtonStandardPressed;
        this.btnTest.ImageNotSelected = VTouchCommon.ImageButtonStandardNotSelected;

        this.btnOptions.Image = VTouchCommon.ImageButtonWide;
        this.btnOptions.ImagePressed = VTouchCommon.ImageButtonWidePressed;
        this.btnOptions.ImageNotSelected = VTouchCommon.ImageButtonWideNotSelected;
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Disposes the designer component container when called from Dispose(). The base call then
    /// releases the control itself and its children.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
        this.components.Dispose();

      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Builds the child controls on an 800×480 surface and wires their events. The jaw boxes, kV/mA
    /// panels, TMJ label, abort button, demo label and offline panel start hidden. Both close
    /// timers tick into the same click handlers as the kV/mA readouts, so a tick behaves like a
    /// second tap that closes the open panel.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(ScreenAcquisition));
      this.pictureBox1 = new PictureBox();
      this.lblPatientName_en = new Label();
      this.lblClinicName_en = new Label();
      this.lblDosageValue_en = new Label();
      this.lblTimingValue_en = new Label();
      this.pbJawA = new PictureBox();
      this.pbJawB = new PictureBox();
      this.pbJawE = new PictureBox();
      this.panelKV = new Panel();
      this.pbKV_UP = new PictureBox();
      this.pbKV_DN = new PictureBox();
      this.panelMA = new Panel();
      this.pbMA_UP = new PictureBox();
      this.pbMA_DN = new PictureBox();
      this.pnlOffline = new Panel();
      this.pbSafeState = new PictureBox();
      this.pnlSegments = new Panel();
      this.sisSegment5 = new SlidingImageSelector();
      this.sisSegment4 = new SlidingImageSelector();
      this.sisSegment3 = new SlidingImageSelector();
      this.sisSegment2 = new SlidingImageSelector();
      this.sisSegment1 = new SlidingImageSelector();
      this.lblTimingTitle = new Label();
      this.lblDemo = new Label();
      this.timerCloseKV = new Timer();
      this.timerCloseMA = new Timer();
      this.lblDosageTitle = new Label();
      this.lblTMJNumber = new Label();
      this.pnlBitewing = new Panel();
      this.pictureBox2 = new PictureBox();
      this.panbuttonAbort = new PanButton();
      this.modeSelectionIndicator1 = new ModeSelectionIndicator();
      this.modeSelection1 = new ModeSelection();
      this.vcVoltage = new VoltageCurrent();
      this.vcCurrent = new VoltageCurrent();
      this.Indicator = new StatusIndicator();
      this.btnOptions = new PanButton();
      this.btnTest = new PanButton();
      this.btnRFI = new PanButton();
      this.panbuttonMessageCenter = new PanButton();
      this.butManA = new ManButton();
      this.butManB = new ManButton();
      this.butManC = new ManButton();
      this.butManD = new ManButton();
      this.panelKV.SuspendLayout();
      this.panelMA.SuspendLayout();
      this.pnlOffline.SuspendLayout();
      this.pnlSegments.SuspendLayout();
      this.pnlBitewing.SuspendLayout();
      this.SuspendLayout();
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new Point(644, 1);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new Size(8, 477);
      this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
      // 
      // lblPatientName_en
      // 
      this.lblPatientName_en.Font = new Font("Tahoma", 14F, FontStyle.Regular);
      this.lblPatientName_en.ForeColor = Color.SteelBlue;
      this.lblPatientName_en.Location = new Point(9, 8);
      this.lblPatientName_en.Name = "lblPatientName_en";
      this.lblPatientName_en.Size = new Size(233, 23);
      // 
      // lblClinicName_en
      // 
      this.lblClinicName_en.Font = new Font("Tahoma", 14F, FontStyle.Regular);
      this.lblClinicName_en.ForeColor = Color.SteelBlue;
      this.lblClinicName_en.Location = new Point(9, 38);
      this.lblClinicName_en.Name = "lblClinicName_en";
      this.lblClinicName_en.Size = new Size(233, 23);
      // 
      // lblDosageValue_en
      // 
      this.lblDosageValue_en.Font = new Font("Tahoma", 14F, FontStyle.Bold);
      this.lblDosageValue_en.ForeColor = Color.White;
      this.lblDosageValue_en.Location = new Point(655, 252);
      this.lblDosageValue_en.Name = "lblDosageValue_en";
      this.lblDosageValue_en.Size = new Size(145, 30);
      this.lblDosageValue_en.TextAlign = ContentAlignment.TopCenter;
      // 
      // lblTimingValue_en
      // 
      this.lblTimingValue_en.Font = new Font("Tahoma", 14F, FontStyle.Bold);
      this.lblTimingValue_en.ForeColor = Color.White;
      this.lblTimingValue_en.Location = new Point(659, 176);
      this.lblTimingValue_en.Name = "lblTimingValue_en";
      this.lblTimingValue_en.Size = new Size(136, 32);
      this.lblTimingValue_en.TextAlign = ContentAlignment.TopCenter;
      // 
      // pbJawA
      // 
      this.pbJawA.BackColor = Color.Transparent;
      this.pbJawA.Image = ((Image)(resources.GetObject("pbJawA.Image")));
      this.pbJawA.Location = new Point(388, 318);
      this.pbJawA.Name = "pbJawA";
      this.pbJawA.Size = new Size(76, 57);
      this.pbJawA.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbJawA.Visible = false;
      this.pbJawA.Click += new EventHandler(this.pbJawA_Click);
      // 
      // pbJawB
      // 
      this.pbJawB.BackColor = Color.Transparent;
      this.pbJawB.Image = ((Image)(resources.GetObject("pbJawB.Image")));
      this.pbJawB.Location = new Point(466, 318);
      this.pbJawB.Name = "pbJawB";
      this.pbJawB.Size = new Size(76, 57);
      this.pbJawB.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbJawB.Visible = false;
      this.pbJawB.Click += new EventHandler(this.pbJawB_Click);
      // 
      // pbJawE
      // 
      this.pbJawE.BackColor = Color.Transparent;
      this.pbJawE.Image = ((Image)(resources.GetObject("pbJawE.Image")));
      this.pbJawE.Location = new Point(544, 318);
      this.pbJawE.Name = "pbJawE";
      this.pbJawE.Size = new Size(76, 57);
      this.pbJawE.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbJawE.Visible = false;
      this.pbJawE.Click += new EventHandler(this.pbJawE_Click);
      // 
      // panelKV
      // 
      this.panelKV.BackColor = Color.Black;
      this.panelKV.Controls.Add(this.pbKV_UP);
      this.panelKV.Controls.Add(this.pbKV_DN);
      this.panelKV.Location = new Point(5, 320);
      this.panelKV.Name = "panelKV";
      this.panelKV.Size = new Size(127, 111);
      this.panelKV.Visible = false;
      // 
      // pbKV_UP
      // 
      this.pbKV_UP.Dock = DockStyle.Top;
      this.pbKV_UP.Image = ((Image)(resources.GetObject("pbKV_UP.Image")));
      this.pbKV_UP.Location = new Point(0, 0);
      this.pbKV_UP.Name = "pbKV_UP";
      this.pbKV_UP.Size = new Size(127, 56);
      this.pbKV_UP.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbKV_UP.MouseDown += new MouseEventHandler(this.pbKV_UP_MouseDown);
      this.pbKV_UP.MouseUp += new MouseEventHandler(this.pbKV_UP_MouseUp);
      // 
      // pbKV_DN
      // 
      this.pbKV_DN.Dock = DockStyle.Bottom;
      this.pbKV_DN.Image = ((Image)(resources.GetObject("pbKV_DN.Image")));
      this.pbKV_DN.Location = new Point(0, 55);
      this.pbKV_DN.Name = "pbKV_DN";
      this.pbKV_DN.Size = new Size(127, 56);
      this.pbKV_DN.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbKV_DN.MouseDown += new MouseEventHandler(this.pbKV_DN_MouseDown);
      this.pbKV_DN.MouseUp += new MouseEventHandler(this.pbKV_DN_MouseUp);
      // 
      // panelMA
      // 
      this.panelMA.BackColor = Color.Black;
      this.panelMA.Controls.Add(this.pbMA_UP);
      this.panelMA.Controls.Add(this.pbMA_DN);
      this.panelMA.Location = new Point(136, 320);
      this.panelMA.Name = "panelMA";
      this.panelMA.Size = new Size(128, 111);
      this.panelMA.Visible = false;
      // 
      // pbMA_UP
      // 
      this.pbMA_UP.Dock = DockStyle.Top;
      this.pbMA_UP.Image = ((Image)(resources.GetObject("pbMA_UP.Image")));
      this.pbMA_UP.Location = new Point(0, 0);
      this.pbMA_UP.Name = "pbMA_UP";
      this.pbMA_UP.Size = new Size(128, 56);
      this.pbMA_UP.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbMA_UP.MouseDown += new MouseEventHandler(this.pbMA_UP_MouseDown);
      this.pbMA_UP.MouseUp += new MouseEventHandler(this.pbMA_UP_MouseUp);
      // 
      // pbMA_DN
      // 
      this.pbMA_DN.Dock = DockStyle.Bottom;
      this.pbMA_DN.Image = ((Image)(resources.GetObject("pbMA_DN.Image")));
      this.pbMA_DN.Location = new Point(0, 55);
      this.pbMA_DN.Name = "pbMA_DN";
      this.pbMA_DN.Size = new Size(128, 56);
      this.pbMA_DN.SizeMode = PictureBoxSizeMode.CenterImage;
      this.pbMA_DN.MouseDown += new MouseEventHandler(this.pbMA_DN_MouseDown);
      this.pbMA_DN.MouseUp += new MouseEventHandler(this.pbMA_DN_MouseUp);
      // 
      // pnlOffline
      // 
      this.pnlOffline.BackColor = Color.Black;
      this.pnlOffline.Controls.Add(this.pbSafeState);
      this.pnlOffline.Location = new Point(0, 3);
      this.pnlOffline.Name = "pnlOffline";
      this.pnlOffline.Size = new Size(631, 476);
      this.pnlOffline.Visible = false;
      // 
      // pbSafeState
      // 
      this.pbSafeState.Dock = DockStyle.Bottom;
      this.pbSafeState.Image = ((Image)(resources.GetObject("pbSafeState.Image")));
      this.pbSafeState.Location = new Point(0, 201);
      this.pbSafeState.Name = "pbSafeState";
      this.pbSafeState.Size = new Size(631, 275);
      this.pbSafeState.SizeMode = PictureBoxSizeMode.CenterImage;
      // 
      // pnlSegments
      // 
      this.pnlSegments.BackColor = Color.Black;
      this.pnlSegments.Controls.Add(this.sisSegment5);
      this.pnlSegments.Controls.Add(this.sisSegment4);
      this.pnlSegments.Controls.Add(this.sisSegment3);
      this.pnlSegments.Controls.Add(this.sisSegment2);
      this.pnlSegments.Controls.Add(this.sisSegment1);
      this.pnlSegments.Location = new Point(46, 67);
      this.pnlSegments.Name = "pnlSegments";
      this.pnlSegments.Size = new Size(558, 248);
      // 
      // sisSegment5
      // 
      this.sisSegment5.BackColor = Color.Black;
      this.sisSegment5.EnableSound = true;
      this.sisSegment5.ForeColor = Color.White;
      this.sisSegment5.Image_NoSelection = ((Image)(resources.GetObject("sisSegment5.Image_NoSelection")));
      this.sisSegment5.Image_Selected = ((Image)(resources.GetObject("sisSegment5.Image_Selected")));
      this.sisSegment5.IsSelected = false;
      this.sisSegment5.Location = new Point(444, 3);
      this.sisSegment5.Name = "sisSegment5";
      this.sisSegment5.Size = new Size(110, 243);
      this.sisSegment5.SlideEnabled = true;
      this.sisSegment5.TabIndex = 233;
      this.sisSegment5.SelectionChanged += new EventHandler(this.sisSegment5_SelectionChanged);
      // 
      // sisSegment4
      // 
      this.sisSegment4.BackColor = Color.Black;
      this.sisSegment4.EnableSound = true;
      this.sisSegment4.ForeColor = Color.White;
      this.sisSegment4.Image_NoSelection = ((Image)(resources.GetObject("sisSegment4.Image_NoSelection")));
      this.sisSegment4.Image_Selected = ((Image)(resources.GetObject("sisSegment4.Image_Selected")));
      this.sisSegment4.IsSelected = false;
      this.sisSegment4.Location = new Point(333, 3);
      this.sisSegment4.Name = "sisSegment4";
      this.sisSegment4.Size = new Size(110, 243);
      this.sisSegment4.SlideEnabled = true;
      this.sisSegment4.TabIndex = 232;
      this.sisSegment4.SelectionChanged += new EventHandler(this.sisSegment4_SelectionChanged);
      // 
      // sisSegment3
      // 
      this.sisSegment3.BackColor = Color.Black;
      this.sisSegment3.EnableSound = true;
      this.sisSegment3.ForeColor = Color.White;
      this.sisSegment3.Image_NoSelection = ((Image)(resources.GetObject("sisSegment3.Image_NoSelection")));
      this.sisSegment3.Image_Selected = ((Image)(resources.GetObject("sisSegment3.Image_Selected")));
      this.sisSegment3.IsSelected = false;
      this.sisSegment3.Location = new Point(222, 3);
      this.sisSegment3.Name = "sisSegment3";
      this.sisSegment3.Size = new Size(110, 243);
      this.sisSegment3.SlideEnabled = true;
      this.sisSegment3.TabIndex = 231;
      this.sisSegment3.SelectionChanged += new EventHandler(this.sisSegment3_SelectionChanged);
      // 
      // sisSegment2
      // 
      this.sisSegment2.BackColor = Color.Black;
      this.sisSegment2.EnableSound = true;
      this.sisSegment2.ForeColor = Color.White;
      this.sisSegment2.Image_NoSelection = ((Image)(resources.GetObject("sisSegment2.Image_NoSelection")));
      this.sisSegment2.Image_Selected = ((Image)(resources.GetObject("sisSegment2.Image_Selected")));
      this.sisSegment2.IsSelected = false;
      this.sisSegment2.Location = new Point(111, 3);
      this.sisSegment2.Name = "sisSegment2";
      this.sisSegment2.Size = new Size(110, 243);
      this.sisSegment2.SlideEnabled = true;
      this.sisSegment2.TabIndex = 230;
      this.sisSegment2.SelectionChanged += new EventHandler(this.sisSegment2_SelectionChanged);
      // 
      // sisSegment1
      // 
      this.sisSegment1.BackColor = Color.Black;
      this.sisSegment1.EnableSound = true;
      this.sisSegment1.ForeColor = Color.White;
      this.sisSegment1.Image_NoSelection = ((Image)(resources.GetObject("sisSegment1.Image_NoSelection")));
      this.sisSegment1.Image_Selected = ((Image)(resources.GetObject("sisSegment1.Image_Selected")));
      this.sisSegment1.IsSelected = false;
      this.sisSegment1.Location = new Point(0, 3);
      this.sisSegment1.Name = "sisSegment1";
      this.sisSegment1.Size = new Size(110, 243);
      this.sisSegment1.SlideEnabled = true;
      this.sisSegment1.TabIndex = 229;
      this.sisSegment1.SelectionChanged += new EventHandler(this.sisSegment1_SelectionChanged);
      // 
      // lblTimingTitle
      // 
      this.lblTimingTitle.Font = new Font("Tahoma", 11F, FontStyle.Bold | FontStyle.Underline);
      this.lblTimingTitle.ForeColor = Color.White;
      this.lblTimingTitle.Location = new Point(660, 154);
      this.lblTimingTitle.Name = "lblTimingTitle";
      this.lblTimingTitle.Size = new Size(135, 20);
      this.lblTimingTitle.Text = "Exposure";
      this.lblTimingTitle.TextAlign = ContentAlignment.TopCenter;
      // 
      // lblDemo
      // 
      this.lblDemo.Font = new Font("Arial", 20F, FontStyle.Regular);
      this.lblDemo.ForeColor = Color.White;
      this.lblDemo.Location = new Point(356, 30);
      this.lblDemo.Name = "lblDemo";
      this.lblDemo.Size = new Size(246, 32);
      this.lblDemo.Text = "Demo Mode";
      this.lblDemo.TextAlign = ContentAlignment.TopRight;
      this.lblDemo.Visible = false;
      // 
      // timerCloseKV
      // 
      this.timerCloseKV.Interval = 5000;
      this.timerCloseKV.Tick += new EventHandler(this.vcVoltage_Click);
      // 
      // timerCloseMA
      // 
      this.timerCloseMA.Interval = 5000;
      this.timerCloseMA.Tick += new EventHandler(this.vcCurrent_Click);
      // 
      // lblDosageTitle
      // 
      this.lblDosageTitle.Font = new Font("Tahoma", 11F, FontStyle.Bold | FontStyle.Underline);
      this.lblDosageTitle.ForeColor = Color.White;
      this.lblDosageTitle.Location = new Point(655, 228);
      this.lblDosageTitle.Name = "lblDosageTitle";
      this.lblDosageTitle.Size = new Size(145, 20);
      this.lblDosageTitle.Text = "Est. DAP";
      this.lblDosageTitle.TextAlign = ContentAlignment.TopCenter;
      // 
      // lblTMJNumber
      // 
      this.lblTMJNumber.Font = new Font("Tahoma", 24F, FontStyle.Bold);
      this.lblTMJNumber.ForeColor = Color.White;
      this.lblTMJNumber.Location = new Point(279, 318);
      this.lblTMJNumber.Name = "lblTMJNumber";
      this.lblTMJNumber.Size = new Size(87, 39);
      this.lblTMJNumber.Tag = 1;
      this.lblTMJNumber.TextAlign = ContentAlignment.TopCenter;
      this.lblTMJNumber.Visible = false;
      // 
      // pnlBitewing
      // 
      this.pnlBitewing.Controls.Add(this.pictureBox2);
      this.pnlBitewing.Location = new Point(46, 70);
      this.pnlBitewing.Name = "pnlBitewing";
      this.pnlBitewing.Size = new Size(554, 243);
      // 
      // pictureBox2
      // 
      this.pictureBox2.Dock = DockStyle.Fill;
      this.pictureBox2.Image = ((Image)(resources.GetObject("pictureBox2.Image")));
      this.pictureBox2.Location = new Point(0, 0);
      this.pictureBox2.Name = "pictureBox2";
      this.pictureBox2.Size = new Size(554, 243);
      this.pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
      // 
      // panbuttonAbort
      // 
      this.panbuttonAbort.BackColor = Color.Black;
      this.panbuttonAbort.Font = new Font("Tahoma", 18F, FontStyle.Bold | FontStyle.Underline);
      this.panbuttonAbort.ForeColor = Color.White;
      this.panbuttonAbort.Image = ((Image)(resources.GetObject("panbuttonAbort.Image")));
      this.panbuttonAbort.ImagePressed = ((Image)(resources.GetObject("panbuttonAbort.ImagePressed")));
      this.panbuttonAbort.Location = new Point(305, 360);
      this.panbuttonAbort.Name = "panbuttonAbort";
      this.panbuttonAbort.Selected = true;
      this.panbuttonAbort.Size = new Size(34, 32);
      this.panbuttonAbort.TabIndex = 430;
      this.panbuttonAbort.TextAlignment = ContentAlignment.TopCenter;
      this.panbuttonAbort.Visible = false;
      this.panbuttonAbort.Click += new EventHandler(this.panbuttonAbort_Click);
      // 
      // modeSelectionIndicator1
      // 
      this.modeSelectionIndicator1.Location = new Point(677, 109);
      this.modeSelectionIndicator1.Name = "modeSelectionIndicator1";
      this.modeSelectionIndicator1.Size = new Size(100, 14);
      this.modeSelectionIndicator1.TabIndex = 414;
      // 
      // modeSelection1
      // 
      this.modeSelection1.BackColor = Color.Black;
      this.modeSelection1.EnableFunctionality = true;
      this.modeSelection1.Font = new Font("Arial", 26F, FontStyle.Bold);
      this.modeSelection1.ForeColor = Color.White;
      this.modeSelection1.Location = new Point(652, 23);
      this.modeSelection1.Name = "modeSelection1";
      this.modeSelection1.Selected = true;
      this.modeSelection1.Size = new Size(148, 73);
      this.modeSelection1.SlideEnabled = false;
      this.modeSelection1.TabIndex = 413;
      this.modeSelection1.TextSecondaryColor = Color.SteelBlue;
      this.modeSelection1.TextSecondaryFont = new Font("Arial", 20F, FontStyle.Regular);
      this.modeSelection1.MouseUp += new MouseEventHandler(this.modeSelection1_MouseUp);
      // 
      // vcVoltage
      // 
      this.vcVoltage.AutoSize = false;
      this.vcVoltage.BackColor = Color.Black;
      this.vcVoltage.Font = new Font("Tahoma", 26F, FontStyle.Bold);
      this.vcVoltage.ForeColor = Color.Lime;
      this.vcVoltage.Location = new Point(3, 432);
      this.vcVoltage.Name = "vcVoltage";
      this.vcVoltage.Size = new Size(128, 46);
      this.vcVoltage.TabIndex = 398;
      this.vcVoltage.Text = "n/a";
      this.vcVoltage.Click += new EventHandler(this.vcVoltage_Click);
      // 
      // vcCurrent
      // 
      this.vcCurrent.AutoSize = false;
      this.vcCurrent.BackColor = Color.Black;
      this.vcCurrent.Font = new Font("Tahoma", 26F, FontStyle.Bold);
      this.vcCurrent.ForeColor = Color.Lime;
      this.vcCurrent.Location = new Point(136, 432);
      this.vcCurrent.Name = "vcCurrent";
      this.vcCurrent.Size = new Size(128, 46);
      this.vcCurrent.TabIndex = 378;
      this.vcCurrent.Text = "n/a";
      this.vcCurrent.Click += new EventHandler(this.vcCurrent_Click);
      // 
      // Indicator
      // 
      this.Indicator.BackColor = Color.Black;
      this.Indicator.Flash = true;
      this.Indicator.Font = new Font("Tahoma", 14F, FontStyle.Bold);
      this.Indicator.ForeColor = Color.LightGray;
      this.Indicator.ImageBlue = ((Image)(resources.GetObject("Indicator.ImageBlue")));
      this.Indicator.ImageGreen = ((Image)(resources.GetObject("Indicator.ImageGreen")));
      this.Indicator.ImageOff = ((Image)(resources.GetObject("Indicator.ImageOff")));
      this.Indicator.ImageRed = ((Image)(resources.GetObject("Indicator.ImageRed")));
      this.Indicator.ImageYellow = ((Image)(resources.GetObject("Indicator.ImageYellow")));
      this.Indicator.Location = new Point(659, 309);
      this.Indicator.Name = "Indicator";
      this.Indicator.Size = new Size(136, 40);
      this.Indicator.TabIndex = 339;
      this.Indicator.Text = "READY";
      // 
      // btnOptions
      // 
      this.btnOptions.BackColor = Color.Black;
      this.btnOptions.BorderColor = Color.Red;
      this.btnOptions.BorderWidth = 1;
      this.btnOptions.ColorEnd = Color.Blue;
      this.btnOptions.ColorStart = Color.Red;
      this.btnOptions.DarkenAmount = 0.33;
      this.btnOptions.Font = new Font("Tahoma", 14F, FontStyle.Regular);
      this.btnOptions.ForeColor = Color.White;
      this.btnOptions.Location = new Point(659, 423);
      this.btnOptions.Name = "btnOptions";
      this.btnOptions.OffsetEnd = 0;
      this.btnOptions.OffsetStart = 0;
      this.btnOptions.Selected = true;
      this.btnOptions.ShowKnob = false;
      this.btnOptions.Size = new Size(136, 49);
      this.btnOptions.TabIndex = 194;
      this.btnOptions.Text = "UI_BTN_OPTIONS";
      this.btnOptions.TextAlignment = ContentAlignment.TopCenter;
      this.btnOptions.TextLocalized = true;
      this.btnOptions.TextSecondary = "";
      this.btnOptions.TextSecondaryColor = Color.SteelBlue;
      this.btnOptions.TextSecondaryFont = new Font("Tahoma", 14F, FontStyle.Bold);
      this.btnOptions.TextShadow = false;
      this.btnOptions.Click += new EventHandler(this.btnOptions_Click);
      // 
      // btnTest
      // 
      this.btnTest.BackColor = Color.Black;
      this.btnTest.BorderColor = Color.Red;
      this.btnTest.BorderWidth = 1;
      this.btnTest.ColorEnd = Color.Blue;
      this.btnTest.ColorStart = Color.Red;
      this.btnTest.DarkenAmount = 0.33;
      this.btnTest.Font = new Font("Tahoma", 14F, FontStyle.Regular);
      this.btnTest.ForeColor = Color.White;
      this.btnTest.Location = new Point(730, 351);
      this.btnTest.Name = "btnTest";
      this.btnTest.OffsetEnd = 0;
      this.btnTest.OffsetStart = 0;
      this.btnTest.Selected = true;
      this.btnTest.ShowKnob = false;
      this.btnTest.Size = new Size(65, 69);
      this.btnTest.TabIndex = 193;
      this.btnTest.Text = "UI_BTN_DEMO";
      this.btnTest.TextAlignment = ContentAlignment.TopCenter;
      this.btnTest.TextLocalized = true;
      this.btnTest.TextSecondary = "";
      this.btnTest.TextSecondaryColor = Color.SteelBlue;
      this.btnTest.TextSecondaryFont = new Font("Tahoma", 14F, FontStyle.Bold);
      this.btnTest.TextShadow = false;
      this.btnTest.Click += new EventHandler(this.btnTest_Click);
      // 
      // btnRFI
      // 
      this.btnRFI.BackColor = Color.Black;
      this.btnRFI.BorderColor = Color.Red;
      this.btnRFI.BorderWidth = 1;
      this.btnRFI.ColorEnd = Color.Blue;
      this.btnRFI.ColorStart = Color.Red;
      this.btnRFI.DarkenAmount = 0.33;
      this.btnRFI.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
      this.btnRFI.ForeColor = Color.White;
      this.btnRFI.Image = ((Image)(resources.GetObject("btnRFI.Image")));
      this.btnRFI.ImageNotSelected = ((Image)(resources.GetObject("btnRFI.ImageNotSelected")));
      this.btnRFI.ImagePressed = ((Image)(resources.GetObject("btnRFI.ImagePressed")));
      this.btnRFI.Location = new Point(659, 351);
      this.btnRFI.Name = "btnRFI";
      this.btnRFI.OffsetEnd = 0;
      this.btnRFI.OffsetStart = 0;
      this.btnRFI.Selected = true;
      this.btnRFI.ShowKnob = false;
      this.btnRFI.Size = new Size(65, 69);
      this.btnRFI.TabIndex = 192;
      this.btnRFI.TextAlignment = ContentAlignment.TopCenter;
      this.btnRFI.TextSecondary = "";
      this.btnRFI.TextSecondaryColor = Color.SteelBlue;
      this.btnRFI.TextSecondaryFont = new Font("Tahoma", 14F, FontStyle.Bold);
      this.btnRFI.TextShadow = true;
      this.btnRFI.Click += new EventHandler(this.btnRFI_Click);
      // 
      // panbuttonMessageCenter
      // 
      this.panbuttonMessageCenter.BackColor = Color.Black;
      this.panbuttonMessageCenter.ForeColor = Color.White;
      this.panbuttonMessageCenter.Image = ((Image)(resources.GetObject("panbuttonMessageCenter.Image")));
      this.panbuttonMessageCenter.ImagePressed = ((Image)(resources.GetObject("panbuttonMessageCenter.ImagePressed")));
      this.panbuttonMessageCenter.Location = new Point(285, 4);
      this.panbuttonMessageCenter.Name = "panbuttonMessageCenter";
      this.panbuttonMessageCenter.Selected = true;
      this.panbuttonMessageCenter.Size = new Size(75, 73);
      this.panbuttonMessageCenter.TabIndex = 270;
      this.panbuttonMessageCenter.Click += new EventHandler(this.panbuttonMessageCenter_Click_1);
      // 
      // butManA
      // 
      this.butManA.BackColor = Color.Black;
      this.butManA.ForeColor = Color.Red;
      this.butManA.ImageHighlighted = ((Image)(resources.GetObject("butManA.ImageHighlighted")));
      this.butManA.ImageSelected = ((Image)(resources.GetObject("butManA.ImageSelected")));
      this.butManA.ImageUnSelected = ((Image)(resources.GetObject("butManA.ImageUnSelected")));
      this.butManA.Location = new Point(372, 422);
      this.butManA.Name = "butManA";
      this.butManA.Selected = false;
      this.butManA.Size = new Size(29, 56);
      this.butManA.TabIndex = 187;
      this.butManA.Click += new EventHandler(this.butManA_Click);
      // 
      // butManB
      // 
      this.butManB.BackColor = Color.Black;
      this.butManB.ForeColor = Color.Red;
      this.butManB.ImageHighlighted = ((Image)(resources.GetObject("butManB.ImageHighlighted")));
      this.butManB.ImageSelected = ((Image)(resources.GetObject("butManB.ImageSelected")));
      this.butManB.ImageUnSelected = ((Image)(resources.GetObject("butManB.ImageUnSelected")));
      this.butManB.Location = new Point(431, 409);
      this.butManB.Name = "butManB";
      this.butManB.Selected = false;
      this.butManB.Size = new Size(36, 69);
      this.butManB.TabIndex = 190;
      this.butManB.Click += new EventHandler(this.butManB_Click);
      // 
      // butManC
      // 
      this.butManC.BackColor = Color.Black;
      this.butManC.ForeColor = Color.Red;
      this.butManC.ImageHighlighted = ((Image)(resources.GetObject("butManC.ImageHighlighted")));
      this.butManC.ImageSelected = ((Image)(resources.GetObject("butManC.ImageSelected")));
      this.butManC.ImageUnSelected = ((Image)(resources.GetObject("butManC.ImageUnSelected")));
      this.butManC.Location = new Point(496, 394);
      this.butManC.Name = "butManC";
      this.butManC.Selected = false;
      this.butManC.Size = new Size(43, 83);
      this.butManC.TabIndex = 189;
      this.butManC.Click += new EventHandler(this.butManC_Click);
      // 
      // butManD
      // 
      this.butManD.BackColor = Color.Black;
      this.butManD.ForeColor = Color.Red;
      this.butManD.ImageHighlighted = ((Image)(resources.GetObject("butManD.ImageHighlighted")));
      this.butManD.ImageSelected = ((Image)(resources.GetObject("butManD.ImageSelected")));
      this.butManD.ImageUnSelected = ((Image)(resources.GetObject("butManD.ImageUnSelected")));
      this.butManD.Location = new Point(569, 381);
      this.butManD.Name = "butManD";
      this.butManD.Selected = false;
      this.butManD.Size = new Size(50, 96);
      this.butManD.TabIndex = 188;
      this.butManD.Click += new EventHandler(this.butManD_Click);
      // 
      // ScreenAcquisition
      // 
      this.AutoScaleDimensions = new SizeF(96F, 96F);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.BackColor = Color.Black;
      this.Controls.Add(this.lblTimingTitle);
      this.Controls.Add(this.pnlBitewing);
      this.Controls.Add(this.panbuttonAbort);
      this.Controls.Add(this.lblClinicName_en);
      this.Controls.Add(this.lblTMJNumber);
      this.Controls.Add(this.lblPatientName_en);
      this.Controls.Add(this.modeSelectionIndicator1);
      this.Controls.Add(this.modeSelection1);
      this.Controls.Add(this.lblDosageTitle);
      this.Controls.Add(this.vcVoltage);
      this.Controls.Add(this.vcCurrent);
      this.Controls.Add(this.Indicator);
      this.Controls.Add(this.pnlSegments);
      this.Controls.Add(this.btnOptions);
      this.Controls.Add(this.btnTest);
      this.Controls.Add(this.btnRFI);
      this.Controls.Add(this.panbuttonMessageCenter);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.lblDemo);
      this.Controls.Add(this.lblDosageValue_en);
      this.Controls.Add(this.lblTimingValue_en);
      this.Controls.Add(this.pbJawA);
      this.Controls.Add(this.pbJawB);
      this.Controls.Add(this.pbJawE);
      this.Controls.Add(this.panelKV);
      this.Controls.Add(this.panelMA);
      this.Controls.Add(this.butManA);
      this.Controls.Add(this.butManB);
      this.Controls.Add(this.butManC);
      this.Controls.Add(this.butManD);
      this.Controls.Add(this.pnlOffline);
      this.Name = "ScreenAcquisition";
      this.Size = new Size(800, 480);
      this.panelKV.ResumeLayout(false);
      this.panelMA.ResumeLayout(false);
      this.pnlOffline.ResumeLayout(false);
      this.pnlSegments.ResumeLayout(false);
      this.pnlBitewing.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// One-shot handler: it disables the timer and detaches itself, so a later tick only arrives if
    /// the handler is attached again.
    /// </summary>
    private void RFITimerSimulation_Tick(object sender, EventArgs e)
    {
      this.RFITimerSimulation.Enabled = false;
      this.RFITimerSimulation.Tick -= new EventHandler(RFITimerSimulation_Tick);

      // First sets the plain grey look; the flag checks below may override it, and the green check
      // wins if both flags are true.
      this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.LightGray, Color.Black, StatusIndicator.IndicatorColor.Off, false);

      if (this.ReadyForEntryPosition)
        this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.DimGray, Color.DimGray, StatusIndicator.IndicatorColor.Yellow, false);

      if (this.ReadyForImagingPosition)
        this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.White, Color.Black, StatusIndicator.IndicatorColor.Green, false);

      // Flipping both flags alternates the result. With the starting true/false, the first run
      // ends yellow and the flags become false/true, so the next run ends green.
      this.ReadyForEntryPosition = !this.ReadyForEntryPosition;
      this.ReadyForImagingPosition = !this.ReadyForImagingPosition;
    }

    #region Set Device State

    /// <summary>
    /// Sets the indicator of the device state.
    /// </summary>
    public void IndicateDeviceState(SolriDor.ProductPAN.StmCommandToControlModule command)
    {
      // Maps each device command to an indicator text, colours and lamp. Some commands also lock
      // or unlock the editable groups and set passive mode; commands not listed return without any
      // change.
      switch (command)
      {
        // Unlocks all editing groups but leaves CurrentPosition as it was.
        case StmCommandToControlModule.DISPLAY_OFFLINE: // OFFLINE
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_OFFLINE"), Color.White, Color.Black, StatusIndicator.IndicatorColor.Off, false);
          this.EnableSegments(true);
          this.EnablePatientSizes(true);
          this.EnableVoltageCurrent(true);
          this.EnableProjection(true);
          this.isPassiveMode = false;
          break;

        case StmCommandToControlModule.DISPLAY_SAFE_STATE: // SAFE
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_SAFE"), Color.Yellow, Color.Yellow, StatusIndicator.IndicatorColor.Off, false);
          this.isPassiveMode = false;
          break;

        // Only records the position; passive mode and the enabled state are left unchanged.
        case StmCommandToControlModule.DISPLAY_UNKNOWN_POSITION:
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.DimGray, Color.Black, StatusIndicator.IndicatorColor.Red, false);
          this.CurrentPosition = DevicePosition.Unknown;
          break;

        case StmCommandToControlModule.DISPLAY_DEFAULT_POSITION: // DEFAULT
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.LightGray, Color.Black, StatusIndicator.IndicatorColor.Off, false);
          this.CurrentPosition = DevicePosition.Default;
          this.isPassiveMode = false;
          this.EnableSegments(true);
          this.EnablePatientSizes(true);
          this.EnableVoltageCurrent(true);
          this.EnableProjection(true);
          break;

        case StmCommandToControlModule.DISPLAY_EXIT_POSITION: // EXIT
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.LightGray, Color.Black, StatusIndicator.IndicatorColor.Off, false);
          this.CurrentPosition = DevicePosition.Exit;
          break;

        case StmCommandToControlModule.DISPLAY_ENTRY_POSITION:  // ENTRY
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.DimGray, Color.DimGray, StatusIndicator.IndicatorColor.Yellow, false);
          this.CurrentPosition = DevicePosition.Entry;
          break;

        // Locks segments, patient sizes, kV/mA and projection, and enters passive mode.
        // EnableVoltageCurrent(false) also stops both close timers and hides any open arrow panel.
        case StmCommandToControlModule.DISPLAY_READY_POSITION: // READY
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.White, Color.LightGreen, StatusIndicator.IndicatorColor.Green, false);
          this.CurrentPosition = DevicePosition.Ready;
          this.EnableSegments(false);
          this.EnablePatientSizes(false);
          this.EnableVoltageCurrent(false);
          this.EnableProjection(false);
          this.isPassiveMode = true;
          break;

        // Flashing wait indicator (last argument true); the position is not changed, so
        // STOP_RUNNING or CANCEL can restore the look from CurrentPosition.
        case StmCommandToControlModule.DISPLAY_RUNNING_POSITION: // RUNNING
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_WAIT"), Color.White, Color.Yellow, StatusIndicator.IndicatorColor.Yellow, true);
          break;

        // Restores only the indicator look for the remembered position; locks and passive mode
        // stay as the READY or COMPLETING command left them.
        case StmCommandToControlModule.DISPLAY_STOP_RUNNING:  // STOP RUNNING - SEE WHICH POSITION WE ARE RIGHT NOW
          switch (this.CurrentPosition)
          {
            case DevicePosition.Unknown:
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.DimGray, Color.Black, StatusIndicator.IndicatorColor.Red, false);
              break;

            case DevicePosition.Entry:
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.DimGray, Color.DimGray, StatusIndicator.IndicatorColor.Yellow, false);
              break;

            case DevicePosition.Ready:
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.White, Color.LightGreen, StatusIndicator.IndicatorColor.Green, false);
              break;

            default: // This covers both DefaultPosition, and Exit position
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.LightGray, Color.Black, StatusIndicator.IndicatorColor.Off, false);
              break;
          }
          break;

        // Same indicator restore as STOP_RUNNING, but also unlocks every group and leaves passive
        // mode.
        case StmCommandToControlModule.DISPLAY_CANCEL:  // CANCEL RUNNING - SEE WHICH POSITION WE ARE RIGHT NOW
          switch (this.CurrentPosition)
          {
            case DevicePosition.Unknown:
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.DimGray, Color.Black, StatusIndicator.IndicatorColor.Red, false);
              break;

            case DevicePosition.Entry:
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.DimGray, Color.DimGray, StatusIndicator.IndicatorColor.Yellow, false);
              break;

            case DevicePosition.Ready:
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.White, Color.LightGreen, StatusIndicator.IndicatorColor.Green, false);
              break;

            default: // This covers both DefaultPosition, and Exit position
              this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_READY"), Color.LightGray, Color.Black, StatusIndicator.IndicatorColor.Off, false);
              break;
          }
          this.EnableSegments(true);
          this.EnablePatientSizes(true);
          this.EnableVoltageCurrent(true);
          this.EnableProjection(true);
          this.isPassiveMode = false;
          break;

        // Resets the remembered position to Default while keeping every group locked and passive
        // mode on until a later command releases them.
        case StmCommandToControlModule.DISPLAY_COMPLETING_ACQUISITION_POSITION: // COMPLETING
          this.Indicator.SetValues(Translator.GetString("UI_INDICATOR_WAIT"), Color.White, Color.Yellow, StatusIndicator.IndicatorColor.Yellow, true);
          this.CurrentPosition = DevicePosition.Default;
          this.EnableSegments(false);
          this.EnablePatientSizes(false);
          this.EnableVoltageCurrent(false);
          this.EnableProjection(false);
          this.isPassiveMode = true;
          break;

        default:
          return;
      }
    }

    #endregion

    #region User Action Buttons

    /// <summary>
    /// In passive mode the tap is only reported; otherwise it asks the control module for the
    /// options mode.
    /// </summary>
    private void btnOptions_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();

      if (this.isPassiveMode)
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
      else
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.OptionsMode);
    }

    private void btnRFI_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();

      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
      }
      else
      {
        // Reads the stored segment flags rather than the selector controls; with none of the five
        // selected it asks for a message instead of starting the run.
        if (!ModuleConfiguration.AcquisitionSetup.Segment1 && !ModuleConfiguration.AcquisitionSetup.Segment2 &&
          !ModuleConfiguration.AcquisitionSetup.Segment3 && !ModuleConfiguration.AcquisitionSetup.Segment4 && !ModuleConfiguration.AcquisitionSetup.Segment5)
          ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.DisplayMessage);
        else
          ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.RFIStart);
      }
    }

    private void btnTest_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();
      // The visibility of lblDemo doubles as the demo-mode state: visible means a tap exits demo
      // mode, hidden means a tap enters it.
      if (this.isPassiveMode)
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
      else if (lblDemo.Visible)
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ExitDemoMode);
      else
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.DemoMode);
    }

    /// <summary>
    /// Visible only for the second TMJ exposure (see ShowTMJCancel); a tap reports a manual TMJ
    /// abort unless passive.
    /// </summary>
    private void panbuttonAbort_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();
      if (this.isPassiveMode)
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
      else
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.TMJManuallyAborted);
    }

    /// <summary>
    /// Selected here drives whether the options and demo buttons look active. They stay inactive
    /// during the second TMJ exposure, shown by the "2/2" label text, even when show is true.
    /// </summary>
    public void ShowUserActionsControls(bool show)
    {
      bool showadditional = true;
      if (ModuleConfiguration.AcquisitionSetup.Projection == ProjectionType.TMJ && this.lblTMJNumber.Text == "2/2")
        showadditional = false;

      this.btnOptions.Selected = show && showadditional;
      this.btnTest.Selected = show && showadditional;
    }

    /// <summary>
    /// Only toggles the label; btnTest_Click reads that visibility as the demo state.
    /// </summary>
    public void SetDemoMode(bool startDemo)
    {
      if (startDemo)
        this.lblDemo.Visible = true;
      else
        this.lblDemo.Visible = false;
    }

    #endregion

    #region Jaw selection

    /// <summary>
    /// Initialize by directly changing the jaw selection to the chosen jaw index.
    /// </summary>
    public void ChangeJawIndex(JawType jawType)
    {
      // Stores and signals the jaw shape but does not save configuration; the click handlers call
      // ModuleConfiguration.Save themselves.
      ModuleConfiguration.AcquisitionSetup.JawShape = jawType;

      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(jawType);

      // All three boxes go dark first, so exactly one is light afterwards. A JawType outside the
      // three cases leaves all three dark.
      this.pbJawA.Image = this.bitmapJawNarrow_Dark;
      this.pbJawB.Image = this.bitmapJawNormal_Dark;
      this.pbJawE.Image = this.bitmapJawWide_Dark;

      switch (jawType)
      {
        case JawType.Narrow:
          this.pbJawA.Image = this.bitmapJawNarrow_Light;
          break;

        case JawType.Normal:
          this.pbJawB.Image = this.bitmapJawNormal_Light;
          break;

        case JawType.Wide:
          this.pbJawE.Image = this.bitmapJawWide_Light;
          break;
      }
    }

    private void pbJawA_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();

      // Passive taps only report the action; the jaw choice, message and save are skipped.
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      this.ChangeJawIndex(JawType.Narrow);

      // Enum ToString yields the member name, so the message reads "JawIndex=Narrow".
      ControlModuleManager.CMManager.ControlModule.SendMessage("JawIndex=" + JawType.Narrow.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);

      ModuleConfiguration.Save();
    }

    private void pbJawB_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();

      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        ModuleConfiguration.Save();
        return;
      }

      this.ChangeJawIndex(JawType.Normal);

      ControlModuleManager.CMManager.ControlModule.SendMessage("JawIndex=" + JawType.Normal.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);

      ModuleConfiguration.Save();
    }

    private void pbJawE_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();

      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        ModuleConfiguration.Save();
        return;
      }

      this.ChangeJawIndex(JawType.Wide);

      ControlModuleManager.CMManager.ControlModule.SendMessage("JawIndex=" + JawType.Wide.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);

      ModuleConfiguration.Save();
    }

    /// <summary>
    /// Jaw boxes appear only when asked and when the current projection's ProjectionMode allows jaw
    /// shapes. The lookup throws if the projection is not in ProjectionModes.
    /// </summary>
    public void ShowJaws(bool show)
    {
      ProjectionMode mode = this.ProjectionModes[ModuleConfiguration.AcquisitionSetup.Projection];

      this.pbJawA.Visible = show && mode.ShowJawShapes;
      this.pbJawB.Visible = show && mode.ShowJawShapes;
      this.pbJawE.Visible = show && mode.ShowJawShapes;
    }

    #endregion

    #region Patient Size

    /// <summary>
    /// Stores and signals the size, then selects one of the four man buttons. Pediatric maps to A,
    /// Adult to C, LargeAdult to D, and SmallAdult or any other value to B. With updatevalues the
    /// profile's kV, mA and, outside TMJ, jaw shape are applied and saved. In every case the
    /// readouts' default texts are set to that profile's values.
    /// </summary>
    public void ChangePatientSizeIndex(PatientType type, bool updatevalues)
    {
      ModuleConfiguration.AcquisitionSetup.PatientSize = type;

      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(type);

      // All four are cleared before one is set, so only one size button is ever left selected.
      this.butManA.Selected = false;
      this.butManB.Selected = false;
      this.butManC.Selected = false;
      this.butManD.Selected = false;

      switch (type)
      {
        case PatientType.Pediatric:
          this.butManA.Selected = true;

          if (updatevalues)
          {
            // TMJ uses the TMJ-specific profile values and keeps the current jaw shape.
            // ChangeKVIndex and ChangeMAIndex have no Cephalometric case, so for that projection
            // only the jaw shape is applied.
            switch (ModuleConfiguration.AcquisitionSetup.Projection)
            {
              case ProjectionType.TMJ:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ);
                break;

              case ProjectionType.PAN:
              case ProjectionType.PAN_Bitewing:
              case ProjectionType.PAN_Extremity:
              case ProjectionType.Cephalometric:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.Pedo_kV);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.Pedo_mA);
                this.ChangeJawIndex(ModuleConfiguration.ProfileProperties.Pedo_JawShape);
                break;
            }

            ModuleConfiguration.Save();
          }

          // TextDefault gets the profile value, such as "70kV", whether or not updatevalues
          // applied it to the live readout.
          switch (ModuleConfiguration.AcquisitionSetup.Projection)
          {
            case ProjectionType.TMJ:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ.ToString() + "mA";
              break;

            case ProjectionType.PAN:
            case ProjectionType.PAN_Bitewing:
            case ProjectionType.PAN_Extremity:
            case ProjectionType.Cephalometric:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.Pedo_kV.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.Pedo_mA.ToString() + "mA";
              break;
          }

          break;

        case PatientType.Adult:
          this.butManC.Selected = true;

          if (updatevalues)
          {
            switch (ModuleConfiguration.AcquisitionSetup.Projection)
            {
              case ProjectionType.TMJ:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.Adult_kV_TMJ);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.Adult_mA_TMJ);
                break;

              case ProjectionType.PAN:
              case ProjectionType.PAN_Bitewing:
              case ProjectionType.PAN_Extremity:
              case ProjectionType.Cephalometric:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.Adult_kV);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.Adult_mA);
                this.ChangeJawIndex(ModuleConfiguration.ProfileProperties.Adult_JawShape);
                break;
            }

            ModuleConfiguration.Save();
          }

          switch (ModuleConfiguration.AcquisitionSetup.Projection)
          {
            case ProjectionType.TMJ:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.Adult_kV_TMJ.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.Adult_mA_TMJ.ToString() + "mA";
              break;

            case ProjectionType.PAN:
            case ProjectionType.PAN_Bitewing:
            case ProjectionType.PAN_Extremity:
            case ProjectionType.Cephalometric:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.Adult_kV.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.Adult_mA.ToString() + "mA";
              break;
          }

          break;

        case PatientType.LargeAdult:
          this.butManD.Selected = true;

          if (updatevalues)
          {
            switch (ModuleConfiguration.AcquisitionSetup.Projection)
            {
              case ProjectionType.TMJ:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ);
                break;

              case ProjectionType.PAN:
              case ProjectionType.PAN_Bitewing:
              case ProjectionType.PAN_Extremity:
              case ProjectionType.Cephalometric:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.LargeAdult_kV);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.LargeAdult_mA);
                this.ChangeJawIndex(ModuleConfiguration.ProfileProperties.LargeAdult_JawShape);
                break;
            }

            ModuleConfiguration.Save();
          }

          switch (ModuleConfiguration.AcquisitionSetup.Projection)
          {
            case ProjectionType.TMJ:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ.ToString() + "mA";
              break;

            case ProjectionType.PAN:
            case ProjectionType.PAN_Bitewing:
            case ProjectionType.PAN_Extremity:
            case ProjectionType.Cephalometric:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.LargeAdult_kV.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.LargeAdult_mA.ToString() + "mA";
              break;
          }

          break;

        default:
          this.butManB.Selected = true;

          if (updatevalues)
          {
            switch (ModuleConfiguration.AcquisitionSetup.Projection)
            {
              case ProjectionType.TMJ:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ);
                break;

              case ProjectionType.PAN:
              case ProjectionType.PAN_Bitewing:
              case ProjectionType.PAN_Extremity:
              case ProjectionType.Cephalometric:
                this.ChangeKVIndex(ModuleConfiguration.ProfileProperties.SmallAdult_kV);
                this.ChangeMAIndex(ModuleConfiguration.ProfileProperties.SmallAdult_mA);
                this.ChangeJawIndex(ModuleConfiguration.ProfileProperties.SmallAdult_JawShape);
                break;
            }

            ModuleConfiguration.Save();
          }

          switch (ModuleConfiguration.AcquisitionSetup.Projection)
          {
            case ProjectionType.TMJ:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ.ToString() + "mA";
              break;

            case ProjectionType.PAN:
            case ProjectionType.PAN_Bitewing:
            case ProjectionType.PAN_Extremity:
            case ProjectionType.Cephalometric:
              this.vcVoltage.TextDefault = ModuleConfiguration.ProfileProperties.SmallAdult_kV.ToString() + "kV";
              this.vcCurrent.TextDefault = ModuleConfiguration.ProfileProperties.SmallAdult_mA.ToString() + "mA";
              break;
          }
          break;
      }
    }

    /// <summary>
    /// Unless passive, applies the pediatric profile values, then sends the text message and asks
    /// for an exposure update.
    /// </summary>
    private void butManA_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      // Runs before the message so the profile's kV/mA/jaw signals reach the control module ahead
      // of "PatientSizeIndex=Pediatric".
      this.ChangePatientSizeIndex(PatientType.Pediatric, true);

      ControlModuleManager.CMManager.ControlModule.SendMessage("PatientSizeIndex=" + PatientType.Pediatric.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    private void butManB_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      this.ChangePatientSizeIndex(PatientType.SmallAdult, true);

      ControlModuleManager.CMManager.ControlModule.SendMessage("PatientSizeIndex=" + PatientType.SmallAdult.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    private void butManC_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      this.ChangePatientSizeIndex(PatientType.Adult, true);

      ControlModuleManager.CMManager.ControlModule.SendMessage("PatientSizeIndex=" + PatientType.Adult.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    private void butManD_Click(object sender, EventArgs e)
    {
      PanSounds.PlayClick();
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      this.ChangePatientSizeIndex(PatientType.LargeAdult, true);

      ControlModuleManager.CMManager.ControlModule.SendMessage("PatientSizeIndex=" + PatientType.LargeAdult.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    /// <summary>
    /// Hides all four size buttons during the second TMJ exposure, detected by the "2/2" label
    /// text.
    /// </summary>
    public void ShowPatientSizes(bool show)
    {
      bool showadditional = true;
      if (ModuleConfiguration.AcquisitionSetup.Projection == ProjectionType.TMJ && this.lblTMJNumber.Text == "2/2")
        showadditional = false;

      this.butManA.Visible = show && showadditional;
      this.butManB.Visible = show && showadditional;
      this.butManC.Visible = show && showadditional;
      this.butManD.Visible = show && showadditional;
    }

    /// <summary>
    /// EnableFunction is switched instead of Enabled, so the buttons stay visible and keep raising
    /// Click; isPassiveMode handles locked taps in the handlers.
    /// </summary>
    public void EnablePatientSizes(bool enable)
    {
      this.butManA.EnableFunction = enable;
      this.butManB.EnableFunction = enable;
      this.butManC.EnableFunction = enable;
      this.butManD.EnableFunction = enable;
    }

    #endregion

    #region MA

    /// <summary>
    /// Initialize by directly changing the mA selection to the chosen value.
    /// </summary>
    public void ChangeMAIndex(int value)
    {

      // Only TMJ and the three PAN types have a case. For Cephalometric, and for any value outside
      // the configured min/max, nothing changes: the stored index, the signal and the readout text
      // all keep their previous values.
      switch (ModuleConfiguration.AcquisitionSetup.Projection)
      {
        case ProjectionType.TMJ:
          if (value >= ModuleConfiguration.VoltageLimits.Min_mA_TMJ && value <= ModuleConfiguration.VoltageLimits.Max_mA_TMJ)
          {
            ModuleConfiguration.AcquisitionSetup.MAIndex = value;
            ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.Miliampere, value);
            this.vcCurrent.Text = value.ToString() + "mA";
            // Switching an enabled timer off and on restarts its 5000 ms count, so each accepted
            // step keeps the open panel up another five seconds.
            if (this.timerCloseMA.Enabled)
            {
              this.timerCloseMA.Enabled = false;
              this.timerCloseMA.Enabled = true;
            }
          }
          break;

        case ProjectionType.PAN:
        case ProjectionType.PAN_Bitewing:
        case ProjectionType.PAN_Extremity:
          if (value >= ModuleConfiguration.VoltageLimits.Min_mA && value <= ModuleConfiguration.VoltageLimits.Max_mA)
          {
            ModuleConfiguration.AcquisitionSetup.MAIndex = value;
            ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.Miliampere, value);
            this.vcCurrent.Text = value.ToString() + "mA";
            if (this.timerCloseMA.Enabled)
            {
              this.timerCloseMA.Enabled = false;
              this.timerCloseMA.Enabled = true;
            }
          }
          break;
      }
    }

    private void pbMA_UP_MouseDown(object sender, MouseEventArgs e)
    {
      // The arrow handlers do nothing while the arrow box is disabled.
      if (!this.pbMA_UP.Enabled)
        return;

      PanSounds.PlayClick();
      this.pbMA_UP.Image = this.UpArrowPressed;
      // Update forces the pressed image to paint at once, before the value parsing and
      // control-module calls that follow.
      this.pbMA_UP.Update();

      try
      {
        // The value is parsed back from the readout by dropping its two-letter unit: "8mA" gives
        // "8", plus 1 gives 9. The designer's "n/a" gives "n", and the resulting FormatException
        // is logged below.
        int displayedValue = Convert.ToInt16(this.vcCurrent.Text.Substring(0, this.vcCurrent.Text.Length - 2)) + currentStep;
        this.ChangeMAIndex(displayedValue);

      }
      catch (Exception error)
      {
        ModuleLog.ReportError("mA Selection Error:", error);
      }
    }

    private void pbMA_UP_MouseUp(object sender, MouseEventArgs e)
    {
      if (!this.pbMA_UP.Enabled)
        return;

      this.pbMA_UP.Image = this.UpArrow;
      this.pbMA_UP.Update();

      // Sends the stored MAIndex, which changes only when a step is accepted, so an out-of-range
      // press reports the last accepted value.
      ControlModuleManager.CMManager.ControlModule.SendMessage("MA=" + ModuleConfiguration.AcquisitionSetup.MAIndex.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    private void pbMA_DN_MouseDown(object sender, MouseEventArgs e)
    {
      if (!this.pbMA_DN.Enabled)
        return;

      PanSounds.PlayClick();
      this.pbMA_DN.Image = this.DownArrowPressed;
      this.pbMA_DN.Update();

      try
      {
        // Same parsing as the up arrow, minus currentStep: "8mA" becomes 7, which ChangeMAIndex
        // accepts only if it is not below the configured minimum.
        int displayedValue = Convert.ToInt16(this.vcCurrent.Text.Substring(0, this.vcCurrent.Text.Length - 2)) - currentStep;

        this.ChangeMAIndex(displayedValue);
      }
      catch (Exception error)
      {
        ModuleLog.ReportError("mA Selection Error:", error);
      }
    }

    private void pbMA_DN_MouseUp(object sender, MouseEventArgs e)
    {
      if (!this.pbMA_DN.Enabled)
        return;

      this.pbMA_DN.Image = this.DownArrow;
      this.pbMA_DN.Update();

      ControlModuleManager.CMManager.ControlModule.SendMessage("MA=" + ModuleConfiguration.AcquisitionSetup.MAIndex.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    /// <summary>
    /// Also the Tick handler of timerCloseMA. The timer is stopped first; after PopOpenButtons it
    /// is restarted only if the panel ended up open, so a closing call leaves it off.
    /// </summary>
    private void vcCurrent_Click(object sender, EventArgs e)
    {
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      this.timerCloseMA.Enabled = false;
      PanSounds.PlayPop();

      if (this.PopOpenButtons(this.panelMA, this.vcCurrent))
      {
        this.timerCloseMA.Enabled = true;
      }
    }

    #endregion

    #region KV

    /// <summary>
    /// Initialize by directly changing the kV selection to the chosen value.
    /// </summary>
    public void ChangeKVIndex(int value)
    {
      // Unlike ChangeMAIndex, exceptions here, for example from the control-module call, are
      // logged instead of reaching the caller.
      try
      {
        switch (ModuleConfiguration.AcquisitionSetup.Projection)
        {
          case ProjectionType.PAN:
          case ProjectionType.PAN_Bitewing:
          case ProjectionType.PAN_Extremity:
            // A step outside [Min_kV, Max_kV] is dropped silently. With a maximum of 90 and "90kV"
            // shown, the up arrow computes 92 and the readout stays at 90.
            if (value >= ModuleConfiguration.VoltageLimits.Min_kV && value <= ModuleConfiguration.VoltageLimits.Max_kV)
            {
              ModuleConfiguration.AcquisitionSetup.KVIndex = value;
              ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.KilovoltagePeak, value);
              this.vcVoltage.Text = value.ToString() + "kV";
              if (this.timerCloseKV.Enabled)
              {
                this.timerCloseKV.Enabled = false;
                this.timerCloseKV.Enabled = true;
              }
            }
            break;

          // TMJ uses its own voltage limits; Cephalometric has no case and is ignored.
          case ProjectionType.TMJ:
            if (value >= ModuleConfiguration.VoltageLimits.Min_kV_TMJ && value <= ModuleConfiguration.VoltageLimits.Max_kV_TMJ)
            {
              ModuleConfiguration.AcquisitionSetup.KVIndex = value;
              ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.KilovoltagePeak, value);
              this.vcVoltage.Text = value.ToString() + "kV";
              if (this.timerCloseKV.Enabled)
              {
                this.timerCloseKV.Enabled = false;
                this.timerCloseKV.Enabled = true;
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        ModuleLog.ReportError("ChangeKVIndex() Error:", ex);
      }
    }

    private void pbKV_UP_MouseDown(object sender, MouseEventArgs e)
    {
      if (!this.pbKV_UP.Enabled)
        return;

      PanSounds.PlayClick();
      this.pbKV_UP.Image = this.UpArrowPressed;
      this.pbKV_UP.Update();

      try
      {
        // "70kV" loses its last two characters to give 70, plus voltageStep 2 gives 72, which is
        // then range-checked by ChangeKVIndex.
        int displayedValue = Convert.ToInt16(this.vcVoltage.Text.Substring(0, this.vcVoltage.Text.Length - 2)) + voltageStep;

        this.ChangeKVIndex(displayedValue);
      }
      catch (Exception error)
      {
        ModuleLog.ReportError("kV Selection Error:", error);
      }
    }

    private void pbKV_UP_MouseUp(object sender, MouseEventArgs e)
    {
      if (!this.pbKV_UP.Enabled)
        return;

      this.pbKV_UP.Image = this.UpArrow;
      this.pbKV_UP.Update();

      // Reports the stored KVIndex on release; the value was already signalled to the control
      // module on press.
      ControlModuleManager.CMManager.ControlModule.SendMessage("KV=" + ModuleConfiguration.AcquisitionSetup.KVIndex.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    private void pbKV_DN_MouseDown(object sender, MouseEventArgs e)
    {
      if (!this.pbKV_DN.Enabled)
        return;

      PanSounds.PlayClick();
      this.pbKV_DN.Image = this.DownArrowPressed;
      this.pbKV_DN.Update();

      try
      {
        int displayedValue = Convert.ToInt16(this.vcVoltage.Text.Substring(0, this.vcVoltage.Text.Length - 2)) - voltageStep;
        this.ChangeKVIndex(displayedValue);

      }
      catch (Exception error)
      {
        ModuleLog.ReportError("kV Selection Error:", error);
      }
    }

    private void pbKV_DN_MouseUp(object sender, MouseEventArgs e)
    {
      if (!this.pbKV_DN.Enabled)
        return;

      this.pbKV_DN.Image = this.DownArrow;
      this.pbKV_DN.Update();

      ControlModuleManager.CMManager.ControlModule.SendMessage("KV=" + ModuleConfiguration.AcquisitionSetup.KVIndex.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
    }

    /// <summary>
    /// Also the Tick handler of timerCloseKV, so the timer's end closes the panel through the same
    /// path as a second tap.
    /// </summary>
    private void vcVoltage_Click(object sender, EventArgs e)
    {
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      this.timerCloseKV.Enabled = false;
      PanSounds.PlayPop();

      if (this.PopOpenButtons(this.panelKV, this.vcVoltage))
      {
        this.timerCloseKV.Enabled = true;
      }
    }
    #endregion

    # region Voltage and Current

    /// <summary>
    /// When hiding, the close timers are stopped before the panels are hidden; otherwise a later
    /// tick would reach the click handler, find the panel hidden and open it again.
    /// </summary>
    public void ShowVoltageCurrent(bool show)
    {
      this.vcVoltage.Visible = show;
      this.vcCurrent.Visible = show;

      if (!show)
      {
        this.timerCloseKV.Enabled = false;
        this.timerCloseMA.Enabled = false;

        this.panelKV.Visible = show;
        this.panelMA.Visible = show;
      }
    }

    /// <summary>
    /// Enabling changes nothing here; only disabling acts, by stopping both timers and closing the
    /// arrow panels without animation.
    /// </summary>
    public void EnableVoltageCurrent(bool enabled)
    {
      if (!enabled)
      {
        this.timerCloseKV.Enabled = false;
        this.timerCloseMA.Enabled = false;

        this.panelKV.Visible = false;
        this.panelMA.Visible = false;
      }
    }
    #endregion

    #region Pop Open Up and down buttons animation
    /// <summary>
    /// Toggles an arrow panel above its readout with a stepwise animation and returns whether it is
    /// now open. The open size is 68×123. For vcVoltage at (3,432) with width 128, openTop is
    /// (66,432) at the readout's top centre, and openBottom.Y is 309. The panel first grows upward
    /// as a 3-pixel strip, then widens around that centre.
    /// </summary>
    private bool PopOpenButtons(Panel panel, VoltageCurrent clickLabel)
    {
      Size openSize = new Size(68, 123);

      Point openBottom = new Point(clickLabel.Location.X, clickLabel.Location.Y - openSize.Height);
      Point openTop = new Point(clickLabel.Location.X + (clickLabel.Width / 2) - 1, clickLabel.Location.Y);

      // The closing path narrows the panel to 3 pixels, then shrinks it downward in 5-pixel steps
      // to the readout's top edge, hides it and saves configuration.
      if (panel.Visible) // If panel is already open, close it
      {
        panel.BackColor = Color.Black;
        for (int i = panel.Width; panel.Width > 3; i = panel.Width)
        {
          // Narrowing steps follow the natural log of the distance from full width. At width 10
          // the step is (int)ln 58 = 4; near 68 the log falls below 1, and steps under 1 become 1.
          int stepsize = (int)Math.Log(openSize.Width - panel.Width);
          panel.Width -= (stepsize <= 0) ? 1 : stepsize;
          // Clamped so the loop, which runs while width is over 3, ends at exactly 3.
          if (panel.Width < 3)
            panel.Width = 3;
          panel.Location = new Point(openTop.X - panel.Width / 2, openBottom.Y);
          this.Update();
        };

        panel.BackColor = Color.DarkGreen;
        foreach (Control c in panel.Controls)
          c.Visible = false;
        // Moves the top edge down 5 pixels per pass and recomputes height so the bottom stays on
        // the readout's top; for example from 309 the height drops 123, 118, 113 and so on.
        for (; panel.Location.Y < openTop.Y; panel.Location = new Point(panel.Location.X, panel.Location.Y + 5))
        {
          panel.Height = clickLabel.Location.Y - panel.Location.Y;
          this.Update();
        }

        panel.Visible = false;
        ModuleConfiguration.Save();
      }
      else
      {

        // The opening path starts as an invisible-content strip 3 pixels wide and 0 high at
        // openTop, with its children hidden during the vertical growth.
        panel.Height = 0;
        panel.Width = 3;
        panel.BackColor = Color.Black;
        foreach (Control c in panel.Controls)
          c.Visible = false;
        panel.Visible = true;
        panel.Location = openTop;

        // Each pass sets height to the readout's top minus the current Y, then moves up 5 pixels.
        // From 432 this runs 25 times and ends at Y 307 with height 120; the width loop then
        // places the top at 309.
        for (int i2 = panel.Location.Y; panel.Location.Y > openBottom.Y; i2 = panel.Location.Y) //first, pop open to height
        {
          panel.Height = clickLabel.Location.Y - i2;
          panel.Update();
          panel.Location = new Point(panel.Location.X, panel.Location.Y - 5);
        }

        panel.BackColor = Color.Black;
        foreach (Control c in panel.Controls)
          c.Visible = true;

        // The width restarts at 10 and grows by (int)ln(68 − width), at least 1. For example 10→14
        // (ln 58≈4.06), and near 66 the step is 1 until it is clamped at 68. Each pass recentres
        // the panel on openTop.X.
        panel.Width = 10;
        while (panel.Width < openSize.Width) //pop open to width
        {
          int stepsize = (int)Math.Log(openSize.Width - panel.Width);
          panel.Width += (stepsize <= 0) ? 1 : stepsize;

          if (panel.Width > openSize.Width)
            panel.Width = openSize.Width;

          panel.Location = new Point(openTop.X - panel.Width / 2, openBottom.Y);
          panel.Update();
        }
      }
      // The caller uses this result to decide whether to start the close timer.
      return panel.Visible;
    }
    #endregion

    # region Acquisition Modes Mode Selection

    /// <summary>
    /// The projection is stored first because EnableSegments, ChangePatientSizeIndex,
    /// ChangeKVIndex, ChangeMAIndex, ShowJaws and ShowTMJNumber read it from configuration. Every
    /// change resets the TMJ counter to 1/2. With updatevalues, the mode's default segments, adult
    /// profile values and a normal jaw are applied.
    /// </summary>
    public void ChangeProjectionIndex(ProjectionType type, bool updatevalues)
    {
      ModuleConfiguration.AcquisitionSetup.Projection = type;
      switch (type)
      {
        case ProjectionType.PAN:
          // The indicator dots follow the mode: PAN is the first dot, Extremity the second,
          // Bitewing the third and TMJ the fourth. Cephalometric leaves the indicator as it was.
          this.modeSelectionIndicator1.ChangeSelection(ModeSelectionIndicator.CircleSelection.One);
          break;
        case ProjectionType.PAN_Extremity:
          this.modeSelectionIndicator1.ChangeSelection(ModeSelectionIndicator.CircleSelection.Two);
          break;
        case ProjectionType.PAN_Bitewing:
          this.modeSelectionIndicator1.ChangeSelection(ModeSelectionIndicator.CircleSelection.Three);
          break;
        case ProjectionType.TMJ:
          this.modeSelectionIndicator1.ChangeSelection(ModeSelectionIndicator.CircleSelection.Four);
          break;
        case ProjectionType.Cephalometric:
          //the Ceph is not supported so far
          break;
      }

      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(type);

      ProjectionMode projectionMode = this.ProjectionModes[type];

      // The bitewing picture sits over the segment selectors' area, so it is raised only for
      // PAN_Bitewing and sent behind the selectors otherwise.
      if (type == ProjectionType.PAN_Bitewing)
        this.pnlBitewing.BringToFront();
      else
        this.pnlBitewing.SendToBack();

      this.EnableSegments(true);

      this.ResetTMJNumber();

      if (updatevalues)
      {
        this.UpdateAllSegments(
          projectionMode.DefaultSegmentMap.LeftMost_Segment,
          projectionMode.DefaultSegmentMap.Left_Segment,
          projectionMode.DefaultSegmentMap.Center_Segment,
          projectionMode.DefaultSegmentMap.Right_Segment,
          projectionMode.DefaultSegmentMap.RightMost_Segment
          );

        this.ShowJaws(true);
        this.ChangePatientSizeIndex(PatientType.Adult, true);
        // Runs after ChangePatientSizeIndex, so Normal replaces the jaw shape the adult profile
        // just applied.
        this.ChangeJawIndex(JawType.Normal);
        this.ShowTMJNumber(true);

        this.Update();
      }
    }


    private void modeSelection1_MouseUp(object sender, MouseEventArgs e)
    {
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      // The mode control has already moved to its new projection by mouse-up; its
      // CurrentProjection is applied with the full default values.
      this.ChangeProjectionIndex(this.modeSelection1.CurrentProjection, true);

      ControlModuleManager.CMManager.ControlModule.SendMessage("ModeIndex=" + ModuleConfiguration.AcquisitionSetup.Projection.ToString());
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);

      // A failure to save is ignored; the new projection still stays in memory and has already
      // been signalled.
      try
      {
        ModuleConfiguration.Save();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Both the mode control and its dot indicator are hidden or deselected during the second TMJ
    /// exposure, detected here by the Tag value 2.
    /// </summary>
    public void ShowProjections(bool show)
    {
      bool showAdditinoal = true;
      if (ModuleConfiguration.AcquisitionSetup.Projection == ProjectionType.TMJ && (int)this.lblTMJNumber.Tag == 2)
        showAdditinoal = false;

      this.modeSelection1.Selected = show && showAdditinoal;
      this.modeSelectionIndicator1.Visible = show && showAdditinoal;
    }

    /// <summary>
    /// Inverted mapping: enabling sets IsRFI false, and locking sets it true.
    /// </summary>
    public void EnableProjection(bool enable)
    {
      this.modeSelection1.IsRFI = !enable;
    }
    #endregion

    #region TMJ labels
    /// <summary>
    /// The counter label shows only for the TMJ projection.
    /// </summary>
    public void ShowTMJNumber(bool show)
    {
      bool isTMJ = false;
      if (ModuleConfiguration.AcquisitionSetup.Projection == ProjectionType.TMJ)
        isTMJ = true;

      this.lblTMJNumber.Visible = show && isTMJ;
    }

    /// <summary>
    /// The abort button appears only during the second TMJ exposure (Tag 2).
    /// </summary>
    public void ShowTMJCancel(bool show)
    {
      bool isTMJCancel = false;
      if (ModuleConfiguration.AcquisitionSetup.Projection == ProjectionType.TMJ && (int)this.lblTMJNumber.Tag == 2)
        isTMJCancel = true;

      this.panbuttonAbort.Visible = show && isTMJCancel;
    }

    /// <summary>
    /// Text and Tag are changed together because some checks read the "2/2" text and others read
    /// the Tag. The counter value (1) is also signalled to the control module.
    /// </summary>
    public void ResetTMJNumber()
    {
      this.lblTMJNumber.Text = "1/2";
      this.lblTMJNumber.Tag = 1;
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm((int)this.lblTMJNumber.Tag);
    }

    public void SetTMJNumber()
    {
      this.lblTMJNumber.Text = "2/2";
      this.lblTMJNumber.Tag = 2;
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm((int)this.lblTMJNumber.Tag);
    }

    /// <summary>
    /// Toggles the counter between 1/2 and 2/2, signalling each change; outside TMJ it does
    /// nothing.
    /// </summary>
    public void UpdateTMJNumber()
    {
      if (ModuleConfiguration.AcquisitionSetup.Projection == ProjectionType.TMJ)
      {
        if ((int)this.lblTMJNumber.Tag == 1)
          this.SetTMJNumber();
        else
          this.ResetTMJNumber();
      }
    }

    public void CancelTMJ()
    {
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.TMJManuallyAborted);
    }

    #endregion

    #region Segmentation

    /// <summary>
    /// Sets the five selectors, then copies their IsSelected values, not the parameters, into
    /// configuration. It then sends the same five flags as one SegmentationMap, from leftmost to
    /// rightmost. Configuration is not saved here.
    /// </summary>
    public void UpdateAllSegments(bool s1, bool s2, bool s3, bool s4, bool s5)
    {
      this.sisSegment1.IsSelected = s1;
      this.sisSegment2.IsSelected = s2;
      this.sisSegment3.IsSelected = s3;
      this.sisSegment4.IsSelected = s4;
      this.sisSegment5.IsSelected = s5;

      ModuleConfiguration.AcquisitionSetup.Segment1 = sisSegment1.IsSelected;
      ModuleConfiguration.AcquisitionSetup.Segment2 = sisSegment2.IsSelected;
      ModuleConfiguration.AcquisitionSetup.Segment3 = sisSegment3.IsSelected;
      ModuleConfiguration.AcquisitionSetup.Segment4 = sisSegment4.IsSelected;
      ModuleConfiguration.AcquisitionSetup.Segment5 = sisSegment5.IsSelected;

      SegmentationMap segmentMap = new SegmentationMap();
      segmentMap.LeftMost_Segment = s1;
      segmentMap.Left_Segment = s2;
      segmentMap.Center_Segment = s3;
      segmentMap.Right_Segment = s4;
      segmentMap.RightMost_Segment = s5;

      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(segmentMap);
    }

    private void sisSegment1_SelectionChanged(object sender, EventArgs e)
    {
      // In passive mode the change is only reported; the selector's own state is not reverted
      // here.
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        return;
      }

      // Stores the new state, sends it as text such as "Segment1=True" and as a per-segment
      // signal, requests an exposure update, and then saves.
      ModuleConfiguration.AcquisitionSetup.Segment1 = this.sisSegment1.IsSelected;

      ControlModuleManager.CMManager.ControlModule.SendMessage("Segment1=" + this.sisSegment1.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.SegmentLeftMost, this.sisSegment1.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
      ModuleConfiguration.Save();
    }

    private void sisSegment2_SelectionChanged(object sender, EventArgs e)
    {
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        ModuleConfiguration.Save();
        return;
      }

      ModuleConfiguration.AcquisitionSetup.Segment2 = this.sisSegment2.IsSelected;

      ControlModuleManager.CMManager.ControlModule.SendMessage("Segment2=" + this.sisSegment2.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.SegmentLeft, this.sisSegment2.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
      ModuleConfiguration.Save();
    }

    private void sisSegment3_SelectionChanged(object sender, EventArgs e)
    {
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        ModuleConfiguration.Save();
        return;
      }

      ModuleConfiguration.AcquisitionSetup.Segment3 = this.sisSegment3.IsSelected;

      ControlModuleManager.CMManager.ControlModule.SendMessage("Segment3=" + this.sisSegment3.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.SegmentCenter, this.sisSegment3.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
      ModuleConfiguration.Save();
    }

    private void sisSegment4_SelectionChanged(object sender, EventArgs e)
    {
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        ModuleConfiguration.Save();
        return;
      }

      ModuleConfiguration.AcquisitionSetup.Segment4 = this.sisSegment4.IsSelected;

      ControlModuleManager.CMManager.ControlModule.SendMessage("Segment4=" + this.sisSegment4.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.SegmentRight, this.sisSegment4.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
      ModuleConfiguration.Save();
    }

    private void sisSegment5_SelectionChanged(object sender, EventArgs e)
    {
      if (this.isPassiveMode)
      {
        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PassiveUserAction);
        ModuleConfiguration.Save();
        return;
      }

      ModuleConfiguration.AcquisitionSetup.Segment5 = this.sisSegment5.IsSelected;

      ControlModuleManager.CMManager.ControlModule.SendMessage("Segment5=" + this.sisSegment5.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.SegmentRightMost, this.sisSegment5.IsSelected);
      ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ScreenExposureUpdate);
      ModuleConfiguration.Save();
    }

    /// <summary>
    /// The segment panel and the bitewing picture are shown or hidden together; which one is in
    /// front is decided by ChangeProjectionIndex.
    /// </summary>
    public void ShowSegments(bool show)
    {
      this.pnlSegments.Visible = show;
      this.pnlBitewing.Visible = show;
    }

    /// <summary>
    /// When spine compensation is on in the configuration, every segment is locked regardless of
    /// the argument. Otherwise each segment is usable only if the current projection's
    /// EnabledSegmentMap allows it.
    /// </summary>
    public void EnableSegments(bool enable)
    {
      if(ModuleConfiguration.General.SpineCompensation)
        enable = false;

      var enableMode = this.ProjectionModes[ModuleConfiguration.AcquisitionSetup.Projection];

      this.sisSegment1.EnableFunction = enable && enableMode.EnabledSegmentMap.LeftMost_Segment;
      this.sisSegment2.EnableFunction = enable && enableMode.EnabledSegmentMap.Left_Segment;
      this.sisSegment3.EnableFunction = enable && enableMode.EnabledSegmentMap.Center_Segment;
      this.sisSegment4.EnableFunction = enable && enableMode.EnabledSegmentMap.Right_Segment;
      this.sisSegment5.EnableFunction = enable && enableMode.EnabledSegmentMap.RightMost_Segment;
    }
    #endregion

    /// <summary>
    /// Takes milliseconds and shows seconds with one or two decimals: 12500 becomes "12.5 s" and
    /// 12000 becomes "12.0 s". Zero or less clears both labels. This shares its labels with
    /// SetCooldownTime, so the last call wins.
    /// </summary>
    public void SetExposureTime(int time)
    {
      if (time > 0)
      {
        this.lblTimingTitle.Text = Translator.GetString("UI_LBL_EXPTIME");
        this.lblTimingValue_en.Text = string.Format("{0:0.0#} s", time / 1000.0);
      }
      else
      {
        this.lblTimingTitle.Text = string.Empty;
        this.lblTimingValue_en.Text = string.Empty;
      }
    }


    /// <summary>
    /// Takes whole seconds: 45 shows as "45 s" under the cooldown title. Zero or less clears the
    /// same labels used for exposure time.
    /// </summary>
    public void SetCooldownTime(int time)
    {
      if (time > 0)
      {
        this.lblTimingTitle.Text = Translator.GetString("UI_LBL_COOLDOWN");
        this.lblTimingValue_en.Text = string.Format("{0:###} s", time);
      }
      else
      {
        this.lblTimingTitle.Text = string.Empty;
        this.lblTimingValue_en.Text = string.Empty;
      }
    }

    /// <summary>
    /// A positive dose such as 120 shows as "120 mGy·cm²"; zero or less clears the title and value.
    /// </summary>
    public void SetExposureDosage(int dosage)
    {
      if (dosage > 0)
      {
        this.lblDosageTitle.Text = Translator.GetString("UI_LBL_ESTDAP");
        this.lblDosageValue_en.Text = string.Format("{0:###} mGy·cm²", dosage);
      }
      else
      {
        this.lblDosageTitle.Text = string.Empty;
        this.lblDosageValue_en.Text = string.Empty;
      }
    }

    #region General Timing and Display Controls

    /// <summary>
    /// The dose labels also need ModuleConfiguration.General.DisplayDosage, so they can stay hidden
    /// while the timing labels show.
    /// </summary>
    public void ShowTime(bool show)
    {
      this.lblTimingTitle.Visible = show;
      this.lblTimingValue_en.Visible = show;

      this.lblDosageTitle.Visible = show && ModuleConfiguration.General.DisplayDosage;
      this.lblDosageValue_en.Visible = show && ModuleConfiguration.General.DisplayDosage;
    }

    /// <summary>
    /// The offline panel covers the left area of the screen when shown.
    /// </summary>
    public void ShowDisconnected(bool show)
    {
      this.pnlOffline.Visible = show;
    }

    public void ShowStatus(bool show)
    {
      this.Indicator.Visible = show;
    }

    #endregion

    #region Name

    /// <summary>
    /// When the language is "fi" or "nl", neither the label nor the stored patient name changes.
    /// </summary>
    public void UpdatePatientName(string name)
    {
      if ((ModuleConfiguration.General.Language != "fi") && (ModuleConfiguration.General.Language != "nl"))
      {
        this.lblPatientName_en.Text = name;
        ModuleConfiguration.General.PatientName = name;
      }
    }

    /// <summary>
    /// Same language rule as UpdatePatientName, applied to the clinic name.
    /// </summary>
    public void UpdateClinicName(string name)
    {
      if ((ModuleConfiguration.General.Language != "fi") && (ModuleConfiguration.General.Language != "nl"))
      {
        this.lblClinicName_en.Text = name;
        ModuleConfiguration.General.ClinicName = name;
      }
    }

    public void ShowNames(bool show)
    {
      this.lblPatientName_en.Visible = show;
      this.lblClinicName_en.Visible = show;
    }

    /// <summary>
    /// Switches to the message centre screen. This handler has no passive-mode check.
    /// </summary>
    private void panbuttonMessageCenter_Click_1(object sender, EventArgs e)
    {
      Screens.CurrentScreen = PanScreens.MessageCenter;
      Screens.SendPanelChange();
    }

    public void ShowMessageCenterStart(bool show)
    {
      this.panbuttonMessageCenter.Visible = show;
    }
    #endregion


  }
}
