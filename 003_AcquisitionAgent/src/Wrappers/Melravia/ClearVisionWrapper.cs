/*
 * Wraps one MelraviaLibrary instance for the device named "ClearVision", passing select, status,
 * capture, cancel and close calls straight through. SendCapture clears the image state and
 * requests a grey capture. The library's device message event later fills IsImageReady,
 * SerialNumber and Image, so callers poll IsImageReady after SendCapture.
 */
using SolriDor;
using SolriDor.Filters;
using SixLabors.ImageSharp;

namespace Acquisition_Agent.Wrappers.Melravia
{
    public partial class ClearVisionWrapper
    {
        public bool IsImageReady { get; private set; }
        public string SerialNumber { get; private set; }
        public Image Image { get; private set; }

        private readonly MelraviaLibrary _libraryInterface = new MelraviaLibrary();

        public ClearVisionWrapper()
        {
            _libraryInterface.SendDeviceMessageEvent += _libraryInterface_SendDeviceMessageEvent;
        }

        public MelraviaLibraryErrorCode SelectDevice()
        {
            return _libraryInterface.SelectDevice("ClearVision");
        }

        public DeviceStatusType GetStatus()
        {
            return _libraryInterface.GetStatus();
        }

        public MelraviaLibraryErrorCode SendCapture()
        {
            // Clearing first keeps IsImageReady from reporting the previous capture while the new
            // one is pending.
            IsImageReady = false;
            SerialNumber = null;
            Image = null;
            return _libraryInterface.SendCapture(ImageMode.Grey);
        }

        public void SendCancelCapture()
        {
            _libraryInterface.SendCancelCapture();
        }

        public void CurrentDeviceClose()
        {
            _libraryInterface.CurrentDeviceClose();            
        }

        private void _libraryInterface_SendDeviceMessageEvent(object sender, DeviceMessageArgs e)
        {
            // Non-image and partial-image messages leave the state cleared by SendCapture
            // unchanged.
            if (!e.SrvMessage.IsImage || !e.SrvMessage.IsImageCompleted)
            {
                return;
            }

            IsImageReady = true;
            SerialNumber = e.SrvMessage.PdsImage.SensorSerialNumber;
            Image = GetClearVisionImage(e.SrvMessage.PdsImage);
        }
    }
}
