// Missing start of the device wizard (021): sets up tracing as the other Melravia programs do and
// shows the wizard that adds a device (Add_Device, which goes on to a new or an existing one).
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using SolriDor.Common;

namespace SolriDor.Wizard
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            MelraviaTrace.InitTrace();
            MelraviaTraceListener.CreateInstance(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Add_Device());
        }
    }
}
