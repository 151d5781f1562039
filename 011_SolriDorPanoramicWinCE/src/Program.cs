using System;
using System.Windows.Forms;

namespace SolriDor.Panoramic.WinCE
{
    static class Program
    {
        /// <summary>
        /// Runs the main form on a multithreaded-apartment thread; services that require STA may
        /// not work here.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }
    }
}
