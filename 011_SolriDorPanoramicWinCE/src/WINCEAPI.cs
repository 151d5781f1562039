using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// WINCE API for any functions we need, that may or may not be supported by the Compact Windows API in the project
    /// </summary>
        public class WINCEAPI
        {
            /// <summary>
            /// Desktop bindings go to User32 and handheld bindings go to Coredll. DllImport loads a
            /// library only when one of its functions is first called. So a binding to a library
            /// missing on this platform throws at that call, not when the class loads.
            /// </summary>
            private const string user32 = "User32";
            /// <summary>
            /// Most handheld imports use this constant. SetWindowPos below names "coredll.dll"
            /// directly, which resolves to the same library.
            /// </summary>
            private const string coredll = "Coredll";

            /// <summary>
            /// SWP_NOSIZE                                                           
            /// </summary>
            public const int SWP_NOSIZE = 0x0001;

            /// <summary>
            /// SWP_NOMOVE                                                           
            /// </summary>
            public const int SWP_NOMOVE = 0x0002;

            /// <summary>
            /// SWP_NOZORDER                                                         
            /// </summary>
            public const int SWP_NOZORDER = 0x0004;

            /// <summary>
            /// SWP_NOACTIVATE                                                       
            /// </summary>
            public const int SWP_NOACTIVATE = 0x0010;

            /// <summary>
            /// SWP_DRAWFRAME                                                        
            /// </summary>
            public const int SWP_DRAWFRAME = 0x0020;

            /// <summary>
            /// SWP_FRAMECHANGED                                                     
            /// </summary>
            public const int SWP_FRAMECHANGED = 0x0020;

            /// <summary>
            /// SWP_HIDEWINDOW                                                       
            /// </summary>
            public const int SWP_HIDEWINDOW = 0x0080;

            /// <summary>
            /// SWP_NOCOPYBITS                                                       
            /// </summary>
            public const int SWP_NOCOPYBITS = 0x0100;

            /// <summary>
            /// SWP_NOOWNERZORDER                                                    
            /// </summary>
            public const int SWP_NOOWNERZORDER = 0x0200;

            /// <summary>
            /// SWP_NOREDRAW                                                         
            /// </summary>
            public const int SWP_NOREDRAW = 0x0008;

            /// <summary>
            /// SWP_NOREPOSITION                                                     
            /// </summary>
            public const int SWP_NOREPOSITION = SWP_NOOWNERZORDER;

            /// <summary>
            /// SWP_NOSENDCHANGING                                                   
            /// </summary>
            public const int SWP_NOSENDCHANGING = 0x0400;

            /// <summary>
            /// SWP_SHOWWINDOW                                                       
            /// </summary>
            public const int SWP_SHOWWINDOW = 0x0040;

            /// <summary>
            /// SWP_ASYNCWINDOWPOS                                                   
            /// </summary>
            public const int SWP_ASYNCWINDOWPOS = 0x4000;

            /// <summary>
            /// SWP_DEFERERASE
            /// </summary>
            public const int SWP_DEFERERASE = 0x2000;

            /// <summary>
            /// Z-Order before hwnd argument, ie most top
            /// </summary>
            public const int HWND_TOP = 0;

            /// <summary>
            /// Z-Order after hwnd argument, ie most bottom
            /// </summary>
            public const int HWND_BOTTOM = 1;

            /// <summary>
            /// Z-Order above other windows
            /// </summary>
            public const int HWND_TOPMOST = -1;

            /// <summary>
            /// Z-Order under other windows
            /// </summary>
            public const int HWND_NOTOPMOST = -2;

            /// <summary>
            /// GRADIENT_FILL_RECT_H
            /// </summary>
            public const int GRADIENT_FILL_RECT_H = 0;

            /// <summary>
            /// GRADIENT_FILL_RECT_V
            /// </summary>
            public const int GRADIENT_FILL_RECT_V = 1;

            #region RECT's

            /// <summary>
            /// ul -> upper left, lr -> lower right
            /// </summary>
            public struct GRADIENT_RECT
            {
                /// <summary>
                /// UpperLeft and LowerRight are indexes into the TRIVERTEX array passed to
                /// GradientFill, not coordinates. For one rectangle with its corners at vertex 0
                /// and vertex 1, use new GRADIENT_RECT(0, 1).
                /// </summary>
                public uint UpperLeft;
                public uint LowerRight;
                public GRADIENT_RECT(uint ul, uint lr)
                {
                    UpperLeft = ul;
                    LowerRight = lr;
                }
            }

            #endregion
            #region Vertex
            /// <summary>
            /// Field order and types must match the native vertex layout: two ints, then four
            /// 16-bit channels. C# lays the struct out in declaration order for marshalling, so
            /// don't reorder or add fields.
            /// </summary>
            public struct TRIVERTEX
            {
                public int x;
                public int y;
                public ushort Red;
                public ushort Green;
                public ushort Blue;
                public ushort Alpha;
                /// <summary>
                /// Color's byte channels widen to ushort and pass through the shifting constructor.
                /// For example, Color.FromArgb(255, 128, 0, 0) gives Red 0x8000 and Alpha 0xFF00.
                /// </summary>
                public TRIVERTEX(int x, int y, Color color)
                    : this(x, y, color.R, color.G, color.B, color.A)
                {
                }

                /// <summary>
                /// The ushort parameters take 8-bit channel values (0 to 255). Each value is
                /// shifted into the high byte of the 16-bit channel.
                /// </summary>
                public TRIVERTEX(int x, int y, ushort red, ushort green, ushort blue, ushort alpha)
                {
                    this.x = x;
                    this.y = y;
                    // The cast keeps only the low 16 bits, so an input above 255 loses its top
                    // bits: 0x1FF << 8 is 0x1FF00, stored as 0xFF00. The low byte is always zero,
                    // so 255 maps to 0xFF00, never 0xFFFF.
                    this.Red = (ushort)(red << 8);                 
                    this.Green = (ushort)(green << 8);
                    this.Blue = (ushort)(blue << 8);
                    this.Alpha = (ushort)(alpha << 8);
                }
            }
            #endregion

            #region WM flags

            /// <summary>
            /// WM_PAINT
            /// </summary>
            public const uint WM_PAINT = 0x000F;

            /// <summary>
            /// WM_ERASEBKGND
            /// </summary>
            public const uint WM_ERASEBKGND = 0x0014;

            /// <summary>
            /// WM_KEYDOWN
            /// </summary>
            public const uint WM_KEYDOWN = 0x0100;

            /// <summary>
            /// WM_KEYUP
            /// </summary>
            public const uint WM_KEYUP = 0x0101;

            /// <summary>
            /// WM_MOUSEMOVE
            /// </summary>
            public const uint WM_MOUSEMOVE = 0x0200;

            /// <summary>
            /// WM_LBUTTONDOWN
            /// </summary>
            public const uint WM_LBUTTONDOWN = 0x0201;

            /// <summary>
            /// WM_LBUTTONUP
            /// </summary>
            public const uint WM_LBUTTONUP = 0x0202;

            /// <summary>
            /// WM_NOTIFY
            /// </summary>
            public const uint WM_NOTIFY = 0x004E;


            #endregion

            #region NM flags

            /// <summary>
            /// NM_CLICK
            /// </summary>
            public const uint NM_CLICK = unchecked((uint)-2);

            /// <summary>
            /// NM_DBLCLK
            /// </summary>
            public const uint NM_DBLCLK = unchecked((uint)-3);

            /// <summary>
            /// NM_RCLICK
            /// </summary>
            public const uint NM_RCLICK = unchecked((uint)-5);

            /// <summary>
            /// NM_RDBLCLK
            /// </summary>
            public const uint NM_RDBLCLK = unchecked((uint)-6);
            #endregion

            #region VK flags

            /// <summary>
            /// VK_SPACE
            /// </summary>
            public const uint VK_SPACE = 0x20;

            /// <summary>
            /// VK_RETURN
            /// </summary>
            public const uint VK_RETURN = 0x0D;


            #endregion

            #region TV flags

            /// <summary>
            /// TV_FIRST
            /// </summary>
            public const uint TV_FIRST = 0x1100;

            /// <summary>
            /// TVM_HITTEST
            /// </summary>
            public const uint TVM_HITTEST = (TV_FIRST + 17);

            /// <summary>
            /// TVHT_NOWHERE
            /// </summary>
            public const uint TVHT_NOWHERE = 0x0001;

            /// <summary>
            /// TVHT_ONITEMICON
            /// </summary>
            public const uint TVHT_ONITEMICON = 0x0002;

            /// <summary>
            /// TVHT_ONITEMLABEL
            /// </summary>
            public const uint TVHT_ONITEMLABEL = 0x0004;

            /// <summary>
            /// TVHT_ONITEM
            /// </summary>
            public const uint TVHT_ONITEM = 0x46;

            /// <summary>
            /// TVHT_ONITEMINDENT
            /// </summary>
            public const uint TVHT_ONITEMINDENT = 0x0008;

            /// <summary>
            /// TVHT_ONITEMBUTTON
            /// </summary>
            public const uint TVHT_ONITEMBUTTON = 0x0010;

            /// <summary>
            /// TVHT_ONITEMRIGHT
            /// </summary>
            public const uint TVHT_ONITEMRIGHT = 0x0020;

            /// <summary>
            /// TVHT_ONITEMSTATEICON
            /// </summary>
            public const uint TVHT_ONITEMSTATEICON = 0x0040;

            /// <summary>
            /// TVHT_ABOVE
            /// </summary>
            public const uint TVHT_ABOVE = 0x0100;

            /// <summary>
            /// TVHT_BELOW
            /// </summary>
            public const uint TVHT_BELOW = 0x0200;

            /// <summary>
            /// TVHT_TORIGHT
            /// </summary>
            public const uint TVHT_TORIGHT = 0x0400;

            /// <summary>
            /// TVHT_TOLEFT
            /// </summary>
            public const uint TVHT_TOLEFT = 0x0800;

            /// <summary>
            /// TVM_GETITEM
            /// </summary>
            public const uint TVM_GETITEM = (TV_FIRST + 62);

            /// <summary>
            /// TVIF_TEXT
            /// </summary>
            public const uint TVIF_TEXT = 0x0001;

            /// <summary>
            /// TVIF_IMAGE
            /// </summary>
            public const uint TVIF_IMAGE = 0x0002;

            /// <summary>
            /// TVIF_PARAM
            /// </summary>
            public const uint TVIF_PARAM = 0x0004;

            /// <summary>
            /// TVIF_STATE
            /// </summary>
            public const uint TVIF_STATE = 0x0008;

            /// <summary>
            /// TVIF_HANDLE
            /// </summary>
            public const uint TVIF_HANDLE = 0x0010;

            /// <summary>
            /// TVIF_SELECTEDIMAGE
            /// </summary>
            public const uint TVIF_SELECTEDIMAGE = 0x0020;

            /// <summary>
            /// TVIF_CHILDREN
            /// </summary>
            public const uint TVIF_CHILDREN = 0x0040;

            /// <summary>
            /// TVIF_DI_SETITEM
            /// </summary>
            public const uint TVIF_DI_SETITEM = 0x1000;
            #endregion

            /// <summary>
            /// Indicates whether we are using WinCE
            /// </summary>
            public static readonly bool UsingWinCE = (System.Environment.OSVersion.Platform == PlatformID.WinCE);

            /// <summary>
            /// Protected, so the class can't be created directly but can still be derived from;
            /// every member is static.
            /// </summary>
            protected WINCEAPI()
            {
            }
            
            // This is to access the WCE version of the audio player.
            [DllImport(coredll, EntryPoint = "PlaySound", SetLastError = true)]
            public static extern int WCE_PlaySound(
                string szSound,
                IntPtr hMod, int flags);
           

            // This is to access the Windows Desktop version of the audio player.
            // Notice no "lib" prefixing the DLL name
            [DllImport("winmm.dll", EntryPoint = "PlaySound", SetLastError = true)]
            public static extern int PlaySound_Desktop(
              string pszSound, IntPtr hModule, uint flags);

            // This is to access the WCE version of the audio player.
            [DllImport(coredll, EntryPoint = "PlaySound", SetLastError = true)]
            public static extern int WCE_PlaySoundBytes(
                byte[] szSound,
                IntPtr hMod, int flags);
            #region Structs

            /// <summary>
            /// BlendFunction's fields are plain bytes, so these values must be cast, e.g.
            /// (byte)SourceConstantAlpha.Opaque for 255. Any byte in between is also a valid
            /// constant alpha.
            /// </summary>
            public enum SourceConstantAlpha : byte
            {
                Transparent = 0x00,
                Opaque = 0xFF
            }

            public enum BlendOperation : byte
            {
                /// <summary>
                /// This is the only blend operation defined; BlendOp must hold it.
                /// </summary>
                AC_SRC_OVER = 0x00,
            }

            public enum BlendFlags : byte
            {
                /// <summary>
                /// The native call requires BlendFlags to be zero.
                /// </summary>
                Zero = 0x00
            }

            public enum AlphaFormat : byte
            {
                /// <summary>
                /// Set this when the source bitmap carries its own per-pixel alpha. Leave
                /// AlphaFormat at 0 to apply only SourceConstantAlpha.
                /// </summary>
                AC_SRC_ALPHA = 0x01
            }

            /// <summary>
            /// The values line up with GRADIENT_FILL_RECT_H (0) and GRADIENT_FILL_RECT_V (1). A
            /// value cast to uint can therefore be passed as GradientFill's dwMode.
            /// </summary>
            public enum FillDirection : int
            {
                LeftToRight = 0,
                TopToBottom = 1
            }

            /// <summary>
            /// Four single bytes in the native order: operation, flags, constant alpha, alpha
            /// format. AlphaBlend takes the struct by value, so neither the order nor the 4-byte
            /// size may change.
            /// </summary>
            public struct BlendFunction
            {
                public byte BlendOp;
                public byte BlendFlags;
                public byte SourceConstantAlpha;
                public byte AlphaFormat;
            }
            #endregion

            #region DLL Imports

            /// <summary>
            /// This is bound only to Coredll. It has no User32 counterpart switched by UsingWinCE,
            /// unlike GetCapture or SetWindowLong. Source and destination sizes may differ, and a
            /// nonzero result means success.
            /// </summary>
            [DllImport(coredll)]
            public static extern int AlphaBlend(
              IntPtr hdcDest,
              int xDest,
              int yDest,
              int cxDest,
              int cyDest,
              IntPtr hdcSrc,
              int xSrc,
              int ySrc,
              int cxSrc,
              int cySrc,
              BlendFunction blendFunction);

            /// <summary>
            /// dwNumVertex and dwNumMesh must equal the lengths of the two arrays, and dwMode is
            /// GRADIENT_FILL_RECT_H or GRADIENT_FILL_RECT_V. For example, a horizontal fill of one
            /// rectangle passes two vertices and one GRADIENT_RECT(0, 1), with counts 2 and 1.
            /// </summary>
            [DllImport(coredll, EntryPoint = "GradientFill", SetLastError = true)]
            public static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

            /// <summary>
            /// The insert-after handle and the flags are plain ints, so HWND_TOPMOST (-1) and the
            /// SWP_ constants above can be passed without casts. The form show and hide methods
            /// resolve to this overload, not to the IntPtr one further down.
            /// </summary>
            [DllImport("coredll.dll", SetLastError = true)]
            public static extern bool SetWindowPos(IntPtr hwnd, int hwnd2, int x, int y, int cx, int cy, int uFlags);

            /// <summary>
            /// Handheld only; there is no desktop binding for this call.
            /// </summary>
            [DllImport(coredll, EntryPoint = "TouchCalibrate")]
            public static extern bool TouchCalibrate();

            /// <summary>
            /// methdod to Find a window by it's className and Title
            /// 
            /// This version is CE compliant
            /// </summary>
            /// <returns>pointer to the window</returns>
            [DllImport(coredll, EntryPoint = "FindWindowW", SetLastError = true)]
            public static extern IntPtr FindWindowCE(string lpClassName, string lpWindowName);

            /// <summary>
            /// The GetCapture function retrieves a handle to a window that has captured the mouse. Only one window at a time can capture 
            /// the mouse; this window receives] mouse input whether or not the cursor is within its borders.
            /// 
            /// This version is present in regular Windows
            /// </summary>
            /// <returns>IntPtr</returns>
            [DllImport(user32, EntryPoint = "GetCapture", SetLastError = false)]
            static extern IntPtr GetCaptureWin();
            /// <summary>
            /// The GetCapture function retrieves a handle to a window that has captured the mouse. Only one window at a time can capture 
            /// the mouse; this window receives] mouse input whether or not the cursor is within its borders.
            /// 
            /// This version is present in WinCE
            /// </summary>
            /// <returns>IntPtr</returns>
            [DllImport(coredll, EntryPoint = "GetCapture", SetLastError = false)]
            static extern IntPtr GetCaptureWinCE();

            /// <summary>
            /// The GetWindowLong function retrieves information about the specified window. The function also retrieves the 32-bit 
            /// (long) value at the specified offset into the extra window memory reserved for the window associated with hWnd.
            /// 
            /// This version is present in both regular Window.
            /// </summary>
            [DllImport(user32, EntryPoint = "GetWindowLong", SetLastError = false)]
            static extern int GetWindowLongWin(IntPtr hWnd, WindowMemoryOffset offset);
            /// <summary>
            /// The GetWindowLong function retrieves information about the specified window. The function also retrieves the 32-bit 
            /// (long) value at the specified offset into the extra window memory reserved for the window associated with hWnd.
            /// 
            /// This version is present in WinCE
            /// </summary>
            [DllImport(coredll, EntryPoint = "GetWindowLong", SetLastError = false)]
            static extern int GetWindowLongWinCE(IntPtr hWnd, WindowMemoryOffset offset);

            /// <summary>
            /// The SetWindowLong function changes an attribute of the specified window. The function also sets the 32-bit 
            /// (long) value at the specified offset into the extra window memory reserved for the window associated with hWND.
            /// 
            /// This version is present in both regular Windows
            /// </summary>
            [DllImport(user32, EntryPoint = "SetWindowLong", SetLastError = false)]
            static extern int SetWindowLongWin(IntPtr hWnd, WindowMemoryOffset offset, int value);
            /// <summary>
            /// The SetWindowLong function changes an attribute of the specified window. The function also sets the 32-bit 
            /// (long) value at the specified offset into the extra window memory reserved for the window associated with hWND.
            /// 
            /// This version is present in WinCE
            /// </summary>
            [DllImport(coredll, EntryPoint = "SetWindowLong", SetLastError = false)]
            static extern int SetWindowLongWinCE(IntPtr hWnd, WindowMemoryOffset offset, int value);

            /// <summary>
            /// The SetWindowPos function changes the size, position, and Z order of a child, pop-up, or top-level window. Child, pop-up, 
            /// and top-level windows are ordered according to their appearance on the screen. The topmost window receives the highest 
            /// rank and is the first window in the Z order.
            /// 
            /// This version is present in Regular Windows
            /// </summary>
            [DllImport(user32, EntryPoint = "SetWindowPos", SetLastError = false)]
            static extern bool SetWindowPosWin(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, WindowSizingPositioningFlags flags);
            /// <summary>
            /// The SetWindowPos function changes the size, position, and Z order of a child, pop-up, or top-level window. Child, pop-up, 
            /// and top-level windows are ordered according to their appearance on the screen. The topmost window receives the highest 
            /// rank and is the first window in the Z order.
            /// 
            /// This version is present in WinCE
            /// </summary>
            [DllImport(coredll, EntryPoint = "SetWindowPos", SetLastError = false)]
            static extern bool SetWindowPosWinCE(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, WindowSizingPositioningFlags flags);
            #endregion

            #region Absolve and Probe


            #region WinCE Form Interaction

            /// <summary>
            /// Hide's FormPanoramic
            /// </summary>
            public static void FormMainHide()
            {
                // Any exception, including a failure to load Coredll on a platform without it,
                // lands in the catch. It is shown in a message box and not rethrown.
                try
                {
                    // Both the window class and the exact caption must match. If no such window
                    // exists, the handle is IntPtr.Zero and the method returns without acting or
                    // showing a message.
                    IntPtr pPanoramic = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormPanoramic");
                    // SWP_NOSIZE and SWP_NOMOVE make the zero position and size arguments ignored.
                    // HWND_NOTOPMOST also takes the window out of the topmost band that the Show
                    // method puts it in. A false return from SetWindowPos is not reported.
                    if(pPanoramic != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pPanoramic, WINCEAPI.HWND_NOTOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_HIDEWINDOW | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_NOMOVE);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not hide the Panoramic Form");
                }
            }

            /// <summary>
            /// Shows FormPanoramic
            /// </summary>
            public static void FormMainShow()
            {
                // Same rules as FormMainHide: any exception is shown as a message, and a missing
                // window is skipped silently.
                try
                {
                    IntPtr pPanoramic = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormPanoramic");
                    // HWND_TOPMOST keeps the form above every non-topmost window until a Hide call
                    // clears it. SWP_SHOWWINDOW makes it visible again after a SWP_HIDEWINDOW
                    // hide.
                    if(pPanoramic != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pPanoramic, WINCEAPI.HWND_TOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_NOMOVE | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_SHOWWINDOW);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not show the Panoramic Form");
                }
            }

            /// <summary>
            /// Hide's FormSetup
            /// </summary>
            public static void FormSetupHide()
            {
                try
                {
                    // The lookup is by caption "FormSetup"; if that caption changes, this method
                    // finds nothing and does nothing.
                    IntPtr pSetup = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormSetup");
                    if(pSetup != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pSetup, WINCEAPI.HWND_NOTOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_HIDEWINDOW | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_NOMOVE);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not hide the Setup Form");
                }
            }

            /// <summary>
            /// Shows FormSetup
            /// </summary>
            public static void FormSetupShow()
            {
                try
                {
                    IntPtr pSetup = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormSetup");
                    // This mirrors FormMainShow: the form becomes topmost and visible, keeping its
                    // position and size.
                    if(pSetup != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pSetup, WINCEAPI.HWND_TOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_NOMOVE | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_SHOWWINDOW);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not show the Setup Form");
                }
            }
            /// <summary>
            /// Hide's FormService
            /// </summary>
            public static void FormServiceHide()
            {
                try
                {
                    // The lookup is by caption "FormService"; a missing window is skipped without
                    // any message.
                    IntPtr pSetup = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormService");
                    if (pSetup != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pSetup, WINCEAPI.HWND_NOTOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_HIDEWINDOW | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_NOMOVE);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not hide the Service Form");
                }
            }

            /// <summary>
            /// Shows FormService
            /// </summary>
            public static void FormServiceShow()
            {
                try
                {
                    IntPtr pSetup = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormService");
                    // This mirrors FormMainShow for the service form; the SetWindowPos result is
                    // ignored.
                    if (pSetup != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pSetup, WINCEAPI.HWND_TOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_NOMOVE | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_SHOWWINDOW);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not show the Service Form");
                }
            }
            /// <summary>
            /// Hide's FormHelp
            /// </summary>
            public static void FormHelpHide()
            {
                try
                {
                    // The lookup is by caption "FormHelp"; a missing window is skipped without any
                    // message.
                    IntPtr pSetup = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormHelp");
                    if (pSetup != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pSetup, WINCEAPI.HWND_NOTOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_HIDEWINDOW | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_NOMOVE);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not hide the Help Form");
                }
            }

            /// <summary>
            /// Shows FormHelp
            /// </summary>
            public static void FormHelpShow()
            {
                try
                {
                    IntPtr pSetup = WINCEAPI.FindWindowCE("#NETCF_AGL_BASE_", "FormHelp");
                    // This mirrors FormMainShow for the help form; the SetWindowPos result is
                    // ignored.
                    if (pSetup != IntPtr.Zero)
                        WINCEAPI.SetWindowPos(pSetup, WINCEAPI.HWND_TOPMOST, 0, 0, 0, 0, WINCEAPI.SWP_NOMOVE | WINCEAPI.SWP_NOSIZE | WINCEAPI.SWP_SHOWWINDOW);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Could not show the Help Form");
                }
            }
            #endregion

            #region Common Functions

            /// <summary>
            /// The GetCapture function retrieves a handle to the window (if any) that has captured the mouse. Only one window at a time can capture 
            /// the mouse; this window receives mouse input whether or not the cursor is within its borders. 
            /// </summary>
            /// <returns>Null (zero) if the capture window does not exist, if it is not a CE class window, or if it belongs to another process.</returns>
            public static IntPtr GetCapture()
            {
                // UsingWinCE is computed once, when the class is first used. Each call therefore
                // touches only one library, and the other binding is never loaded. The result is
                // IntPtr.Zero when no window holds the capture.
                return UsingWinCE ? GetCaptureWinCE() : GetCaptureWin();
            }

            /// <summary>
            /// The GetWindowLong function retrieves information about the specified window. The function also retrieves the 32-bit 
            /// (long) value at the specified offset into the extra window memory reserved for the window associated with hWnd.
            /// </summary>
            /// <param name="hWnd">Handle to the window to return information about.</param>
            /// <param name="offset">Integer specifying which window value to return.</param>
            public static int GetWindowLong(IntPtr hWnd, WindowMemoryOffset offset)
            {
                // GWL_STYLE and GWL_EXSTYLE are the only offsets WindowMemoryOffset defines. The
                // value comes back as a 32-bit int, so test a style bit such as WS_BORDER
                // (0x00800000) with a mask.
                return UsingWinCE ? GetWindowLongWinCE(hWnd, offset) : GetWindowLongWin(hWnd, offset);
            }

            /// <summary>
            /// The SetWindowLong function changes an attribute of the specified window. The function also sets the 32-bit 
            /// (long) value at the specified offset into the extra window memory reserved for the window associated with hWND.
            /// </summary>
            /// <param name="hWnd">Handle to the window and, indirectly, the class to which the window belongs</param>
            /// <param name="offset">Integer specifying the value to be set</param>
            /// <param name="value">Indicates the the new value for the associated offset</param>
            /// <returns>If successful, returns the previous value located at the specified offset; otherwise zero is returned.</returns>
            public static int SetWindowLong(IntPtr hWnd, WindowMemoryOffset offset, int value)
            {
                // SetLastError is false on both bindings, so Marshal.GetLastWin32Error can't tell
                // a failure from a previous value that really was zero. To add a style, read the
                // current value and write back the OR, e.g. GetWindowLong(h, GWL_STYLE) |
                // (int)WindowStyles.WS_BORDER.
                return UsingWinCE ? SetWindowLongWinCE(hWnd, offset, value) : SetWindowLongWin(hWnd, offset, value);
            }


            /// <summary>
            /// This version of SetWindowPos takes the hWndInsertAfter as an IntPtr vice an int
            /// </summary>
            /// <remarks>
            /// The SetWindowPos function changes the size, position, and Z order of a child, pop-up, or top-level window. Child, pop-up, 
            /// and top-level windows are ordered according to their appearance on the screen. The topmost window receives the highest 
            /// rank and is the first window in the Z order.
            /// </remarks> 
            /// <param name="hWnd">Handle to the window or the call back - i.e. FindWindow</param>
            /// <param name="flags">Window sizing and positioning flags</param>
            public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int width, int height, WindowSizingPositioningFlags flags)
            {
                // To pass HWND_TOPMOST or HWND_NOTOPMOST here, wrap them as new IntPtr(-1) or new
                // IntPtr(-2). WindowSizingPositioningFlags defines no show or hide bits, so
                // SWP_SHOWWINDOW or SWP_HIDEWINDOW must be cast in from the int constants.
                return UsingWinCE ? SetWindowPosWinCE(hWnd, hWndInsertAfter, x, y, width, height, flags) : SetWindowPosWin(hWnd, hWndInsertAfter, x, y, width, height, flags);
            }
            #endregion

            #endregion
        }
}
