using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.VistaScan
{
    /// <summary>
    /// Wrapper around the VistaScan configuration library, used to resolve scanner image
    /// directories.
    /// </summary>
    public static class VistaEasyWrapper
    {

        /// <summary>
        /// Error code passed by VistaScan ProcessEasyMessage() is a windows error code.
        /// </summary>
        public const int DUERR_CODE_VISTAEASY = 16;
        /// <summary>
        /// Error code passed by VistaScan ProcessEasyMessage() is one of the DUERR codes, See enum DUERR.
        /// </summary>
        public const int DUERR_CODE_JOB_PATH = 8;

        ///<summary>
        /// Get the image directory for the passed in scanner code.
        ///</summary>
        /// This function is used to extract the directory prefix from the image filename retrieved by the
        /// DDF_PROCESSEDIMAGE message from one of the connected scanners.
        /// Such filenames have the directory prefix replaced with a single char.
        /// <param name="selectcode">The scanner code. Normally values from 'A' to 'D'.</param>
        /// <param name="path">The path to the image directory. Must have minimum length of DD_MAX_DIRNAME+1.</param>
        /// <param name="methodhint">Informs VistaScan about the path method to use, 
        /// @li DD_PATHHINT_AUTO_LPT - default, auto detect local, LPT is preferred
        /// @li DD_PATHHINT_AUTO_USB - auto detect local, USB is preferred
        /// @li DD_PATHHINT_ONLY_LPT - LPT is only path method used.
        /// @li DD_PATHHINT_ONLY_USB - USB path method is only path used.
        /// @li DD_PATHHINT_SCANNER_TO_PC - Picks the path to the scanner. This is a fixed path, meaning scanners can get redirected,
        /// rebooted,  disconnected etc. and still this selection picks the fixed path to acquire images. This mode is 
        /// only suitable when the scanner are turned on and connected to the computer at all times to.
        /// The typical use case is then it is de required way to get images. 
        /// @li DD_PATHHINT_ALL_UNC - All paths to remote computers are returend as UNC paths.
        /// @li DD_PATHHINT_BY_COMPROUTE - Images are streamed through the consumer producer routing service
        /// @li DD_PATHHINT_BY_COMMSERVER - Images are streamed through the communication server.
        /// </param>
        /// <remarks>
        /// The root directory path is defined in the 2nd Generation Easy var settings, defaults to "VistaEasy" in the operating systems 
        /// common application data folder, i.e "c:\ProgramData\VistaEasy" in Windows XP.
        /// @section Example
        ///
        /// @code
        /// char filename[DD_MAX_DIRNAME + 1];
        /// int code = ddconfig_get_dir('B', filename, DD_PATHHINT_AUTO_LPT);
        /// @endcode
        ///
        /// @section Related
        /// VistaScan - Supported Formats 
        /// @par
        /// VistaScan - How to get the processed Images  
        /// @par
        /// VistaScan Client - Frequently Asked Question
        /// #DDF_PROCESSEDIMAGE
        /// #DDF_CAPTUREDIMAGE
        /// #ddconfig_get_dir
        /// #ddconfig_get_local_fullnames
        /// #ddconfig_get_fullnames
		/// </remarks>
        [DllImport("ddconfig.dll")]
        public static extern int DDCGetDir(int selectcode, StringBuilder path, IntPtr methodhint);
    }
}
