/*
 * Runs the main window of the touch control panel. It first loads configuration, images, logs,
 * languages and screens behind a splash control. After that it drives the screens from three
 * control-module callbacks: STM messages, process-owner (workstation) messages and a heartbeat.
 * Each callback arrives off the UI thread and is handed to the UI thread by BeginInvoke, where the
 * Process* methods update the screens and ModuleConfiguration and reply through
 * ControlModuleManager. ChangeState keeps the panel state in CurrentState under StateLock, sets
 * which controls and screen show for that state, and reports the state to the STM. While the
 * message center is open, state changes record their target in Screens.PreviousScreen, and
 * OnCloseMessageCenter later restores it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.IO;

using SolriDor.Panoramic.WinCE;
using SolriDor.ProductPAN;
using SolriDor.Panoramic.ControlModuleManager;
using static SolriDor.Panoramic.WinCE.JawShapes;

namespace SolriDor.Panoramic.WinCE
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Starts at CmConnected, which no startup code asks for. That way the first
        /// ChangeState(CmInitializing) from FormMain_Load differs from the current value and runs
        /// its splash branch. It is volatile because ProcessStmMessage, OnCloseMessageCenter, the
        /// ModeIndex handling and the spine-compensation handler read it outside the lock.
        /// </summary>
        private volatile StmControlModuleState CurrentState = StmControlModuleState.CmConnected;
        /// <summary>
        /// ChangeState and OnCloseMessageCenter both take this lock. Reading CurrentState, deciding
        /// the screen and storing the new state therefore happen as one step and cannot interleave
        /// with each other.
        /// </summary>
        private readonly Object StateLock = new Object(); // synchronization object used to change state

        // State Screens
        ScreenAcquisition scrnAcquisition;
        ScreenSystemCenter scrnHelp;
        ScreenOptions scrnOptions;
        ScreenService scrnService;
        ScreenPassword scrnPassword;
        ScreenProfileProperties scrnProfileProperties;
        ScreenkVmAProperties scrnkVmAProperties;
        ScreenLog scrnLog;
        ScreenPreview scrnPreview;
        ScreenMessage scrnMessage;
        ScreenWizard scrnWizard;
        /// <summary>
        /// The designer adds this control first, so it sits at the top of the z-order while the
        /// rest load. ChangeState hides it and brings scrnAcquisition forward on the first move out
        /// of CmInitializing, to either the connected or the disconnected state.
        /// </summary>
        SplashControl splashScreenControl;

        // Other Screens
        FormMessage NotificationForm = new FormMessage();

        /// <summary>
        /// Images keyed by name in sorted key order. The property below hands out and replaces the
        /// whole list, not a copy.
        /// </summary>
        private SortedList<String, Bitmap> transitionImages = new SortedList<String, Bitmap>();
        public SortedList<String, Bitmap> TransitionImages
        {
            get
            {
                return transitionImages;
            }
            set
            {
                transitionImages = value;
            }
        }
        public Bitmap PanelPicture;
        public PictureBox PanelFlipBox;
        /// <summary>
        /// The same 800 by 480 size that FormMain_Load later gives the client area.
        /// </summary>
        public Bitmap DoubleBufferImage;
        /// <summary>
        /// Off-screen bitmap that OnPaint copies to the window. It is sized once, from the form
        /// size at construction time.
        /// </summary>
        Bitmap offBitmap;
        /// <summary>
        /// Drawing surface bound to offBitmap. OnPaint clears it to the form's background colour
        /// before each copy.
        /// </summary>
        Graphics gxBuffer;
        CultureInfo ci;

        /// <summary>
        /// Startup order matters here. Configuration comes first because the language choice
        /// depends on it, then the designer controls, the off-screen buffer and the control-module
        /// callbacks. Last come the window-style settings, which override the designer's maximized,
        /// borderless form.
        /// </summary>
        public FormMain()
        {
            // Must run before anything reads ModuleConfiguration. The language test just below and
            // every later Load* step depend on the values it fills in.
            ModuleConfiguration.Load();
            // An empty language setting falls back to English ("en"). Any other value is used as a
            // culture name, so an unknown name makes the CultureInfo constructor throw, and the
            // constructor does not catch that.
            if (ModuleConfiguration.General.Language != "")
            {
                Translator.CurrentCulture = new CultureInfo(ModuleConfiguration.General.Language);
            }
            else
            {
                Translator.CurrentCulture = new CultureInfo("en");
            }

            // Creates the twelve child controls (the splash and eleven scrn screens) and adds them
            // in designer order, so Controls index 0 is the splash.
            InitializeComponent();

            // Uses Width and Height as InitializeComponent left them. The size assigned a few
            // lines below does not resize this bitmap.
            offBitmap = new Bitmap(this.Width, this.Height);
            gxBuffer = Graphics.FromImage(offBitmap);
            
            // Buffer post-flip operations
            DoubleBufferImage = new Bitmap(800, 480);
            
            // Setup Control Module Manager
            InitializeControlModuleManager();
            // The designer set a maximized, borderless window. These lines replace that with a
            // fixed 800 by 600 outer frame, centred, with no control box, minimize or maximize
            // button, and no taskbar entry.
            this.Size = new System.Drawing.Size(800, 600);
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Normal;
            FormBorderStyle = FormBorderStyle.Fixed3D;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Form event handler for Main Form Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormMain_Load(object sender, EventArgs e)
        {
            // A single catch surrounds the whole load sequence. An exception from a step without
            // its own catch (LoadLanguages, LoadServiceScreen, the event wiring or ChangeState)
            // skips every later step, including the final move to CmInitializing.
            try
            {
                // An 800 by 480 client area matches DoubleBufferImage and the size the screens are
                // docked into.
                this.ClientSize = new System.Drawing.Size(800, 480);
                this.Update();
                this.Show();

                // The version shown on the system center screen comes from the executing
                // assembly's file ProductVersion and is written back into the configuration.
                ModuleConfiguration.General.Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                scrnHelp.SetValue(ScreenSystemCenter.VantageTouchValue.Version, ModuleConfiguration.General.Version);
                scrnHelp.SetValue(ScreenSystemCenter.WorkstationValue.Version, ModuleConfiguration.General.Version);
                // The protocol version is a fixed "13". ProcessHeartbeat formats the same "13"
                // into its protocol-mismatch message, so both must change together.
                scrnHelp.SetValue(ScreenSystemCenter.WorkstationValue.ProtocolVersion, "13");

                // Setup Control Module
                splashScreenControl.Visible = true;
                // The UI thread stays busy for the whole load. The explicit BringToFront and
                // Update calls are what make the splash paint before the first step starts.
                splashScreenControl.BringToFront();
                splashScreenControl.Update();

                // Each step follows the same pattern: show a translated status text, run one
                // loader, advance the progress bar, then force a repaint so the user sees progress
                // while the thread is blocked.
                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_RESOURCES");
                LoadImageResources();
                splashScreenControl.progressSplash.Value = 1;
                splashScreenControl.Update();

                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_LOGS");
                LoadModuleLogs();
                splashScreenControl.progressSplash.Value = 2;
                splashScreenControl.Update();

                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_BUTTONCONFIG");
                // Button setup runs before module configuration. The disabled and hidden options
                // are in place before LoadModuleConfiguration draws the toggle buttons.
                LoadButtonConfiguration();
                splashScreenControl.progressSplash.Value = 3;
                splashScreenControl.Update();

                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_CONFIG");
                // Pushes the saved settings into the screens and ends by signalling
                // ParametersChanged to the STM. It catches its own errors, so a bad value stops
                // that step but not the load.
                LoadModuleConfiguration();
                splashScreenControl.progressSplash.Value = 4;
                splashScreenControl.Update();

                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_LANGUAGE");
                // LoadLanguages has no catch of its own. A failure there ends the whole load
                // through the outer catch.
                LoadLanguages();
                splashScreenControl.progressSplash.Value = 5;
                splashScreenControl.Update();

                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_MSGCENTER");
                LoadMessageCenter();
                splashScreenControl.progressSplash.Value = 6;
                splashScreenControl.Update();

                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_PANELS");
                // Docks and translates every scrn screen and selects the acquisition screen. The
                // message screen's export button is forced visible afterwards, once all screens
                // exist.
                LoadPanels();
                this.scrnMessage.panbuttonExport.Visible = true;
                splashScreenControl.progressSplash.Value = 7;
                splashScreenControl.Update();

                splashScreenControl.lblStatus.Text = Translator.GetString("UI_LOAD_SERVICE");
                LoadServiceScreen();
                // Progress jumps from 7 to 9 here. ChangeState(CmInitializing) below sets the
                // final value of 10 together with the "Connecting" text.
                splashScreenControl.progressSplash.Value = 9;
                splashScreenControl.Update();

                // These handlers are attached only after the initial values were written.
                // LoadModuleConfiguration does not rely on them: it calls
                // panbuttonSpineCompensation_Click itself.
                scrnOptions.panbuttonSlideControls.Click += new EventHandler(SlideControlsChangedEventHandler);
                scrnOptions.panbuttonDosage.Click += new EventHandler(panbuttonDosage_Click);
                scrnOptions.panbuttonSpineCompensation.Click += new EventHandler(panbuttonSpineCompensation_Click);
                // When profile properties close, the acquisition screen's patient size is redrawn
                // and sent back to the workstation.
                scrnProfileProperties.OnProfilePropertiesClose += new EventHandler(scrnProfileProperties_OnProfilePropertiesClose);
                scrnProfileProperties.psPANTMJ.OnSelectionChanged += new EventHandler(psPANTMJ_OnSelectionChanged);
                scrnkVmAProperties.psPANTMJ.OnSelectionChanged += new EventHandler(kvma_psPANTMJ_OnSelectionChanged);
                // Lets the message screen's own close action go through the same PreviousScreen
                // restore as the remote MessageCenterClosed command.
                scrnMessage.MessageCenterClosed += new EventHandler(OnCloseMessageCenter);

                // Start Control Module
                ChangeState(StmControlModuleState.CmInitializing, null);
            }
            catch (Exception ex)
            {
                // Only logs. The form stays open with whatever steps completed, and CurrentState
                // remains CmConnected if the failure came before the last line.
                ModuleLog.ReportError("Form Load Exception: ", ex);
            }
        }

        /// <summary>
        /// Load the configured settings into the display components
        /// </summary>
        private void LoadModuleConfiguration()
        {
            try
            {
                // For each of the four patient profiles (Pedo, SmallAdult, Adult, LargeAdult), the
                // kV and mA labels are filled from the configuration. The jaw shape is converted
                // by name and then redrawn with ChangeShape, because setting CurrentShape alone is
                // followed in every case by an explicit redraw.
                scrnProfileProperties.lblPedokV.Text = ModuleConfiguration.ProfileProperties.Pedo_kV.ToString();
                scrnProfileProperties.lblPedomA.Text = ModuleConfiguration.ProfileProperties.Pedo_mA.ToString();
                scrnProfileProperties.jawShapePedo.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.Pedo_JawShape); ;
                scrnProfileProperties.jawShapePedo.ChangeShape(scrnProfileProperties.jawShapePedo.CurrentShape);

                scrnProfileProperties.lblSmallAdultkV.Text = ModuleConfiguration.ProfileProperties.SmallAdult_kV.ToString();
                scrnProfileProperties.lblSmallAdultmA.Text = ModuleConfiguration.ProfileProperties.SmallAdult_mA.ToString();
                scrnProfileProperties.jawShapeSmallAdult.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.SmallAdult_JawShape); ;
                scrnProfileProperties.jawShapeSmallAdult.ChangeShape(scrnProfileProperties.jawShapeSmallAdult.CurrentShape);

                scrnProfileProperties.lblAdultkV.Text = ModuleConfiguration.ProfileProperties.Adult_kV.ToString();
                scrnProfileProperties.lblAdultmA.Text = ModuleConfiguration.ProfileProperties.Adult_mA.ToString();
                scrnProfileProperties.jawShapeAdult.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.Adult_JawShape); ;
                scrnProfileProperties.jawShapeAdult.ChangeShape(scrnProfileProperties.jawShapeAdult.CurrentShape);

                scrnProfileProperties.lblLargeAdultkV.Text = ModuleConfiguration.ProfileProperties.LargeAdult_kV.ToString();
                scrnProfileProperties.lblLargeAdultmA.Text = ModuleConfiguration.ProfileProperties.LargeAdult_mA.ToString();
                scrnProfileProperties.jawShapeLargeAdult.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.LargeAdult_JawShape); ;
                scrnProfileProperties.jawShapeLargeAdult.ChangeShape(scrnProfileProperties.jawShapeLargeAdult.CurrentShape);

                // Both PAN/TMJ switches start on Value1. The labels written here are the non-TMJ
                // values, and the kV/mA screen's limit labels below match that selection.
                scrnProfileProperties.psPANTMJ.ChangeSelection(PanSwitch.SelectionType.Value1);
                scrnkVmAProperties.psPANTMJ.ChangeSelection(PanSwitch.SelectionType.Value1);

                // Non-TMJ voltage and current limits. kvma_psPANTMJ_OnSelectionChanged rewrites
                // these same labels with the TMJ limits when the switch moves to Value2.
                scrnkVmAProperties.lblMax_kV.Text = ModuleConfiguration.VoltageLimits.Max_kV.ToString();
                scrnkVmAProperties.lblMax_mA.Text = ModuleConfiguration.VoltageLimits.Max_mA.ToString();
                scrnkVmAProperties.lblMin_kV.Text = ModuleConfiguration.VoltageLimits.Min_kV.ToString();
                scrnkVmAProperties.lblMin_mA.Text = ModuleConfiguration.VoltageLimits.Min_mA.ToString();

                // Set image on control
                scrnOptions.panbuttonSlideControls.ToggleActivated = ModuleConfiguration.General.SlidingControls;
                // Sets the toggle state and redraws the button with the same value, so the button
                // image and its logical state agree.
                scrnOptions.panbuttonSlideControls.DrawButton(ModuleConfiguration.General.SlidingControls);
                // The sliding-control setting applies to five segment selectors and the mode
                // selector. SlideControlsChangedEventHandler applies the same six assignments when
                // the user flips the option.
                scrnAcquisition.sisSegment1.SlideEnabled = ModuleConfiguration.General.SlidingControls;
                scrnAcquisition.sisSegment2.SlideEnabled = ModuleConfiguration.General.SlidingControls;
                scrnAcquisition.sisSegment3.SlideEnabled = ModuleConfiguration.General.SlidingControls;
                scrnAcquisition.sisSegment4.SlideEnabled = ModuleConfiguration.General.SlidingControls;
                scrnAcquisition.sisSegment5.SlideEnabled = ModuleConfiguration.General.SlidingControls;
                scrnAcquisition.modeSelection1.SlideEnabled = ModuleConfiguration.General.SlidingControls;

                scrnOptions.panbuttonSpineCompensation.ToggleActivated = ModuleConfiguration.General.SpineCompensation;
                scrnOptions.panbuttonSpineCompensation.DrawButton(ModuleConfiguration.General.SpineCompensation);
                // Calling the click handler directly stores the toggle into SpineCompensation,
                // re-applies the projection and enables or disables the segments. It also sends
                // "ModeIndex=..." to the workstation, so loading the configuration always produces
                // that message.
                this.panbuttonSpineCompensation_Click(new object(), new EventArgs());

                scrnOptions.panbuttonDosage.ToggleActivated = ModuleConfiguration.General.DisplayDosage;
                scrnOptions.panbuttonDosage.DrawButton(ModuleConfiguration.General.DisplayDosage);
                // The dosage title and value labels follow the DisplayDosage setting only here.
                // The dosage button handler and the received ExposureDoseVisible parameter update
                // the configuration and the button but not these labels.
                scrnAcquisition.lblDosageTitle.Visible = ModuleConfiguration.General.DisplayDosage;
                scrnAcquisition.lblDosageValue_en.Visible = ModuleConfiguration.General.DisplayDosage;

                // Restores the acquisition choices in order: projection (with false as the second
                // argument), the mode selector to match, patient size, then jaw shape.
                scrnAcquisition.ChangeProjectionIndex(ModuleConfiguration.AcquisitionSetup.Projection, false);
                scrnAcquisition.modeSelection1.UpdateSelection(ModuleConfiguration.AcquisitionSetup.Projection);
                scrnAcquisition.ChangePatientSizeIndex(ModuleConfiguration.AcquisitionSetup.PatientSize, false);
                scrnAcquisition.ChangeJawIndex(ModuleConfiguration.AcquisitionSetup.JawShape);

                // Five segment flags from the configuration, in segment order one to five.
                scrnAcquisition.UpdateAllSegments( ModuleConfiguration.AcquisitionSetup.Segment1,
                                                    ModuleConfiguration.AcquisitionSetup.Segment2,
                                                    ModuleConfiguration.AcquisitionSetup.Segment3,
                                                    ModuleConfiguration.AcquisitionSetup.Segment4,
                                                    ModuleConfiguration.AcquisitionSetup.Segment5);

                // kV and mA are restored as indices, the same values StartupSynchronize sends as
                // KV and MA.
                scrnAcquisition.ChangeKVIndex(ModuleConfiguration.AcquisitionSetup.KVIndex);
                scrnAcquisition.ChangeMAIndex(ModuleConfiguration.AcquisitionSetup.MAIndex);

                // After every screen holds the configured values, the STM is told the parameters
                // changed so it can read them all at once.
                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
            }
            catch (Exception ex)
            {
                // Logs and stops at the failing assignment, so screens after it keep their
                // previous values.
                ModuleLog.ReportError("LoadConfiguration Error", ex);
            }
        }

        private void LoadModuleLogs()
        {
            try
            {
                // The log is opened before its folder path is read. winlogFilePath is taken after
                // OpenLog.
                ModuleLog.OpenLog();
                string logPath = ModuleLog.winlogFilePath;
                // Lists only *.txt files directly in the log folder. Each name is added without
                // its extension, in the order Directory.GetFiles returns them.
                string[] logFiles = Directory.GetFiles(logPath, "*.txt");

                foreach (string s in logFiles)
                {
                    String fileName = Path.GetFileNameWithoutExtension(s);
                    scrnLog.cmbLogFiles.Items.Add(fileName);
                }
                if (scrnLog.cmbLogFiles.Items[0].ToString() != null)
                {
                    // Makes the first listed log the initial selection in the log combo box.
                    scrnLog.cmbLogFiles.SelectedIndex = 0;
                }
            }
            catch (Exception exp)
            {
                // Any failure here, including a missing log folder, is logged and the log list
                // stays as far as it was filled.
                ModuleLog.ReportError("Load Module Logs", exp);
            }
        }

        /// <summary>
        /// Create Message System and Connect to Control Panel
        /// </summary>
        /// <returns></returns>
        private void LoadMessageCenter()
        {
            try
            {
                // Setup Messages grid control
                Shared.Messages.Columns.Add("Date");
                // Three text columns are added in the order Date, Component, Description. The
                // index-based ReadOnly lines below rely on that order.
                Shared.Messages.Columns.Add("Component");
                Shared.Messages.Columns.Add("Description");
                // Read-only columns stop edits from the grid, so entries are changed only through
                // scrnMessage.AddMessage and ClearMessages.
                Shared.Messages.Columns[0].ReadOnly = true;  // Date
                Shared.Messages.Columns[1].ReadOnly = true;  // Component
                Shared.Messages.Columns[2].ReadOnly = true;  // Description
                // Binds the grid to the shared table, so messages added anywhere appear in the
                // message center.
                scrnMessage.dgMessages.DataSource = Shared.Messages;
            }
            catch (Exception msg)
            {
                ModuleLog.ReportError("LoadMessageCenter() failure", msg);
            }
        }

        /// <summary>
        /// Load embedded images into the display components.
        /// </summary>
        private void LoadImageResources()
        {
            try
            {
                // Images are embedded in the executing assembly rather than read from disk.
                Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                // Manifest resource names are this namespace prefix plus the file name, and the
                // lookup is case-sensitive. A name that does not match exactly yields a null
                // stream.
                String resourcePath = "SolriDor.Panoramic.ModuleEmulator.Resources.";

                // A null stream makes the Bitmap constructor throw. The catch at the end logs it,
                // and every image after the failing one stays unloaded.
                scrnAcquisition.DownArrow = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "DownArrow.jpg"));
                scrnAcquisition.DownArrowPressed = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "DownArrowPressed.jpg"));
                scrnAcquisition.UpArrow = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "UpArrow.jpg"));
                scrnAcquisition.UpArrowPressed = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "UpArrowPressed.jpg"));

                // Both up buttons share one Bitmap instance, and so do both down buttons. The
                // pressed variants stay on scrnAcquisition for the press handling there.
                scrnAcquisition.pbKV_UP.Image = scrnAcquisition.UpArrow;
                scrnAcquisition.pbMA_UP.Image = scrnAcquisition.UpArrow;
                scrnAcquisition.pbKV_DN.Image = scrnAcquisition.DownArrow;
                scrnAcquisition.pbMA_DN.Image = scrnAcquisition.DownArrow;

                // Three jaw images, each in a dark and a light variant, are loaded as separate
                // bitmaps onto the acquisition screen.
                scrnAcquisition.bitmapJawNarrow_Dark = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "Jaw A Dark.bmp"));
                scrnAcquisition.bitmapJawNarrow_Light = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "Jaw A Light.bmp"));
                scrnAcquisition.bitmapJawNormal_Dark = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "Jaw B Dark.bmp"));
                scrnAcquisition.bitmapJawNormal_Light = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "Jaw B Light.bmp"));
                scrnAcquisition.bitmapJawWide_Dark = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "Jaw E Dark.bmp"));
                scrnAcquisition.bitmapJawWide_Light = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "Jaw E Light.bmp"));
                
                // The left and right panel arrows (normal and pressed) are stored on the static
                // Service class rather than on a screen instance.
                Service.PanelArrowLeft = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "PanelArrowLeft.jpg"));
                Service.PanelArrowLeftPressed = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "PanelArrowLeftPressed.jpg"));
                Service.PanelArrowRight = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "PanelArrowRight.jpg"));
                Service.PanelArrowRightPressed = new Bitmap(thisExe.GetManifestResourceStream(resourcePath + "PanelArrowRightPressed.jpg"));
            }
            catch (Exception msg)
            {
                ModuleLog.ReportError("Image Resource Load Failure", msg);
            }
        }

        private void LoadButtonConfiguration()
        {
            try
            {
                // Disable calibration and audio buttons (for now)
                scrnOptions.btnTouchCalibration.Selected = false;
                // Touch calibration, audio level and click sound are disabled. Their labels are
                // greyed to DarkGray so the disabled state shows on the dark background.
                scrnOptions.btnTouchCalibration.Enabled = false;
                scrnOptions.tbSetupAudio.Enabled = false;
                scrnOptions.lblAudioLevel.ForeColor = Color.DarkGray;
                scrnOptions.cbSetupSounds.Enabled = false;
                scrnOptions.lblClickSound.ForeColor = Color.DarkGray;

                // Disable Alternate address feature
                scrnService.chkAlternateAddr.Enabled = false;
                scrnService.chkExternalCM.Enabled = false;
                scrnService.chkAlternateAddr.Visible = false;
                scrnService.chkExternalCM.Visible = false;

                // Disable calibrate RFI control
                scrnAcquisition.btnRFI.Selected = false;
            }
            catch (Exception msg)
            {
                // Logs and leaves any remaining buttons in their designer state.
                ModuleLog.ReportError("Button Configuration Error", msg);
            }
        }

        /// <summary>
        /// Configure components, and display a screen
        /// </summary>
        private void LoadPanels()
        {
            try
            {
                // Subscribed before the first screen selection below, so that the initial
                // SendPanelChange already has a handler to show a screen.
                Screens.PanScreenChanged += new PanScreenMessageHandler(Screens_PanScreenChanged);

                // Configure panel screens accordingly
                for (int i = 0; i < this.Controls.Count; i++)
                {
                    // Only controls whose Name starts with "scrn" are treated as screens: the
                    // eleven designer screens. The splash control does not match and keeps its own
                    // layout.
                    if (this.Controls[i].Name.StartsWith("scrn"))
                    {
                        // Every screen sits at the origin and fills the client area, so showing
                        // one and hiding the others is all that a screen change needs.
                        this.Controls[i].Location = new System.Drawing.Point(0, 0);
                        this.Controls[i].Dock = DockStyle.Fill;
                        this.Controls[i].Visible = true;
                        // Translation runs after docking, once per screen, with the culture chosen
                        // in the constructor.
                        Translator.TranslateScreenControls(this.Controls[i]);
                    }
                }

                // Set current screen to acquisition
                Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                // CurrentScreen is set and then SendPanelChange is called.
                // Screens_PanScreenChanged hides every scrn control and shows the acquisition
                // screen.
                Screens.SendPanelChange();
            }
            catch (Exception msg)
            {
                ModuleLog.ReportError("Screen Load Failure", msg);
            }
        }

        private void LoadSounds()
        {
        }

        /// <summary>
        /// Load supported languages into combobox
        /// </summary>
        private void LoadLanguages()
        {
            // Languages are added in a fixed order. Each combo box index equals its position here
            // (en 0, fr 1, de 2, it 3, es 4, fi 5, nl 6), which the switch at the end relies on.
            CultureInfo cinfo = new CultureInfo("en");
            scrnOptions.cbSetupLanguage.Items.Add(cinfo.EnglishName);
            // SupportedLanguages maps each culture code to the name shown in the combo box.
            Translator.SupportedLanguages.Add("en", cinfo.EnglishName);

            cinfo = new CultureInfo("fr");
            scrnOptions.cbSetupLanguage.Items.Add(cinfo.EnglishName);
            Translator.SupportedLanguages.Add("fr", cinfo.EnglishName);
            
            cinfo = new CultureInfo("de");
            scrnOptions.cbSetupLanguage.Items.Add(cinfo.EnglishName);
            Translator.SupportedLanguages.Add("de", cinfo.EnglishName);

            cinfo = new CultureInfo("it");
            scrnOptions.cbSetupLanguage.Items.Add(cinfo.EnglishName);
            Translator.SupportedLanguages.Add("it", cinfo.EnglishName);

            cinfo = new CultureInfo("es");
            scrnOptions.cbSetupLanguage.Items.Add(cinfo.EnglishName);
            Translator.SupportedLanguages.Add("es", cinfo.EnglishName);

            cinfo = new CultureInfo("fi");
            scrnOptions.cbSetupLanguage.Items.Add("Russian");
            Translator.SupportedLanguages.Add("fi", "Russian");

            cinfo = new CultureInfo("nl");
            scrnOptions.cbSetupLanguage.Items.Add("Polish");
            Translator.SupportedLanguages.Add("nl", "Polish");

            // Selects the combo entry for the configured code. For example "de" selects index 2,
            // while an empty or unlisted code falls to index 0, English.
            switch (ModuleConfiguration.General.Language)
            {
                case "fr":
                    scrnOptions.cbSetupLanguage.SelectedIndex = 1;
                    break;
                case "de":
                    scrnOptions.cbSetupLanguage.SelectedIndex = 2;
                    break;
                case "it":
                    scrnOptions.cbSetupLanguage.SelectedIndex = 3;
                    break;
                case "es":
                    scrnOptions.cbSetupLanguage.SelectedIndex = 4;
                    break;
                case "fi":
                    scrnOptions.cbSetupLanguage.SelectedIndex = 5;
                    break;
                case "nl":
                    scrnOptions.cbSetupLanguage.SelectedIndex = 6;
                    break;
                default:
                    scrnOptions.cbSetupLanguage.SelectedIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// Service procedure requests raised on the static Service class are routed to
        /// scrnService_OnProcedureRequest, the same method that ServiceLoadProcedure and
        /// ShowSystemCenter messages call.
        /// </summary>
        private void LoadServiceScreen()
        {
            // Listen for Service Requests
            Service.ServiceMessageReceived += new Service.ServiceMessageHandler(scrnService_OnProcedureRequest);
        }

        #region Control Module

        /// <summary>
        /// Configure control module to receive messages
        /// </summary>
        private void InitializeControlModuleManager()
        {
            try
            {
                // Three callbacks are registered on the control module during construction. Each
                // one only queues work onto the UI thread with BeginInvoke, so the control
                // module's own thread never touches controls.
                ControlModuleManager.CMManager.ControlModule.MessageReceivedHandler = OnProcessReceivedMessage;
                ControlModuleManager.CMManager.ControlModule.StmMessageReceivedHandler = OnStmMessageReceived;
                ControlModuleManager.CMManager.ControlModule.HeartbeatEventHandler = OnHeartbeat;
            }
            catch (Exception e)
            {
                // Logs only. The form keeps running without control-module callbacks.
                ModuleLog.ReportError("Control Module Startup Failure", e);
            }
        }

        #endregion


        private void FormMain_Closing(object sender, CancelEventArgs e)
        {
            // The workstation is told the notification closed before the form hides it locally, so
            // both sides end with it closed.
            ControlModuleManager.CMManager.ControlModule.SendMessage("ModuleAction=NotificationClosed");
            NotificationForm.HideMessage();

            // The log is closed before the control module shuts down. Messages written during
            // Shutdown therefore do not reach this log.
            ModuleLog.CloseLog();
            // The last step of closing. A "Terminate" parameter from the workstation reaches here
            // through Close().
            ControlModuleManager.CMManager.ControlModule.Shutdown();
        }

        private void FormMain_Closed(object sender, EventArgs e)
        {
            // Closed runs after Closing. The notification form is disposed first, then this form.
            NotificationForm.Dispose();
            Dispose();
        }

        /// <summary>
        /// Mono disables every open form while a dialog is modal (the notification), and a
        /// disabled form ignores its close; the close (the device's Terminate) is taken all the same.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const int WM_CLOSE = 0x0010;
            // 0x0010 is the Win32 WM_CLOSE message. Enabling the form before base.WndProc runs
            // lets the default processing carry out the close.
            if (m.Msg == WM_CLOSE) Enabled = true;
            base.WndProc(ref m);
        }

        #region Heartbeat Message

        /// <summary>
        /// Monitors heartbeat
        /// Timer has expired, STM heartbeat not found
        /// </summary>
        public void OnHeartbeat(CommCMStatus status)
        {
            // Called from the control module's thread. The status is captured by the delegate, and
            // ProcessHeartbeat runs later on the UI thread.
            this.BeginInvoke((MethodInvoker)delegate()
            {
                ProcessHeartbeat(status);
            });
        }

        /// <summary>
        /// Main form processes the heartbeat and transitions accordingly
        /// </summary>
        /// <param name="status"></param>
        private void ProcessHeartbeat(CommCMStatus status)
        {
            // Only three statuses are handled. Any other status value is ignored.
            switch (status)
            {
                case CommCMStatus.NoHearbeat:
                    NotificationForm.HideMessage();
                    scrnAcquisition.ResetTMJNumber();
                    // ChangeState to CmInitializedDisconnected clears the message center. The
                    // disconnect message is added after that, so it survives the clear. A second
                    // NoHearbeat while already disconnected skips the clear and adds another
                    // entry.
                    ChangeState(StmControlModuleState.CmInitializedDisconnected, null);
                    String strDisconnected = Translator.GetMessageCenterString(MessageCode.g_Dis_ControlPanel_disconnected);
                    scrnMessage.AddMessage(ScreenMessage.Component.Control_Panel, strDisconnected);
                    break;

                case CommCMStatus.CommVersionError:
                    NotificationForm.HideMessage();
                    scrnAcquisition.ResetTMJNumber();
                    ChangeState(StmControlModuleState.CmInitializedDisconnected, null);
                    string strVer = Translator.GetMessageCenterString(MessageCode.g_Dis_version_protocol_mismatch);
                    // The translated mismatch text holds a {0} placeholder, filled with the same
                    // fixed protocol version "13" shown on the system center screen.
                    strVer = String.Format(strVer, "13");
                    scrnMessage.AddMessage(ScreenMessage.Component.Control_Panel, strVer);
                    break;

                case CommCMStatus.Connected:
                    // The state changes first, so that the screen restore at the end of this case
                    // sees CmInitializedConnected and PreviousScreen already set to the
                    // acquisition screen.
                    ChangeState(StmControlModuleState.CmInitializedConnected, null);
                    // Sends the full local configuration to the STM side as soon as the link is
                    // up.
                    StartupSynchronize();
                    // Tells the workstation the message center closed, then closes it locally.
                    // Both sides leave the message center on reconnect.
                    ControlModuleManager.CMManager.ControlModule.SendMessage("ModuleAction=MessageCenterClosed");
                    OnCloseMessageCenter(this, EventArgs.Empty);
                    break;
            }
        }

        private void StartupSynchronize()
        {
            // Builds one message: the "$StartupSynchronize" marker followed by "^"-separated
            // Name=Value pairs. With KVIndex 3 and MAIndex 5 it begins
            // "$StartupSynchronize^KV=3^MA=5^Segment1=...". A receiver matching this marker as a
            // parameter name calls LoadModuleConfiguration, as ProcessReceivedMessage does.
            string syncString = "$StartupSynchronize";
            syncString += "^KV=" + ModuleConfiguration.AcquisitionSetup.KVIndex;
            syncString += "^MA=" + ModuleConfiguration.AcquisitionSetup.MAIndex;
            syncString += "^Segment1=" + ModuleConfiguration.AcquisitionSetup.Segment1;
            syncString += "^Segment2=" + ModuleConfiguration.AcquisitionSetup.Segment2;
            syncString += "^Segment3=" + ModuleConfiguration.AcquisitionSetup.Segment3;
            syncString += "^Segment4=" + ModuleConfiguration.AcquisitionSetup.Segment4;
            syncString += "^Segment5=" + ModuleConfiguration.AcquisitionSetup.Segment5;
            syncString += "^JawIndex=" + ModuleConfiguration.AcquisitionSetup.JawShape;
            syncString += "^PatientSizeIndex=" + ModuleConfiguration.AcquisitionSetup.PatientSize;
            // Jaw, patient size and mode are enums and are appended by name, the same form
            // ProcessReceivedMessage parses back with Enum.Parse.
            syncString += "^ModeIndex=" + ModuleConfiguration.AcquisitionSetup.Projection;

            // Non-TMJ and TMJ kV/mA limits are sent as separate keys. They match the VoltageLimits
            // cases that ProcessReceivedMessage accepts.
            syncString += "^Max_kV=" + ModuleConfiguration.VoltageLimits.Max_kV;
            syncString += "^Min_kV=" + ModuleConfiguration.VoltageLimits.Min_kV;
            syncString += "^Max_mA=" + ModuleConfiguration.VoltageLimits.Max_mA;
            syncString += "^Min_mA=" + ModuleConfiguration.VoltageLimits.Min_mA;

            syncString += "^Max_kV_TMJ=" + ModuleConfiguration.VoltageLimits.Max_kV_TMJ;
            syncString += "^Min_kV_TMJ=" + ModuleConfiguration.VoltageLimits.Min_kV_TMJ;
            syncString += "^Max_mA_TMJ=" + ModuleConfiguration.VoltageLimits.Max_mA_TMJ;
            syncString += "^Min_mA_TMJ=" + ModuleConfiguration.VoltageLimits.Min_mA_TMJ;

            // Each profile sends its kV, mA and jaw shape. The TMJ kV/mA pairs follow in a
            // separate block, and TMJ has no jaw value.
            syncString += "^ProfileProps_Pedo_kV=" + ModuleConfiguration.ProfileProperties.Pedo_kV;
            syncString += "^ProfileProps_Pedo_mA=" + ModuleConfiguration.ProfileProperties.Pedo_mA;
            syncString += "^ProfileProps_Pedo_Jaw=" + ModuleConfiguration.ProfileProperties.Pedo_JawShape;

            syncString += "^ProfileProps_SmallAdult_kV=" + ModuleConfiguration.ProfileProperties.SmallAdult_kV;
            syncString += "^ProfileProps_SmallAdult_mA=" + ModuleConfiguration.ProfileProperties.SmallAdult_mA;
            syncString += "^ProfileProps_SmallAdult_Jaw=" + ModuleConfiguration.ProfileProperties.SmallAdult_JawShape;

            syncString += "^ProfileProps_Adult_kV=" + ModuleConfiguration.ProfileProperties.Adult_kV;
            syncString += "^ProfileProps_Adult_mA=" + ModuleConfiguration.ProfileProperties.Adult_mA;
            syncString += "^ProfileProps_Adult_Jaw=" + ModuleConfiguration.ProfileProperties.Adult_JawShape;

            syncString += "^ProfileProps_LargeAdult_kV=" + ModuleConfiguration.ProfileProperties.LargeAdult_kV;
            syncString += "^ProfileProps_LargeAdult_mA=" + ModuleConfiguration.ProfileProperties.LargeAdult_mA;
            syncString += "^ProfileProps_LargeAdult_Jaw=" + ModuleConfiguration.ProfileProperties.LargeAdult_JawShape;

            syncString += "^ProfileProps_Pedo_kV_TMJ=" + ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ;
            syncString += "^ProfileProps_Pedo_mA_TMJ=" + ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ;
            syncString += "^ProfileProps_SmallAdult_kV_TMJ=" + ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ;
            syncString += "^ProfileProps_SmallAdult_mA_TMJ=" + ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ;
            syncString += "^ProfileProps_Adult_kV_TMJ=" + ModuleConfiguration.ProfileProperties.Adult_kV_TMJ;
            syncString += "^ProfileProps_Adult_mA_TMJ=" + ModuleConfiguration.ProfileProperties.Adult_mA_TMJ;
            syncString += "^ProfileProps_LargeAdult_kV_TMJ=" + ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ;
            syncString += "^ProfileProps_LargeAdult_mA_TMJ=" + ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ;

            // Booleans are appended through their ToString, so the value reads "True" or "False".
            // Convert.ToBoolean on the receiving side accepts that form.
            syncString += "^ExposureDoseVisible=" + ModuleConfiguration.General.DisplayDosage;

            // Service calibration and collimator settings are included as well, so service
            // procedures start from the stored values.
            syncString += "^CalibrateSensor_kV=" + ModuleConfiguration.ServiceSetup.CalibrateSensor_kV;
            syncString += "^CalibrateSensor_mA=" + ModuleConfiguration.ServiceSetup.CalibrateSensor_mA;
            syncString += "^CalibrateSensor_mAStep=" + ModuleConfiguration.ServiceSetup.CalibrateSensor_mAStep;

            syncString += "^VerifyAdjustCollimator_kV=" + ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_kV;
            syncString += "^VerifyAdjustCollimator_mA=" + ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_mA;

            // The whole configuration goes out in one SendMessage call. Patient and clinic names
            // go in a second message below.
            ControlModuleManager.CMManager.ControlModule.SendMessage(syncString);

            // A second message with no marker, built from the same "Name=Value^" format and
            // carrying the patient and clinic names.
            syncString = "PatientName=" + ModuleConfiguration.General.PatientName;
            syncString += "^ClinicName=" + ModuleConfiguration.General.ClinicName;

            ControlModuleManager.CMManager.ControlModule.SendMessage(syncString);
        }

        /// <summary>
        /// Processes STM message from the STM Control Panel
        /// Receives and reply when event handler raised
        /// </summary>
        /// <param name="message"></param>
        public void OnStmMessageReceived(object sender, ModuleMessageArgs args)
        {
            // Runs on the control module's thread. ProcessStmMessage is queued to the UI thread,
            // and args is captured by reference until that runs.
            this.BeginInvoke((MethodInvoker)delegate()
            {
                ProcessStmMessage(args);
            });
        }

        /// <summary>
        /// STM message processing
        /// Process STM message and respond appropriately
        /// </summary>
        /// <param name="args"></param>
        /// 
        private void ProcessStmMessage(ModuleMessageArgs args)
        {
            try
            {
                // STM messages are dropped while the panel is still starting or has no heartbeat.
                // The finally below still empties args for them.
                if (CurrentState == StmControlModuleState.CmInitializing ||
                     CurrentState == StmControlModuleState.CmInitializedDisconnected)
                {
                    return;
                }

                String mesgCenter;	// to display in message center
                // Dispatch on the STM command. Commands not listed fall through silently and are
                // then emptied.
                switch (args.CurrentCommand)
                {
                    /*
                     * State Transitions
                     */
                    case StmCommandToControlModule.StmUpdateData:
                    // A data update or resume from the STM both put the panel in the connected
                    // state.
                    case StmCommandToControlModule.StmResume:
                        ChangeState(StmControlModuleState.CmInitializedConnected, null);
                        break;

                    case StmCommandToControlModule.StmSoftStartupDone:
                        // The normal and demo startup-done cases differ only in the demo flag
                        // passed to the acquisition, options, service and help screens. Both end
                        // in CmStartupSoftDone.
                        scrnAcquisition.SetDemoMode(false);
                        scrnOptions.SetDemoMode(false);
                        scrnService.SetDemoMode(false);
                        scrnHelp.SetDemoMode(false);

                        ChangeState(StmControlModuleState.CmStartupSoftDone, null);
                        // ChangeState already selects the acquisition screen or records it as
                        // PreviousScreen. This repeat applies only when the state was already
                        // CmStartupSoftDone and ChangeState skipped its branch.
                        if (Screens.CurrentScreen != PanScreens.MessageCenter)  // Not changing screens while in message center
                        {
                            Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                        }
                        break;
                    
                    case StmCommandToControlModule.StmSoftStartupDemoModeDone:
                        scrnAcquisition.SetDemoMode(true);
                        scrnOptions.SetDemoMode(true);
                        scrnService.SetDemoMode(true);
                        scrnHelp.SetDemoMode(true);

                        ChangeState(StmControlModuleState.CmStartupSoftDone, null);
                        if (Screens.CurrentScreen != PanScreens.MessageCenter)  // Not changing screens while in message center
                        {
                            Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                        }
                        break;

                    case StmCommandToControlModule.StmLimitModeOff:
                        // Limited mode on or off only changes the options screen's limited flag.
                        // Both cases move to CmInitializedSoftDone and the options screen.
                        scrnOptions.SetLimitedMode(false);
                        ChangeState(StmControlModuleState.CmInitializedSoftDone, null);
                        if (Screens.CurrentScreen != PanScreens.MessageCenter)
                        {
                            Screens.CurrentScreen = PanScreens.OptionsScreen;
                        }
                        break;

                    case StmCommandToControlModule.StmLimitModeOn:
                        scrnOptions.SetLimitedMode(true);
                        ChangeState(StmControlModuleState.CmInitializedSoftDone, null);
                        if (Screens.CurrentScreen != PanScreens.MessageCenter)
                        {
                            Screens.CurrentScreen = PanScreens.OptionsScreen;
                        }
                        break;

                    case StmCommandToControlModule.StmHelpModeOn:
                        // Help mode hides the acquisition controls through ChangeState and returns
                        // to the acquisition screen unless the message center is open.
                        ChangeState(StmControlModuleState.CmInitializedCmHelp, null);
                        if (Screens.CurrentScreen != PanScreens.MessageCenter)
                        {
                            Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                        }
                        break;

                    case StmCommandToControlModule.StmPreviewCompleteHelpOn:
                        // CmPreviewHelpCmComplete resets the preview and switches to it, even when
                        // the message center is open.
                        ChangeState(StmControlModuleState.CmPreviewHelpCmComplete, null);
                        break;

                    case StmCommandToControlModule.StmPrepareExposure:
                        // Both exposure-preparation commands lead to CmInitializedCmReady (the
                        // service screen). The auto-mode variant additionally sets the service
                        // screen's development mode.
                        scrnService.SetDevelopmentMode(false);
                        ChangeState(StmControlModuleState.CmInitializedCmReady, null);
                        break;

                    case StmCommandToControlModule.StmPrepareExposureAutoMode:
                        scrnService.SetDevelopmentMode(true);
                        ChangeState(StmControlModuleState.CmInitializedCmReady, null);
                        break;

                    /*
                     * Device Messages
                     */
                    case StmCommandToControlModule.StmStmStarting:
                    case StmCommandToControlModule.StmSoftStartingUp:
                    case StmCommandToControlModule.StmSoftStartingUpDemoMode:
                    case StmCommandToControlModule.StmActuatorsTurnedDown:
                    case StmCommandToControlModule.StmRealTimeCrash:
                    case StmCommandToControlModule.StmRealTimeCrashSelectTimer:
                    case StmCommandToControlModule.StmServiceActionCanceled:
                        // These device status commands only change the indicator on the
                        // acquisition screen. The command itself is passed through unchanged.
                        scrnAcquisition.IndicateDeviceState(args.CurrentCommand);
                        break;

                    /*
                     * Image preview/acquisition commands
                     */
                    case StmCommandToControlModule.StmPreviewOn:
                        // Radiation display on or off for a live preview. An abort also turns
                        // motion off.
                        scrnPreview.ShowRadiation(true);
                        break;

                    case StmCommandToControlModule.StmPreviewOff:
                        scrnPreview.ShowRadiation(false);
                        break;

                    case StmCommandToControlModule.StmDemoModePreviewOn:
                        // Demo previews switch the demo image and the motion display together.
                        scrnPreview.ShowDemoPreview(true);
                        scrnPreview.ShowMotion(true);
                        break;

                    case StmCommandToControlModule.StmDemoModePreviewOff:
                        scrnPreview.ShowDemoPreview(false);
                        scrnPreview.ShowMotion(false);
                        break;

                    case StmCommandToControlModule.StmAcceptImageOn:
                        scrnPreview.ShowAcceptImage(true);
                        break;

                    case StmCommandToControlModule.StmAcceptImageOnTMJ:
                        // The TMJ accept variant first advances the acquisition screen's TMJ
                        // counter, then shows the same accept prompt.
                        scrnAcquisition.UpdateTMJNumber();
                        scrnPreview.ShowAcceptImage(true);
                        break;

                    case StmCommandToControlModule.StmPreviewComplete:
                        scrnPreview.ShowMotion(true);
                        break;

                    case StmCommandToControlModule.StmPreviewAbort:
                        scrnPreview.ShowRadiation(false);
                        scrnPreview.ShowMotion(false);
                        break;

                    /*
                     * Message Center
                     */
                    case StmCommandToControlModule.StmRealTimeMessage:
                        // The message center gets the long text for the code. For the two codes
                        // that carry a device error code, the text's {0} placeholder is filled
                        // with that number.
                        mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.RealTimeMessageCode);
                        if (args.CurrentParameters.RealTimeMessageCode == MessageCode.g_m_RTC_device_spec_err ||
                            args.CurrentParameters.RealTimeMessageCode == MessageCode.g_m_rtc_com_err)
                        {
                            mesgCenter = String.Format(mesgCenter, args.CurrentParameters.DeviceErrorCode);
                        }

                        scrnMessage.AddMessage(ScreenMessage.Component.RTC, mesgCenter);
                        
                        if (Screens.CurrentScreen != PanScreens.MessageCenter)  // Not changing screens while in message center
                        {
                            // A device-specific RTC error whose device code is Temperature_RTC
                            // gets a critical popup with the emergency-switch image. Every other
                            // RTC code gets a system-level popup with the column image.
                            if (args.CurrentParameters.RealTimeMessageCode == MessageCode.g_m_RTC_device_spec_err &&
                                args.CurrentParameters.DeviceErrorCode == RealTimeError.Temperature_RTC)
                            {
                                mesgCenter = Translator.GetString("RTCPOWERERROR");
                                NotificationForm.UpdateMessage(FormMessage.MessageLevel.Critical, MessageBoxButtons.OK, mesgCenter, FormMessage.MessageImage.EmergencySwitch);
                            }
                            else
                            {
                                mesgCenter = Translator.GetString(args.CurrentParameters.RealTimeMessageCode);
                                NotificationForm.UpdateMessage(FormMessage.MessageLevel.System, MessageBoxButtons.OK, mesgCenter, FormMessage.MessageImage.PanColumn);
                            }
                            // The popup text comes from GetString, a different translation call
                            // from the message center text.
                            NotificationForm.ShowMessage();
                        }
                        break;
                    case StmCommandToControlModule.StmPanSensorMessage:
                        mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.SensorMessageCode);
                        scrnMessage.AddMessage(ScreenMessage.Component.Pan_Sensor, mesgCenter);

                        // Every sensor message is logged. The version-mismatch code gets no popup,
                        // and no popup appears while the message center is open.
                        if (args.CurrentParameters.SensorMessageCode != MessageCode.g_m_sensor_mm_version_mismatch &&
                            Screens.CurrentScreen != PanScreens.MessageCenter)      // Not changing screens while in message center
                        {
                            mesgCenter = Translator.GetString(args.CurrentParameters.SensorMessageCode);
                            NotificationForm.UpdateMessage(FormMessage.MessageLevel.Information, MessageBoxButtons.OK, mesgCenter, FormMessage.MessageImage.PanSensor);
                            NotificationForm.ShowMessage();
                        }
                        break;

                    case StmCommandToControlModule.StmWorkstationMessage:
                        // Workstation messages are logged and shown as a system popup unless the
                        // message center is open.
                        mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.UserMessageCode);
                        scrnMessage.AddMessage(ScreenMessage.Component.Workstation, mesgCenter);

                        if (Screens.CurrentScreen != PanScreens.MessageCenter)  // Not changing screens while in message center
                        {
                            mesgCenter = Translator.GetString(args.CurrentParameters.UserMessageCode);
                            NotificationForm.UpdateMessage(FormMessage.MessageLevel.System, MessageBoxButtons.OK, mesgCenter, FormMessage.MessageImage.Workstation);
                            NotificationForm.ShowMessage();
                        }
                        break;

                    case StmCommandToControlModule.StmCooldownTimeValue:
                        // Cooldown, exposure time and dosage values are written to the acquisition
                        // screen as received.
                        scrnAcquisition.SetCooldownTime(args.CurrentParameters.CoolDownTime);
                        break;

                    case StmCommandToControlModule.StmExposureTimeValue:
                        scrnAcquisition.SetExposureTime(args.CurrentParameters.ExposureTime);
                        break;

                    case StmCommandToControlModule.StmExposureDosage:
                        scrnAcquisition.SetExposureDosage(args.CurrentParameters.AcquisitionDosage);
                        break;

                    case StmCommandToControlModule.StmSensorParameters:
                        // Sensor and real-time parameter sets are passed to the help (system
                        // center) screen for display.
                        scrnHelp.SetSensorParameters(args.CurrentParameters.CurrentSensorParameters);
                        break;

                    case StmCommandToControlModule.StmRealTimeParameters:
                        scrnHelp.SetRealTimeParameters(args.CurrentParameters.CurrentRealTimeParameters);
                        break;

                    case StmCommandToControlModule.StmResetTMJ:
                        // A TMJ reset clears the counter and shows the user action, projection,
                        // TMJ cancel and patient size controls again.
                        scrnAcquisition.ResetTMJNumber();
                        scrnAcquisition.ShowUserActionsControls(true);
                        scrnAcquisition.ShowProjections(true);
                        scrnAcquisition.ShowTMJCancel(true);
                        scrnAcquisition.ShowPatientSizes(true);
                        break;

                    /*
                     * Maintenance
                     */
                    case StmCommandToControlModule.StmServiceMessage:
                        // Maintenance codes are grouped by what gets logged and whether
                        // maintenance parameters are forwarded. Every listed code reaches the
                        // active service page through Service.CurrentScreen. Unlisted codes are
                        // ignored.
                        switch (args.CurrentParameters.MaintenanceMessageCode)
                        {
                            // Service procedure messages
                            case MaintenanceMessageCode.g_m_turn_arm_down:
                            case MaintenanceMessageCode.g_m_Verified_Collimator:
                            case MaintenanceMessageCode.g_m_End_of_procedure:
                            case MaintenanceMessageCode.g_m_place_aluminum_barrier:
                            case MaintenanceMessageCode.g_m_show_KV_lights:
                            case MaintenanceMessageCode.g_m_show_mA_lights:
                            case MaintenanceMessageCode.g_m_Collimator_Adjust_In_Progress:
                                // Procedure messages pass both the STM parameters and the
                                // maintenance parameters to the active service page.
                                StmServiceMessageArgs argsService = new StmServiceMessageArgs();
                                argsService.StmParameters = args.CurrentParameters;
                                argsService.StmMaintenanceParameters = args.CurrentMaintenanceParameters;
                                Service.CurrentScreen.OnStmServiceMessage(this, argsService);
                                break;

                            // Service procedure messages without display parameters
                            case MaintenanceMessageCode.g_m_Test_finished:
                            case MaintenanceMessageCode.g_m_Test_started:
                            case MaintenanceMessageCode.g_m_engineering_done:
                                // These procedure messages carry no display values, so only the
                                // STM parameters are forwarded.
                                StmServiceMessageArgs argsService_1 = new StmServiceMessageArgs();
                                argsService_1.StmParameters = args.CurrentParameters;
                                Service.CurrentScreen.OnStmServiceMessage(this, argsService_1);
                                break;

                            // Initialization Failures
                            case MaintenanceMessageCode.g_m_e_initialization_failed:
                                // An initialization failure is logged under RTC with its device
                                // error code formatted into the text, then forwarded to the
                                // service page.
                                mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.MaintenanceMessageCode);
                                mesgCenter = String.Format(mesgCenter, args.CurrentParameters.DeviceErrorCode);
                                scrnMessage.AddMessage(ScreenMessage.Component.RTC, mesgCenter);
                                StmServiceMessageArgs argsService_2 = new StmServiceMessageArgs();
                                argsService_2.StmParameters = args.CurrentParameters;
                                Service.CurrentScreen.OnStmServiceMessage(this, argsService_2);
                                break;

                            case MaintenanceMessageCode.g_m_e_initial_StmC_commu_failed:
                                // The communication failure text has no device code. It is logged
                                // under RTC and forwarded.
                                mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.MaintenanceMessageCode);
                                scrnMessage.AddMessage(ScreenMessage.Component.RTC, mesgCenter);
                                StmServiceMessageArgs argsService_3 = new StmServiceMessageArgs();
                                argsService_3.StmParameters = args.CurrentParameters;
                                Service.CurrentScreen.OnStmServiceMessage(this, argsService_3);
                                break;

                            // Sensor messages
                            case MaintenanceMessageCode.g_m_sensor_dt_parameters_saved:
                            case MaintenanceMessageCode.g_m_sensor_dt_calibration_saved:
                            case MaintenanceMessageCode.g_m_sensor_dt_q_codes_saved:
                                // Sensor save confirmations are logged under Pan_Sensor,
                                // workstation save confirmations under Workstation. Both are then
                                // forwarded.
                                mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.MaintenanceMessageCode);
                                scrnMessage.AddMessage(ScreenMessage.Component.Pan_Sensor, mesgCenter);
                                StmServiceMessageArgs argsService_4 = new StmServiceMessageArgs();
                                argsService_4.StmParameters = args.CurrentParameters;
                                Service.CurrentScreen.OnStmServiceMessage(this, argsService_4);
                                break;

                            // Workstation messages
                            case MaintenanceMessageCode.g_m_ws_dt_options_saved:
                            case MaintenanceMessageCode.g_m_ws_dt_profile_properties_saved:
                                mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.MaintenanceMessageCode);
                                scrnMessage.AddMessage(ScreenMessage.Component.Workstation, mesgCenter);
                                StmServiceMessageArgs argsService_5 = new StmServiceMessageArgs();
                                argsService_5.StmParameters = args.CurrentParameters;
                                Service.CurrentScreen.OnStmServiceMessage(this, argsService_5);
                                break;

                            case MaintenanceMessageCode.g_m_Verified_Sensor:
                                // This message needs a device to switch the control module into demo mode
                                // for the XRay pre-heat calibration.
                                scrnService.SetDemoMode(true);
                                // The message center line is added before the popup check, so it
                                // is logged even when the popup is suppressed.
                                mesgCenter = Translator.GetMessageCenterString(args.CurrentParameters.MaintenanceMessageCode);
                                scrnMessage.AddMessage(ScreenMessage.Component.Pan_Sensor, mesgCenter);
                                if (Screens.CurrentScreen != PanScreens.MessageCenter)      // Not changing screens while in message center
                                {
                                    mesgCenter = Translator.GetString(args.CurrentParameters.MaintenanceMessageCode);
                                    NotificationForm.UpdateMessage(FormMessage.MessageLevel.Information, MessageBoxButtons.OK, mesgCenter, FormMessage.MessageImage.PanSensor);
                                    NotificationForm.ShowMessage();
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception exp)
            {
                // Errors here go to the control module's trace source at Verbose level, not to
                // ModuleLog.
                ControlModuleManager.CMManager.CommCMTraceSource.TraceEvent(TraceEventType.Verbose, (int)EventId.Description, "CM error - {0}", exp.ToString());
            }
            finally
            {
                // Runs for every message, including ignored and failed ones. After SetEmpty, args
                // must not be read again.
                ControlModuleManager.CMManager.CommCMTraceSource.TraceEvent(TraceEventType.Verbose, (int)EventId.MemoryAllocated, "Releasing cmOutArgs at index {0}", args.linkIndex);
                args.SetEmpty();
            }
        }

        /// <summary>
        /// Process message from the Process Owner (Vantage Workstation)
        /// Received when event handler raised
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnProcessReceivedMessage(object sender, ModuleMessageArgs args)
        {
            // Same hand-off as OnStmMessageReceived: the workstation message is processed later on
            // the UI thread.
            this.BeginInvoke((MethodInvoker)delegate()
            {
                ProcessReceivedMessage(sender, args);
            });
        }

        /// <summary>
        /// Workstation parameters changed and need to be updated.
        /// w/ exception for Message Center right now
        /// should put all the Workstation parameter messages together...
        /// </summary>
        /// <param name="args"></param>
        /// 
        private void ProcessReceivedMessage(Object sender, ModuleMessageArgs args)
        {
            try
            {
                // Two stages. The first switch needs both a name and a non-empty value. The second
                // switch needs only a name, so ClinicName, PatientName and the bare commands such
                // as Terminate also work with an empty value.
                if (args.ParamName != String.Empty)
                {
                    if (args.ParamValue != String.Empty)
                    {
                        int iKV, iMA;
                        // Value conversions can throw: FormatException or OverflowException from
                        // Convert, ArgumentException from Enum.Parse for an unknown name. The
                        // catch at the end logs these to the console, and the parameter is then
                        // dropped.
                        switch (args.ParamName)
                        {
                            case "KV":
                                // kV and mA arrive as indices and go through the acquisition
                                // screen's change methods before ParametersChanged is signalled.
                                iKV = Convert.ToInt32(args.ParamValue);
                                scrnAcquisition.ChangeKVIndex(iKV);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "MA":
                                iMA = Convert.ToInt32(args.ParamValue);
                                scrnAcquisition.ChangeMAIndex(iMA);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "Segment1":
                                // A segment value must parse as a Boolean ("True"/"False", case
                                // ignored). It is stored, shown on the segment control, sent as
                                // that segment's data, and then ParametersChanged is signalled, in
                                // that order.
                                ModuleConfiguration.AcquisitionSetup.Segment1 = Convert.ToBoolean(args.ParamValue);
                                scrnAcquisition.sisSegment1.IsSelected = ModuleConfiguration.AcquisitionSetup.Segment1;
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.Segment1Data, ModuleConfiguration.AcquisitionSetup.Segment1);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "Segment2":
                                ModuleConfiguration.AcquisitionSetup.Segment2 = Convert.ToBoolean(args.ParamValue);
                                scrnAcquisition.sisSegment2.IsSelected = ModuleConfiguration.AcquisitionSetup.Segment2;
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.Segment2Data, ModuleConfiguration.AcquisitionSetup.Segment2);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "Segment3":
                                ModuleConfiguration.AcquisitionSetup.Segment3 = Convert.ToBoolean(args.ParamValue);
                                scrnAcquisition.sisSegment3.IsSelected = ModuleConfiguration.AcquisitionSetup.Segment3;
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.Segment3Data, ModuleConfiguration.AcquisitionSetup.Segment3);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "Segment4":
                                ModuleConfiguration.AcquisitionSetup.Segment4 = Convert.ToBoolean(args.ParamValue);
                                scrnAcquisition.sisSegment4.IsSelected = ModuleConfiguration.AcquisitionSetup.Segment4;
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.Segment4Data, ModuleConfiguration.AcquisitionSetup.Segment4);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "Segment5":
                                ModuleConfiguration.AcquisitionSetup.Segment5 = Convert.ToBoolean(args.ParamValue);
                                scrnAcquisition.sisSegment5.IsSelected = ModuleConfiguration.AcquisitionSetup.Segment5;
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.Segment5Data, ModuleConfiguration.AcquisitionSetup.Segment5);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "JawIndex":
                                // Enum.Parse is called with ignoreCase false, so names must match
                                // exactly. Numeric strings are also accepted by Enum.Parse.
                                scrnAcquisition.ChangeJawIndex((JawType)Enum.Parse(typeof(JawType), args.ParamValue, false));
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "PatientSizeIndex":
                                // Patient size is applied with true as the second argument, unlike
                                // the load path, which passes false.
                                scrnAcquisition.ChangePatientSizeIndex((PatientType)Enum.Parse(typeof(PatientType), args.ParamValue, false), true);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "ModeIndex":
                                // The second argument to ChangeProjectionIndex is false only while
                                // the state is CmInitializedConnected and true in every other
                                // state. panbuttonSpineCompensation_Click uses the same rule.
                                if (CurrentState == StmControlModuleState.CmInitializedConnected)
                                {
                                    scrnAcquisition.ChangeProjectionIndex((ProjectionType)Enum.Parse(typeof(ProjectionType), args.ParamValue, false), false);
                                }
                                else
                                {
                                    scrnAcquisition.ChangeProjectionIndex((ProjectionType)Enum.Parse(typeof(ProjectionType), args.ParamValue, false), true);
                                }

                                // The projection is parsed again to store it and to update the
                                // mode selector. The stored value is what later ModeIndex messages
                                // and StartupSynchronize send.
                                ModuleConfiguration.AcquisitionSetup.Projection = (ProjectionType)Enum.Parse(typeof(ProjectionType), args.ParamValue, false);
                                scrnAcquisition.modeSelection1.UpdateSelection(ModuleConfiguration.AcquisitionSetup.Projection);
                                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
                                break;

                            case "CurrentScreen":
                                // The screen name is parsed straight into PanScreens and assigned,
                                // so the workstation can switch screens remotely.
                                Screens.CurrentScreen = (PanScreens)Enum.Parse(typeof(PanScreens), args.ParamValue, false);
                                break;

                            case "ProfileProps_LargeAdult_kV":
                                // Profile and limit values go through Convert.ToInt16, so only
                                // -32768 to 32767 is accepted. For example "90" stores 90, while
                                // "40000" throws OverflowException. The label shows the received
                                // text as is.
                                ModuleConfiguration.ProfileProperties.LargeAdult_kV = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblLargeAdultkV.Text = args.ParamValue;
                                break;

                            case "ProfileProps_LargeAdult_mA":
                                ModuleConfiguration.ProfileProperties.LargeAdult_mA = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblLargeAdultmA.Text = args.ParamValue;
                                break;

                            case "ProfileProps_LargeAdult_Jaw":
                                // The same text is parsed once as JawType for the configuration
                                // and once as JawShape for the display, relying on the two enums
                                // sharing names.
                                ModuleConfiguration.ProfileProperties.LargeAdult_JawShape = (JawType)Enum.Parse(typeof(JawType), args.ParamValue, false);
                                scrnProfileProperties.jawShapeLargeAdult.CurrentShape = (JawShape)Enum.Parse(typeof(JawShape), args.ParamValue, false);
                                scrnProfileProperties.jawShapeLargeAdult.ChangeShape(scrnProfileProperties.jawShapeLargeAdult.CurrentShape);
                                break;

                            case "ProfileProps_Adult_kV":
                                ModuleConfiguration.ProfileProperties.Adult_kV = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblAdultkV.Text = args.ParamValue;
                                break;

                            case "ProfileProps_Adult_mA":
                                ModuleConfiguration.ProfileProperties.Adult_mA = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblAdultmA.Text = args.ParamValue;
                                break;

                            case "ProfileProps_Adult_Jaw":
                                ModuleConfiguration.ProfileProperties.Adult_JawShape = (JawType)Enum.Parse(typeof(JawType), args.ParamValue, false);
                                scrnProfileProperties.jawShapeAdult.CurrentShape = (JawShape)Enum.Parse(typeof(JawShape), args.ParamValue, false);
                                scrnProfileProperties.jawShapeAdult.ChangeShape(scrnProfileProperties.jawShapeAdult.CurrentShape);
                                break;

                            case "ProfileProps_SmallAdult_kV":
                                ModuleConfiguration.ProfileProperties.SmallAdult_kV = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblSmallAdultkV.Text = args.ParamValue;
                                break;

                            case "ProfileProps_SmallAdult_mA":
                                ModuleConfiguration.ProfileProperties.SmallAdult_mA = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblSmallAdultmA.Text = args.ParamValue;
                                break;

                            case "ProfileProps_SmallAdult_Jaw":
                                ModuleConfiguration.ProfileProperties.SmallAdult_JawShape =
                                    (JawType)Enum.Parse(typeof(JawType), args.ParamValue, false);
                                scrnProfileProperties.jawShapeSmallAdult.CurrentShape =
                                    (JawShape)Enum.Parse(typeof(JawShape), args.ParamValue, false);
                                scrnProfileProperties.jawShapeSmallAdult.ChangeShape(
                                    scrnProfileProperties.jawShapeSmallAdult.CurrentShape);
                                break;

                            case "ProfileProps_Pedo_kV":
                                ModuleConfiguration.ProfileProperties.Pedo_kV = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblPedokV.Text = args.ParamValue;
                                break;

                            case "ProfileProps_Pedo_mA":
                                ModuleConfiguration.ProfileProperties.Pedo_mA = (int)Convert.ToInt16(args.ParamValue);
                                scrnProfileProperties.lblPedomA.Text = args.ParamValue;
                                break;

                            case "ProfileProps_Pedo_Jaw":
                                ModuleConfiguration.ProfileProperties.Pedo_JawShape =
                                    (JawType)Enum.Parse(typeof(JawType), args.ParamValue, false);
                                scrnProfileProperties.jawShapePedo.CurrentShape =
                                    (JawShape)Enum.Parse(typeof(JawShape), args.ParamValue, false);
                                scrnProfileProperties.jawShapePedo.ChangeShape(scrnProfileProperties.jawShapePedo.CurrentShape);
                                break;

                            case "ProfileProps_LargeAdult_kV_TMJ":
                                // TMJ profile values are stored only. No label changes here,
                                // because the profile screen shows TMJ values only after its
                                // switch moves to Value2.
                                ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "ProfileProps_LargeAdult_mA_TMJ":
                                ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "ProfileProps_Adult_kV_TMJ":
                                ModuleConfiguration.ProfileProperties.Adult_kV_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "ProfileProps_Adult_mA_TMJ":
                                ModuleConfiguration.ProfileProperties.Adult_mA_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "ProfileProps_SmallAdult_kV_TMJ":
                                ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "ProfileProps_SmallAdult_mA_TMJ":
                                ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "ProfileProps_Pedo_kV_TMJ":
                                ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "ProfileProps_Pedo_mA_TMJ":
                                ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Max_kV":
                                // Voltage limits are stored without touching the kV/mA labels or
                                // signalling the STM.
                                ModuleConfiguration.VoltageLimits.Max_kV = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Min_kV":
                                ModuleConfiguration.VoltageLimits.Min_kV = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Max_mA":
                                ModuleConfiguration.VoltageLimits.Max_mA = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Min_mA":
                                ModuleConfiguration.VoltageLimits.Min_mA = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Max_kV_TMJ":
                                ModuleConfiguration.VoltageLimits.Max_kV_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Min_kV_TMJ":
                                ModuleConfiguration.VoltageLimits.Min_kV_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Max_mA_TMJ":
                                ModuleConfiguration.VoltageLimits.Max_mA_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "Min_mA_TMJ":
                                ModuleConfiguration.VoltageLimits.Min_mA_TMJ = (int)Convert.ToInt16(args.ParamValue);
                                break;

                            case "PreviewWidth":
                                // Updated size from Vantage Imaging
                                scrnPreview.PreviewWidth = Int32.Parse(args.ParamValue);
                                break;

                            case "PreviewHeight":
                                // Updated size from Vantage Imaging
                                scrnPreview.PreviewHeight = Int32.Parse(args.ParamValue);
                                break;

                            case "ModuleAction":
                                // Action names outside the four listed ones are ignored.
                                switch (args.ParamValue)
                                {
                                    // Notification Screen Closed
                                    case "NotificationClosed":
                                        // Hides the popup locally and tells the STM that the
                                        // notification was closed.
                                        NotificationForm.HideMessage();
                                        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.NotifyClosed);
                                        break;

                                    case "MessageCenterClosed":
                                        OnCloseMessageCenter(this, EventArgs.Empty);
                                        break;

                                    case "kVmAPropertiesClosed":
                                        // Resets the kV/mA screen's PAN/TMJ switch through the
                                        // screen's own method.
                                        scrnkVmAProperties.SetToDefaultSelectionType();
                                        break;

                                    case "PreviewAccepted":
                                        // The accept prompt is hidden before the STM is told the
                                        // preview was accepted.
                                        scrnPreview.ShowAcceptImage(false);
                                        ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.PreviewAccepted);
                                        break;
                                }
                                break;

                            case "ServiceLoadProcedure":
                                // Loading a procedure goes through the same method as local
                                // service requests, so the wizard page is built the same way for
                                // both.
                                ServiceMessageArgs serviceArgs = new ServiceMessageArgs();
                                serviceArgs.Command = ServiceCommand.LoadProcedure;
                                serviceArgs.Procedure = (ServiceProcedure)Enum.Parse(typeof(ServiceProcedure), args.ParamValue, false);
                                scrnService_OnProcedureRequest(this, serviceArgs);
                                break;

                            case "ServiceFinishProcedure":
                                ServiceMessageArgs serviceArgsFinish = new ServiceMessageArgs();
                                serviceArgsFinish.Command = ServiceCommand.FinishProcedure;
                                serviceArgsFinish.Procedure = (ServiceProcedure)Enum.Parse(typeof(ServiceProcedure), args.ParamValue, false);
                                // Finish and switch commands go to the active service page's
                                // OnServiceMessage rather than to scrnService_OnProcedureRequest.
                                Service.CurrentScreen.OnServiceMessage(this, serviceArgsFinish);
                                break;

                            case "ServiceSelectComponent":
                                // The component name is parsed into PanSelector.Component and
                                // selected on the service screen.
                                scrnService.SelectComponent((PanSelector.Component)Enum.Parse(typeof(PanSelector.Component), args.ParamValue, false));
                                break;

                            case "ServiceSelectShipping":
                                scrnService.SelectShipping();
                                break;

                            case "ServiceSelectNetwork":
                                scrnService.SelectNetwork();
                                break;

                            case "ServiceSelectMessaging":
                                scrnService.SelectMessaging();
                                break;

                            case "ServiceSwitchProcedure":
                                ServiceMessageArgs serviceSwitch = new ServiceMessageArgs();
                                serviceSwitch.Command = ServiceCommand.SwitchProcedure;
                                serviceSwitch.Procedure = (ServiceProcedure)Enum.Parse(typeof(ServiceProcedure), args.ParamValue, false);
                                Service.CurrentScreen.OnServiceMessage(this, serviceSwitch);
                                break;

                            case "ShowSystemCenter":
                                ServiceMessageArgs serviceMessageArgs = new ServiceMessageArgs();
                                serviceMessageArgs.Command = ServiceCommand.ShowSystemCenter;
                                // ShowSystemCenter carries no procedure and goes through
                                // scrnService_OnProcedureRequest.
                                scrnService_OnProcedureRequest(this, serviceMessageArgs);
                                break;

                            case "Service_kV":
                                ServiceMessageArgs kVArgs = new ServiceMessageArgs();
                                kVArgs.Command = ServiceCommand.UpdateVoltage;
                                // Service kV and mA use Int32.Parse and are passed to the active
                                // service page as UpdateVoltage and UpdateCurrent.
                                kVArgs.Procedure_kV = Int32.Parse(args.ParamValue);
                                Service.CurrentScreen.OnServiceMessage(this, kVArgs);
                                break;

                            case "Service_mA":
                                ServiceMessageArgs mAArgs = new ServiceMessageArgs();
                                mAArgs.Command = ServiceCommand.UpdateCurrent;
                                mAArgs.Procedure_mA = Int32.Parse(args.ParamValue);
                                Service.CurrentScreen.OnServiceMessage(this, mAArgs);
                                break;

                            case "ExposureDoseVisible":
                                // Parses "True"/"False" into DisplayDosage and redraws the options
                                // button. No message is sent back to the workstation.
                                ModuleConfiguration.General.DisplayDosage = Convert.ToBoolean(args.ParamValue.ToString());
                                scrnOptions.panbuttonDosage.ToggleActivated = ModuleConfiguration.General.DisplayDosage;
                                scrnOptions.panbuttonDosage.DrawButton(ModuleConfiguration.General.DisplayDosage);
                                break;

                            case "Language":
                                // The language change is handled entirely by the options screen.
                                scrnOptions.ChangeLanguage(args.ParamValue);
                                break;
                        }
                    }

                    // This second switch runs whether or not the value was empty.
                    switch (args.ParamName)
                    {
                        case "ClinicName":
                            // Clinic and patient names go to both the acquisition and preview
                            // screens. An empty value clears them.
                            scrnAcquisition.UpdateClinicName(args.ParamValue);
                            scrnPreview.UpdateClinicName(args.ParamValue);
                            break;

                        case "PatientName":
                            scrnAcquisition.UpdatePatientName(args.ParamValue);
                            scrnPreview.UpdatePatientName(args.ParamValue);
                            break;

                        case "ClearPreview":
                            // Clears the preview image and repaints it.
                            scrnPreview.ClearPreview();
                            scrnPreview.UpdatePreview();
                            break;

                        case "FinalPreviewData":
                            // The final preview block is stored with its size from args but not
                            // displayed until a later ShowFinalPreview.
                            scrnPreview.PreviewWidth = args.PreviewWidth;
                            scrnPreview.PreviewHeight = args.PreviewHeight;
                            scrnPreview.SetFinalPreviewBlock(args.PreviewImage);
                            break;

                        case "ShowFinalPreview":
                            // Displays the block that FinalPreviewData stored.
                            scrnPreview.UpdateFinalPreview();
                            break;

                        case "ShowPreview":
                            scrnPreview.PreviewWidth = args.PreviewWidth;
                            scrnPreview.PreviewHeight = args.PreviewHeight;
                            // A live preview block is stored and displayed in one step.
                            scrnPreview.SetPreviewBlock(args.PreviewImage);
                            scrnPreview.UpdatePreview();
                            break;

                        case "Terminate":
                            // Closing raises FormMain_Closing and FormMain_Closed, which notify
                            // the workstation, close the log and shut down the control module.
                            Close();
                            break;

                        case "$StartupSynchronize":    // StartupSynchronize from Vantage
                            // The workstation's startup sync reloads the screens from
                            // ModuleConfiguration and signals ParametersChanged.
                            LoadModuleConfiguration();
                            break;
                    }
                }
            }
            catch (Exception exp)
            {
                // Only the message, and any inner exception, is written to the console. Nothing is
                // written to ModuleLog.
                System.Console.WriteLine("ProcessReceivedMessage() Error: " + exp.Message);
                if (exp.InnerException != null)
                {
                    System.Console.WriteLine("ProcessReceivedMessage() Error: " + exp.InnerException);
                }
            }
            finally
            {
                // args is emptied after every message, successful or not.
                args.SetEmpty();
            }
        }
        #endregion

        /// <summary>
        /// Moves the panel to stateSet and sets screen visibility for that state. targetScreen is
        /// not read in the body. When stateSet equals CurrentState, the switch is skipped and the
        /// current state is still reported to the STM.
        /// </summary>
        public void ChangeState(StmControlModuleState stateSet, PanScreens? targetScreen)
        {
            // Held across the check, the screen work and the final report, so OnCloseMessageCenter
            // never sees a half-changed state.
            lock (StateLock)
            {
                // A repeated request, such as a second CmInitializedConnected, redraws nothing and
                // leaves the message center contents alone.
                if (CurrentState != stateSet)
                {
                    try
                    {
                        switch (stateSet)
                        {
                            // Shows "Connecting" on the splash and sets the progress bar to 10.
                            // The splash stays up until a later move to connected or disconnected.
                            case StmControlModuleState.CmInitializing:
                                splashScreenControl.lblStatus.Text = "Connecting";
                                splashScreenControl.progressSplash.Value = 10;
                                splashScreenControl.lblStatus.Update();
                                break;

                            case StmControlModuleState.CmInitializedDisconnected:
                                // Select Communications
                                scrnAcquisition.IndicateDeviceState(StmCommandToControlModule.StmServiceSelectComm);
                                // The controls are hidden when coming from any state except
                                // CmInitializedConnected. For example, a move from
                                // CmStartupSoftDone hides them, while a move from
                                // CmInitializedConnected keeps the layout and only adds the
                                // disconnected indicator.
                                if (CurrentState != StmControlModuleState.CmInitializedConnected)
                                {
                                    scrnAcquisition.ShowUserActionsControls(false);
                                    scrnAcquisition.ShowTime(false);
                                    scrnAcquisition.ShowProjections(false);
                                    scrnAcquisition.ShowNames(false);
                                    scrnAcquisition.ShowSegments(false);
                                    scrnAcquisition.ShowVoltageCurrent(false);
                                    scrnAcquisition.ShowJaws(false);
                                    scrnAcquisition.ShowPatientSizes(false);
                                    scrnAcquisition.ShowTMJNumber(false);
                                    scrnAcquisition.ShowTMJCancel(false);
                                    scrnAcquisition.ShowMessageCenterStart(true);
                                    scrnAcquisition.SetDemoMode(false);
                                    scrnPreview.ShowDemoPreview(false);
                                    scrnService.SelectComponent(PanSelector.Component.None);
                                }

                                // The disconnected indicator is always shown here. The message
                                // center is cleared, so callers add their disconnect text after
                                // this call.
                                scrnAcquisition.ShowDisconnected(true);
                                
                                scrnMessage.ClearMessages();
                                
                                // Not changing screens while in message center
                                if (Screens.CurrentScreen != PanScreens.MessageCenter)  
                                {
                                    // While the message center is open, the target is stored as
                                    // PreviousScreen, and OnCloseMessageCenter shows it later.
                                    // Every state below follows this pattern except
                                    // CmPreviewHelpCmComplete.
                                    Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                                }
                                else
                                {
                                    Screens.PreviousScreen = PanScreens.AcquisitionScreen;
                                }

                                // Leaving CmInitializing is the point where the splash disappears
                                // and the acquisition screen is brought forward.
                                if (CurrentState == StmControlModuleState.CmInitializing)
                                {
                                    scrnAcquisition.BringToFront();
                                    splashScreenControl.Visible = false;
                                }
                                break;

                            case StmControlModuleState.CmInitializedConnected:
                                // Select Communications
                                scrnAcquisition.IndicateDeviceState(StmCommandToControlModule.StmServiceReady);
                                // Mirrors the disconnected branch. The controls are hidden unless
                                // the previous state was CmInitializedDisconnected, in which case
                                // only the disconnected indicator is removed.
                                if (CurrentState != StmControlModuleState.CmInitializedDisconnected)
                                {
                                    scrnAcquisition.ShowUserActionsControls(false);
                                    scrnAcquisition.ShowTime(false);
                                    scrnAcquisition.ShowProjections(false);
                                    scrnAcquisition.ShowNames(false);
                                    scrnAcquisition.ShowSegments(false);
                                    scrnAcquisition.ShowVoltageCurrent(false);
                                    scrnAcquisition.ShowJaws(false);
                                    scrnAcquisition.ShowPatientSizes(false);
                                    scrnAcquisition.ShowTMJNumber(false);
                                    scrnAcquisition.ShowTMJCancel(false);
                                    scrnAcquisition.ShowMessageCenterStart(true);
                                    scrnAcquisition.SetDemoMode(false);
                                    scrnPreview.ShowDemoPreview(false);
                                    scrnService.SelectComponent(PanSelector.Component.None);
                                }
                                else 
                                {
                                    scrnAcquisition.ShowDisconnected(false);
                                }

                                // Not changing screens while in message center
                                if (Screens.CurrentScreen != PanScreens.MessageCenter)
                                {
                                    Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                                }
                                else
                                {
                                    Screens.PreviousScreen = PanScreens.AcquisitionScreen;
                                }

                                if (CurrentState == StmControlModuleState.CmInitializing)
                                {
                                    scrnAcquisition.BringToFront();
                                    splashScreenControl.Visible = false;
                                }
                                break;

                            case StmControlModuleState.CmInitializedCmHelp:
                                // Select Communications
                                scrnAcquisition.IndicateDeviceState(StmCommandToControlModule.StmServiceStanby);
                                // Help mode hides the acquisition controls but keeps the names
                                // visible and does not change the message center start button.
                                scrnAcquisition.ShowUserActionsControls(false);
                                scrnAcquisition.ShowTime(false);
                                scrnAcquisition.ShowProjections(false);
                                scrnAcquisition.ShowSegments(false);
                                scrnAcquisition.ShowVoltageCurrent(false);
                                scrnAcquisition.ShowJaws(false);
                                scrnAcquisition.ShowPatientSizes(false);
                                scrnAcquisition.ShowTMJNumber(false);
                                scrnAcquisition.ShowTMJCancel(false);

                                // Not changing screens while in message center
                                if (Screens.CurrentScreen != PanScreens.MessageCenter)
                                {
                                    Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                                }
                                else
                                {
                                    Screens.PreviousScreen = PanScreens.AcquisitionScreen;
                                }
                                break;

                            // Only the screen changes; no control visibility is set.
                            case StmControlModuleState.CmInitializedSoftDone:
                                if (Screens.CurrentScreen != PanScreens.MessageCenter)
                                {
                                    Screens.CurrentScreen = PanScreens.OptionsScreen;
                                }
                                else
                                {
                                    Screens.PreviousScreen = PanScreens.OptionsScreen;
                                }
                                break;

                            case StmControlModuleState.CmStartupSoftDone:                               
                                // Startup done is the only state that shows every acquisition
                                // control and hides the message center start button. The
                                // disconnected indicator is cleared when coming straight from
                                // CmInitializedDisconnected.
                                scrnAcquisition.IndicateDeviceState(StmCommandToControlModule.StmServiceResume);
                                scrnAcquisition.ShowUserActionsControls(true);
                                scrnAcquisition.ShowTime(true);
                                scrnAcquisition.ShowProjections(true);
                                scrnAcquisition.ShowNames(true);
                                scrnAcquisition.ShowSegments(true);
                                scrnAcquisition.ShowVoltageCurrent(true);
                                scrnAcquisition.ShowJaws(true);
                                scrnAcquisition.ShowPatientSizes(true);
                                scrnAcquisition.ShowTMJNumber(true);
                                scrnAcquisition.ShowTMJCancel(true);
                                scrnAcquisition.ShowMessageCenterStart(false);

                                if (CurrentState == StmControlModuleState.CmInitializedDisconnected)
                                {
                                    scrnAcquisition.ShowDisconnected(false);
                                }

                                // Not changing screens while in message center
                                if (Screens.CurrentScreen != PanScreens.MessageCenter)
                                {
                                    Screens.CurrentScreen = PanScreens.AcquisitionScreen;
                                }
                                else
                                {
                                    Screens.PreviousScreen = PanScreens.AcquisitionScreen;
                                }
                                break;

                            case StmControlModuleState.CmPreviewHelpCmComplete:
                                // Preview is set as both current and previous screen, so closing
                                // the message center later also lands on the preview.
                                scrnPreview.ResetPreview();
                                Screens.CurrentScreen = PanScreens.Preview;
                                Screens.PreviousScreen = PanScreens.Preview;
                                break;

                            case StmControlModuleState.CmInitializedCmReady:
                                // The ready state shows the service screen, or records it while
                                // the message center is open.
                                if (Screens.CurrentScreen != PanScreens.MessageCenter)
                                {
                                    Screens.CurrentScreen = PanScreens.ServiceScreen;
                                }
                                else
                                {
                                    Screens.PreviousScreen = PanScreens.ServiceScreen;
                                }
                                break;

                            default:
                                // States without a branch, CmConnected included, return at once.
                                // CurrentState stays unchanged and nothing is reported to the STM.
                                return;
                        }

                        // Stored only after its branch succeeded. If a branch throws, the catch
                        // logs it and the old state remains.
                        CurrentState = stateSet;
                        this.Update();
                    }
                    catch (Exception exp)
                    {
                        ModuleLog.ReportError("ChangeState Error", exp);
                    }
                }

                // Runs for repeated and failed changes too. The STM always receives the state
                // actually held, not necessarily the one requested.
                ControlModuleManager.CMManager.ControlModule.OnSignalToStm(CurrentState);
            }
        }

        /// <summary>
        /// Toggle to show or hide control module
        /// </summary>
        /// <param name="show"></param>
        public void ShowCM(bool show)
        {
            // The same steps run directly on the UI thread or are queued with BeginInvoke from
            // other threads. In the queued case, the call returns before they take effect.
            if (this.InvokeRequired == false)
            {
                TopMost = false;
                if (show == true)
                {
                    Opacity = 100;
                }
                else
                {
                    Opacity = 0;
                }
                ShowInTaskbar = false;
                // Activating and bringing the form to the front follows the opacity change in both
                // paths.
                Activate();
                this.BringToFront();
            }
            else
            {
                // Control DependentCall
                this.BeginInvoke((MethodInvoker)delegate()
                {
                    TopMost = false;
                    if (show == true)
                    {
                        Opacity = 100;
                    }
                    else
                    {
                        Opacity = 0;
                    }
                    ShowInTaskbar = false;
                    Activate();
                    this.BringToFront();
                });
            }
        }

        /// <summary>
        /// Paint buffered image to screen
        /// </summary>
        /// <param name="e"></param>
        
        protected override void OnPaint(PaintEventArgs e)
        {
            // Clears the off-screen bitmap to the form's background colour and copies it to the
            // window at the origin.
            gxBuffer.Clear(this.BackColor);
            e.Graphics.DrawImage(offBitmap, 0, 0);
        }

        #region Screen Events
        /// <summary>
        /// Control module screen change event handler
        /// Toggles visiblity of screens
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Screens_PanScreenChanged(object sender, PanScreenMessageArgs args)
        {
            try
            {
                // Layout is suspended while every scrn control is hidden, then resumed before the
                // new screen is shown.
                this.SuspendLayout();
                // Hide all control panel screens before switching visible screen
                foreach (Control ctl in this.Controls)
                {
                    // The same name prefix as LoadPanels, so all eleven screens are hidden and the
                    // splash is not touched.
                    if (ctl.Name.StartsWith("scrn"))
                    {
                        ctl.Hide();
                    }
                }
                this.ResumeLayout();

                // Paint current screen
                this.Update();
                // Shows the one screen named in the args. A screen value without a case leaves
                // every screen hidden.
                switch (args.ScrnMessage.Screen)
                {
                    case PanScreens.AcquisitionScreen:
                        scrnAcquisition.Show();
                        break;
                    case PanScreens.Preview:
                        scrnPreview.Show();
                        break;
                    case PanScreens.HelpScreen:
                        scrnHelp.Show();
                        break;
                    case PanScreens.OptionsScreen:
                        scrnOptions.Show();
                        break;
                    case PanScreens.ServiceScreen:
                        // Service pages are cleared each time the service screen opens, so a
                        // wizard page from an earlier procedure is not left behind.
                        Service.ClearAllPages();
                        scrnService.Show();
                        break;
                    case PanScreens.PasswordScreen:
                        scrnPassword.Show();
                        break;
                    case PanScreens.ProfilePropertiesScreen:
                        // The profile screen always opens on Value1, and the handler is called
                        // directly to refresh the non-TMJ labels and show the jaw shapes.
                        scrnProfileProperties.psPANTMJ.CurrentSelection = PanSwitch.SelectionType.Value1;
                        psPANTMJ_OnSelectionChanged(new object(), new EventArgs());
                        scrnProfileProperties.Show();
                        break;
                    case PanScreens.kVmAPropertiesScreen:
                        scrnkVmAProperties.Show();
                        break;
                    case PanScreens.LogScreen:
                        scrnLog.Show();
                        break;
                    case PanScreens.MessageCenter:
                        scrnMessage.Show();
                        break;
                    case PanScreens.WizardScreen:
                        scrnWizard.Show();
                        break;
                }
            }
            catch (Exception exp)
            {
                ModuleLog.ReportError("Screen Change Handler Error", exp);
            }
        }

        /// <summary>
        /// Profile properties screen of EMU closed
        /// Profile properties need to be re-applied to acquisition screen patient sizes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void scrnProfileProperties_OnProfilePropertiesClose(object sender, EventArgs e)
        {
            // Event could be triggered by profile properties screen or column screen.
            // Redraw current selection on acquisition screen
            scrnAcquisition.ChangePatientSizeIndex(ModuleConfiguration.AcquisitionSetup.PatientSize, true);

            // Update Vantage
            ControlModuleManager.CMManager.ControlModule.SendMessage("PatientSizeIndex=" + ModuleConfiguration.AcquisitionSetup.PatientSize.ToString());
            // The workstation gets the patient size as "PatientSizeIndex=<enum name>" before the
            // STM is told the parameters changed.
            ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmUserAction.ParametersChanged);
        }

        /// <summary>
        /// Kilovolts & milliamp screen TMJ/PAN toggle updates
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void kvma_psPANTMJ_OnSelectionChanged(object sender, EventArgs e)
        {
            // Value1 shows the non-TMJ limits and Value2 the TMJ limits. Any other selection
            // leaves the labels as they were.
            switch (scrnkVmAProperties.psPANTMJ.CurrentSelection)
            {
                case PanSwitch.SelectionType.Value1:
                    scrnkVmAProperties.lblMax_kV.Text = ModuleConfiguration.VoltageLimits.Max_kV.ToString();
                    scrnkVmAProperties.lblMax_mA.Text = ModuleConfiguration.VoltageLimits.Max_mA.ToString();
                    scrnkVmAProperties.lblMin_kV.Text = ModuleConfiguration.VoltageLimits.Min_kV.ToString();
                    scrnkVmAProperties.lblMin_mA.Text = ModuleConfiguration.VoltageLimits.Min_mA.ToString();
                    break;

                case PanSwitch.SelectionType.Value2:
                    scrnkVmAProperties.lblMax_kV.Text = ModuleConfiguration.VoltageLimits.Max_kV_TMJ.ToString();
                    scrnkVmAProperties.lblMax_mA.Text = ModuleConfiguration.VoltageLimits.Max_mA_TMJ.ToString();
                    scrnkVmAProperties.lblMin_kV.Text = ModuleConfiguration.VoltageLimits.Min_kV_TMJ.ToString();
                    scrnkVmAProperties.lblMin_mA.Text = ModuleConfiguration.VoltageLimits.Min_mA_TMJ.ToString();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The configuration holds ProductPAN.JawType; the screen shows JawShapes.JawShape. The two
        /// enums share names but not values, so the shape is taken by name.
        /// </summary>
        private static JawShape ToJawShape(JawType jaw)
        {
            // Enum.Parse by name throws ArgumentException for a JawType name that has no JawShape
            // member.
            return (JawShape)Enum.Parse(typeof(JawShape), jaw.ToString());
        }

        /// <summary>
        /// Profile handler for profile properties with TMJ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void psPANTMJ_OnSelectionChanged(object sender, EventArgs e)
        {
            // Starts true, so a selection other than Value1 or Value2 leaves the labels unchanged
            // and the jaw controls visible.
            bool visibleJawProfile = true;

            switch (scrnProfileProperties.psPANTMJ.CurrentSelection)
            {
                // Default Mode
                case PanSwitch.SelectionType.Value1:
                    visibleJawProfile = true;

                    // kV and mA
                    scrnProfileProperties.lblPedokV.Text = ModuleConfiguration.ProfileProperties.Pedo_kV.ToString();
                    scrnProfileProperties.lblPedomA.Text = ModuleConfiguration.ProfileProperties.Pedo_mA.ToString();
                    scrnProfileProperties.jawShapePedo.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.Pedo_JawShape);
                    scrnProfileProperties.jawShapePedo.ChangeShape(scrnProfileProperties.jawShapePedo.CurrentShape);

                    scrnProfileProperties.lblSmallAdultkV.Text = ModuleConfiguration.ProfileProperties.SmallAdult_kV.ToString();
                    scrnProfileProperties.lblSmallAdultmA.Text = ModuleConfiguration.ProfileProperties.SmallAdult_mA.ToString();
                    scrnProfileProperties.jawShapeSmallAdult.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.SmallAdult_JawShape);
                    scrnProfileProperties.jawShapeSmallAdult.ChangeShape(scrnProfileProperties.jawShapeSmallAdult.CurrentShape);

                    scrnProfileProperties.lblAdultkV.Text = ModuleConfiguration.ProfileProperties.Adult_kV.ToString();
                    scrnProfileProperties.lblAdultmA.Text = ModuleConfiguration.ProfileProperties.Adult_mA.ToString();
                    scrnProfileProperties.jawShapeAdult.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.Adult_JawShape);
                    scrnProfileProperties.jawShapeAdult.ChangeShape(scrnProfileProperties.jawShapeAdult.CurrentShape);

                    scrnProfileProperties.lblLargeAdultkV.Text = ModuleConfiguration.ProfileProperties.LargeAdult_kV.ToString();
                    scrnProfileProperties.lblLargeAdultmA.Text = ModuleConfiguration.ProfileProperties.LargeAdult_mA.ToString();
                    scrnProfileProperties.jawShapeLargeAdult.CurrentShape = ToJawShape(ModuleConfiguration.ProfileProperties.LargeAdult_JawShape);
                    scrnProfileProperties.jawShapeLargeAdult.ChangeShape(scrnProfileProperties.jawShapeLargeAdult.CurrentShape);
                    break;

                // TMJ mode
                case PanSwitch.SelectionType.Value2:
                    // TMJ mode shows the TMJ kV/mA values and hides the jaw shapes and their
                    // label, since profiles hold no TMJ jaw value.
                    visibleJawProfile = false;

                    // kV and mA
                    scrnProfileProperties.lblPedokV.Text = ModuleConfiguration.ProfileProperties.Pedo_kV_TMJ.ToString();
                    scrnProfileProperties.lblPedomA.Text = ModuleConfiguration.ProfileProperties.Pedo_mA_TMJ.ToString();

                    scrnProfileProperties.lblSmallAdultkV.Text = ModuleConfiguration.ProfileProperties.SmallAdult_kV_TMJ.ToString();
                    scrnProfileProperties.lblSmallAdultmA.Text = ModuleConfiguration.ProfileProperties.SmallAdult_mA_TMJ.ToString();

                    scrnProfileProperties.lblAdultkV.Text = ModuleConfiguration.ProfileProperties.Adult_kV_TMJ.ToString();
                    scrnProfileProperties.lblAdultmA.Text = ModuleConfiguration.ProfileProperties.Adult_mA_TMJ.ToString();

                    scrnProfileProperties.lblLargeAdultkV.Text = ModuleConfiguration.ProfileProperties.LargeAdult_kV_TMJ.ToString();
                    scrnProfileProperties.lblLargeAdultmA.Text = ModuleConfiguration.ProfileProperties.LargeAdult_mA_TMJ.ToString();
                    break;
            }

            // Jaw Shape 
            scrnProfileProperties.jawShapeAdult.Visible = visibleJawProfile;
            // All four jaw shape controls and the jaw profile label share one visibility flag.
            scrnProfileProperties.jawShapeLargeAdult.Visible = visibleJawProfile;
            scrnProfileProperties.jawShapePedo.Visible = visibleJawProfile;
            scrnProfileProperties.jawShapeSmallAdult.Visible = visibleJawProfile;
            scrnProfileProperties.lblJawProfile.Visible = visibleJawProfile;
        }

        /// <summary>
        /// Options screen setup > 'Slide controls' button changes the segment slide displays
        /// </summary>
        private void SlideControlsChangedEventHandler(object sender, EventArgs e)
        {
            // Reads the toggle state after the click and applies it to the same six controls that
            // LoadModuleConfiguration sets.
            ModuleConfiguration.General.SlidingControls = scrnOptions.panbuttonSlideControls.ToggleActivated;
            scrnAcquisition.sisSegment1.SlideEnabled = ModuleConfiguration.General.SlidingControls;
            scrnAcquisition.sisSegment2.SlideEnabled = ModuleConfiguration.General.SlidingControls;
            scrnAcquisition.sisSegment3.SlideEnabled = ModuleConfiguration.General.SlidingControls;
            scrnAcquisition.sisSegment4.SlideEnabled = ModuleConfiguration.General.SlidingControls;
            scrnAcquisition.sisSegment5.SlideEnabled = ModuleConfiguration.General.SlidingControls;
            scrnAcquisition.modeSelection1.SlideEnabled = ModuleConfiguration.General.SlidingControls;
        }

        /// <summary>
        /// Exit control module, dispose of component and resources
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseFormMain(object sender, EventArgs e)
        {
            // Blocks the calling thread for 500 ms before closing the form.
            Thread.Sleep(500);
            Close();
        }

        // Listeners for Service Procedure requests
        private void scrnService_OnProcedureRequest(Object sender, ServiceMessageArgs e)
        {
            // One entry point for local and remote service commands. Commands without a case are
            // ignored.
            switch (e.Command)
            {
                case ServiceCommand.LoadProcedure:
                    Service.ClearAllPages();
                    // Pages are cleared and the wizard screen selected before the procedure is
                    // known. GetDeviceData returns with the wizard showing and no page, and a
                    // procedure without a case does the same.
                    Screens.CurrentScreen = PanScreens.WizardScreen;
                    switch (e.Procedure)
                    {
                        case ServiceProcedure.GetDeviceData:
                            return;

                        case ServiceProcedure.Network:
                            // Each page is created inside scrnWizard and docked to fill it,
                            // registered with Service.SetPagesTo, and then usually started.
                            srvc_Network Network = new srvc_Network((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(Network);
                            Network.StartProcedure();
                            break;

                        case ServiceProcedure.PatientTablePeripherals:
                            srvc_PatientTablePeripherals_1 PatientTablePeripherals = new srvc_PatientTablePeripherals_1((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(PatientTablePeripherals);
                            PatientTablePeripherals.StartProcedure();
                            break;

                        case ServiceProcedure.TestTouch:
                            srvc_TouchTest_1 TouchTest = new srvc_TouchTest_1((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(TouchTest);
                            TouchTest.StartProcedure();
                            break;

                        case ServiceProcedure.SensorCalibration:
                            srvc_Sensor SensorCalibration = new srvc_Sensor(ServiceProcedure.SensorCalibration, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(SensorCalibration);
                            SensorCalibration.StartProcedure();
                            break;

                        case ServiceProcedure.SensorAlignment:
                            srvc_Sensor SensorAlignment = new srvc_Sensor(ServiceProcedure.SensorAlignment, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(SensorAlignment);
                            SensorAlignment.StartProcedure();
                            break;

                        case ServiceProcedure.OverheadArm:
                            // OverheadArm, Collimator, EngineeringTest and XRaykVAdjustment are
                            // registered without StartProcedure, unlike the other procedures.
                            srvc_OverheadArm OverheadArm = new srvc_OverheadArm((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(OverheadArm);
                            break;

                        case ServiceProcedure.Collimator:
                            srvc_Collimator Collimator = new srvc_Collimator(ServiceProcedure.Collimator, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(Collimator);
                            break;

                        case ServiceProcedure.CollimatorCalibration:
                            srvc_Collimator CollimatorCalibration = new srvc_Collimator(ServiceProcedure.CollimatorCalibration, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(CollimatorCalibration);
                            CollimatorCalibration.StartProcedure();
                            break;

                        case ServiceProcedure.LifeTest:
                            srvc_LifeTest LifeTest = new srvc_LifeTest(ServiceProcedure.LifeTest, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(LifeTest);
                            LifeTest.StartProcedure();
                            break;
                            
                        case ServiceProcedure.EngineeringTest:
                            srvc_LifeTest EngTest = new srvc_LifeTest(ServiceProcedure.EngineeringTest, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(EngTest);
                            break;

                        case ServiceProcedure.Column:
                            srvc_Column Column = new srvc_Column((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(Column);
                            Column.StartProcedure();
                            break;

                        case ServiceProcedure.Wands:
                            srvc_Wands Wands = new srvc_Wands((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(Wands);
                            Wands.StartProcedure();
                            break;

                        case ServiceProcedure.PatientEntry:
                            srvc_PatientEntry srvc_PatientEntry = new srvc_PatientEntry((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(srvc_PatientEntry);
                            srvc_PatientEntry.StartProcedure();
                            break;

                        case ServiceProcedure.ReturnToShipping:
                            srvc_ReturnToShipping ReturnToShipping = new srvc_ReturnToShipping((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(ReturnToShipping);
                            ReturnToShipping.StartProcedure();
                            break;

                        case ServiceProcedure.ExposureKey:
                            srvc_ExposureKeys ExposureKeys = new srvc_ExposureKeys((Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(ExposureKeys);
                            ExposureKeys.StartProcedure();
                            break;
                            
                        case ServiceProcedure.XRaykVAdjustment:
                            srvc_XRayCal XRayCal_kV = new srvc_XRayCal(ServiceProcedure.XRaykVAdjustment, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(XRayCal_kV);
                            break;

                        case ServiceProcedure.XRayPreheatCalibration:
                            srvc_XRayCal XRayCalPreheat = new srvc_XRayCal(ServiceProcedure.XRayPreheatCalibration, (Control)scrnWizard, DockStyle.Fill);
                            Service.SetPagesTo(XRayCalPreheat);
                            XRayCalPreheat.StartProcedure();
                            break;
                    }
                    break;

                case ServiceCommand.FinishProcedure:
                    // Finishing clears the pages and returns to the service screen, calling
                    // SendPanelChange explicitly.
                    Service.ClearAllPages();
                    Screens.CurrentScreen = PanScreens.ServiceScreen;
                    Screens.SendPanelChange();
                    break;

                case ServiceCommand.SignalToStm:
                    // Five signals go out in a fixed order: procedure, kV, mA, data type, then
                    // user action.
                    ControlModuleManager.CMManager.ControlModule.OnSignalToStm(e.StmProcedure);
                    ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.ServiceProcedure_kV, e.Procedure_kV);
                    ControlModuleManager.CMManager.ControlModule.OnSignalToStm(StmControlModuleUpdateType.ServiceProcedure_mA, e.Procedure_mA);
                    ControlModuleManager.CMManager.ControlModule.OnSignalToStm(e.Procedure_DataType);
                    ControlModuleManager.CMManager.ControlModule.OnSignalToStm(e.UserAction);
                    break;

                case ServiceCommand.ShowSystemCenter:
                    // The help screen becomes the current service page and starts as one.
                    Service.ClearAllPages();
                    Service.CurrentPage = scrnHelp;
                    scrnHelp.StartProcedure();
                    break;

                case ServiceCommand.ShowMessage:
                    // Sets the popup text per procedure. GetDeviceData formats the device error
                    // into the translated text.
                    switch (e.Procedure)
                    {
                        case ServiceProcedure.OverheadArm:
                            NotificationForm.UpdateMessage(FormMessage.MessageLevel.Information,
                                MessageBoxButtons.OK,
                                Translator.GetString("SERVICE_WARNING_ZERO"),
                                FormMessage.MessageImage.PanOverheadArm);
                            break;

                        case ServiceProcedure.SensorCalibration:
                        case ServiceProcedure.SensorAlignment:
                        case ServiceProcedure.Collimator:
                        case ServiceProcedure.CollimatorCalibration:
                            NotificationForm.UpdateMessage(FormMessage.MessageLevel.Information,
                                MessageBoxButtons.OK,
                                Translator.GetString("SERVICE_WARNING_BAR"),
                                FormMessage.MessageImage.PanSensor);
                            break;

                        case ServiceProcedure.XRayPreheatCalibration:
                            NotificationForm.UpdateMessage(FormMessage.MessageLevel.Information,
                                MessageBoxButtons.OK,
                                Translator.GetString("SERVICE_STATUS_XRAYCALSWITCH"),
                                FormMessage.MessageImage.PanSensor);
                            break;

                        case ServiceProcedure.GetDeviceData:
                            NotificationForm.UpdateMessage(FormMessage.MessageLevel.System,
                                MessageBoxButtons.OK,
                                String.Format(Translator.GetString("RTCMECHANICALERROR_SVC"), e.DeviceError),
                                FormMessage.MessageImage.PanColumn);
                            break;

                        // TestTouch and PatientTablePeripherals set no text, so ShowMessage below
                        // shows whatever the popup last held.
                        case ServiceProcedure.TestTouch:
                            break;

                        case ServiceProcedure.PatientTablePeripherals:
                            break;
                    }
                    // Runs for every ShowMessage request, whichever procedure it names.
                    NotificationForm.ShowMessage();
                    break;
            }
        }

        private void OnCloseMessageCenter(object sender, EventArgs e)
        {
            // Takes the same lock as ChangeState, so the current state and PreviousScreen it reads
            // are not in mid-change.
            lock (StateLock)
            {
                // Without this check, the message center button would be active while connecting to the CM
                if (Screens.CurrentScreen == PanScreens.MessageCenter)
                {
                    try
                    {
                        // In the listed states, the screen returns to PreviousScreen, which
                        // ChangeState set while the message center was open.
                        switch (CurrentState)
                        {
                            // Change to Screens.PreviousScreen if possible
                            case StmControlModuleState.CmInitializedDisconnected:
                            case StmControlModuleState.CmInitializedConnected:
                            case StmControlModuleState.CmInitializedCmHelp:
                            case StmControlModuleState.CmStartupSoftDone:
                            case StmControlModuleState.CmPreviewHelpCmComplete:
                            case StmControlModuleState.CmInitializedSoftDone:
                            case StmControlModuleState.CmInitializedCmReady:
                                Screens.CurrentScreen = Screens.PreviousScreen;
                                break;

                            // In CmInitializing or CmConnected, the message center stays open and
                            // no panel change is sent.
                            default:
                                return;
                        }

                        // The restored screen is shown through SendPanelChange, and the form
                        // repaints.
                        Screens.SendPanelChange();
                        this.Update();

                    }
                    catch (Exception exp)
                    {
                        ModuleLog.ReportError("OnCloseMessageCenter Error", exp);
                    }
                }
            }
        }
        #endregion

        #region What is this?
        private void panbuttonSpineCompensation_Click(object sender, EventArgs e)
        {
            // Stores the toggle's current state. LoadModuleConfiguration also calls this method
            // with the saved value already on the button.
            ModuleConfiguration.General.SpineCompensation = scrnOptions.panbuttonSpineCompensation.ToggleActivated;

            // Same rule as ModeIndex: false while CmInitializedConnected, true otherwise.
            if (CurrentState == StmControlModuleState.CmInitializedConnected)
            {
                scrnAcquisition.ChangeProjectionIndex(ModuleConfiguration.AcquisitionSetup.Projection, false);
            }
            else
            {
                scrnAcquisition.ChangeProjectionIndex(ModuleConfiguration.AcquisitionSetup.Projection, true);
            }

            // Segments can be picked only when spine compensation is off.
            if (scrnOptions.panbuttonSpineCompensation.ToggleActivated == true)
            {
                scrnAcquisition.EnableSegments(false);
            }
            else
            {
                scrnAcquisition.EnableSegments(true);
            }

            // Update Vantage
            ControlModuleManager.CMManager.ControlModule.SendMessage("ModeIndex=" + ModuleConfiguration.AcquisitionSetup.Projection.ToString());
        }

        private void panbuttonDosage_Click(object sender, EventArgs e)
        {
            // Stores the toggle and sends "ExposureDoseVisible=True" or "=False" to the
            // workstation.
            ModuleConfiguration.General.DisplayDosage = scrnOptions.panbuttonDosage.ToggleActivated;

            // Update Vantage
            ControlModuleManager.CMManager.ControlModule.SendMessage("ExposureDoseVisible=" + ModuleConfiguration.General.DisplayDosage.ToString());
        }
        #endregion

        /// <summary>
        /// This nested delegate has the same name as System.Windows.Forms.MethodInvoker. Every
        /// (MethodInvoker) cast in this class resolves to it, since a nested type takes precedence
        /// over an imported namespace.
        /// </summary>
        private delegate void MethodInvoker();
    }
}
