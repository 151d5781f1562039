/*
 * Starts the Panoramic server as a Windows Forms application hosting a PanServer form, but only
 * when Rules.CheckProcess reports false; otherwise it shows a topmost warning instead. After the
 * form closes, it clears PanServer.ewh, forces a garbage collection and, if RestartRequired is
 * true, relaunches itself. Each stage is traced through the shared TraceSource.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using SolriDor.Common;

namespace SolriDor.ProductPAN.COMInterop.Server
{
    public class Program
    {
        public static TraceSource PanDevicePrTraceSource = new TraceSource("Panoramic.PanServer");
        private static PanServer PanoramicDevice = null;
        /// <summary>
        /// Read only after the form closes, to decide whether the app relaunches itself.
        /// </summary>
        public static bool RestartRequired = false;

        [System.MTAThread()]
        private static void Main()
        {
            PanDevicePrTraceSource.TraceEvent(TraceEventType.Verbose, 1, "Starting app {0}", RestartRequired);

            if (Rules.CheckProcess("SolriDor.Panoramic.Server", 2) == false)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    PanoramicDevice = new PanServer();
                    // Blocks until the form closes, so the shutdown steps below run only
                    // afterwards.
                    Application.Run(PanoramicDevice);

                    PanDevicePrTraceSource.TraceEvent(TraceEventType.Verbose, 9998, "Exiting app {0}", RestartRequired);
                    PanServer.ewh = null;
                    System.GC.Collect();
                    if (RestartRequired == true)
                    {

                        PanDevicePrTraceSource.TraceEvent(TraceEventType.Verbose, 9999, "Restart app {0}", RestartRequired);
                        System.Threading.Thread.Sleep(2000);
                        PanoramicDevice = null;
                        // Runs after a two-second pause, and shuts this instance down before
                        // starting a new one.
                        Application.Restart();
                    }
                }
                catch (Exception ex1)
                {
                    PanDevicePrTraceSource.TraceEvent(TraceEventType.Verbose, 9997, "Exception - {0}", ex1.Message);
                }

            }
            else
            {
                Rules.TopMostMessageBox.Show("Pan Server is already running.\nPlease close existing application first.");
                PanDevicePrTraceSource.TraceEvent(TraceEventType.Verbose, 9996, "Unable to start");
            }

        }

    }

}
