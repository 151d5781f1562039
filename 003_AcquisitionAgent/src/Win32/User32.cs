/*
 * Gives callers one window API for both platforms. Each wrapper checks Kernel32.IsWindows and then
 * either calls the native import or falls back to the nested X11 helper or a fixed answer. On
 * Linux, EnumWindows and GetWindowText walk X top-level windows and their names. SendMessage
 * becomes a posted ClientMessage that returns at once. The foreground, restore and focus calls
 * report success while doing nothing. The X11 helper opens a new display connection inside each of
 * its calls and closes it before returning, so no X state lives between calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Acquisition_Agent.Win32
{
    /// <summary>
    /// user32 declarations. On Linux, where Mono's WinForms draws through X11, the window calls
    /// ActivateInstance needs take an X11 path: EnumWindows lists the top-level X windows,
    /// GetWindowText reads their names, and SendMessage posts the message to the program that
    /// owns the window as the ClientMessage that Mono's X11 driver reads as a posted window
    /// message.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// On Linux this value travels unchanged as the message number in the posted ClientMessage.
        /// </summary>
        public const int WM_CLOSE = 0x0010;

        /// <summary>
        /// Returning 0 from the callback stops the enumeration on both platforms.
        /// </summary>
        public delegate int EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        public static int EnumWindows(EnumWindowsProc enumFunc, IntPtr lParam)
        {
            if (Kernel32.IsWindows)
            {
                return NativeEnumWindows(enumFunc, lParam);
            }

            // The window list is taken once before any callback runs, so windows created during
            // enumeration are not visited.
            foreach (var window in X11.TopLevelWindows())
            {
                if (enumFunc(window, lParam) == 0)
                {
                    break;
                }
            }

            // Reports success even when no display could be opened and the list was empty.
            return 1;
        }

        public static int GetWindowTextLength(IntPtr hWnd)
        {
            // On Linux this is the X window name's length, 0 when the window has no name or no
            // display is reachable.
            return Kernel32.IsWindows ? NativeGetWindowTextLength(hWnd) : X11.GetWindowName(hWnd).Length;
        }

        public static int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount)
        {
            if (Kernel32.IsWindows)
            {
                return NativeGetWindowText(hWnd, text, maxCount);
            }

            var name = X11.GetWindowName(hWnd);
            // maxCount counts a terminator, as the native call does. The name "Viewer" with
            // maxCount 4 becomes "Vie" and returns 3; maxCount 0 or 1 gives an empty string.
            if (name.Length >= maxCount)
            {
                name = name.Substring(0, Math.Max(0, maxCount - 1));
            }

            // Clearing first keeps earlier contents of the caller's builder out of the result.
            text.Clear().Append(name);
            return name.Length;
        }

        /// <summary>
        /// Without a window manager nothing is minimised on Linux.
        /// </summary>
        public static bool IsIconic(IntPtr hWnd)
        {
            return Kernel32.IsWindows && NativeIsIconic(hWnd);
        }

        public static bool ShowWindowAsync(IntPtr hWnd, int nCmdShow)
        {
            return !Kernel32.IsWindows || NativeShowWindowAsync(hWnd, nCmdShow);
        }

        public static IntPtr GetLastActivePopup(IntPtr hWnd)
        {
            // Linux has no popup tracking here, so the window itself is returned.
            return Kernel32.IsWindows ? NativeGetLastActivePopup(hWnd) : hWnd;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return !Kernel32.IsWindows || NativeSetForegroundWindow(hWnd);
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (Kernel32.IsWindows)
            {
                return NativeSendMessage(hWnd, msg, wParam, lParam);
            }

            // On Linux the message is posted, not sent: the call does not wait for the handler and
            // always returns zero.
            X11.PostMessage(hWnd, msg, wParam, lParam);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Brings the window forward, restoring it first when it is minimised.
        /// </summary>
        public static void SetForegroundWindowEx(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                // 9 is SW_RESTORE, which restores a minimised window to its normal size.
                ShowWindowAsync(hWnd, 9);
            }

            // -1 is ASFW_ANY, which lets any process set the foreground window.
            AllowSetForegroundWindow(-1);
            SetForegroundWindow(hWnd);
        }

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern int NativeEnumWindows(EnumWindowsProc enumFunc, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextLength", CharSet = CharSet.Auto)]
        private static extern int NativeGetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Auto)]
        private static extern int NativeGetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        private static extern bool NativeIsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool NativeShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "GetLastActivePopup")]
        private static extern IntPtr NativeGetLastActivePopup(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Linux has no foreground lock: any process may bring its window to the front.
        /// </summary>
        public static bool AllowSetForegroundWindow(int dwProcessId)
        {
            return !Kernel32.IsWindows || NativeAllowSetForegroundWindow(dwProcessId);
        }

        [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow")]
        private static extern bool NativeAllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// On Linux (Mono) a process reports no main window handle, so no such window counts as
        /// visible.
        /// </summary>
        public static bool IsWindowVisible(IntPtr hWnd)
        {
            // A nonzero handle counts as visible on Linux.
            return Kernel32.IsWindows ? NativeIsWindowVisible(hWnd) : hWnd != IntPtr.Zero;
        }

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        private static extern bool NativeIsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// The few Xlib calls the Linux paths use, on the display named by DISPLAY.
        /// </summary>
        private static class X11
        {
            private const string LibX11 = "libX11.so.6";
            /// <summary>
            /// 33 is the Xlib event type code for ClientMessage.
            /// </summary>
            private const int ClientMessage = 33;

            public static List<IntPtr> TopLevelWindows()
            {
                var windows = new List<IntPtr>();
                // When no display can be opened, the action never runs and the list stays empty.
                WithDisplay(display =>
                {
                    foreach (var window in Children(display, XDefaultRootWindow(display)))
                    {
                        windows.Add(window);
                    }
                });
                return windows;
            }

            public static string GetWindowName(IntPtr window)
            {
                var name = string.Empty;
                WithDisplay(display =>
                {
                    // XFetchName returns nonzero only when it found a name. The returned buffer
                    // belongs to Xlib and is freed once it has been copied.
                    if (XFetchName(display, window, out var namePointer) != 0 && namePointer != IntPtr.Zero)
                    {
                        name = Marshal.PtrToStringAnsi(namePointer) ?? string.Empty;
                        XFree(namePointer);
                    }
                });
                return name;
            }

            /// <summary>
            /// Mono's X11 driver takes a ClientMessage of type _SWF_PostMessageAtom, data (window
            /// handle, message, wParam, lParam), as a message posted to the window of that handle,
            /// which is the top-level X window's client child.
            /// </summary>
            public static void PostMessage(IntPtr window, int msg, IntPtr wParam, IntPtr lParam)
            {
                WithDisplay(display =>
                {
                    var children = Children(display, window);
                    // The first child is taken as the client window Mono registered; a window with
                    // no children is used as its own handle.
                    var handle = children.Count > 0 ? children[0] : window;
                    var clientMessage = new XClientMessageEvent
                    {
                        type = ClientMessage,
                        send_event = 1,
                        display = display,
                        window = window,
                        message_type = XInternAtom(display, "_SWF_PostMessageAtom", false),
                        format = 32,
                        ptr1 = handle,
                        ptr2 = (IntPtr)msg,
                        ptr3 = wParam,
                        ptr4 = lParam
                    };
                    // With an empty event mask, X delivers the event to the client that created
                    // the destination window, which is the program owning it.
                    XSendEvent(display, window, false, IntPtr.Zero, ref clientMessage);
                    // Flushing pushes the event out before WithDisplay closes the connection.
                    XFlush(display);
                });
            }

            private static List<IntPtr> Children(IntPtr display, IntPtr window)
            {
                var children = new List<IntPtr>();
                // XQueryTree returns nonzero on success; the child array it allocates is freed
                // after its ids are copied.
                if (XQueryTree(display, window, out _, out _, out var childrenPointer, out var count) != 0 && childrenPointer != IntPtr.Zero)
                {
                    for (var i = 0; i < count; i++)
                    {
                        // Each entry is one long-sized X Window id, read at pointer-size steps.
                        children.Add(Marshal.ReadIntPtr(childrenPointer, i * IntPtr.Size));
                    }

                    XFree(childrenPointer);
                }

                return children;
            }

            private static void WithDisplay(Action<IntPtr> action)
            {
                // Passing null makes Xlib use the DISPLAY environment variable; without a
                // reachable display, every X11 helper silently does nothing.
                var display = XOpenDisplay(IntPtr.Zero);
                if (display == IntPtr.Zero)
                {
                    return;
                }

                try
                {
                    action(display);
                }
                finally
                {
                    // The connection is closed even when the action throws.
                    XCloseDisplay(display);
                }
            }

            /// <summary>
            /// Together with pad, the fields fill the 24 long-sized slots of an XEvent, because
            /// XSendEvent reads a full XEvent from this pointer.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct XClientMessageEvent
            {
                public int type;
                public IntPtr serial;
                public int send_event;
                public IntPtr display;
                public IntPtr window;
                public IntPtr message_type;
                public int format;
                public IntPtr ptr1;
                public IntPtr ptr2;
                public IntPtr ptr3;
                public IntPtr ptr4;
                public IntPtr ptr5;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
                public IntPtr[] pad;
            }

            [DllImport(LibX11)]
            private static extern IntPtr XOpenDisplay(IntPtr displayName);

            [DllImport(LibX11)]
            private static extern int XCloseDisplay(IntPtr display);

            [DllImport(LibX11)]
            private static extern IntPtr XDefaultRootWindow(IntPtr display);

            [DllImport(LibX11)]
            private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent,
                out IntPtr children, out int count);

            [DllImport(LibX11)]
            private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

            [DllImport(LibX11)]
            private static extern IntPtr XInternAtom(IntPtr display, string atomName, bool onlyIfExists);

            [DllImport(LibX11)]
            private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask,
                ref XClientMessageEvent sendEvent);

            [DllImport(LibX11)]
            private static extern int XFlush(IntPtr display);

            [DllImport(LibX11)]
            private static extern int XFree(IntPtr data);
        }
    }
}
