/*
 * Runs an imaging client window that selects a device through the library, drives single or
 * repeated captures on a worker thread, and keeps up to 30 received 16-bit images in pImage, with
 * CurrImage as a 1-based cursor into that list. Device messages arrive through an event and are
 * marshalled onto the UI thread, where completed images are added, displayed and written to
 * ImageStoragePath. The worker thread and the message handler meet on the static
 * ImageAcquiredAutoResetEvent: each capture waits on it, and an arriving image, a disarm or
 * attenuation status, or Stop sets it. Gamma, brightness, contrast, inversion and histogram
 * stretch are always recomputed from each image's OriginalImage, while flips and rotation change
 * OriginalImage itself. Files dropped on the form are wrapped in a fake device message so they
 * take the same path as captured images.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using SolriDor;
using SolriDor.Common;
using SolriDor.Filters;
using System.Drawing.Imaging;
using BitMiracle.LibTiff.Classic;

namespace Melravia.TwainClient
{
    public class PTwain : Form
    {
        #region public enums

        // Public variables
        public string VersionNumber
        {
            get { return versionNumber; }
            set { versionNumber = value; }
        }

        /// <summary>
        /// Set to false by the single-transfer button and to true by the transfer-all button,
        /// before the image count is checked.
        /// </summary>
        public bool IsMultitransfer
        {
            get { return isMultitransfer; }
            set { isMultitransfer = value; }
        }

        /// <summary>
        /// Count of images in pImage; the add, remove and clear paths update it by hand alongside
        /// the list, and new images are refused once it reaches maximages.
        /// </summary>
        public int NumImages
        {
            get { return numimages; }
            set { numimages = value; }
        }
        /// <summary>
        /// 1-based position of the displayed image, so pImage[CurrImage - 1] is the current one; 0
        /// means no image is selected and most handlers then do nothing.
        /// </summary>
        public int CurrImage
        {
            get { return currimage; }
            set { currimage = value; }
        }

        /// <summary>
        /// Holds an ImageStatus value cast to int; it starts at 0, which is ImageWait, and the
        /// transfer buttons and form closing move it on.
        /// </summary>
        public int ImgStatus
        {
            get { return imagestatus; }
            set { imagestatus = value; }
        }

        /// <summary>
        /// Images held by the form, in arrival order; each entry keeps a treated Image and the
        /// OriginalImage that treatments are rebuilt from.
        /// </summary>
        public List<ImgContainer> pImage = new List<ImgContainer>();

        /// <summary>
        /// Parameterless delegate used with BeginInvoke to run code on the form's UI thread from
        /// device events, timer callbacks and the acquisition thread.
        /// </summary>
        public delegate void TwainMethodInvoker();

        /// <summary>
        /// Image status variable to know we need to return to the PTwain form
        /// </summary>
        private enum ImageStatus
        {
            /// <summary>
            /// Values in order are 0 to 3; ImageWait matches the initial imagestatus, SingleImage
            /// and MultipleImages are set by the transfer buttons, TransferEnd by form closing.
            /// </summary>
            ImageWait,
            SingleImage,
            MultipleImages,
            TransferEnd
        }

        /// <summary>
        /// Active image treatment types enumeration
        /// </summary>
        public enum TreatmentType : uint
        {
            None = 0,
            Gamma,
            Brightness,
            Contrast,
        }

        ComponentResourceManager resources = new ComponentResourceManager(typeof(PTwain));

        #endregion

        #region private member data
        /// <summary>
        /// Static, so every PTwain instance shares one event; acquisition threads wait on it after
        /// each capture and the message handler or Stop sets it to end the wait.
        /// </summary>
        protected static AutoResetEvent ImageAcquiredAutoResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Upper bound on pImage; an image arriving when NumImages equals 30 is refused with a
        /// message box.
        /// </summary>
        private const int maximages = 30;

        /// <summary>
        /// Last mouse position of a left-button drag; (0,0) means no drag has started, so the first
        /// move only records a point.
        /// </summary>
        private Point prevmousepoint = new Point(0, 0);

        private bool SingleAcquisition = true;

        private Properties.Settings DefaultSettings = new Properties.Settings();

        /// <summary>
        /// Parameter names sent to the device with SendSetParam, paired with the patient and
        /// practice names from the settings.
        /// </summary>
        public string PatientNameFiled = "PatientName";
        public string ClinicNameField = "ClinicName";
        /// <summary>
        /// Folder for received images: the common application data folder with the
        /// UnprocessedStorageLocation setting appended.
        /// </summary>
        public string ImageStoragePath = "";

        public SolriDor.MelraviaLibrary DeviceClient;
        public DeviceProperties DeviceConfig;

        private System.Windows.Forms.Cursor TreatmentCursor;
        /// <summary>
        /// Number of animation timer ticks the brightness and contrast labels stay visible;
        /// OnMouseMove sets it to 3 and OnAnimationTimeout counts it down.
        /// </summary>
        private int DisplayCountdown;

        private Bitmap bitmapPowerOff;
        private Bitmap bitmapPowerOffSelected;

        /// <summary>
        /// Static timer that is only disposed when the form closes.
        /// </summary>
        private static System.Threading.Timer acqusitionTimer;
        private static System.Threading.Timer animationTimer;
        /// <summary>
        /// Worker running one of the two acquisition loops; pbStop_Click joins it and then clears
        /// the field.
        /// </summary>
        private Thread acquisitionThread;

        private bool ZoomActive;
        /// <summary>
        /// Read by the acquisition loops as their continue condition and by the message handler to
        /// decide whether to release a waiting capture; Stop clears it.
        /// </summary>
        private bool AcquisitionInProgress;
        private bool NotesActive;
        private Zoom ZoomDlg;
        /// <summary>
        /// Set by either transfer button; when true, closing the form skips the discard
        /// confirmation.
        /// </summary>
        private bool TransferInProgress;
        private bool isMultitransfer;

        private int numimages = 0;
        private int currimage = 0;
        private int imagestatus = 0;

        /// <summary>
        /// Fixed en-us culture, so the gamma label always shows a dot as the decimal separator.
        /// </summary>
        private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-us");

        private string versionNumber = "";
        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox cbDeviceList;
        private System.Windows.Forms.PictureBox ImageDisplay;
        private System.Windows.Forms.Panel DevicePanel;
        private System.Windows.Forms.Panel pImagePanel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TrackBar tbGamma;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbContrast;
        private System.Windows.Forms.Label lbDeltaY;
        private System.Windows.Forms.Label lbDeltaX;
        private System.Windows.Forms.Label lbBrightness;
        private PanButton pNotepad;
        private PanButton pbGetImage;
        private PanButton pbGetAll;
        private PanButton pbDiscard;
        private PanButton pbDiscardAll;
        private PanButton pbSave;
        private PanButton pbConfigure;
        private PanButton pbExit;
        private System.Windows.Forms.Panel pStatusLED;
        private PanButton pbAcquire;
        private PanButton pbAcquireSequence;
        private PanButton pbStop;
        private PanButton pbStatusLED;
        private PanButton pbForward;
        private PanButton pbBackward;
        private PanButton pDeviceStatus;
        private PanButton pbRotate;
        private PanButton pbInvert;
        private PanButton lbFlipv;
        private PanButton pbFlip;
        private PanButton pbHistStretch;
        private PanButton pbUndo;
        private PanButton pbZoom;
        private PanButton lbImageCount;
        private PanButton lbFilterValue;
        private PanButton pRadiation;
        private PanButton pbSettings;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; besides positions it wires the image panel, image box and form to the
        /// drag-drop handlers, and leaves Acquire, Acquire Sequence and Stop disabled until a
        /// device status enables them.
        /// </summary>
        [STAThread]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PTwain));
            this.pImagePanel = new System.Windows.Forms.Panel();
            this.lbDeltaY = new System.Windows.Forms.Label();
            this.lbDeltaX = new System.Windows.Forms.Label();
            this.ImageDisplay = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tbGamma = new System.Windows.Forms.TrackBar();
            this.pDeviceStatus = new PanButton();
            this.pStatusLED = new System.Windows.Forms.Panel();
            this.DevicePanel = new System.Windows.Forms.Panel();
            this.cbDeviceList = new System.Windows.Forms.ComboBox();
            this.lbFilterValue = new PanButton();
            this.pbSettings = new PanButton();
            this.lbImageCount = new PanButton();
            this.pbZoom = new PanButton();
            this.pbUndo = new PanButton();
            this.pbHistStretch = new PanButton();
            this.pbFlip = new PanButton();
            this.lbFlipv = new PanButton();
            this.pbInvert = new PanButton();
            this.pbRotate = new PanButton();
            this.pbBackward = new PanButton();
            this.pbSave = new PanButton();
            this.pbForward = new PanButton();
            this.pRadiation = new PanButton();
            this.pbConfigure = new PanButton();
            this.pNotepad = new PanButton();
            this.pbExit = new PanButton();
            this.pbDiscardAll = new PanButton();
            this.pbDiscard = new PanButton();
            this.pbGetAll = new PanButton();
            this.pbGetImage = new PanButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbBrightness = new System.Windows.Forms.Label();
            this.lbContrast = new System.Windows.Forms.Label();
            this.pbStatusLED = new PanButton();
            this.pbStop = new PanButton();
            this.pbAcquireSequence = new PanButton();
            this.pbAcquire = new PanButton();
            this.pImagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ImageDisplay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbGamma)).BeginInit();
            this.pStatusLED.SuspendLayout();
            this.DevicePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pImagePanel
            // 
            this.pImagePanel.AllowDrop = true;
            this.pImagePanel.BackColor = System.Drawing.Color.Black;
            this.pImagePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pImagePanel.Controls.Add(this.lbBrightness);
            this.pImagePanel.Controls.Add(this.lbContrast);
            this.pImagePanel.Controls.Add(this.lbDeltaY);
            this.pImagePanel.Controls.Add(this.lbDeltaX);
            this.pImagePanel.Controls.Add(this.ImageDisplay);
            this.pImagePanel.ForeColor = System.Drawing.Color.Transparent;
            this.pImagePanel.Location = new System.Drawing.Point(287, 12);
            this.pImagePanel.Name = "pImagePanel";
            this.pImagePanel.Size = new System.Drawing.Size(503, 312);
            this.pImagePanel.TabIndex = 21;
            this.pImagePanel.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this.pImagePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.pImagePanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDropFile);
            this.pImagePanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            // 
            // lbDeltaY
            // 
            this.lbDeltaY.BackColor = System.Drawing.Color.White;
            this.lbDeltaY.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbDeltaY.ForeColor = System.Drawing.Color.Black;
            this.lbDeltaY.Location = new System.Drawing.Point(54, 0);
            this.lbDeltaY.Name = "lbDeltaY";
            this.lbDeltaY.Size = new System.Drawing.Size(48, 20);
            this.lbDeltaY.TabIndex = 108;
            this.lbDeltaY.Text = "0";
            this.lbDeltaY.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbDeltaY.Visible = false;
            // 
            // lbDeltaX
            // 
            this.lbDeltaX.BackColor = System.Drawing.Color.White;
            this.lbDeltaX.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbDeltaX.ForeColor = System.Drawing.Color.Black;
            this.lbDeltaX.Location = new System.Drawing.Point(0, 0);
            this.lbDeltaX.Name = "lbDeltaX";
            this.lbDeltaX.Size = new System.Drawing.Size(48, 20);
            this.lbDeltaX.TabIndex = 107;
            this.lbDeltaX.Text = "0";
            this.lbDeltaX.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbDeltaX.Visible = false;
            // 
            // ImageDisplay
            // 
            this.ImageDisplay.BackColor = System.Drawing.Color.Transparent;
            this.ImageDisplay.ErrorImage = null;
            this.ImageDisplay.InitialImage = null;
            this.ImageDisplay.Location = new System.Drawing.Point(15, 10);
            this.ImageDisplay.Name = "ImageDisplay";
            this.ImageDisplay.Size = new System.Drawing.Size(469, 278);
            this.ImageDisplay.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.ImageDisplay.TabIndex = 5;
            this.ImageDisplay.TabStop = false;
            this.ImageDisplay.DoubleClick += new System.EventHandler(this.ImageDisplay_DoubleClick);
            this.ImageDisplay.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this.ImageDisplay.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.ImageDisplay.Click += new System.EventHandler(this.ImageDisplay_Click);
            this.ImageDisplay.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDropFile);
            // 
            // toolTip1
            // 
            this.toolTip1.Popup += new System.Windows.Forms.PopupEventHandler(this.toolTip1_Popup);
            // 
            // tbGamma
            // 
            this.tbGamma.Location = new System.Drawing.Point(797, 54);
            this.tbGamma.Name = "tbGamma";
            this.tbGamma.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.tbGamma.Size = new System.Drawing.Size(45, 248);
            this.tbGamma.TabIndex = 103;
            this.tbGamma.TickFrequency = 0;
            this.tbGamma.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.toolTip1.SetToolTip(this.tbGamma, "Gamma adjustment");
            this.tbGamma.Scroll += new System.EventHandler(this.OnGammaScroll);
            // 
            // pDeviceStatus
            // 
            this.pDeviceStatus.AnimationSpeed = 500;
            this.pDeviceStatus.BorderColor = System.Drawing.Color.Red;
            this.pDeviceStatus.BorderWidth = 1;
            this.pDeviceStatus.DarkenAmount = 0.33;
            this.pDeviceStatus.Enabled = false;
            this.pDeviceStatus.EnableSound = true;
            this.pDeviceStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pDeviceStatus.Image = null;
            this.pDeviceStatus.ImageHover = null;
            this.pDeviceStatus.ImageNotSelected = null;
            this.pDeviceStatus.ImagePressed = null;
            this.pDeviceStatus.Location = new System.Drawing.Point(0, 36);
            this.pDeviceStatus.Name = "pDeviceStatus";
            this.pDeviceStatus.OffsetEnd = 0;
            this.pDeviceStatus.OffsetStart = 0;
            this.pDeviceStatus.ShowKnob = false;
            this.pDeviceStatus.Size = new System.Drawing.Size(100, 105);
            this.pDeviceStatus.TabIndex = 119;
            this.pDeviceStatus.TextAlign = System.Drawing.StringAlignment.Center;
            this.pDeviceStatus.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pDeviceStatus.TextSecondary = "";
            this.pDeviceStatus.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pDeviceStatus.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pDeviceStatus.TextShadow = false;
            this.pDeviceStatus.ToggleActivated = false;
            this.pDeviceStatus.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pDeviceStatus, "Device Status");
            // 
            // pStatusLED
            // 
            this.pStatusLED.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.pStatusLED.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pStatusLED.Controls.Add(this.pRadiation);
            this.pStatusLED.Controls.Add(this.pDeviceStatus);
            this.pStatusLED.Controls.Add(this.pbConfigure);
            this.pStatusLED.Controls.Add(this.pNotepad);
            this.pStatusLED.Location = new System.Drawing.Point(12, 130);
            this.pStatusLED.Name = "pStatusLED";
            this.pStatusLED.Size = new System.Drawing.Size(219, 194);
            this.pStatusLED.TabIndex = 120;
            // 
            // DevicePanel
            // 
            this.DevicePanel.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.DevicePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.DevicePanel.Controls.Add(this.pbStatusLED);
            this.DevicePanel.Controls.Add(this.pbStop);
            this.DevicePanel.Controls.Add(this.pbAcquireSequence);
            this.DevicePanel.Controls.Add(this.pbAcquire);
            this.DevicePanel.Controls.Add(this.cbDeviceList);
            this.DevicePanel.ForeColor = System.Drawing.Color.Black;
            this.DevicePanel.Location = new System.Drawing.Point(12, 12);
            this.DevicePanel.Name = "DevicePanel";
            this.DevicePanel.Size = new System.Drawing.Size(219, 112);
            this.DevicePanel.TabIndex = 16;
            // 
            // cbDeviceList
            // 
            this.cbDeviceList.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cbDeviceList.ForeColor = System.Drawing.Color.Black;
            this.cbDeviceList.FormattingEnabled = true;
            this.cbDeviceList.Location = new System.Drawing.Point(12, 11);
            this.cbDeviceList.Name = "cbDeviceList";
            this.cbDeviceList.Size = new System.Drawing.Size(164, 21);
            this.cbDeviceList.TabIndex = 0;
            this.cbDeviceList.SelectedIndexChanged += new System.EventHandler(this.cbDeviceList_SelectedIndexChanged);
            // 
            // lbFilterValue
            // 
            this.lbFilterValue.AnimationSpeed = 500;
            this.lbFilterValue.BorderColor = System.Drawing.Color.Red;
            this.lbFilterValue.BorderWidth = 1;
            this.lbFilterValue.DarkenAmount = 0.33;
            this.lbFilterValue.EnableSound = true;
            this.lbFilterValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lbFilterValue.ForeColor = System.Drawing.Color.White;
            this.lbFilterValue.Image = null;
            this.lbFilterValue.ImageHover = null;
            this.lbFilterValue.ImageNotSelected = null;
            this.lbFilterValue.ImagePressed = null;
            this.lbFilterValue.Location = new System.Drawing.Point(799, 21);
            this.lbFilterValue.Name = "lbFilterValue";
            this.lbFilterValue.OffsetEnd = 0;
            this.lbFilterValue.OffsetStart = 0;
            this.lbFilterValue.ShowKnob = false;
            this.lbFilterValue.Size = new System.Drawing.Size(36, 23);
            this.lbFilterValue.TabIndex = 131;
            this.lbFilterValue.Text = "0";
            this.lbFilterValue.TextAlign = System.Drawing.StringAlignment.Center;
            this.lbFilterValue.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.lbFilterValue.TextSecondary = "";
            this.lbFilterValue.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.lbFilterValue.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lbFilterValue.TextShadow = false;
            this.lbFilterValue.ToggleActivated = false;
            this.lbFilterValue.ToggleButton = false;
            // 
            // pbSettings
            // 
            this.pbSettings.AnimationSpeed = 500;
            this.pbSettings.BorderColor = System.Drawing.Color.Red;
            this.pbSettings.BorderWidth = 1;
            this.pbSettings.DarkenAmount = 0.33;
            this.pbSettings.EnableSound = false;
            this.pbSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbSettings.Image = Melravia.TwainClient.Properties.Resources.Config1;
            this.pbSettings.ImageHover = Melravia.TwainClient.Properties.Resources.Config1_Hoover;
            this.pbSettings.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Config1_Inactive;
            this.pbSettings.ImagePressed = Melravia.TwainClient.Properties.Resources.Config1_Selected;
            this.pbSettings.Location = new System.Drawing.Point(74, 328);
            this.pbSettings.Name = "pbSettings";
            this.pbSettings.OffsetEnd = 0;
            this.pbSettings.OffsetStart = 0;
            this.pbSettings.ShowKnob = false;
            this.pbSettings.Size = new System.Drawing.Size(40, 38);
            this.pbSettings.TabIndex = 132;
            this.pbSettings.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbSettings.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbSettings.TextSecondary = "";
            this.pbSettings.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbSettings.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbSettings.TextShadow = false;
            this.pbSettings.ToggleActivated = false;
            this.pbSettings.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbSettings, "Twain Configuration");
            this.pbSettings.Click += new System.EventHandler(this.pbSettings_Click);
            // 
            // lbImageCount
            // 
            this.lbImageCount.AnimationSpeed = 500;
            this.lbImageCount.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.lbImageCount.BorderColor = System.Drawing.Color.Red;
            this.lbImageCount.BorderWidth = 1;
            this.lbImageCount.DarkenAmount = 0.33;
            this.lbImageCount.Enabled = false;
            this.lbImageCount.EnableSound = false;
            this.lbImageCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lbImageCount.ForeColor = System.Drawing.Color.White;
            this.lbImageCount.Image = Melravia.TwainClient.Properties.Resources.Label;
            this.lbImageCount.ImageHover = Melravia.TwainClient.Properties.Resources.Label;
            this.lbImageCount.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Label;
            this.lbImageCount.ImagePressed = Melravia.TwainClient.Properties.Resources.Label;
            this.lbImageCount.Location = new System.Drawing.Point(680, 323);
            this.lbImageCount.Name = "lbImageCount";
            this.lbImageCount.OffsetEnd = 0;
            this.lbImageCount.OffsetStart = 0;
            this.lbImageCount.ShowKnob = false;
            this.lbImageCount.Size = new System.Drawing.Size(48, 28);
            this.lbImageCount.TabIndex = 130;
            this.lbImageCount.Text = "0/0";
            this.lbImageCount.TextAlign = System.Drawing.StringAlignment.Center;
            this.lbImageCount.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.lbImageCount.TextSecondary = "";
            this.lbImageCount.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.lbImageCount.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lbImageCount.TextShadow = false;
            this.lbImageCount.ToggleActivated = false;
            this.lbImageCount.ToggleButton = false;
            this.toolTip1.SetToolTip(this.lbImageCount, "Zoom");
            // 
            // pbZoom
            // 
            this.pbZoom.AnimationSpeed = 500;
            this.pbZoom.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbZoom.BorderColor = System.Drawing.Color.Red;
            this.pbZoom.BorderWidth = 1;
            this.pbZoom.DarkenAmount = 0.33;
            this.pbZoom.EnableSound = false;
            this.pbZoom.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbZoom.Image = Melravia.TwainClient.Properties.Resources.Zoom;
            this.pbZoom.ImageHover = Melravia.TwainClient.Properties.Resources.Zoom_Hoover;
            this.pbZoom.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Zoom_Inactive;
            this.pbZoom.ImagePressed = Melravia.TwainClient.Properties.Resources.Zoom_Selected;
            this.pbZoom.Location = new System.Drawing.Point(572, 323);
            this.pbZoom.Name = "pbZoom";
            this.pbZoom.OffsetEnd = 0;
            this.pbZoom.OffsetStart = 0;
            this.pbZoom.ShowKnob = false;
            this.pbZoom.Size = new System.Drawing.Size(48, 28);
            this.pbZoom.TabIndex = 129;
            this.pbZoom.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbZoom.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbZoom.TextSecondary = "";
            this.pbZoom.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbZoom.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbZoom.TextShadow = false;
            this.pbZoom.ToggleActivated = false;
            this.pbZoom.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbZoom, "Zoom");
            this.pbZoom.Click += new System.EventHandler(this.pbZoom_Click);
            // 
            // pbUndo
            // 
            this.pbUndo.AnimationSpeed = 500;
            this.pbUndo.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbUndo.BorderColor = System.Drawing.Color.Red;
            this.pbUndo.BorderWidth = 1;
            this.pbUndo.DarkenAmount = 0.33;
            this.pbUndo.EnableSound = false;
            this.pbUndo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbUndo.Image = Melravia.TwainClient.Properties.Resources.Undo;
            this.pbUndo.ImageHover = Melravia.TwainClient.Properties.Resources.Undo_Hoover;
            this.pbUndo.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Undo_Inactive;
            this.pbUndo.ImagePressed = Melravia.TwainClient.Properties.Resources.Undo_Selected;
            this.pbUndo.Location = new System.Drawing.Point(525, 323);
            this.pbUndo.Name = "pbUndo";
            this.pbUndo.OffsetEnd = 0;
            this.pbUndo.OffsetStart = 0;
            this.pbUndo.ShowKnob = false;
            this.pbUndo.Size = new System.Drawing.Size(48, 28);
            this.pbUndo.TabIndex = 128;
            this.pbUndo.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbUndo.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbUndo.TextSecondary = "";
            this.pbUndo.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbUndo.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbUndo.TextShadow = false;
            this.pbUndo.ToggleActivated = false;
            this.pbUndo.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbUndo, "Undo Treatments");
            this.pbUndo.Click += new System.EventHandler(this.pbUndo_Click);
            // 
            // pbHistStretch
            // 
            this.pbHistStretch.AnimationSpeed = 500;
            this.pbHistStretch.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbHistStretch.BorderColor = System.Drawing.Color.Red;
            this.pbHistStretch.BorderWidth = 1;
            this.pbHistStretch.DarkenAmount = 0.33;
            this.pbHistStretch.EnableSound = false;
            this.pbHistStretch.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbHistStretch.Image = Melravia.TwainClient.Properties.Resources.HistStretch;
            this.pbHistStretch.ImageHover = Melravia.TwainClient.Properties.Resources.HistStretch_Hoover;
            this.pbHistStretch.ImageNotSelected = Melravia.TwainClient.Properties.Resources.HistStretch_Inactive;
            this.pbHistStretch.ImagePressed = Melravia.TwainClient.Properties.Resources.HistStretch_Selected;
            this.pbHistStretch.Location = new System.Drawing.Point(477, 323);
            this.pbHistStretch.Name = "pbHistStretch";
            this.pbHistStretch.OffsetEnd = 0;
            this.pbHistStretch.OffsetStart = 0;
            this.pbHistStretch.ShowKnob = false;
            this.pbHistStretch.Size = new System.Drawing.Size(48, 28);
            this.pbHistStretch.TabIndex = 127;
            this.pbHistStretch.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbHistStretch.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbHistStretch.TextSecondary = "";
            this.pbHistStretch.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbHistStretch.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbHistStretch.TextShadow = false;
            this.pbHistStretch.ToggleActivated = false;
            this.pbHistStretch.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbHistStretch, "Histogram Stretch");
            this.pbHistStretch.Click += new System.EventHandler(this.pbHistStretch_Click);
            // 
            // pbFlip
            // 
            this.pbFlip.AnimationSpeed = 500;
            this.pbFlip.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbFlip.BorderColor = System.Drawing.Color.Red;
            this.pbFlip.BorderWidth = 1;
            this.pbFlip.DarkenAmount = 0.33;
            this.pbFlip.EnableSound = false;
            this.pbFlip.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbFlip.Image = Melravia.TwainClient.Properties.Resources.FlipH;
            this.pbFlip.ImageHover = Melravia.TwainClient.Properties.Resources.FlipH_Hoover;
            this.pbFlip.ImageNotSelected = Melravia.TwainClient.Properties.Resources.FlipH_Inactive;
            this.pbFlip.ImagePressed = Melravia.TwainClient.Properties.Resources.FlipH_Selected;
            this.pbFlip.Location = new System.Drawing.Point(430, 323);
            this.pbFlip.Name = "pbFlip";
            this.pbFlip.OffsetEnd = 0;
            this.pbFlip.OffsetStart = 0;
            this.pbFlip.ShowKnob = false;
            this.pbFlip.Size = new System.Drawing.Size(48, 28);
            this.pbFlip.TabIndex = 126;
            this.pbFlip.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbFlip.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbFlip.TextSecondary = "";
            this.pbFlip.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbFlip.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbFlip.TextShadow = false;
            this.pbFlip.ToggleActivated = false;
            this.pbFlip.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbFlip, "Flip Vertically");
            this.pbFlip.Click += new System.EventHandler(this.pbFlip_Click);
            // 
            // lbFlipv
            // 
            this.lbFlipv.AnimationSpeed = 500;
            this.lbFlipv.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.lbFlipv.BorderColor = System.Drawing.Color.Red;
            this.lbFlipv.BorderWidth = 1;
            this.lbFlipv.DarkenAmount = 0.33;
            this.lbFlipv.EnableSound = false;
            this.lbFlipv.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lbFlipv.Image = Melravia.TwainClient.Properties.Resources.FlipV;
            this.lbFlipv.ImageHover = Melravia.TwainClient.Properties.Resources.FlipV_Hoover;
            this.lbFlipv.ImageNotSelected = Melravia.TwainClient.Properties.Resources.FlipV_Inactive;
            this.lbFlipv.ImagePressed = Melravia.TwainClient.Properties.Resources.FlipV_Selected;
            this.lbFlipv.Location = new System.Drawing.Point(383, 323);
            this.lbFlipv.Name = "lbFlipv";
            this.lbFlipv.OffsetEnd = 0;
            this.lbFlipv.OffsetStart = 0;
            this.lbFlipv.ShowKnob = false;
            this.lbFlipv.Size = new System.Drawing.Size(48, 28);
            this.lbFlipv.TabIndex = 125;
            this.lbFlipv.TextAlign = System.Drawing.StringAlignment.Center;
            this.lbFlipv.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.lbFlipv.TextSecondary = "";
            this.lbFlipv.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.lbFlipv.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lbFlipv.TextShadow = false;
            this.lbFlipv.ToggleActivated = false;
            this.lbFlipv.ToggleButton = false;
            this.toolTip1.SetToolTip(this.lbFlipv, "Flip Horizontally");
            this.lbFlipv.Click += new System.EventHandler(this.lbFlipv_Click);
            // 
            // pbInvert
            // 
            this.pbInvert.AnimationSpeed = 500;
            this.pbInvert.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbInvert.BorderColor = System.Drawing.Color.Red;
            this.pbInvert.BorderWidth = 1;
            this.pbInvert.DarkenAmount = 0.33;
            this.pbInvert.EnableSound = false;
            this.pbInvert.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbInvert.Image = Melravia.TwainClient.Properties.Resources.Invert;
            this.pbInvert.ImageHover = Melravia.TwainClient.Properties.Resources.Invert_Hoover;
            this.pbInvert.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Invert_Inactive;
            this.pbInvert.ImagePressed = Melravia.TwainClient.Properties.Resources.Invert_Selected;
            this.pbInvert.Location = new System.Drawing.Point(336, 323);
            this.pbInvert.Name = "pbInvert";
            this.pbInvert.OffsetEnd = 0;
            this.pbInvert.OffsetStart = 0;
            this.pbInvert.ShowKnob = false;
            this.pbInvert.Size = new System.Drawing.Size(48, 28);
            this.pbInvert.TabIndex = 124;
            this.pbInvert.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbInvert.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbInvert.TextSecondary = "";
            this.pbInvert.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbInvert.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbInvert.TextShadow = false;
            this.pbInvert.ToggleActivated = false;
            this.pbInvert.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbInvert, "Invert");
            this.pbInvert.Click += new System.EventHandler(this.pbInvert_Click);
            // 
            // pbRotate
            // 
            this.pbRotate.AnimationSpeed = 500;
            this.pbRotate.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbRotate.BorderColor = System.Drawing.Color.Red;
            this.pbRotate.BorderWidth = 1;
            this.pbRotate.DarkenAmount = 0.33;
            this.pbRotate.EnableSound = false;
            this.pbRotate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbRotate.Image = Melravia.TwainClient.Properties.Resources.Rotate1;
            this.pbRotate.ImageHover = Melravia.TwainClient.Properties.Resources.Rotate_Hoover;
            this.pbRotate.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Rotate_Inactive;
            this.pbRotate.ImagePressed = Melravia.TwainClient.Properties.Resources.Rotate_Selected;
            this.pbRotate.Location = new System.Drawing.Point(289, 323);
            this.pbRotate.Name = "pbRotate";
            this.pbRotate.OffsetEnd = 0;
            this.pbRotate.OffsetStart = 0;
            this.pbRotate.ShowKnob = false;
            this.pbRotate.Size = new System.Drawing.Size(48, 28);
            this.pbRotate.TabIndex = 123;
            this.pbRotate.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbRotate.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbRotate.TextSecondary = "";
            this.pbRotate.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbRotate.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbRotate.TextShadow = false;
            this.pbRotate.ToggleActivated = false;
            this.pbRotate.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbRotate, "Rotate");
            this.pbRotate.Click += new System.EventHandler(this.pbRotate_Click_1);
            // 
            // pbBackward
            // 
            this.pbBackward.AnimationSpeed = 500;
            this.pbBackward.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbBackward.BorderColor = System.Drawing.Color.Red;
            this.pbBackward.BorderWidth = 1;
            this.pbBackward.DarkenAmount = 0.33;
            this.pbBackward.EnableSound = true;
            this.pbBackward.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbBackward.Image = Melravia.TwainClient.Properties.Resources.LeftArrow;
            this.pbBackward.ImageHover = Melravia.TwainClient.Properties.Resources.LeftArrow_Hoover;
            this.pbBackward.ImageNotSelected = Melravia.TwainClient.Properties.Resources.LeftArrow_Inactive;
            this.pbBackward.ImagePressed = Melravia.TwainClient.Properties.Resources.LeftArrow_Selected;
            this.pbBackward.Location = new System.Drawing.Point(619, 323);
            this.pbBackward.Name = "pbBackward";
            this.pbBackward.OffsetEnd = 0;
            this.pbBackward.OffsetStart = 0;
            this.pbBackward.ShowKnob = false;
            this.pbBackward.Size = new System.Drawing.Size(62, 28);
            this.pbBackward.TabIndex = 122;
            this.pbBackward.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbBackward.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbBackward.TextSecondary = "";
            this.pbBackward.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbBackward.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbBackward.TextShadow = false;
            this.pbBackward.ToggleActivated = false;
            this.pbBackward.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbBackward, "Previous Image");
            this.pbBackward.Click += new System.EventHandler(this.pbBackward_Click);
            // 
            // pbSave
            // 
            this.pbSave.AnimationSpeed = 500;
            this.pbSave.BorderColor = System.Drawing.Color.Red;
            this.pbSave.BorderWidth = 1;
            this.pbSave.DarkenAmount = 0.33;
            this.pbSave.EnableSound = false;
            this.pbSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbSave.Image = Melravia.TwainClient.Properties.Resources.SaveImage;
            this.pbSave.ImageHover = Melravia.TwainClient.Properties.Resources.SaveImage_Hoover;
            this.pbSave.ImageNotSelected = Melravia.TwainClient.Properties.Resources.SaveImage_Inactive;
            this.pbSave.ImagePressed = Melravia.TwainClient.Properties.Resources.SaveImage_Selected;
            this.pbSave.Location = new System.Drawing.Point(243, 264);
            this.pbSave.Name = "pbSave";
            this.pbSave.OffsetEnd = 0;
            this.pbSave.OffsetStart = 0;
            this.pbSave.ShowKnob = false;
            this.pbSave.Size = new System.Drawing.Size(36, 36);
            this.pbSave.TabIndex = 118;
            this.pbSave.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbSave.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbSave.TextSecondary = "";
            this.pbSave.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbSave.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbSave.TextShadow = false;
            this.pbSave.ToggleActivated = false;
            this.pbSave.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbSave, "Save To File");
            this.pbSave.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnSaveClick);
            // 
            // pbForward
            // 
            this.pbForward.AnimationSpeed = 500;
            this.pbForward.BackgroundImage = Melravia.TwainClient.Properties.Resources.sandstone;
            this.pbForward.BorderColor = System.Drawing.Color.Red;
            this.pbForward.BorderWidth = 1;
            this.pbForward.DarkenAmount = 0.33;
            this.pbForward.EnableSound = true;
            this.pbForward.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbForward.Image = Melravia.TwainClient.Properties.Resources.RightArrow;
            this.pbForward.ImageHover = Melravia.TwainClient.Properties.Resources.RightArrow_Hoover;
            this.pbForward.ImageNotSelected = Melravia.TwainClient.Properties.Resources.RightArrow_Inactive;
            this.pbForward.ImagePressed = Melravia.TwainClient.Properties.Resources.RightArrow_Selected;
            this.pbForward.Location = new System.Drawing.Point(726, 323);
            this.pbForward.Name = "pbForward";
            this.pbForward.OffsetEnd = 0;
            this.pbForward.OffsetStart = 0;
            this.pbForward.ShowKnob = false;
            this.pbForward.Size = new System.Drawing.Size(62, 28);
            this.pbForward.TabIndex = 121;
            this.pbForward.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbForward.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbForward.TextSecondary = "";
            this.pbForward.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbForward.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbForward.TextShadow = false;
            this.pbForward.ToggleActivated = false;
            this.pbForward.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbForward, "Next Image");
            this.pbForward.Click += new System.EventHandler(this.pbForward_Click);
            // 
            // pRadiation
            // 
            this.pRadiation.AnimationSpeed = 500;
            this.pRadiation.BorderColor = System.Drawing.Color.Red;
            this.pRadiation.BorderWidth = 1;
            this.pRadiation.DarkenAmount = 0.33;
            this.pRadiation.EnableSound = false;
            this.pRadiation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pRadiation.Image = Melravia.TwainClient.Properties.Resources.X_RaySymbol;
            this.pRadiation.ImageHover = null;
            this.pRadiation.ImageNotSelected = null;
            this.pRadiation.ImagePressed = null;
            this.pRadiation.Location = new System.Drawing.Point(97, 13);
            this.pRadiation.Name = "pRadiation";
            this.pRadiation.OffsetEnd = 0;
            this.pRadiation.OffsetStart = 0;
            this.pRadiation.ShowKnob = false;
            this.pRadiation.Size = new System.Drawing.Size(26, 35);
            this.pRadiation.TabIndex = 120;
            this.pRadiation.TextAlign = System.Drawing.StringAlignment.Center;
            this.pRadiation.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pRadiation.TextSecondary = "";
            this.pRadiation.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pRadiation.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pRadiation.TextShadow = false;
            this.pRadiation.ToggleActivated = false;
            this.pRadiation.ToggleButton = false;
            // 
            // pbConfigure
            // 
            this.pbConfigure.AnimationSpeed = 500;
            this.pbConfigure.BorderColor = System.Drawing.Color.Red;
            this.pbConfigure.BorderWidth = 1;
            this.pbConfigure.DarkenAmount = 0.33;
            this.pbConfigure.EnableSound = false;
            this.pbConfigure.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbConfigure.Image = Melravia.TwainClient.Properties.Resources.Device_Manager;
            this.pbConfigure.ImageHover = Melravia.TwainClient.Properties.Resources.Device_Manager_Hoover;
            this.pbConfigure.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Device_Manager_Inactive;
            this.pbConfigure.ImagePressed = Melravia.TwainClient.Properties.Resources.Device_Manager_Selected;
            this.pbConfigure.Location = new System.Drawing.Point(140, 29);
            this.pbConfigure.Name = "pbConfigure";
            this.pbConfigure.OffsetEnd = 0;
            this.pbConfigure.OffsetStart = 0;
            this.pbConfigure.ShowKnob = false;
            this.pbConfigure.Size = new System.Drawing.Size(54, 51);
            this.pbConfigure.TabIndex = 114;
            this.pbConfigure.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbConfigure.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbConfigure.TextSecondary = "";
            this.pbConfigure.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbConfigure.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbConfigure.TextShadow = false;
            this.pbConfigure.ToggleActivated = false;
            this.pbConfigure.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbConfigure, "Device Configuration");
            this.pbConfigure.Click += new System.EventHandler(this.pbConfigure_Click);
            // 
            // pNotepad
            // 
            this.pNotepad.AnimationSpeed = 500;
            this.pNotepad.BorderColor = System.Drawing.Color.Red;
            this.pNotepad.BorderWidth = 1;
            this.pNotepad.DarkenAmount = 0.33;
            this.pNotepad.EnableSound = false;
            this.pNotepad.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pNotepad.Image = Melravia.TwainClient.Properties.Resources.Notepad1;
            this.pNotepad.ImageHover = Melravia.TwainClient.Properties.Resources.Notepad1_hoover;
            this.pNotepad.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Notepad1_inactive;
            this.pNotepad.ImagePressed = Melravia.TwainClient.Properties.Resources.Notepad1_selected;
            this.pNotepad.Location = new System.Drawing.Point(161, 132);
            this.pNotepad.Name = "pNotepad";
            this.pNotepad.OffsetEnd = 0;
            this.pNotepad.OffsetStart = 0;
            this.pNotepad.ShowKnob = false;
            this.pNotepad.Size = new System.Drawing.Size(42, 48);
            this.pNotepad.TabIndex = 113;
            this.pNotepad.TextAlign = System.Drawing.StringAlignment.Center;
            this.pNotepad.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pNotepad.TextSecondary = "";
            this.pNotepad.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pNotepad.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pNotepad.TextShadow = false;
            this.pNotepad.ToggleActivated = false;
            this.pNotepad.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pNotepad, "Notepad");
            this.pNotepad.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnNotepadClick);
            // 
            // pbExit
            // 
            this.pbExit.AnimationSpeed = 500;
            this.pbExit.BorderColor = System.Drawing.Color.Red;
            this.pbExit.BorderWidth = 1;
            this.pbExit.DarkenAmount = 0.33;
            this.pbExit.EnableSound = false;
            this.pbExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbExit.Image = Melravia.TwainClient.Properties.Resources.Exit;
            this.pbExit.ImageHover = Melravia.TwainClient.Properties.Resources.Exit_Hoover;
            this.pbExit.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Exit_Inactive;
            this.pbExit.ImagePressed = Melravia.TwainClient.Properties.Resources.Exit_Selected;
            this.pbExit.Location = new System.Drawing.Point(12, 333);
            this.pbExit.Name = "pbExit";
            this.pbExit.OffsetEnd = 0;
            this.pbExit.OffsetStart = 0;
            this.pbExit.ShowKnob = false;
            this.pbExit.Size = new System.Drawing.Size(34, 32);
            this.pbExit.TabIndex = 118;
            this.pbExit.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbExit.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbExit.TextSecondary = "";
            this.pbExit.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbExit.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbExit.TextShadow = false;
            this.pbExit.ToggleActivated = false;
            this.pbExit.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbExit, "Exit Twain");
            this.pbExit.Click += new System.EventHandler(this.Exit_Click);
            // 
            // pbDiscardAll
            // 
            this.pbDiscardAll.AnimationSpeed = 500;
            this.pbDiscardAll.BorderColor = System.Drawing.Color.Red;
            this.pbDiscardAll.BorderWidth = 1;
            this.pbDiscardAll.DarkenAmount = 0.33;
            this.pbDiscardAll.EnableSound = false;
            this.pbDiscardAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbDiscardAll.Image = Melravia.TwainClient.Properties.Resources.DiscardAll1;
            this.pbDiscardAll.ImageHover = Melravia.TwainClient.Properties.Resources.DiscardAll1_Hoover;
            this.pbDiscardAll.ImageNotSelected = Melravia.TwainClient.Properties.Resources.DiscardAll1_Inactive;
            this.pbDiscardAll.ImagePressed = Melravia.TwainClient.Properties.Resources.DiscardAll1_Selected;
            this.pbDiscardAll.Location = new System.Drawing.Point(241, 186);
            this.pbDiscardAll.Name = "pbDiscardAll";
            this.pbDiscardAll.OffsetEnd = 0;
            this.pbDiscardAll.OffsetStart = 0;
            this.pbDiscardAll.ShowKnob = false;
            this.pbDiscardAll.Size = new System.Drawing.Size(38, 38);
            this.pbDiscardAll.TabIndex = 117;
            this.pbDiscardAll.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbDiscardAll.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbDiscardAll.TextSecondary = "";
            this.pbDiscardAll.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbDiscardAll.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbDiscardAll.TextShadow = false;
            this.pbDiscardAll.ToggleActivated = false;
            this.pbDiscardAll.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbDiscardAll, "Discard All");
            this.pbDiscardAll.Click += new System.EventHandler(this.pbDiscardAll_Click);
            // 
            // pbDiscard
            // 
            this.pbDiscard.AnimationSpeed = 500;
            this.pbDiscard.BorderColor = System.Drawing.Color.Red;
            this.pbDiscard.BorderWidth = 1;
            this.pbDiscard.DarkenAmount = 0.33;
            this.pbDiscard.EnableSound = false;
            this.pbDiscard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbDiscard.Image = Melravia.TwainClient.Properties.Resources.Discard1;
            this.pbDiscard.ImageHover = Melravia.TwainClient.Properties.Resources.Discard1_Hoover;
            this.pbDiscard.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Discard1_Inactive;
            this.pbDiscard.ImagePressed = Melravia.TwainClient.Properties.Resources.Discard1_Selected;
            this.pbDiscard.Location = new System.Drawing.Point(241, 142);
            this.pbDiscard.Name = "pbDiscard";
            this.pbDiscard.OffsetEnd = 0;
            this.pbDiscard.OffsetStart = 0;
            this.pbDiscard.ShowKnob = false;
            this.pbDiscard.Size = new System.Drawing.Size(38, 38);
            this.pbDiscard.TabIndex = 116;
            this.pbDiscard.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbDiscard.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbDiscard.TextSecondary = "";
            this.pbDiscard.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbDiscard.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbDiscard.TextShadow = false;
            this.pbDiscard.ToggleActivated = false;
            this.pbDiscard.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbDiscard, "Discard Current Image");
            this.pbDiscard.Click += new System.EventHandler(this.pbDiscard_Click);
            // 
            // pbGetAll
            // 
            this.pbGetAll.AnimationSpeed = 500;
            this.pbGetAll.BorderColor = System.Drawing.Color.Red;
            this.pbGetAll.BorderWidth = 1;
            this.pbGetAll.DarkenAmount = 0.33;
            this.pbGetAll.EnableSound = false;
            this.pbGetAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbGetAll.Image = Melravia.TwainClient.Properties.Resources.TransferAll1;
            this.pbGetAll.ImageHover = Melravia.TwainClient.Properties.Resources.TransferAll1_Hoover;
            this.pbGetAll.ImageNotSelected = Melravia.TwainClient.Properties.Resources.TransferAll1_Inactive;
            this.pbGetAll.ImagePressed = Melravia.TwainClient.Properties.Resources.TransferAll1_Selected;
            this.pbGetAll.Location = new System.Drawing.Point(243, 65);
            this.pbGetAll.Name = "pbGetAll";
            this.pbGetAll.OffsetEnd = 0;
            this.pbGetAll.OffsetStart = 0;
            this.pbGetAll.ShowKnob = false;
            this.pbGetAll.Size = new System.Drawing.Size(38, 38);
            this.pbGetAll.TabIndex = 115;
            this.pbGetAll.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbGetAll.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbGetAll.TextSecondary = "";
            this.pbGetAll.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbGetAll.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbGetAll.TextShadow = false;
            this.pbGetAll.ToggleActivated = false;
            this.pbGetAll.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbGetAll, "Transfer All Images");
            this.pbGetAll.Click += new System.EventHandler(this.GetAll_Click);
            // 
            // pbGetImage
            // 
            this.pbGetImage.AnimationSpeed = 500;
            this.pbGetImage.BorderColor = System.Drawing.Color.Red;
            this.pbGetImage.BorderWidth = 1;
            this.pbGetImage.DarkenAmount = 0.33;
            this.pbGetImage.EnableSound = false;
            this.pbGetImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbGetImage.Image = Melravia.TwainClient.Properties.Resources.Transfer11;
            this.pbGetImage.ImageHover = Melravia.TwainClient.Properties.Resources.Transfer1_Hoover;
            this.pbGetImage.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Transfer1_Inactive;
            this.pbGetImage.ImagePressed = Melravia.TwainClient.Properties.Resources.Transfer1_Selected;
            this.pbGetImage.Location = new System.Drawing.Point(243, 21);
            this.pbGetImage.Name = "pbGetImage";
            this.pbGetImage.OffsetEnd = 0;
            this.pbGetImage.OffsetStart = 0;
            this.pbGetImage.ShowKnob = false;
            this.pbGetImage.Size = new System.Drawing.Size(38, 38);
            this.pbGetImage.TabIndex = 114;
            this.pbGetImage.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbGetImage.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbGetImage.TextSecondary = "";
            this.pbGetImage.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbGetImage.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbGetImage.TextShadow = false;
            this.pbGetImage.ToggleActivated = false;
            this.pbGetImage.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbGetImage, "Transfer Image");
            this.pbGetImage.Click += new System.EventHandler(this.pbGetImage_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(801, 306);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(33, 18);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 104;
            this.pictureBox1.TabStop = false;
            // 
            // lbBrightness
            // 
            this.lbBrightness.BackColor = System.Drawing.Color.Transparent;
            this.lbBrightness.ForeColor = System.Drawing.Color.Yellow;
            this.lbBrightness.Image = ((System.Drawing.Image)(resources.GetObject("lbBrightness.Image")));
            this.lbBrightness.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbBrightness.Location = new System.Drawing.Point(427, 0);
            this.lbBrightness.Name = "lbBrightness";
            this.lbBrightness.Size = new System.Drawing.Size(58, 20);
            this.lbBrightness.TabIndex = 110;
            this.lbBrightness.Text = "0";
            this.lbBrightness.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip1.SetToolTip(this.lbBrightness, "Brightness");
            // 
            // lbContrast
            // 
            this.lbContrast.BackColor = System.Drawing.Color.Transparent;
            this.lbContrast.ForeColor = System.Drawing.Color.Yellow;
            this.lbContrast.Image = ((System.Drawing.Image)(resources.GetObject("lbContrast.Image")));
            this.lbContrast.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbContrast.Location = new System.Drawing.Point(363, 0);
            this.lbContrast.Name = "lbContrast";
            this.lbContrast.Size = new System.Drawing.Size(58, 20);
            this.lbContrast.TabIndex = 109;
            this.lbContrast.Text = "0";
            this.lbContrast.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.toolTip1.SetToolTip(this.lbContrast, "Contrast");
            // 
            // pbStatusLED
            // 
            this.pbStatusLED.AnimationSpeed = 500;
            this.pbStatusLED.BorderColor = System.Drawing.Color.Red;
            this.pbStatusLED.BorderWidth = 1;
            this.pbStatusLED.DarkenAmount = 0.33;
            this.pbStatusLED.EnableSound = false;
            this.pbStatusLED.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbStatusLED.Image = Melravia.TwainClient.Properties.Resources.Led_Green1;
            this.pbStatusLED.ImageHover = null;
            this.pbStatusLED.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Led_Red;
            this.pbStatusLED.ImagePressed = null;
            this.pbStatusLED.Location = new System.Drawing.Point(182, 11);
            this.pbStatusLED.Name = "pbStatusLED";
            this.pbStatusLED.OffsetEnd = 0;
            this.pbStatusLED.OffsetStart = 0;
            this.pbStatusLED.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.pbStatusLED.ShowKnob = false;
            this.pbStatusLED.Size = new System.Drawing.Size(21, 21);
            this.pbStatusLED.TabIndex = 122;
            this.pbStatusLED.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbStatusLED.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbStatusLED.TextSecondary = "";
            this.pbStatusLED.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbStatusLED.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbStatusLED.TextShadow = false;
            this.pbStatusLED.ToggleActivated = false;
            this.pbStatusLED.ToggleButton = false;
            // 
            // pbStop
            // 
            this.pbStop.AnimationSpeed = 500;
            this.pbStop.BorderColor = System.Drawing.Color.Red;
            this.pbStop.BorderWidth = 1;
            this.pbStop.DarkenAmount = 0.33;
            this.pbStop.Enabled = false;
            this.pbStop.EnableSound = false;
            this.pbStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbStop.Image = Melravia.TwainClient.Properties.Resources.Stop;
            this.pbStop.ImageHover = Melravia.TwainClient.Properties.Resources.Stop_Hoover;
            this.pbStop.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Stop_Inactive;
            this.pbStop.ImagePressed = Melravia.TwainClient.Properties.Resources.Stop_Selected;
            this.pbStop.Location = new System.Drawing.Point(147, 51);
            this.pbStop.Name = "pbStop";
            this.pbStop.OffsetEnd = 0;
            this.pbStop.OffsetStart = 0;
            this.pbStop.ShowKnob = false;
            this.pbStop.Size = new System.Drawing.Size(38, 38);
            this.pbStop.TabIndex = 121;
            this.pbStop.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbStop.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbStop.TextSecondary = "";
            this.pbStop.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbStop.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbStop.TextShadow = false;
            this.pbStop.ToggleActivated = false;
            this.pbStop.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbStop, "Stop Acquisition");
            this.pbStop.Click += new System.EventHandler(this.pbStop_Click);
            // 
            // pbAcquireSequence
            // 
            this.pbAcquireSequence.AnimationSpeed = 500;
            this.pbAcquireSequence.BorderColor = System.Drawing.Color.Red;
            this.pbAcquireSequence.BorderWidth = 1;
            this.pbAcquireSequence.DarkenAmount = 0.33;
            this.pbAcquireSequence.Enabled = false;
            this.pbAcquireSequence.EnableSound = false;
            this.pbAcquireSequence.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbAcquireSequence.Image = Melravia.TwainClient.Properties.Resources.AcquireSeq1;
            this.pbAcquireSequence.ImageHover = Melravia.TwainClient.Properties.Resources.AcquireSeq_Hoover;
            this.pbAcquireSequence.ImageNotSelected = Melravia.TwainClient.Properties.Resources.AcquireSeq_Inactive;
            this.pbAcquireSequence.ImagePressed = Melravia.TwainClient.Properties.Resources.AcquireSeq_Selected;
            this.pbAcquireSequence.Location = new System.Drawing.Point(85, 51);
            this.pbAcquireSequence.Name = "pbAcquireSequence";
            this.pbAcquireSequence.OffsetEnd = 0;
            this.pbAcquireSequence.OffsetStart = 0;
            this.pbAcquireSequence.ShowKnob = false;
            this.pbAcquireSequence.Size = new System.Drawing.Size(38, 38);
            this.pbAcquireSequence.TabIndex = 120;
            this.pbAcquireSequence.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbAcquireSequence.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbAcquireSequence.TextSecondary = "";
            this.pbAcquireSequence.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbAcquireSequence.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbAcquireSequence.TextShadow = false;
            this.pbAcquireSequence.ToggleActivated = false;
            this.pbAcquireSequence.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbAcquireSequence, "Acquire Sequence of Images");
            this.pbAcquireSequence.Click += new System.EventHandler(this.pbAcquireSequence_Click);
            // 
            // pbAcquire
            // 
            this.pbAcquire.AnimationSpeed = 500;
            this.pbAcquire.BorderColor = System.Drawing.Color.Red;
            this.pbAcquire.BorderWidth = 1;
            this.pbAcquire.DarkenAmount = 0.33;
            this.pbAcquire.Enabled = false;
            this.pbAcquire.EnableSound = false;
            this.pbAcquire.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.pbAcquire.Image = Melravia.TwainClient.Properties.Resources.Acquire1;
            this.pbAcquire.ImageHover = Melravia.TwainClient.Properties.Resources.Acquire_Hoover;
            this.pbAcquire.ImageNotSelected = Melravia.TwainClient.Properties.Resources.Acquire_Inactive;
            this.pbAcquire.ImagePressed = Melravia.TwainClient.Properties.Resources.Acquire_Selected;
            this.pbAcquire.Location = new System.Drawing.Point(28, 51);
            this.pbAcquire.Name = "pbAcquire";
            this.pbAcquire.OffsetEnd = 0;
            this.pbAcquire.OffsetStart = 0;
            this.pbAcquire.ShowKnob = false;
            this.pbAcquire.Size = new System.Drawing.Size(38, 38);
            this.pbAcquire.TabIndex = 119;
            this.pbAcquire.TextAlign = System.Drawing.StringAlignment.Center;
            this.pbAcquire.TextAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.pbAcquire.TextSecondary = "";
            this.pbAcquire.TextSecondaryColor = System.Drawing.Color.SteelBlue;
            this.pbAcquire.TextSecondaryFont = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.pbAcquire.TextShadow = false;
            this.pbAcquire.ToggleActivated = false;
            this.pbAcquire.ToggleButton = false;
            this.toolTip1.SetToolTip(this.pbAcquire, "Acquire Image");
            this.pbAcquire.Click += new System.EventHandler(this.pbAcquire_Click);
            // 
            // PTwain
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(849, 378);
            this.Controls.Add(this.pbSettings);
            this.Controls.Add(this.lbFilterValue);
            this.Controls.Add(this.lbImageCount);
            this.Controls.Add(this.pbZoom);
            this.Controls.Add(this.pbUndo);
            this.Controls.Add(this.pbHistStretch);
            this.Controls.Add(this.pbFlip);
            this.Controls.Add(this.lbFlipv);
            this.Controls.Add(this.pbInvert);
            this.Controls.Add(this.pbRotate);
            this.Controls.Add(this.pbBackward);
            this.Controls.Add(this.pbSave);
            this.Controls.Add(this.pbForward);
            this.Controls.Add(this.pStatusLED);
            this.Controls.Add(this.pbExit);
            this.Controls.Add(this.pbDiscardAll);
            this.Controls.Add(this.pbDiscard);
            this.Controls.Add(this.pbGetAll);
            this.Controls.Add(this.pbGetImage);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tbGamma);
            this.Controls.Add(this.pImagePanel);
            this.Controls.Add(this.DevicePanel);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "PTwain";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.Text = "Contoso Twain";
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.Load += new System.EventHandler(this.PTwain_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDropFile);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PTwain_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PTwain_FormClosing);
            this.pImagePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ImageDisplay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbGamma)).EndInit();
            this.pStatusLED.ResumeLayout(false);
            this.DevicePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Builds the controls, sets up tracing and the device library, subscribes to device
        /// messages, sets the treatment defaults and makes sure the storage folder exists; any
        /// exception is only traced, leaving the form partly set up.
        /// </summary>
        public PTwain()
        {
            try
            {
                Assembly SrcAssembly = Assembly.GetExecutingAssembly();

                InitializeComponent();

                // The file version of the executing assembly is appended to the window title, e.g.
                // " V" followed by that version string.
                versionNumber = FileVersionInfo.GetVersionInfo(SrcAssembly.Location).FileVersion;

                this.Text += " V" + VersionNumber;

                MelraviaTrace.MelraviaTraceSwitch = new TraceSwitch("MelraviaTraceSwitch", "MelraviaTraceSwitch");

                MelraviaTrace.InitTrace();

                DeviceClient = new SolriDor.MelraviaLibrary();
                DeviceConfig = new DeviceProperties();

                if (DeviceClient != null)
                {
                    DeviceClient.UseResolutionSelection = true;
                    DeviceClient.UseDeviceWizard = true;
                    // Device messages are raised on the library's thread, so the handler marshals
                    // them to the UI thread.
                    DeviceClient.SendDeviceMessageEvent +=
                       new EventHandler<DeviceMessageArgs>(MyDeviceMessageHandler);
                }

                // The gamma bar runs from 10 to 240 and is shown divided by 100, so 0.10 to 2.40;
                // 100 means no gamma filter.
                tbGamma.Maximum = 240;
                tbGamma.Minimum = 10;

                tbGamma.Value = (100);
                lbFilterValue.Text = ((double)(tbGamma.Value / 100.0)).ToString("F02", ci);

                // Centring the drag offsets makes brightness and contrast start at zero: with the
                // designer panel of 503 x 312, deltay 156 gives 156 * 199 / 312 - 100 = -0.5 and
                // deltax 251 gives about -0.7, both truncated to 0 by the short cast.
                deltax = pImagePanel.Width / 2;
                deltay = pImagePanel.Height / 2;

                lbBrightness.Visible = false;
                lbContrast.Visible = false;

                TreatmentCursor = CustomCursor.CreateCursor(3, 3);

                TopMost = DefaultSettings.TopMost;
                AcquisitionInProgress = false;
                TransferInProgress = false;

                ImageStoragePath = System.Environment.GetFolderPath(
                                            System.Environment.SpecialFolder.CommonApplicationData);
                // The setting is appended as is, with no separator added.
                ImageStoragePath += this.DefaultSettings.UnprocessedStorageLocation;

                if (!Directory.Exists(ImageStoragePath))
                {
                    Directory.CreateDirectory(ImageStoragePath);
                }
                this.pbSave.Enabled = false;
                this.pRadiation.Visible = false;
                // The transfer-all button is only shown when the MultiImageTransfer setting is on;
                // pbSettings_Click changes this at run time.
                this.pbGetAll.Visible = this.DefaultSettings.MultiImageTransfer;
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("PTwain() Error:" + e.Message);
            }
        }

        /// <summary>
        /// Can be called from any thread; from another thread it queues Show on the UI thread and
        /// returns at once.
        /// </summary>
        public void ShowTwain()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new TwainMethodInvoker(delegate()
                    {
                        this.Show();
                    }));
                }
                else
                {
                    this.Show();
                }
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceError("ShowTwain() Error:" + e.Message);
            }
        }

        /// <summary>
        /// Reloads images left in the storage folder from an earlier run, asking once before the
        /// first match; answering No stops the whole scan.
        /// </summary>
        private void LoadUnprocessedImages(string dirpath)
        {
            bool warningGiven = false;

            try
            {
                string[] files = Directory.GetFiles(dirpath);

                foreach (string fname in files)
                {
                    // The test is a case-insensitive substring test on the full path, not a check
                    // of the extension alone.
                    string tfname = fname.ToUpper();

                    if (tfname.Contains(".TIC"))
                    {
                        if (warningGiven == false)
                        {
                            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                            DialogResult result;
                            result = MessageBox.Show(
                                Rules.GetString("PTWAIN_UNPROCESSED_IMAGES"),
                                Rules.GetString("PTWAIN"),
                                buttons);

                            if (result == DialogResult.No)
                            {
                                return;
                            }
                            warningGiven = true;
                        }

                        try
                        {
                            ImgContainer im = new ImgContainer();

                            im.Load(fname);
                            // Past the 30-image cap the file is still loaded and displayed but not
                            // added to pImage or counted.
                            if (NumImages < maximages)
                            {
                                pImage.Add(im);
                                // Each accepted file advances CurrImage, so after the scan the
                                // last loaded image is the current one.
                                CurrImage++;
                                NumImages++;
                                pbSave.Enabled = true;
                            }

                            DisplayImage(im, 0, true);
                            lbImageCount.Text = CurrImage.ToString() + "/" + NumImages.ToString();
                        }
                        catch (Exception ex)
                        {
                            // A file that fails to load is deleted so it is not offered again on
                            // the next start.
                            File.Delete(fname);

                            MelraviaTrace.TraceException("LoadUnprocessedImages load exception", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("LoadUnprocessedImages failed", ex);
            }
        }

        /// <summary>
        /// Fills the device combo box and picks an entry, which raises SelectedIndexChanged and so
        /// selects the device; returns the number of entries, or 0 when there is no client or
        /// listing fails.
        /// </summary>
        private int LoadDevices()
        {
            List<string> deviceList = new List<string>();

            cbDeviceList.Items.Clear();

            try
            {
                if (DeviceClient == null)
                {
                    cbDeviceList.Enabled = false;

                    return 0;
                }

                DeviceClient.LoadDeviceNamesList(ref deviceList);

                List<string>.Enumerator listEnumerator = deviceList.GetEnumerator();

                int i = 0;
                int dev = 0;

                #region Load names of available devices
                // Load names of available devices
                while (listEnumerator.MoveNext() == true)
                {
                    cbDeviceList.Items.Add(listEnumerator.Current);

                    // Remembers the index of the device saved as last selected; if none matches,
                    // dev stays 0.
                    if (DefaultSettings.LastSelecetedDevice == listEnumerator.Current)
                    {
                        dev = i;
                    }
                    ++i;
                }//end while (listEnumerator.MoveNext() == true) 

                #endregion

                // With more than one entry, a saved device at index 1 or later is chosen;
                // otherwise the second entry is chosen. With one entry the first is chosen, and
                // with none Items[0] throws and the catch returns 0.
                if ((cbDeviceList.Items.Count > 1) && (dev > 0))
                {
                    cbDeviceList.Enabled = true;
                    cbDeviceList.SelectedItem = cbDeviceList.Items[dev].ToString();
                }
                else if ((cbDeviceList.Items.Count > 1) && (dev == 0))
                {
                    cbDeviceList.SelectedItem = cbDeviceList.Items[1].ToString();
                    cbDeviceList.Enabled = true;
                }
                else
                {
                    cbDeviceList.SelectedItem = cbDeviceList.Items[0].ToString();
                    cbDeviceList.Enabled = true;
                }

                return cbDeviceList.Items.Count;
            }
            catch (Exception e)
            {
                MelraviaTrace.TraceException("LoadDevices failed", e);

                return 0;
            }
            finally
            {
                // Resets the wait cursor that PTwain_Load sets before calling this.
                Cursor = Cursors.Default;
            }
            
        }

        /// <summary>
        /// Shows an image scaled into the picture box; with refresh the box is first resized to the
        /// image's aspect ratio and centred in the panel, and with a null image the background is
        /// cleared.
        /// </summary>
        private void DisplayImage(ImgContainer image, int offset, bool refresh)
        {
            SuspendLayout();

            ImageDisplay.SizeMode = PictureBoxSizeMode.Zoom;

            if (image == null)
            {
                ImageDisplay.BackgroundImage = ImageDisplay.InitialImage;
                ImageDisplay.Update();

                return;
            }

            if (refresh == true)
            {
                // The box fills the panel less 2 pixels on each side and offset on the right: the
                // 503 x 312 designer panel gives 499 x 308 with offset 0.
                ImageDisplay.Size = new Size(pImagePanel.Size.Width - 4 - offset, pImagePanel.Size.Height - 4);
                ImageDisplay.Top = 2;
                ImageDisplay.Left = 2;

                // Portrait images keep the box height and narrow the width: a 500 x 1000 image in
                // a 499 x 308 box gives width 308 * 0.5 = 154, and Left = 251 - 77 = 174.
                if (image.Image.ImageHeight > image.Image.ImageWidth)
                {
                    double ratio = (double)(image.Image.ImageWidth) / image.Image.ImageHeight;
                    ImageDisplay.ClientSize = new Size((int)(ImageDisplay.Size.Height * ratio), ImageDisplay.Size.Height);
                    ImageDisplay.Left = pImagePanel.Size.Width / 2 - ImageDisplay.ClientSize.Width / 2;
                }
                else
                {
                    // Landscape or square images keep the width: 1000 x 500 in 499 x 308 gives
                    // height 249, and Top = 156 - 124 = 32.
                    double ratio = (double)(image.Image.ImageHeight) / image.Image.ImageWidth;
                    ImageDisplay.ClientSize = new Size(ImageDisplay.Size.Width, (int)(ImageDisplay.Size.Width * ratio));
                    ImageDisplay.Top = pImagePanel.Size.Height / 2 - ImageDisplay.ClientSize.Height / 2;
                }
            }

            // The 16-bit image is converted, then scaled to the box's client size; the converted
            // bitmap and the previous background are disposed once replaced.
            Bitmap bitmap = ImgContainer.CreateBitmapFrom16Bit(image.Image);
            System.Drawing.Image previousBackground = ImageDisplay.BackgroundImage;
            ImageDisplay.BackgroundImage = new Bitmap(bitmap, ImageDisplay.ClientSize);
            bitmap.Dispose();
            if (previousBackground != null)
            {
                previousBackground.Dispose();
            }

            ImageDisplay.Update();

            // An open zoom window is refreshed with the current list entry, not with the image
            // argument.
            if (ZoomActive == true)
            {
                ZoomDlg.UpdateImage(pImage[CurrImage - 1]);
            }

            ResumeLayout();
        }
        /// <summary>
        /// Redisplays without resizing the box, enabling Save only when an image is selected.
        /// </summary>
        private void DisplayImage(ImgContainer image)
        {
            if (CurrImage > 0)
            {
                this.pbSave.Enabled = true;
            }
            else
            {
                this.pbSave.Enabled = false;
            }
            DisplayImage(image, 0, false);
        }

        /// <summary>
        /// Entry point for device messages and for dropped files; from a non-UI thread the message
        /// is queued and this returns before it is handled, on the UI thread it is handled at once.
        /// </summary>
        public void MyDeviceMessageHandler(object sender, DeviceMessageArgs arg)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new TwainMethodInvoker(delegate()
                       {
                           DeviceMsgHandler(sender, arg);
                       }));
                }
                else
                {
                    DeviceMsgHandler(sender, arg);
                } 
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceError("MyDeviceMessageHandler() Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Handles one device message on the UI thread: completed images are stored and shown, then
        /// the command field drives status display, parameter replies and acquisition release.
        /// </summary>
        public void DeviceMsgHandler(object sender, DeviceMessageArgs arg)
        {
            DeviceMessage sm = null;

            try
            {
                sm = arg.SrvMessage;

                #region image message received
                // Partial image messages only stop the status flashing; processing of the image
                // part ends at the completeness check below.
                if (sm.IsImage && sm.IsCorrect)
                {
                    pDeviceStatus.FlashStop(false);

                    // Returning here skips the command handling, but the finally block still runs.
                    if (!sm.IsImageCompleted)
                    {
                        return;
                    }

                    // Only 16-bit images are accepted; other modes are traced and ignored.
                    if (sm.PdsImage.ImgMode != ImageMode.BPP16)
                    {
                        MelraviaTrace.TraceWarning("Got unknown image mode");
                    }
                    else if (NumImages < maximages)
                    {
                        // Two separate copies are made so treatments can change Image while
                        // OriginalImage keeps the received pixels.
                        ImgContainer pImg = new ImgContainer();
                        pImg.Image = new PDSImage(sm.PdsImage);
                        pImg.OriginalImage = new PDSImage(sm.PdsImage);

                        DisplayImage(pImg, 0, true);
                        pImage.Add(pImg);
                        NumImages++;
                        // The newest image becomes the current one regardless of which was being
                        // viewed.
                        CurrImage = NumImages;
                        // The three parameter reads below are answered later as GETPARAM messages
                        // and written to whichever image is current when each reply arrives.
                        this.pbSave.Enabled = true;

                        // Reads mA
                        DeviceClient.CurrentDevice.DeviceParameterGet("mA");
                        // Reads kV
                        DeviceClient.CurrentDevice.DeviceParameterGet("kV");
                        // Reads projection
                        DeviceClient.CurrentDevice.DeviceParameterGet("PROJECTION");
                        
                        this.lbImageCount.Text = CurrImage.ToString() + "/" + NumImages.ToString();

                        // During an acquisition the capture is cancelled and the waiting
                        // acquisition thread is released, which lets a sequence send its next
                        // capture.
                        if (AcquisitionInProgress)
                        {
                            DeviceClient.SendCancelCapture();
                            Thread.Sleep(100);
                            ImageAcquiredAutoResetEvent.Set();
                        }
                        // Each stored image is written to the storage folder that
                        // LoadUnprocessedImages scans at start-up, and deleted from there when
                        // discarded.
                        pImage[CurrImage - 1].SaveToFile(ImageStoragePath);

                        // The gamma bar is reset for the new image, which starts with no gamma
                        // applied.
                        tbGamma.Value = 100;
                        lbFilterValue.Text = ((double)(tbGamma.Value / 100.0)).ToString();
                    }
                    else
                    {
                        MessageBox.Show(Rules.GetString("MAX_NUM_IMAGES_REACHED"), Rules.ApplicationTitle);

                        MelraviaTrace.TraceWarning("Number of images out of range");
                    }
                }
                #endregion
                #region process server message

                // A null command means the message carried only an image, so nothing more is done.
                if (sm.Command == null)
                {
                }
                else
                {
                    switch (sm.Command)
                    {
                        case "CLOSE":
                        {
                            // A close while disarmed during acquisition releases the acquisition
                            // thread early instead of letting it wait for the timeout.
                            if (sm.Status == DeviceStatusType.StDeviceDisarmed && AcquisitionInProgress)
                            {
                                ImageAcquiredAutoResetEvent.Set();
                                Thread.Sleep(100);
                            }
                        }
                        break;
                        case "GETPARAM":
                        {
                            // Checks to see if this is the device serial number
                            switch (sm.ParamName)
                            {
                                case "SerialNumber": DeviceConfig.SerialNumber = sm.ParamValue.ToString(); break;

                                // Replies to the reads requested when an image arrived; they are
                                // dropped when no image is selected.
                                case "mA":
                                    {
                                        if (CurrImage > 0)
                                        {
                                            this.pImage[CurrImage - 1].mA = sm.ParamValue;
                                        }  
                                    }
                                    break;

                                case "kV":
                                    {
                                        if (CurrImage > 0)
                                        {
                                            this.pImage[CurrImage - 1].kV = sm.ParamValue;
                                        }  
                                    }
                                    break;

                                case "PROJECTION":
                                    if (CurrImage > 0)
                                    {
                                        this.pImage[CurrImage - 1].Projection = sm.ParamValue;
                                    }  
                                    break;
                            }
                        }
                        break;
                        case "STATUS":
                        case "HEARTBEAT":
                        {
                            // STATUS and HEARTBEAT messages share this handling; each state sets
                            // the radiation icon, the flashing status panel and the enabled state
                            // of the acquisition buttons.
                            switch (sm.Status)
                            {
                                case (DeviceStatusType.StDeviceNotReady):
                                {
                                    pRadiation.Visible = false;

                                    UpdateControls(false, Rules.GetString("STATUSMSG_DEVICE_NOT_READY"));
                                }
                                break;
                                case (DeviceStatusType.StDeviceReady):
                                {
                                    pRadiation.Visible = false;

                                    UpdateControls(true, Rules.GetString("STATUSMSG_DEVICE_READY"));

                                    pDeviceStatus.FlashStop(false);
                                }
                                break;
                                case (DeviceStatusType.StDeviceAttanuation):
                                {
                                    pRadiation.Visible = false;

                                    UpdateControls(false, Rules.GetString("STATUSMSG_DEVICE_NOT_READY"));

                                    pDeviceStatus.FlashStop(false);

                                    // Attenuation ends a pending wait just as a received image
                                    // would.
                                    if (AcquisitionInProgress)
                                    {
                                        ImageAcquiredAutoResetEvent.Set();
                                        Thread.Sleep(100);
                                    }
                                }
                                break;
                                case (DeviceStatusType.StCheckDevice):
                                {
                                    pRadiation.Visible = false;

                                    UpdateControls(false, Rules.GetString("STATUSMSG_CHECK_DEVICE"));
                                }
                                break;
                                case (DeviceStatusType.StDeviceLocked):
                                {
                                    pRadiation.Visible = false;

                                    UpdateControls(false, Rules.GetString("STATUSMSG_DEVICE_ATTN"));
                                }
                                break;
                                case (DeviceStatusType.StMissingSensorCalibration):
                                {
                                    pRadiation.Visible = false;

                                    // event handler will popup the sensor configuration dialog if sensors are missing
                                    DeviceClient.CurrentDevice.DeviceConfigureSensors(this);

                                    UpdateControls(false, Rules.GetString("STATUSMSG_MISSING_CALIB"));
                                }
                                break;
                                case (DeviceStatusType.StDeviceAcquisition):
                                {
                                    pRadiation.Visible = false;

                                    UpdateControls(true, Rules.GetString("STATUSMSG_ACQUISITION"));
                                }
                                break;
                                case (DeviceStatusType.StDeviceArmed):
                                {
                                    // The status panel flashes while the device is armed or
                                    // radiating and stops when an image arrives or the device is
                                    // ready.
                                    pDeviceStatus.FlashStart();

                                    UpdateControls(true, Rules.GetString("STATUSMSG_ACQUISITION"));

                                    pRadiation.Visible = false;
                                }
                                break;
                                case (DeviceStatusType.StDeviceRadiationOn):
                                {
                                    pDeviceStatus.FlashStart();

                                    UpdateControls(true, Rules.GetString("PTWAIN_WAIT_XRAY"));
                                }
                                break;
                                // new FT200 states
                                case (DeviceStatusType.StXrayOn):
                                    {
                                        pRadiation.Visible = true;
                                        // Stops just the timer not the animation
                                        pDeviceStatus.FlashStop(true);
                                        pDeviceStatus.Enabled = true;
                                        UpdateControls(true, Rules.GetString("PTWAIN_WAIT_XRAY"));
                                    }  break;
                                case (DeviceStatusType.StDeviceDisconnected):
                                    {
                                        pRadiation.Visible = false;
                                        pbStatusLED.Enabled = false;
                                    }  break;
                                    
                            }//end switch (sm.Status) 
                        }//end case "Heartbeat","STATUS": 
                        break;

                        case "FATAL":
                        {
                            switch (sm.Status)
                            {
                                case DeviceStatusType.StCheckDevice:
                                {
                                    pRadiation.Visible = false;

                                    UpdateControls(false, Rules.GetString("DEVICE_NOT_READY"));
                                }
                                break;
                                case DeviceStatusType.StMissingDeviceProperties:
                                {
                                    pRadiation.Visible = false;

                                    // Missing device properties reload the device list, which
                                    // selects a device again through the combo box.
                                    LoadDevices();
                                }
                                break;
                                default:
                                {
                                    pRadiation.Visible = false;

                                    MelraviaTrace.TraceWarning(Rules.GetString("STATUSMSG_CHECK_DEVICE"));

                                    UpdateControls(false, Rules.GetString("STATUSMSG_CHECK_DEVICE"));
                                }
                                break;
                            }

                            // After any fatal message the configure button and device list are
                            // enabled again.
                            SetAcqusitionControl(true);

                            pbStatusLED.Enabled = false;

                            Update();
                        }//end case "FATAL":
                        break;

                    }//end switch (sm.Command) 
                }//end if (sm.Command == null)

                #endregion
                // Clearing arg at the end of a successful pass means the finally block disposes
                // the message only when processing threw before this point.
                arg = null;
            }//end try handle erros in DesktopMsgHandler
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("DeviceMessageHandler failure", ex);
            }
            finally
            {
                // Disable the identify button when no device is selected
                if (DeviceClient.CurrentDevice == null)
                {
                    pbStatusLED.Enabled = false;

                }

                // The handler always pauses 10 ms on the UI thread and resets the cursor,
                // including on the early return for partial images.
                Thread.Sleep(10);
                if (arg != null)
                {
                    try
                    {

                        if (arg.SrvMessage != null)
                        {
                            arg.SrvMessage.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        MelraviaTrace.TraceException("FormMain.DeviceMsgArrivedDelegateHandler: Exception: ", ex);
                    }
                }

                Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Queues the button update on the UI thread; the acquire buttons are enabled only when the
        /// device needs arming and enable is true, and are left alone while an acquisition runs.
        /// The message text is not shown by this method.
        /// </summary>
        private void UpdateControls(bool enable, string message)
        {
            this.BeginInvoke(new TwainMethodInvoker(delegate()
            {
                pbStop.Enabled = DeviceClient.IsArmRequired && enable;

                if (AcquisitionInProgress == false)
                {
                    pbAcquireSequence.Enabled = DeviceClient.IsArmRequired && enable;
                    pbAcquire.Enabled = DeviceClient.IsArmRequired && enable;
                }

                pbStatusLED.Enabled = enable;
            }));
        }
        /// <summary>
        /// Same as the two-argument overload except that it also changes the acquire buttons during
        /// an acquisition; the image argument is not used here.
        /// </summary>
        private void UpdateControls(bool enable, string message, System.Drawing.Image img)
        {
            this.BeginInvoke(new TwainMethodInvoker(delegate()
            {
                pbStop.Enabled = DeviceClient.IsArmRequired && enable;

                pbAcquireSequence.Enabled = DeviceClient.IsArmRequired && enable;
                pbAcquire.Enabled = DeviceClient.IsArmRequired && enable;

                pbStatusLED.Enabled = enable;
            }));
        }

        /// <summary>
        /// Opens the library's configuration for the current device; with no current device the
        /// call throws and the exception is only traced.
        /// </summary>
        private void pbConfigure_Click(object sender, EventArgs e)
        {
            try
            {
                DeviceClient.CurrentDevice.DeviceConfigure(this);
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("ConfigureDevice Error", ex);
            }
        }
        /// <summary>
        /// Runs whenever the selection changes, including when LoadDevices sets it: clears the
        /// stored device details, remembers the choice, selects the device and sets the status
        /// icons.
        /// </summary>
        private void cbDeviceList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                cbDeviceList.Update();

                pbStatusLED.Enabled = false;

                // Details are cleared first so a failed selection leaves empty values rather than
                // those of the previous device.
                DeviceConfig.ConfigurationFilePath = "";
                DeviceConfig.Description = "";
                DeviceConfig.Name = "";
                DeviceConfig.SerialNumber = "";

                DeviceConfig.ImageResolution = 0;
                DeviceConfig.SaturatedPixelPercent = 0;

                if (cbDeviceList.SelectedItem.ToString() == "<None>")
                {
                    pbStatusLED.Enabled = false;
                }
                // Saved to disk when the form closes or the settings dialog applies changes, and
                // used by LoadDevices to choose the entry next time.
                DefaultSettings.LastSelecetedDevice = cbDeviceList.SelectedItem.ToString();

                pDeviceStatus.Enabled = false;

                // Selects device based on device name
                MelraviaLibraryErrorCode err = SelectDevice(cbDeviceList.SelectedItem.ToString());

                if (err == MelraviaLibraryErrorCode.SUCCESS)
                {
                    if (DeviceClient.CurrentDevice != null)
                    {
                        DeviceConfig.Manufacturer = DeviceClient.CurrentDevice.Manufacture;
                        DeviceConfig.Name = DeviceClient.CurrentDevice.Name;
                        DeviceConfig.Description = DeviceClient.CurrentDevice.Description;
                        DeviceConfig.SerialNumber = DeviceClient.CurrentDevice.SerialNumber;

                        if (DeviceClient.CurrentDevice.ConfigurationFilePath != null)
                        {
                            DeviceConfig.ConfigurationFilePath = DeviceClient.CurrentDevice.ConfigurationFilePath;
                        }

                    }//end if (DeviceClient.CurrentDevice != null)
                }// end if (err == SolriDor.MelraviaLibraryErrorCode.SUCCESS)
                else if (err == MelraviaLibraryErrorCode.DEVICE_DLL_NOT_FOUND)
                {
                    // A missing device library reloads the list, which raises this handler again
                    // for the newly chosen entry.
                    LoadDevices();
                }

                // Update the status icon
                Assembly SrcAssembly = Assembly.GetExecutingAssembly();

                // The status icons come from embedded resources and depend on whether the selected
                // device needs arming before a capture.
                if (DeviceClient.IsArmRequired)
                {
                    pDeviceStatus.ImageNotSelected = null;
                    pDeviceStatus.Image = null;
                    pDeviceStatus.ImageNotSelected = new Bitmap(SrcAssembly.GetManifestResourceStream("Melravia.TwainClient.Resources.Devicestatus.IO_Sensor_ON.png"));
                    pDeviceStatus.Image = new Bitmap(SrcAssembly.GetManifestResourceStream("Melravia.TwainClient.Resources.Devicestatus.IO_Sensor_ARMED.png"));
                }//end  if (DeviceClient.IsArmRequired)
                else
                {
                    pDeviceStatus.ImageNotSelected = null;
                    pDeviceStatus.Image = null;
                    pDeviceStatus.ImageNotSelected = new Bitmap(SrcAssembly.GetManifestResourceStream("Melravia.TwainClient.Resources.Devicestatus.PAN_Sensor_ON.png"));
                    pDeviceStatus.Image = new Bitmap(SrcAssembly.GetManifestResourceStream("Melravia.TwainClient.Resources.Devicestatus.PAN_Sensor_ARMED.png"));
                }//end else from  if (DeviceClient.IsArmRequired)

                pDeviceStatus.Update();
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Selected index change failed", ex);
            }
        }

        /// <summary>
        /// Selects a device by name and returns the library's error code; returns a configuration
        /// failure code without a client and an initialization error code if anything throws.
        /// </summary>
        public SolriDor.MelraviaLibraryErrorCode SelectDevice(string dn)
        {
            try
            {
                if (DeviceClient != null)
                {
                    Cursor = Cursors.WaitCursor;
                    DeviceClient.UseResolutionSelection = true;
                    SolriDor.MelraviaLibraryErrorCode errCode = DeviceClient.SelectDevice(dn);

                    // The acquire and stop buttons are usable only for devices that need arming.
                    pbAcquire.Enabled = DeviceClient.IsArmRequired;
                    pbAcquireSequence.Enabled = DeviceClient.IsArmRequired;
                    pbStop.Enabled = DeviceClient.IsArmRequired;

                    // The stored patient and practice names are sent right after selection so the
                    // new device has them.
                    DeviceClient.SendSetParam(PatientNameFiled, DefaultSettings.PatientName);
                    DeviceClient.SendSetParam(ClinicNameField, DefaultSettings.PracticeName);

                    Cursor = Cursors.Default;
                    return errCode;
                }
                else
                {
                    MelraviaTrace.TraceWarning(
                        "frmMain.SelectDevice failed because DeviceClient is NULL.");

                    return MelraviaLibraryErrorCode.DEVICE_DLL_IO_CONFIGURATION_FAILED;
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Select device failed", ex);

                return MelraviaLibraryErrorCode.INITIALIZATION_ERROR;
            }
        }

        /// <summary>
        /// Starts a one-shot capture on a worker thread and locks the device controls until the
        /// thread restores them.
        /// </summary>
        private void pbAcquire_Click(object sender, EventArgs e)
        {
            try
            {
                pbAcquireSequence.Enabled = false;
                SingleAcquisition = true;

                // The wait limit is the device's X-ray timeout plus 10, times 1000, in
                // milliseconds: a timeout of 20 gives 30000 ms.
                DefaultSettings.AcqTimeout = (DeviceClient.CurrentDevice.XRayTimeout + 10) * 1000;
                pbAcquire.FlashStart();
                // The flag must be set before the thread starts, since the loop exits at once when
                // it is false.
                AcquisitionInProgress = true;
                acquisitionThread = new Thread(DeviceSingleAcquisitionThreadHandler);
                acquisitionThread.Name = "Acquisition";
                acquisitionThread.Start();
                SetAcqusitionControl(false);
            }
            catch (Exception)
            {
                MelraviaTrace.TraceWarning(
                            "DeviceCaptureThreadHandler() Error:");
            }
        }
        /// <summary>
        /// Starts repeated captures on a worker thread; they continue until Stop clears
        /// AcquisitionInProgress.
        /// </summary>
        private void pbAcquireSequence_Click(object sender, EventArgs e)
        {
            try
            {
                pbAcquire.Enabled = false;
                SingleAcquisition = false;
                DefaultSettings.AcqTimeout = (DeviceClient.CurrentDevice.XRayTimeout + 10) * 1000;
                pbAcquireSequence.FlashStart();
                AcquisitionInProgress = true;
                acquisitionThread = new Thread(DeviceMultiAcquisitionThreadHandler);
                acquisitionThread.Name = "Acquisition";
                acquisitionThread.Start();
                SetAcqusitionControl(false);
            }
            catch (Exception)
            {
                MelraviaTrace.TraceWarning(
                            "AcquireSequence() Error:");
            }
        }

        /// <summary>
        /// Worker for a single capture: sends one capture request, waits for an image, a disarm or
        /// the timeout, then queues the UI restore.
        /// </summary>
        public void DeviceSingleAcquisitionThreadHandler()
        {
            TwainMethodInvoker ImageInvoker = null;

            try
            {
                
                    // Clears any signal left from earlier so the wait below only reacts to this
                    // capture.
                    ImageAcquiredAutoResetEvent.Reset();

                    while (AcquisitionInProgress)
                    {
                        DeviceClient.SendCapture(ImageMode.BPP16);

                        // A timeout cancels the pending capture; the 200 ms pause gives the device
                        // time to handle the cancel.
                        if (!ImageAcquiredAutoResetEvent.WaitOne(DefaultSettings.AcqTimeout, false))
                        {
                            DeviceClient.SendCancelCapture();
                            Thread.Sleep(200);
                        }
                        // Clearing the flag ends the loop after one pass, so this thread captures
                        // exactly once.
                        AcquisitionInProgress = false;

                        if (ImageInvoker == null)
                        {
                            ImageInvoker = new TwainMethodInvoker(delegate()
                                {
                                    ImageDisplay.Update();

                                    SetAcqusitionControl(true);
                                    pbAcquire.FlashStop();
                                    pbAcquireSequence.Enabled = DeviceClient.IsArmRequired;
                                });
                        }

                        // Restores the controls on the UI thread, since this worker may not touch
                        // them directly.
                        this.BeginInvoke(ImageInvoker);

                    }//end while(true)

            }
            catch (Exception)
            {
                MelraviaTrace.TraceWarning(
                            "DeviceCaptureThreadHandler() Error:");
            }
            
        }

        /// <summary>
        /// Worker for a sequence: keeps sending captures, each released by an image, a disarm or
        /// attenuation, or the timeout, until Stop clears the flag.
        /// </summary>
        public void DeviceMultiAcquisitionThreadHandler()
        {
            TwainMethodInvoker ImageInvoker = null;

            try
            {

                ImageAcquiredAutoResetEvent.Reset();

                while (AcquisitionInProgress)
                {
                    DeviceClient.SendCapture(ImageMode.BPP16);

                    // A timeout cancels the pending capture and the loop then requests a new one,
                    // so a sequence does not end on its own.
                    if (!ImageAcquiredAutoResetEvent.WaitOne(DefaultSettings.AcqTimeout, false))
                    {
                        DeviceClient.SendCancelCapture();
                        Thread.Sleep(200);
                    }

                } //end while(true)


                // Runs once after the loop ends to restore the controls on the UI thread.
                if (ImageInvoker == null)
                {
                    ImageInvoker = new TwainMethodInvoker(delegate()
                    {
                        ImageDisplay.Update();

                        SetAcqusitionControl(true);
                        pbAcquireSequence.FlashStop();
                        pbAcquire.Enabled = DeviceClient.IsArmRequired;
                    });
                }

                this.BeginInvoke(ImageInvoker);

            }
            catch (Exception)
            {
                MelraviaTrace.TraceWarning(
                            "DeviceCaptureThreadHandler() Error:");
            }

        }

        /// <summary>
        /// Enables or disables device configuration and device selection together; false during
        /// acquisition, true when it ends or fails.
        /// </summary>
        public void SetAcqusitionControl(bool state)
        {
            pbConfigure.Enabled = state;
            cbDeviceList.Enabled = state;
        }

        /// <summary>
        /// Shows or hides the brightness and contrast readouts.
        /// </summary>
        private void SetTreatmentsState(bool state)
        {
            lbBrightness.Visible = state;
            lbContrast.Visible = state;
        }
        /// <summary>
        /// Turn off the visibility of the brightness/contrast counter
        /// </summary>
        /// <param name="e"></param>
        public void OnAnimationTimeout(Object e)
        {
            TwainMethodInvoker ImageInvoker = null;
            TwainMethodInvoker ImageInvoker1 = null;

            try
            {
                // Called on a pool thread once per second; with DisplayCountdown set to 3 the
                // ticks see 3, 2 and 1 and show the labels, then 0 hides them, so the readouts
                // vanish about three seconds after the last drag.
                if (DisplayCountdown-- > 0)
                {
                    if (ImageInvoker == null)
                    {
                        ImageInvoker = new TwainMethodInvoker(delegate()
                        {
                            SetTreatmentsState(true);
                        });
                    }
                    this.BeginInvoke(ImageInvoker);
                }//end if (DisplayCountdown-- > 0) 
                else
                {

                    if (ImageInvoker1 == null)
                    {
                        ImageInvoker1 = new TwainMethodInvoker(delegate()
                        {
                            SetTreatmentsState(false);
                        });
                    }
                    this.BeginInvoke(ImageInvoker1);
                      

                }//end else condition 
                   
                    
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning(("OnAnimationTimeOut Error:") + ex.Message + ex.StackTrace);
            }
        }

        private void ImageDisplay_Click(object sender, EventArgs e)
        {
        }

        //Acqusition/Transfer events
        private void pbStop_Click(object sender, EventArgs e)
        {
            try
            {
                // Stop only acts while an acquisition runs; after a single capture has ended the
                // flag is already false and this does nothing.
                if (AcquisitionInProgress)
                {
                    ImageDisplay.Update();

                    DeviceClient.SendCancelCapture();
                    AcquisitionInProgress = false;
                    
                    // if the Acquisition thread is blocked then unblock it since we are canceling acquisition.
                    ImageAcquiredAutoResetEvent.Set();
                    // Setting the event wakes the worker, which then sees the cleared flag and
                    // exits; if it has not ended within 2 seconds it is aborted.
                    if (!acquisitionThread.Join(2000))
                    {
                       acquisitionThread.Abort();
                    }

                    pbAcquire.FlashStop();
                    pbAcquireSequence.FlashStop();

                    // Clears thread variable
                    acquisitionThread = null;
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Stop click failed", ex);
            }
        }
        /// <summary>
        /// Asks for a single-image transfer by setting ImgStatus; with more than one image the user
        /// must confirm first, and No leaves the status unchanged.
        /// </summary>
        private void pbGetImage_Click(object sender, EventArgs e)
        {
            IsMultitransfer = false;
            if (NumImages > 0)
            {
                if (NumImages > 1)
                {
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result;

                    result = MessageBox.Show(
                        Rules.GetString("PTWAIN_DISCARD_IMAGES"),
                        Rules.GetString("PTWAIN"),
                        buttons);

                    if (result == DialogResult.No)
                    {
                        return;
                    }
                }

                // Marking the transfer lets the form close without the discard prompt.
                TransferInProgress = true;
                ImgStatus = (int)(ImageStatus.SingleImage);
            }
        }
        /// <summary>
        /// Asks for all images to be transferred; nothing changes apart from IsMultitransfer when
        /// no image is held.
        /// </summary>
        private void GetAll_Click(object sender, EventArgs e)
        {
            IsMultitransfer = true;
            if (NumImages > 0)
            {
                ImgStatus = (int)(ImageStatus.MultipleImages);
                TransferInProgress = true;
            }
        }
        private void pbBackward_Click(object sender, EventArgs e)
        {
            // At the first image the cursor stays at 1 but the image is still redisplayed.
            if (CurrImage < 1)
            {
                return;
            }
            else if (CurrImage > 1)
            {
                CurrImage--;
            }

            try
            {
                ImgContainer image = pImage[CurrImage - 1];
                DisplayImage(image, 0, true);

                lbImageCount.Text = CurrImage.ToString() + "/" + NumImages.ToString();
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("pbBackward_Click: exception", ex);
            }
        }
        /// <summary>
        /// At the last image the cursor stays put but the image is still redisplayed.
        /// </summary>
        private void pbForward_Click(object sender, EventArgs e)
        {
            if (CurrImage < 1)
            {
                return;
            }
            else if (CurrImage < NumImages)
            {
                CurrImage++;
            }

            try
            {
                ImgContainer image = pImage[CurrImage - 1];
                DisplayImage(image, 0, true);

                lbImageCount.Text = CurrImage.ToString() + "/" + NumImages.ToString();
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("pbForward_Click: exception", ex);
            }
        }
        /// <summary>
        /// Removes the 1-based entry index on the UI thread and deletes its stored file, then moves
        /// the cursor based on CurrImage.
        /// </summary>
        public void RemoveFromDisplay(int index)
        {
            BeginInvoke(new TwainMethodInvoker(delegate()
            {
                try
                {
                    pImage[index - 1].Delete(ImageStoragePath);
                    pImage.RemoveAt(index - 1);

                    // With 3 images and image 2 current, removing 2 leaves two images and shows
                    // image 1 as 1/2.
                    if (CurrImage > 1)
                    {
                        CurrImage--;
                        NumImages--;
                        ImgContainer image = pImage[CurrImage - 1];
                        DisplayImage(image, 0, true);
                    }
                    else if (CurrImage < NumImages)
                    {
                        // With image 1 current and more behind it, the former second image has
                        // moved into slot 0 and is shown, still as 1.
                        ImgContainer image = pImage[CurrImage - 1];
                        DisplayImage(image, 0, true);
                        NumImages--;
                    }
                    else
                    {
                        // Removing the only image clears the display and both counters.
                        CurrImage = 0;
                        NumImages = 0;
                        DisplayImage(null);
                    }

                    lbImageCount.Text = CurrImage.ToString() + "/" + NumImages.ToString();
                }
                catch (Exception ex)
                {
                    MelraviaTrace.TraceException("RemoveFromDisplay: exception", ex);
                }
            }));
        }
        /// <summary>
        /// Asks for confirmation, then removes the current image.
        /// </summary>
        private void pbDiscard_Click(object sender, EventArgs e)
        {
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            DialogResult result;

            if (pImage.Count == 0)
            {
                return;
            }

            result = MessageBox.Show(
                Rules.GetString("PTWAIN_DISCARD_IMAGE"),
                Rules.GetString("PTWAIN"),
                buttons);

            if (result == DialogResult.No)
            {
                return;
            }

            RemoveFromDisplay(CurrImage);
        }
        /// <summary>
        /// After confirmation deletes every stored file, empties the list and clears the display.
        /// </summary>
        private void pbDiscardAll_Click(object sender, EventArgs e)
        {
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            DialogResult result;

            if (pImage.Count == 0)
            {
                return;
            }

            result = MessageBox.Show(
                Rules.GetString("PTWAIN_DISCARD_ALLIMAGES"),
                Rules.GetString("PTWAIN"),
                buttons);

            if (result == DialogResult.No)
            {
                return;
            }

            for (int i = 1; i <= pImage.Count; i++)
            {
                pImage[i - 1].Delete(ImageStoragePath);
            }

            pImage.Clear();

            CurrImage = 0;
            NumImages = 0;
            DisplayImage(null);

            lbImageCount.Text = CurrImage.ToString() + "/" + NumImages.ToString();
        }
        /// <summary>
        /// Drag offsets for contrast (x) and brightness (y), clamped to the image panel size; both
        /// start at the panel centre, which maps to zero.
        /// </summary>
        private int deltax;
        private int deltay;

        /// <summary>
        /// A left-button drag over the image changes brightness vertically and contrast
        /// horizontally, recomputing the treated image on each move.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (TreatmentCursor != null)
            {
                Cursor = TreatmentCursor;
            }

            // Scale factors mapping a drag offset across the panel to a span of about 200, shifted
            // by -100 below.
            double offvalsY = 199.0 / pImagePanel.Height;
            double offvalsX = 199.0 / pImagePanel.Width;

            if (e.Button == MouseButtons.Left)
            {
                if (prevmousepoint.X == 0 && prevmousepoint.Y == 0)
                {
                    prevmousepoint = e.Location;
                    return;
                }

                // Moving up raises deltay and moving right raises deltax, so up brightens and
                // right adds contrast.
                deltay += prevmousepoint.Y - e.Location.Y;
                deltax += e.Location.X - prevmousepoint.X;

                // deltax is kept between 1 and the panel width, deltay between 0 and the panel
                // height.
                deltax = Math.Min(deltax, pImagePanel.Width);
                deltax = Math.Max(deltax, 1);

                deltay = Math.Min(deltay, pImagePanel.Height);
                deltay = Math.Max(deltay, 0);

                lbDeltaX.Text = deltax.ToString();
                lbDeltaY.Text = deltay.ToString();

                if (CurrImage > 0)
                {
                    ImgContainer image = pImage[CurrImage - 1];
                    // With the 312-pixel panel, deltay 0 gives -100 and 312 gives 199 - 100 = 99;
                    // the clamp keeps the value within -100 to 100 for any panel size.
                    image.Brightness = (short)(deltay * offvalsY - 100);
                    image.Brightness = Math.Min(image.Brightness, (short)100);
                    image.Brightness = Math.Max(image.Brightness, (short)-100);

                    image.Contrast = (short)(deltax * offvalsX - 100);
                    image.Contrast = Math.Min(image.Contrast, (short)100);
                    image.Contrast = Math.Max(image.Contrast, (short)-100);

                    // The readouts are updated through a queued call while the treatment below
                    // runs at once.
                    ImageDisplay.BeginInvoke(new TwainMethodInvoker(delegate()
                    {
                        lbBrightness.Text = image.Brightness.ToString();
                        lbContrast.Text = image.Contrast.ToString();
                        Update();
                    }));

                    // A brightness or contrast change turns off histogram stretch for this image.
                    image.Equalize = false;

                    ApplyTreatment(image);
                    
                    // Removing and reinserting the same object leaves the list order unchanged.
                    pImage.RemoveAt(CurrImage - 1);
                    pImage.Insert(CurrImage - 1, image);

                    DisplayImage(pImage[CurrImage - 1]);

                    // Keeps the readouts visible for three more animation ticks.
                    DisplayCountdown = 3;

                    SetTreatmentsState(true);
                }

                prevmousepoint = e.Location;
            }
            else
            {
                // Releasing the button resets the start point, so the next drag does not jump from
                // the old position.
                prevmousepoint.X = prevmousepoint.Y = 0;
            }
        }
        /// <summary>
        /// Rebuilds image.Image from a fresh copy of OriginalImage, applying inversion, gamma,
        /// brightness, contrast and histogram stretch in that fixed order; any settings at their
        /// neutral value are skipped.
        /// </summary>
        private void ApplyTreatment(ImgContainer image)
        {
            try
            {
                // Starting from OriginalImage each time means treatments never stack: moving the
                // gamma bar from 120 to 80 applies 80 once, not both values.
                PDSImage pImage = new PDSImage(image.OriginalImage);

                if (image.Inversion)
                {
                    InvertImage(pImage);
                }
                if (image.Gamma != 100)
                {
                    // Gamma is passed as the bar value, where 100 means 1.00 and is skipped above.
                    BaseFilter filt = new GammaCorrectionFilter(image.Gamma, true);
                    filt.ApplyFilter(pImage.FilterImage);
                }
                if (image.Brightness != 0)
                {
                    BaseFilter filt = new BrightnessAdjustmentFilter((short)image.Brightness, true);
                    filt.ApplyFilter(pImage.FilterImage);
                }
                if (image.Contrast != 0)
                {
                    BaseFilter filt = new ContrastAdjustmentFilter(image.Contrast, true);
                    filt.ApplyFilter(pImage.FilterImage);
                }
                if (image.Equalize)
                {
                    BaseFilter filt = new HistogramStretchFilter(5, 5);
                    filt.ApplyFilter(pImage.FilterImage);
                }

                // On failure image.Image keeps its previous contents and the exception is only
                // traced.
                image.Image = pImage;
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("ApplyFilter failed", ex);
            }
        }
        private void toolTip1_Popup(object sender, PopupEventArgs e)
        {
        }
        /// <summary>
        /// Inverts 16-bit pixels in place by replacing each value v with 65535 - v, so 0 becomes
        /// 65535 and 1000 becomes 64535.
        /// </summary>
        private unsafe void InvertImage(PDSImage image)
        {
            try
            {
                fixed (byte* p = &image.FilterImage.Pixels[0])
                {
                    ushort* pShort = (ushort*)p;

                    // Rows are padded to whole 32-bit words: width 101 at 2 bytes is 202 bytes,
                    // giving 51 words per row.
                    ushort NumDWordsInLine = (ushort)(((image.ImageWidth * 16 / 8) + 3) / 4);

                    for (int i = 0; i < image.ImageHeight; ++i)
                    {
                        // Two 16-bit values per word, so a 101-pixel row walks 102 values, the
                        // last being row padding; the pointer thus moves row by row without a
                        // separate stride.
                        for (int j = 0; j < NumDWordsInLine * 2; j++)
                        {
                            *pShort = (ushort)(65535 - *pShort);
                            pShort++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("InvertImage: exception", ex);
            }
        }
        /// <summary>
        /// Toggles inversion for the current image and rebuilds it; the toggle is kept on the
        /// image, so it survives later treatments but Undo clears it.
        /// </summary>
        private void pbInvert_Click(object sender, EventArgs e)
        {
            if (CurrImage > 0)
            {
                try
                {
                    ImgContainer image = pImage[CurrImage - 1];

                    if (image.Inversion)
                    {
                        image.Inversion = false;
                    }
                    else
                    {
                        image.Inversion = true;
                    }

                    ApplyTreatment(image);
                    pImage.RemoveAt(CurrImage - 1);
                    pImage.Insert(CurrImage - 1, image);
                    DisplayImage(image);
                }
                catch (Exception ex)
                {
                    MelraviaTrace.TraceException("pbInvert_Click failed", ex);
                }
            }
        }
        /// <summary>
        /// Returns a new image rotated a quarter turn clockwise by walking the output row by row
        /// and reading 16-bit values from the source; on error the unchanged input is returned.
        /// </summary>
        private unsafe PDSImage Rotate90(PDSImage image)
        {
            try
            {
                PDSImage newimage = new PDSImage();

                newimage.ImgMode = image.ImgMode;
                newimage.Chromaticity = image.Chromaticity;
                newimage.DpiX = image.DpiX;
                newimage.DpiY = image.DpiY;
                newimage.SensorSerialNumber = image.SensorSerialNumber;
                newimage.UnitSerialNumber = image.UnitSerialNumber;

                // Padding bytes at the end of each new row: the new row holds ImageHeight pixels,
                // e.g. old height 3 at 16 bits is 6 bytes, rounded up to 8, so 2 bytes of padding.
                ushort nPixelIndent = (ushort)(((((image.ImageHeight * image.FilterImage.NumBitsPerPixel) / 8 + 3) / 4) * 4) - ((image.ImageHeight * image.FilterImage.NumBitsPerPixel) / 8));

                newimage.ImageWidth = image.ImageHeight;
                newimage.ImageHeight = image.ImageWidth;

                // The new row length in 32-bit words is based on the old height, which becomes the
                // new width.
                newimage.FilterImage.NumLineDWords = (ushort)(((image.ImageHeight * image.FilterImage.NumBitsPerPixel) / 8 + 3) / 4);
                newimage.FilterImage.Pixels = new byte[((newimage.FilterImage.NumLineDWords) * 4) * (int)newimage.ImageHeight];

                // Byte length of one source row, used to step between source rows.
                ushort nTmpLineWidth = (ushort)((image.FilterImage.NumLineDWords) * 4);

                fixed (byte* p = &image.FilterImage.Pixels[0])
                {
                    fixed (byte* p1 = &newimage.FilterImage.Pixels[0])
                    {
                        ushort* pNew = (ushort*)p1;
                        ushort* pOld = (ushort*)p;

                        // Output pixel (x, y) comes from source row ImageHeight - 1 - x, column y:
                        // for a 4 x 3 source, output (0,0) reads source row 2, column 0, the
                        // bottom-left pixel.
                        for (int y = 0; y < newimage.ImageHeight; ++y)
                        {
                            for (int x = 0; x < newimage.ImageWidth; ++x)
                            {
                                *pNew++ = *((ushort*)(pOld + y) + (((image.ImageHeight - 1 - x) * nTmpLineWidth) / 2));
                            }

                            // Skips the padding at the end of each output row, counted in 16-bit
                            // units, so 2 bytes skip one value.
                            pNew = pNew + nPixelIndent / 2;
                        }
                        return newimage;
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Rotate90 failed", ex);

                return image;
            }
        }
        /// <summary>
        /// Flips OriginalImage itself, so the flip persists through later treatments and through
        /// Undo, then rebuilds the treated image from it.
        /// </summary>
        private void lbFlipv_Click(object sender, EventArgs e)
        {
            if (CurrImage > 0)
            {
                ImgContainer image = pImage[CurrImage - 1];
                FlipImageFilter filt = new FlipImageFilter(false, true);
                filt.ApplyFilter(image.OriginalImage.FilterImage);
                ApplyTreatment(image);
                pImage.RemoveAt(CurrImage - 1);
                pImage.Insert(CurrImage - 1, image);
                DisplayImage(pImage[CurrImage - 1], 0, true);
            }
        }
        /// <summary>
        /// Same as the other flip button with the filter flags reversed; the change is made to
        /// OriginalImage and then retreated.
        /// </summary>
        private void pbFlip_Click(object sender, EventArgs e)
        {
            if (CurrImage > 0)
            {
                ImgContainer image = pImage[CurrImage - 1];
                FlipImageFilter filt = new FlipImageFilter(true, false);
                filt.ApplyFilter(image.OriginalImage.FilterImage);
                ApplyTreatment(image);
                pImage.RemoveAt(CurrImage - 1);
                pImage.Insert(CurrImage - 1, image);
                DisplayImage(pImage[CurrImage - 1], 0, true);
            }
        }
        /// <summary>
        /// Rotates OriginalImage a quarter turn and rebuilds the treated image, so the rotation
        /// persists through treatments and Undo.
        /// </summary>
        private void pbRotate_Click_1(object sender, EventArgs e)
        {
            if (CurrImage > 0)
            {
                ImgContainer image = pImage[CurrImage - 1];
                // If the rotation fails, Rotate90 returns its input, so the image is left as it
                // was.
                PDSImage newimage = Rotate90(image.OriginalImage);
                image.OriginalImage = new PDSImage(newimage);
                ApplyTreatment(image);
                pImage.RemoveAt(CurrImage - 1);
                pImage.Insert(CurrImage - 1, image);
                DisplayImage(pImage[CurrImage - 1], 0, true);
            }
        }
        /// <summary>
        /// Updates the gamma readout and, when an image is selected, stores the bar value on it and
        /// retreats it; with no image only the readout changes.
        /// </summary>
        private void OnGammaScroll(object sender, EventArgs e)
        {
            lbFilterValue.Text = ((double)(tbGamma.Value / 100.0)).ToString("F02", ci);

            if (CurrImage > 0)
            {
                ImgContainer image = pImage[CurrImage - 1];

                // The image keeps the raw bar value, e.g. 150 for 1.50.
                image.Gamma = (ushort)tbGamma.Value;

                image.Equalize = false;

                ApplyTreatment(image);

                pImage.RemoveAt(CurrImage - 1);
                pImage.Insert(CurrImage - 1, image);

                DisplayImage(pImage[CurrImage - 1]);
            }
        }
        /// <summary>
        /// Opens a zoom window for the current image unless one is already open.
        /// </summary>
        private void pbZoom_Click(object sender, EventArgs e)
        {
            // ZoomActive is set and cleared by events from the zoom window, not here, so a second
            // click before that event arrives can open another window.
            if (CurrImage > 0 && ZoomActive == false)
            {
                ImgContainer image = pImage[CurrImage - 1];

                ZoomDlg = new Zoom(image);
                ZoomDlg.CloseingEvent +=
                    new InComingTwainEventHandler(ZoomEventProcessor);
                ZoomDlg.Show();
            }
        }
        /// <summary>
        /// A closing event allows a new zoom window; any other event marks one as open so
        /// DisplayImage keeps it updated.
        /// </summary>
        private void ZoomEventProcessor(Object sender, TwainEventArgs args)
        {
            if (args.Closing)
            {
                ZoomActive = false;
            }
            else
            {
                ZoomActive = true;
            }
        }
        private void ImageDisplay_DoubleClick(object sender, EventArgs e)
        {
            pbZoom_Click(sender, e);
        }
        /// <summary>
        /// Resets gamma, brightness, contrast and inversion and shows OriginalImage; flips and
        /// rotations stay because they changed OriginalImage.
        /// </summary>
        private void pbUndo_Click(object sender, EventArgs e)
        {
            if (CurrImage > 0)
            {
                ImgContainer image = pImage[CurrImage - 1];
                // Image and OriginalImage now refer to the same object; the next ApplyTreatment
                // replaces Image with a new copy, leaving OriginalImage untouched.
                image.Image = image.OriginalImage;
                image.Gamma = 100;
                image.Brightness = 0;
                image.Contrast = 0;
                image.Inversion = false;

                // Re-centring the drag offsets makes the next drag start again from zero
                // brightness and contrast.
                deltax = pImagePanel.Width / 2;
                deltay = pImagePanel.Height / 2;

                tbGamma.Value = 100;
                lbFilterValue.Text = ((double)(tbGamma.Value / 100.0)).ToString("F02", ci);

                DisplayImage(image);
            }
        }


        /// <summary>
        /// Sets the appearance of the cusor when the mouse leaves the image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeave(object sender, EventArgs e)
        {
            Cursor = Cursors.Default;
        }

        // LoadImage using filestream is entry point for drop file each format is handled
        // BMP and JPEG are grayscale 8, TIFF is grayscale 16.
        [STAThread]
        private void OnDragDropFile(object sender, DragEventArgs e)
        {
            // Each dropped path is checked against BMP, TIF, JPG and TIC; an exception from any
            // file ends the loop, so later files in the same drop are not handled.
            string[] strFilePath = (string[])e.Data.GetData(DataFormats.FileDrop);

            try
            {

                foreach (string fname in strFilePath)
                {
                    // The checks are substring tests on the upper-cased full path, so ".TIFF" also
                    // matches ".TIF" and one path can match more than one branch.
                    string fextension = fname.ToUpper();

                    if (fextension.Contains(".BMP"))
                    {
                        PDSImage Image = new PDSImage();
                        Stream ImageStreamSource = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read);

                        if (Image != null)
                        {
                            // The file is wrapped in a fake completed image message so it goes
                            // through DeviceMsgHandler like a captured image: the 30-image cap,
                            // display, and saving to the storage folder.
                            DeviceMessageArgs msgArgs = new DeviceMessageArgs();
                            msgArgs.SrvMessage = new DeviceMessage();
                            msgArgs.SrvMessage.IsImage = true;
                            msgArgs.SrvMessage.IsCorrect = true;
                            msgArgs.SrvMessage.IsImageCompleted = true;
                            msgArgs.SrvMessage.PdsImage = new PDSImage();
                            msgArgs.SrvMessage.PdsImage.FilterImage = LoadImage(ImageStreamSource, "BMP");
                            msgArgs.SrvMessage.PdsImage.Chromaticity = ImageChromaticity.GrayScale;
                            msgArgs.SrvMessage.PdsImage.ImageHeight = (uint)(msgArgs.SrvMessage.PdsImage.FilterImage.Size.H);
                            msgArgs.SrvMessage.PdsImage.ImageWidth = (uint)(msgArgs.SrvMessage.PdsImage.FilterImage.Size.W);
                            msgArgs.SrvMessage.PdsImage.ImgMode = ImageMode.BPP16;
                            msgArgs.SrvMessage.PdsImage.SensorSerialNumber = "";
                            msgArgs.SrvMessage.PdsImage.UnitSerialNumber = "";
                            ImageStreamSource.Close();
                            // Dropping happens on the UI thread, so the message is handled at
                            // once.
                            MyDeviceMessageHandler(sender, msgArgs);
                        }
                    }
                    if (fextension.Contains(".TIF"))
                    {
                        PDSImage Image = new PDSImage();
                        Stream ImageStreamSource = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read);

                        if (Image != null)
                        {
                            DeviceMessageArgs msgArgs = new DeviceMessageArgs();
                            msgArgs.SrvMessage = new DeviceMessage();
                            msgArgs.SrvMessage.IsImage = true;
                            msgArgs.SrvMessage.IsCorrect = true;
                            msgArgs.SrvMessage.IsImageCompleted = true;
                            msgArgs.SrvMessage.PdsImage = new PDSImage();
                            msgArgs.SrvMessage.PdsImage.FilterImage = LoadImage(ImageStreamSource, "TIFF");
                            msgArgs.SrvMessage.PdsImage.Chromaticity = ImageChromaticity.GrayScale;
                            msgArgs.SrvMessage.PdsImage.ImageHeight = (uint)(msgArgs.SrvMessage.PdsImage.FilterImage.Size.H);
                            msgArgs.SrvMessage.PdsImage.ImageWidth = (uint)(msgArgs.SrvMessage.PdsImage.FilterImage.Size.W);
                            msgArgs.SrvMessage.PdsImage.ImgMode = ImageMode.BPP16;
                            msgArgs.SrvMessage.PdsImage.SensorSerialNumber = "";
                            msgArgs.SrvMessage.PdsImage.UnitSerialNumber = "";
                            ImageStreamSource.Close();
                            MyDeviceMessageHandler(sender, msgArgs);
                        }
                    }
                    if (fextension.Contains(".JPG"))
                    {
                        PDSImage Image = new PDSImage();
                        Stream ImageStreamSource = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read);

                        if (Image != null)
                        {
                            DeviceMessageArgs msgArgs = new DeviceMessageArgs();
                            msgArgs.SrvMessage = new DeviceMessage();
                            msgArgs.SrvMessage.IsImage = true;
                            msgArgs.SrvMessage.IsCorrect = true;
                            msgArgs.SrvMessage.IsImageCompleted = true;
                            msgArgs.SrvMessage.PdsImage = new PDSImage();
                            msgArgs.SrvMessage.PdsImage.FilterImage = LoadImage(ImageStreamSource, "JPG");
                            msgArgs.SrvMessage.PdsImage.Chromaticity = ImageChromaticity.GrayScale;
                            msgArgs.SrvMessage.PdsImage.ImageHeight = (uint)(msgArgs.SrvMessage.PdsImage.FilterImage.Size.H);
                            msgArgs.SrvMessage.PdsImage.ImageWidth = (uint)(msgArgs.SrvMessage.PdsImage.FilterImage.Size.W);
                            msgArgs.SrvMessage.PdsImage.ImgMode = ImageMode.BPP16;
                            msgArgs.SrvMessage.PdsImage.SensorSerialNumber = "";
                            msgArgs.SrvMessage.PdsImage.UnitSerialNumber = "";
                            ImageStreamSource.Close();
                            MyDeviceMessageHandler(sender, msgArgs);
                        }
                    }
                    // TIC files are loaded directly, as at start-up, and past the 30-image cap
                    // they are shown but not kept.
                    if (fextension.Contains(".TIC"))
                    {
                        ImgContainer im = new ImgContainer();
                        im.Load(fname);
                        if (NumImages < maximages)
                        {
                            pImage.Add(im);
                            CurrImage++;
                            NumImages++;
                        }

                        DisplayImage(im, 0, true);
                        lbImageCount.Text = CurrImage.ToString() + "/" + NumImages.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("DragDrop failed", ex);
            }
        }
        /// <summary>
        /// This method allows us to know what to do with the drag effect. 
        /// 
        /// This is needed on tablet PC's because the drop on the canvas works on PC's automatically but not
        /// on the table PC's
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [STAThread]
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, matching what OnDragDropFile reads.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.All;
            else
                e.Effect = DragDropEffects.None;
        }
        /// <summary>
        /// Reads a stream from its current position into memory and returns a 16-bit grey image,
        /// throwing ArgumentOutOfRangeException unless the data is single-sample 16-bit; any type
        /// other than "TIFF" leaves gray16 false and so always throws.
        /// </summary>
        public static PFImage LoadImage(Stream stream, string imgtype)
        {
            PFImage tempImage = null;
            bool gray16 = false;
            string _imgtype = imgtype;

            switch (_imgtype)
            {
                case "TIFF":
                    // Only the first page of a multi-page TIFF is used. PFImage reads it through
                    // LibTiff.NET and widens 8-bit and colour pages, so the page's own format is
                    // read first for the Gray16 check below.
                    byte[] file = new BinaryReader(stream).ReadBytes((int)(stream.Length - stream.Position));
                    using (Tiff tiff = Tiff.ClientOpen("TIFF", "r", new MemoryStream(file), new TiffStream()))
                    {
                        gray16 = tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt() == 16
                              && tiff.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt() == 1;
                    }
                    // Height and width are stored as ushort, so PFImage throws for a page above
                    // 65535 pixels on either side instead of truncating. Rows are padded to whole
                    // 32-bit words: width 101 at 16 bits is 202 bytes, stored as 51 words (204).
                    tempImage = new PFImage(new MemoryStream(file), "TIFF");
                    break;
                default:
                    break;

            }

            // The check runs after the image has been built, so an 8-bit TIFF is decoded and then
            // rejected.
            if (!gray16)
            {
                throw new ArgumentOutOfRangeException("imgtype", imgtype, "The image has to be in 16-bit grayscale format.");
            }

            return tempImage;
        }

        /// <summary>
        /// Opens a non-modal notes window for the current image, or for the default settings when
        /// no image is selected, and disables the notepad button until the window reports closing.
        /// </summary>
        private void OnNotePadClick(object sender, MouseEventArgs e)
        {
            if (NotesActive == false)
            {
                NotesForm form;
                if (CurrImage > 0)
                {
                    ImgContainer image = pImage[CurrImage - 1];

                    // Empty fields on the image are filled from the saved defaults before the
                    // window opens.
                    if (image.PatientName.Length == 0) image.PatientName = DefaultSettings.PatientName;
                    if (image.PracticeName.Length == 0) image.PracticeName = DefaultSettings.PracticeName;
                    if (image.kV.Length == 0) image.kV = DefaultSettings.kV;
                    if (image.mA.Length == 0) image.mA = DefaultSettings.mA;
                    if (image.mS.Length == 0) image.mS = DefaultSettings.mS;
                    if (image.Projection.Length == 0) image.Projection = DefaultSettings.Projection;

                    form = new NotesForm(image);
                }
                else
                {
                    form = new NotesForm(DefaultSettings);
                }

                NotesActive = true;
                pNotepad.Enabled = false;

                form.CloseingEvent +=
                    new InComingTwainEventHandler(NotesEventProcessor);
                form.Show();
                // Placed at an offset of 15, 20 from the form's own position.
                form.SetDesktopLocation(this.Location.X + 15, this.Location.Y + 20);
            }
        }
        /// <summary>
        /// Receives edits from the notes window; a closing event re-enables the button, any other
        /// event copies the edited fields to the current image or, with none selected, to the
        /// defaults.
        /// </summary>
        private void NotesEventProcessor(Object sender, TwainEventArgs args)
        {
            if (args.Closing == true)
            {
                NotesActive = false;
                pNotepad.Enabled = true;
                return;
            }

            NotesActive = true;

            if (CurrImage > 0)
            {
                ImgContainer image = pImage[CurrImage - 1];

                image.PatientName = args.PatientName;
                image.PracticeName = args.ClinicName;
                image.kV = args.kV;
                image.mA = args.mA;
                image.mS = args.mS;
                image.Projection = args.Projection;
            }
            else
            {
                DefaultSettings.PatientName = args.PatientName;
                DefaultSettings.PracticeName = args.ClinicName;
                DefaultSettings.kV = args.kV;
                DefaultSettings.mA = args.mA;
                DefaultSettings.mS = args.mS;
                DefaultSettings.Projection = args.Projection;
            }//end else condition

            // The device is always sent the default patient and practice names, so edits made for
            // an image are not sent.
            if (DeviceClient != null && this.cbDeviceList.Items.Count > 0)
            {
                DeviceClient.SendSetParam(PatientNameFiled, DefaultSettings.PatientName);
                DeviceClient.SendSetParam(ClinicNameField, DefaultSettings.PracticeName);
            }
        }

        /// <summary>
        /// Processes the window messages of the form.
        /// </summary>
        /// <param name="m"></param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // Every message goes to the base form; nothing is handled here.
            switch (m.Msg)
            {
                default:
                    break;
            }
            base.WndProc(ref m);
        }

        //Form events handlers
        private void PTwain_Load(object sender, EventArgs e)
        {
            // The wait cursor is reset in LoadDevices' finally block.
            Cursor = Cursors.WaitCursor;

            // Loading the list also selects a device through the combo box event.
            int deviceNum = LoadDevices();

            if (deviceNum < 1)
            {
                pDeviceStatus.Image = null;
                pDeviceStatus.ImageHover = null;
                pDeviceStatus.ImageNotSelected = null;
                pDeviceStatus.ImagePressed = null;
            }

            // The timer fires on a pool thread at once and then every second, driving the readout
            // countdown.
            animationTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnAnimationTimeout),
                null,
                0, // Start immediately, so 0 duetime
                1000  // 1000 millisecond timeout
                );

            DefaultSettings.Reload();

            // Queued so the unprocessed-image prompt runs after Load returns instead of inside it.
            BeginInvoke(new TwainMethodInvoker(delegate()
            {
                LoadUnprocessedImages(ImageStoragePath);
            }));

        }
        /// <summary>
        /// Closing goes through PTwain_FormClosing, which may still cancel it.
        /// </summary>
        private void Exit_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Asks before discarding held images unless a transfer was requested; on continue it stops
        /// any acquisition, releases the device client and timers, and in the finally block saves
        /// settings and marks the transfer as ended.
        /// </summary>
        private void PTwain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Answering No cancels the close and the finally block then skips saving and the
                // status change.
                if ((CurrImage > 0) && TransferInProgress == false)
                {
                    MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                    DialogResult result;

                    result = MessageBox.Show(
                        Rules.GetString("PTWAIN_DISCARD_IMAGES"),
                        Rules.GetString("PTWAIN"),
                        buttons);

                    if (result == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                // Stops a running acquisition first so its thread is not left waiting on a
                // released device.
                pbStop_Click(sender, e);
                SetTreatmentsState(true);
                this.WindowState = FormWindowState.Minimized;
                try
                {
                    if (DeviceClient != null)
                    {
                        DeviceClient.Dispose();
                    }
                }
                catch (Exception dx)
                {
                    MelraviaTrace.TraceWarning("DeviceClient Dispose Exception:"+dx.Message);
                }

                if (animationTimer != null)
                {
                    animationTimer.Dispose();
                    animationTimer = null;
                }
                if (acqusitionTimer != null)
                {
                    acqusitionTimer.Dispose();
                    acqusitionTimer = null;
                }
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceWarning("Form Closing failed" + ex.Message + ex.StackTrace.ToString());
            }
            finally
            {
                // ImgStatus becomes TransferEnd only when the form really closes.
                if (e.Cancel == false)
                {
                    DefaultSettings.Save();
                    ImgStatus = (int)ImageStatus.TransferEnd;
                }
            }
        }
        private void PTwain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }
        private void OnExitMouseDown(object sender, MouseEventArgs e)
        {
            pbExit.BackgroundImage = bitmapPowerOffSelected;
        }
        private void OnExitMouseUp(object sender, MouseEventArgs e)
        {
            pbExit.BackgroundImage = bitmapPowerOff;
        }
        /// <summary>
        /// Saves the current treated image in the format chosen by the file name; with no image
        /// selected nothing happens.
        /// </summary>
        private void OnSaveClick(object sender, MouseEventArgs e)
        {
            if (CurrImage < 1)
            {
                return;
            }
            ImgContainer image = pImage[CurrImage - 1];

            SaveFileDialog fd = new SaveFileDialog();

            // Image resolution
            double dpiX = 264.5833333333333;
            // Passed to SaveFrame; for TIFF this becomes 264.5833 / 0.0254 = 10416.67, rounded to
            // 10417.
            double dpiY = 264.5833333333333;
            
            fd.Filter = "16bit Tiff image(*.tiff)|*.tiff|JPeg image(*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp|All files (*.*)|*.*";
            fd.FilterIndex = 1;
            fd.RestoreDirectory = true;

            if (fd.ShowDialog() == DialogResult.OK)
            {
                Stream strfile = fd.OpenFile();
                try
                {
                    // The format is chosen by case-sensitive substring tests on the name, so a
                    // name matching none of them writes nothing to the opened stream.
                    if (fd.FileName.Contains(".jpg"))
                    {
                        SaveFrame(image.Image.FilterImage, ImageFormat.Jpeg, strfile, dpiX, dpiY, true);
                    }

                    if (fd.FileName.Contains(".tiff"))
                    {
                        SaveFrame(image.Image.FilterImage, ImageFormat.Tiff, strfile, dpiX, dpiY, true);
                    }

                    if (fd.FileName.Contains(".bmp"))
                    {
                        SaveFrame(image.Image.FilterImage, ImageFormat.Bmp, strfile, dpiX, dpiY, true);
                    }
                }
                catch (Exception ex)
                {
                    MelraviaTrace.TraceException("SaveClick failed", ex);
                }

                strfile.Close();
            }
        }
        /// <summary>
        /// Writes a 16-bit grey TIFF through PFImage when raw16bit is set and the format is TIFF;
        /// every other combination goes through a 24-bit Bitmap.
        /// </summary>
        public void SaveFrame(PFImage pfimage,
            ImageFormat format,
            Stream stream,
            double dpiX,
            double dpiY,
            bool raw16bit)
        {
            // raw16bit writes TIFF through PFImage as 16-bit grey (its rows are NumLineDWords x 4
            // bytes apart, so 51 words gives 204); the resolution goes in pixels per metre.
            if (raw16bit && format.Equals(ImageFormat.Tiff))
            {
                pfimage.SaveToTiff(stream, (uint)Math.Round(dpiX / 0.0254), (uint)Math.Round(dpiY / 0.0254));
                return;
            }

            // Otherwise 8-bit grey (the high byte of each pixel) through System.Drawing.
            using (Bitmap bitmap = pfimage.ToBitmap(System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                // Here the resolution is given in dots per inch as passed, with no unit change.
                bitmap.SetResolution((float)dpiX, (float)dpiY);
                bitmap.Save(stream, format);
            }
        }

        /// <summary>
        /// Turns on histogram stretch for the current image and rebuilds it; a later gamma or
        /// brightness/contrast change turns it off again.
        /// </summary>
        private void pbHistStretch_Click(object sender, EventArgs e)
        {
            if (CurrImage > 0)
            {
                ImgContainer image = pImage[CurrImage - 1];

                image.Equalize = true;
                ApplyTreatment(image);
                DisplayImage(pImage[CurrImage - 1], 0, true);
            }
        }

        /// <summary>
        /// Wired to the notepad button in the designer; forwards to the handler that opens the
        /// notes window.
        /// </summary>
        private void OnNotepadClick(object sender, MouseEventArgs e)
        {
            OnNotePadClick(sender, e);
        }

        /// <summary>
        /// Overridden implementation of the On Paint event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            System.Drawing.Color startColor = BackColor;
            System.Drawing.Color endColor = this.ForeColor;

            // Fills the whole form with a diagonal gradient from BackColor to ForeColor before
            // normal painting; with both set to the same colour in the designer the fill is
            // uniform.
            System.Drawing.Drawing2D.LinearGradientBrush myLinearGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, 0), new Point(Width, Height), startColor, endColor);
            Graphics g = CreateGraphics();

            g.FillRectangle(myLinearGradientBrush, new Rectangle(0, 0, Width, Height));
            base.OnPaint(e);
        }


        #region Settings
        /// <summary>
        /// Shows the settings dialog modally; applied changes are saved at once and the
        /// transfer-all button follows the new value.
        /// </summary>
        private void pbSettings_Click(object sender, EventArgs e)
        {
            try
            {
                TwainConfiguration config = new TwainConfiguration();
                config.MultiImageTransfer = this.DefaultSettings.MultiImageTransfer;
                config.TopMost = this.DefaultSettings.TopMost;

                // send self to the back to allow modal config settings
                this.SendToBack();
                config.ShowDialog();

                // TopMost is only read in the constructor, so a changed value takes effect the
                // next time the form is created.
                if (config.ApplyChanges)
                {
                    DefaultSettings.MultiImageTransfer = config.MultiImageTransfer;
                    DefaultSettings.TopMost = config.TopMost;
                    DefaultSettings.Save();

                    //update the UI based on settings    
                    pbGetAll.Visible = config.MultiImageTransfer;
                }//end if (config.ApplyChanges) 
            }
            catch (Exception ex)
            {
                MelraviaTrace.TraceException("Settings processing failed - ", ex);

            }
        }
        #endregion
    }//end class PTwain :Form 
};
