// Stand-in for the XDR intraoral sensor .NET SDK (XdrSensorNET4). No sensor exists here: the SDK
// opens without hardware and its settings window is a plain dialog over a settings file.
using System;
using System.IO;
using System.Windows.Forms;

namespace XdrSensorNET4
{
    public class XdrSensorSdk : IDisposable
    {
        private readonly string _settingsPath = Path.Combine(Path.GetTempPath(), "XdrSensor.ini");

        public bool IsOpen { get; private set; }

        public void Open() => IsOpen = true;

        /// <summary>Shows the sensor settings: one editable line kept in the settings file.</summary>
        public DialogResult ShowSettings(IWin32Window owner)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("XDR SDK is not open.");
            }

            using (var form = new Form { Text = "XDR Sensor Settings", Width = 320, Height = 120, StartPosition = FormStartPosition.CenterScreen })
            {
                var text = new TextBox { Left = 10, Top = 10, Width = 280, Text = File.Exists(_settingsPath) ? File.ReadAllText(_settingsPath) : "Gain=1" };
                var ok = new Button { Text = "OK", Left = 210, Top = 40, DialogResult = DialogResult.OK };
                form.Controls.Add(text);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                DialogResult result = owner == null ? form.ShowDialog() : form.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    File.WriteAllText(_settingsPath, text.Text);
                }

                return result;
            }
        }

        public void Dispose() => IsOpen = false;
    }
}
