using System;
using XdrSensorNET4;

namespace Acquisition_Agent.Wrappers.XDR
{
    /// <summary>
    /// Opens the XDR sensor SDK for the Preferences settings button and shows the SDK's own sensor
    /// settings window.
    /// </summary>
    public class XdrWrapper : IDisposable
    {
        private XdrSensorSdk _sdk;

        public void Initialize()
        {
            _sdk = new XdrSensorSdk();
            _sdk.Open();
        }

        public void ShowSettingsDialog()
        {
            _sdk.ShowSettings(Program.MainForm);
        }

        public void Dispose()
        {
            _sdk?.Dispose();
            _sdk = null;
        }
    }
}
