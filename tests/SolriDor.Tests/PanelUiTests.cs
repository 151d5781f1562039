using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolriDor.Common;
using SolriDor.Panoramic.ControlModuleManager;
using SolriDor.Panoramic.Stm;
using SolriDor.Panoramic.WinCE;
using SolriDor.ProductPAN;
using SolriDor.Stubs;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// The panel UI (011): FormMain with the control-module manager as the program starts them, the
    /// touch panel played by its stand-in, and the state machine played by the test at the
    /// manager's state-machine link.
    /// </summary>
    public class PanelFixture : IDisposable
    {
        /// <summary>
        /// Assigned on the UI thread; the test thread reads it only after the ready event is set.
        /// </summary>
        public FormMain Form;
        public readonly CMManager Cm;
        public readonly ControlPanelStandIn Panel;
        /// <summary>What the manager signalled to the state machine: action, patient size, kV.</summary>
        public readonly List<string> ToStm = new List<string>();
        /// <summary>
        /// STA thread that owns the form and runs its message loop until the form closes.
        /// </summary>
        private readonly Thread ui;

        /// <summary>
        /// A GUID keeps each fixture's data directory apart; Dispose deletes it.
        /// </summary>
        private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "melravia-panel-" + Guid.NewGuid().ToString("N"));

        public PanelFixture()
        {
            // Set before the configuration is initialized so that this instance works in its own
            // temporary directory.
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, dataDirectory);
            Directory.CreateDirectory(dataDirectory);
            PanoramicConfiguration.InitializeDefaultConfiguration();
            // Keeps the port in 43000–43999 and varies it with the process id, e.g. process 12345
            // gives 43345.
            PanoramicConfiguration.PanCommProperties.ControlModulePort = 43000 + Process.GetCurrentProcess().Id % 1000;
            Cm = new CMManager();
            // Each entry has the form "action projection size kV" with single spaces; the expected
            // string in the acquisition test is built the same way. The lock is needed because the
            // handler can run on a thread other than the one that reads the list.
            Cm.SignalToStmHandler = a => { lock (ToStm) ToStm.Add(a.CurrentAction + " " + a.CurrentParameters.CurrentAcquisitionProjection + " " + a.CurrentParameters.CurrentPatientSize + " " + a.CurrentParameters.CurrentAcquisitionVoltage); };
            ManualResetEvent ready = new ManualResetEvent(false);
            // Reading Handle creates the window handle before ready is set, so the test thread's
            // first BeginInvoke has a handle to post to.
            ui = new Thread(() => { Form = new FormMain(); IntPtr handle = Form.Handle; ready.Set(); Application.Run(Form); });
            // WinForms needs a single-threaded apartment, and the apartment must be set before
            // Start.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ready.WaitOne(60000), "panel form not created");
            // The manager is started only after the form exists.
            Cm.RunManager();
            Panel = new ControlPanelStandIn(new IPEndPoint(IPAddress.Loopback, PanComm.ControlModulePort));
            Assert.True(WaitFor(() => Panel.Received.Any(m => m.StartsWith("$StartupSynchronize"))), "panel not synchronized");
            FromStm(new StmToControlModuleEventArgs(StmCommandToControlModule.StmSoftStartupDone));
        }

        /// <summary>
        /// The 300 ms pause gives the handler time to queue its UI work, and the empty Do then
        /// waits until the UI thread has processed the work queued before it.
        /// </summary>
        public void FromStm(StmToControlModuleEventArgs args)
        {
            Cm.SignalFromStmHandler(args);
            Thread.Sleep(300);
            Do(() => { });
        }

        public void Do(Action action)
        {
            // EndInvoke rethrows any exception the action raised, so a failing step fails the test
            // rather than being lost on the UI thread.
            IAsyncResult done = Form.BeginInvoke(action);
            Assert.True(done.AsyncWaitHandle.WaitOne(60000), "panel UI thread busy");
            Form.EndInvoke(done);
        }

        /// <summary>Runs a control's private handler (e.g. btnClose_Click) on the UI thread.</summary>
        public void Click(object owner, string handler)
        {
            // Private handlers are included, so tests can call event handlers that are not public.
            MethodInfo method = owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True(method != null, owner.GetType().Name + "." + handler);
            // Handlers whose second parameter is MouseEventArgs get a left click at (0,0); all
            // other handlers get EventArgs.Empty.
            object[] args = method.GetParameters().Length == 2 && method.GetParameters()[1].ParameterType == typeof(MouseEventArgs)
                ? new object[] { owner, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) }
                : new object[] { owner, EventArgs.Empty };
            Do(() => method.Invoke(owner, args));
        }

        /// <summary>Presses a control as a touch does: mouse down, click, mouse up.</summary>
        public void Press(Control control)
        {
            MouseEventArgs touch = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);
            Do(() =>
            {
                // Calls the protected OnMouseDown, OnClick and OnMouseUp in that order. A step is
                // skipped once the control is disposed, for example when the click closed the page
                // that owns it.
                foreach (var step in new[] { Tuple.Create("OnMouseDown", (EventArgs)touch), Tuple.Create("OnClick", EventArgs.Empty), Tuple.Create("OnMouseUp", (EventArgs)touch) })
                    if (!control.IsDisposed)
                        typeof(Control).GetMethod(step.Item1, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { step.Item2 });
            });
        }

        public T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>The real-time controller's stand-in, once the link has bound its port (the stand-in binds after it).</summary>
        public static RealTimeControllerStandIn StartController(int milliseconds)
        {
            // The first attempt comes after 100 ms. Attempts repeat every 100 ms while binding
            // throws SocketException and time remains; after that the exception reaches the
            // caller.
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    Thread.Sleep(100);
                    return new RealTimeControllerStandIn(new IPEndPoint(PanComm.IPRealTimeController, PanComm.RealTimePort));
                }
                catch (System.Net.Sockets.SocketException) when (watch.ElapsedMilliseconds < milliseconds)
                {
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms and returns false after the first failing check past the limit (15 s
        /// by default).
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            // Closing the form ends Application.Run, so the UI thread can be joined; Join waits at
            // most 20 s.
            Do(() => Form.Close());
            ui.Join(20000);
            Panel.Dispose();
            Environment.SetEnvironmentVariable(Rules.DataDirectoryVariable, null);
            Directory.Delete(dataDirectory, true);
        }
    }

    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, so the process-wide
    /// data-directory variable and the configuration are not shared between tests at the same time.
    /// </summary>
    [Collection("MelraviaData")]
    public class PanelUiTests : IClassFixture<PanelFixture>
    {
        /// <summary>
        /// One fixture, and so one form, serves every test in the class, and screen state carries
        /// over from one test to the next.
        /// </summary>
        private readonly PanelFixture p;

        public PanelUiTests(PanelFixture fixture)
        {
            p = fixture;
            // Each test starts from the acquisition screen: the current screen is reset, and the
            // change is sent to the panel on the UI thread.
            Screens.CurrentScreen = PanScreens.AcquisitionScreen;
            p.Do(() => Screens.SendPanelChange());
        }

        /// <summary>
        /// Gets a FormMain field by name, such as "scrnOptions".
        /// </summary>
        private T Screen<T>(string name)
        {
            return p.Get<T>(p.Form, name);
        }

        private void Shows(PanScreens screen, string name)
        {
            // Both checks must hold: the control is visible (read on the UI thread), and
            // Screens.CurrentScreen matches. On failure the message gives the current screen, the
            // form's CurrentState, and the type of any current service page.
            Assert.True(PanelFixture.WaitFor(() => { bool visible = false; p.Do(() => visible = Screen<Control>(name).Visible); return visible && Screens.CurrentScreen == screen; }), name + " not shown, " + Screens.CurrentScreen + " " + p.Get<object>(p.Form, "CurrentState") + " " + (Service.CurrentPage == null ? "" : Service.CurrentPage.GetType().Name));
        }

        [Fact]
        public void AcquisitionChangesReachStateMachineAndItsAnswerShows()
        {
            ScreenAcquisition acquisition = Screen<ScreenAcquisition>("scrnAcquisition");
            // Selects the TMJ projection; the manA button then makes the patient Pediatric, and
            // pressing and releasing kV up raises the kV.
            p.Do(() => acquisition.ChangeProjectionIndex(ProjectionType.TMJ, true));
            p.Click(acquisition, "butManA_Click");
            p.Click(acquisition, "pbKV_UP_MouseDown");
            p.Click(acquisition, "pbKV_UP_MouseUp");
            // KVIndex is read after the clicks, so the expected string contains the kV those
            // clicks produced.
            string expected = StmUserAction.ScreenExposureUpdate + " " + ProjectionType.TMJ + " " + PatientType.Pediatric + " " + ModuleConfiguration.AcquisitionSetup.KVIndex;
            Assert.True(PanelFixture.WaitFor(() => { lock (p.ToStm) return p.ToStm.Contains(expected); }), string.Join(",", p.ToStm));
            Assert.True(PanelFixture.WaitFor(() => p.Panel.Received.Contains("PatientSizeIndex=" + PatientType.Pediatric)));

            StmToControlModuleEventArgs answer = new StmToControlModuleEventArgs(StmCommandToControlModule.StmExposureTimeValue);
            // 12500 must be shown as 12.5 with the "0.0#" format in the current culture.
            answer.CurrentParameters.ExposureTime = 12500;
            p.FromStm(answer);
            string shown = null;
            p.Do(() => shown = p.Get<Label>(acquisition, "lblTimingValue_en").Text);
            Assert.Equal(string.Format("{0:0.0#} s", 12.5), shown);
        }

        [Fact]
        public void OptionsScreensOpenAndReturn()
        {
            p.Click(Screen<object>("scrnAcquisition"), "btnOptions_Click");
            // The options button only sends OptionsMode; the options screen appears after the
            // state machine answers with StmLimitModeOff.
            Assert.True(PanelFixture.WaitFor(() => { lock (p.ToStm) return p.ToStm.Any(a => a.StartsWith(StmUserAction.OptionsMode.ToString())); }));
            p.FromStm(new StmToControlModuleEventArgs(StmCommandToControlModule.StmLimitModeOff));
            Shows(PanScreens.OptionsScreen, "scrnOptions");
            object options = Screen<object>("scrnOptions");
            // Each entry gives the options handler, the screen it opens, that screen's form field,
            // and the handler that closes it; after every route the options screen must be shown
            // again.
            var routes = new[]
            {
                Tuple.Create("panbuttonHelp_Click", PanScreens.HelpScreen, "scrnHelp", "CloseButton_Click"),
                Tuple.Create("btnkVmAProperties_Click", PanScreens.kVmAPropertiesScreen, "scrnkVmAProperties", "btnClose_Click"),
                Tuple.Create("btnProfileProperties_Click", PanScreens.ProfilePropertiesScreen, "scrnProfileProperties", "btnClose_Click"),
                Tuple.Create("btnService_Click", PanScreens.PasswordScreen, "scrnPassword", "btnCancel_Click"),
            };
            foreach (var route in routes)
            {
                p.Click(options, route.Item1);
                Shows(route.Item2, route.Item3);
                p.Click(Screen<object>(route.Item3), route.Item4);
                Shows(PanScreens.OptionsScreen, "scrnOptions");
            }
            p.Click(options, "btnMessageCenter_Click");
            Shows(PanScreens.MessageCenter, "scrnMessage");
        }

        [Fact]
        public void ServicePagesOpenAndFinish()
        {
            // Continue on the password screen leads to the service screen.
            p.Click(Screen<object>("scrnOptions"), "btnService_Click");
            p.Click(Screen<object>("scrnPassword"), "btnContinue_Click");
            Shows(PanScreens.ServiceScreen, "scrnService");
            foreach (ServiceProcedure procedure in new[] { ServiceProcedure.Network, ServiceProcedure.TestTouch, ServiceProcedure.ExposureKey,
                ServiceProcedure.PatientTablePeripherals, ServiceProcedure.SensorCalibration, ServiceProcedure.OverheadArm,
                ServiceProcedure.Collimator, ServiceProcedure.LifeTest, ServiceProcedure.Column, ServiceProcedure.Wands,
                ServiceProcedure.PatientEntry, ServiceProcedure.ReturnToShipping, ServiceProcedure.XRaykVAdjustment })
            {
                // Loading a procedure through the service message must show the wizard with a
                // current page.
                p.Do(() => Service.FireServiceMessage(null, new ServiceMessageArgs { Command = ServiceCommand.LoadProcedure, Procedure = procedure }));
                Shows(PanScreens.WizardScreen, "scrnWizard");
                Assert.NotNull(Service.CurrentPage);
                // A page with a running procedure ends it on the first Finish and leaves on the next.
                for (int press = 0; press < 3 && Screens.CurrentScreen != PanScreens.ServiceScreen; press++)
                    p.Press(p.Get<Control>(Service.CurrentPage, "panbuttonFinish"));
                Shows(PanScreens.ServiceScreen, "scrnService");
            }
            p.Click(Screen<object>("scrnService"), "panbuttonLog_Click");
            Shows(PanScreens.LogScreen, "scrnLog");
            p.Click(Screen<object>("scrnLog"), "btnDone_Click");
            Shows(PanScreens.ServiceScreen, "scrnService");
        }

        [Fact]
        public void WizardCloseButtonRaisesTheHostsClick()
        {
            ScreenWizard wizard = Screen<ScreenWizard>("scrnWizard");
            bool clicked = false;
            // btnClose is a public field, so the handler is attached to it directly.
            wizard.btnClose.Click += (sender, e) => clicked = true;
            p.Press(wizard.btnClose);
            Assert.True(clicked);
        }

        [Fact]
        public void PreviewOpensAndItsAcceptanceGoesToStateMachine()
        {
            // With the preview-complete command the preview screen opens; OK must send
            // UserAcceptsImage, and the later help-mode command returns the form to acquisition.
            p.FromStm(new StmToControlModuleEventArgs(StmCommandToControlModule.StmPreviewCompleteHelpOn));
            Shows(PanScreens.Preview, "scrnPreview");
            p.Click(Screen<object>("scrnPreview"), "pbOK_Click");
            Assert.True(PanelFixture.WaitFor(() => { lock (p.ToStm) return p.ToStm.Any(a => a.StartsWith(StmUserAction.UserAcceptsImage.ToString())); }));
            p.FromStm(new StmToControlModuleEventArgs(StmCommandToControlModule.StmHelpModeOn));
            Shows(PanScreens.AcquisitionScreen, "scrnAcquisition");
        }

        [Fact]
        public void StateMachineNotificationPopsUpFormMessage()
        {
            StmToControlModuleEventArgs message = new StmToControlModuleEventArgs(StmCommandToControlModule.StmRealTimeMessage);
            // A real-time message with the Initialization code must show the form's
            // NotificationForm; OK on it must send DismissNotification.
            message.CurrentParameters.RealTimeMessageCode = MessageCode.Initialization;
            p.FromStm(message);
            FormMessage notification = p.Get<FormMessage>(p.Form, "NotificationForm");
            Assert.True(PanelFixture.WaitFor(() => { bool visible = false; p.Do(() => visible = notification.Visible); return visible; }), "no pop-up");
            p.Click(notification, "btnOK_Click");
            Assert.True(PanelFixture.WaitFor(() => { lock (p.ToStm) return p.ToStm.Any(a => a.StartsWith(StmUserAction.DismissNotification.ToString())); }));
        }
    }
}
