/*
 * Keeps at most one capture dialog alive and lets any thread open it, query it and take its
 * frames. Each method first re-invokes itself on the main form's UI thread when called from
 * another thread, so the dialog and its Images list are only touched there. ShowDialog frees any
 * previous dialog before creating a new one, and FreeDialog disposes every frame no caller has
 * taken.
 */
using System;
using System.Windows.Forms;
using SixLabors.ImageSharp;

namespace Acquisition_Agent.DirectShow
{
    public static class LegacyCaptureWrapper
    {
        private static LegacyCaptureDialog _instance;

        public static void ShowDialog()
        {
            if (Program.MainForm.InvokeRequired) {
                Program.MainForm.Invoke(new MethodInvoker(ShowDialog));
                return;
            }

            FreeDialog();

            _instance = new LegacyCaptureDialog();
            _instance.Show();
        }

        public static void FreeDialog()
        {
            if (Program.MainForm.InvokeRequired) {
                Program.MainForm.Invoke(new MethodInvoker(FreeDialog));
                return;
            }

            if (_instance == null) {
                return;
            }

            foreach (var image in _instance.Images) {
                image.Dispose();
            }
            _instance.Images.Clear();

            _instance.Close();
            _instance.Dispose();
            _instance = null;
        }

        public static bool IsDialogShown()
        {
            if (Program.MainForm.InvokeRequired) {
                return (bool) Program.MainForm.Invoke(new Func<bool>(IsDialogShown));
            }

            return _instance != null && _instance.FormShown;
        }

        public static bool IsImageAvailable()
        {
            if (Program.MainForm.InvokeRequired) {
                return (bool) Program.MainForm.Invoke(new Func<bool>(IsImageAvailable));
            }

            return _instance != null && _instance.Images.Count > 0;
        }

        public static Image GetImage()
        {
            if (Program.MainForm.InvokeRequired) {
                return (Image) Program.MainForm.Invoke(new Func<Image>(GetImage));
            }

            // Takes the oldest frame first and hands ownership to the caller, so FreeDialog will
            // no longer dispose it. This needs a live dialog with at least one image, which
            // IsImageAvailable reports.
            var image = _instance.Images[0];
            _instance.Images.RemoveAt(0);

            return image;
        }
    }
}
