/*
 * Binds to native exported functions that read and write a 16-bit value at an I/O port address.
 */
using System;
using System.Runtime.InteropServices;

namespace SolriDor.Production
{
    public class ParallelPortIO
    {
        [DllImport("inpout32.dll", EntryPoint = "Inp32")]
        public static extern UInt16 Input(UInt16 portAddress);

        [DllImport("inpout32.dll", EntryPoint = "Out32")]
        public static extern void Output(UInt16 portAddress, UInt16 value);
    }
}
