using System;
using System.Text;

namespace Acquisition_Agent.Win32
{
    /// <summary>
    ///     Activate an instance of this application by the window caption text.
    /// </summary>
    public static class ActivateInstance
    {
        private const int SwRestore = 0x9;
        private const int WmApp = 0x8000;
        private static string _windowCaption = string.Empty;
        private static int _message = WmApp;
        private static bool _strictCompare;

        /// <summary>
        ///     Find window and attempt to activate it
        /// </summary>
        /// <param name="windowCaption">title text of window interested in</param>
        /// <param name="message">message sent to the window after activating it</param>
        /// <param name="strictCompare">if false find window based on window partial match</param>
        public static void Activate(string windowCaption, int message, bool strictCompare)
        {
            _windowCaption = windowCaption;
            _message = message;
            _strictCompare = strictCompare;
            // Visits every top-level window; every window whose title matches is handled, not just
            // the first.
            User32.EnumWindows(EnumCallbackActivate, IntPtr.Zero);
        }

        /// <summary>
        ///     Find window and attempt to activate it
        /// </summary>
        /// <param name="windowCaption">title text of window interested in</param>
        /// <param name="strictCompare">if false find window based on window partial match</param>
        public static void Activate(string windowCaption, bool strictCompare)
        {
            _windowCaption = windowCaption;
            _message = WmApp;
            _strictCompare = strictCompare;
            User32.EnumWindows(EnumCallbackActivate, IntPtr.Zero);
        }

        private static int EnumCallbackActivate(IntPtr windowHandle, IntPtr longParam)
        {
            // Plus one leaves room for the terminating null the API writes.
            var sb = new StringBuilder(User32.GetWindowTextLength(windowHandle) + 1);
            User32.GetWindowText(windowHandle, sb, sb.Capacity);
            if (_strictCompare ? sb.ToString() == _windowCaption : sb.ToString().IndexOf(_windowCaption, StringComparison.Ordinal) >= 0)
            {
                // A minimised window is only restored, not brought to the front.
                if (User32.IsIconic(windowHandle))
                {
                    User32.ShowWindowAsync(windowHandle, SwRestore);
                }
                else
                {
                    var popupWindow = User32.GetLastActivePopup(windowHandle);
                    User32.SetForegroundWindow(popupWindow != IntPtr.Zero ? popupWindow : windowHandle);
                }

                // WmApp marks "no message", so the overload without one sends nothing.
                if (_message != WmApp)
                {
                    User32.SendMessage(windowHandle, _message, IntPtr.Zero, IntPtr.Zero);
                }
            }

            // A nonzero return keeps the enumeration going over the remaining windows.
            return 1;
        }
    }
}
