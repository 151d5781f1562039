/*
 * P/Invoke declarations for the winmm.dll joystick API: joyGetNumDevs reports how many joysticks
 * the driver supports, and joyGetPos fills a JOYINFO with axis positions and a button mask.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Win32
{
    public static class WinMM
    {
        public const uint JOYERR_NOERROR = 0;
        public const uint JOYERR_UNPLUGGED = 167;

        /// <summary>
        /// Each button is a single bit, so test wButtons with a bitwise AND; for example, 5 means
        /// buttons 1 and 3 are pressed.
        /// </summary>
        public const int JOY_BUTTON1 = 1;
        public const int JOY_BUTTON2 = 2;
        public const int JOY_BUTTON3 = 4;
        public const int JOY_BUTTON4 = 8;

        public struct JOYINFO
        {
            public UInt32 wXpos;
            public UInt32 wYpos;
            public UInt32 wZpos;
            public UInt32 wButtons;
        }

        [DllImport("winmm.dll")]
        public static extern UInt32 joyGetNumDevs();

        [DllImport("winmm.dll")]
        public static extern UInt32 joyGetPos(int ujoyID, ref JOYINFO pji);
    }
}
