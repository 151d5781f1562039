/*
 * Translates between drive names such as "C:\" and the device paths that the Windows
 * QueryDosDevice call reports for them. GetDevicePath checks the drive against the system's drive
 * list before calling into kernel32. GetDriveName works the other way by calling GetDevicePath for
 * each drive and comparing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Runtime.Interop
{
    public class PInvoke
    {
        /// <summary>
        /// Filled on first use and never refreshed, so GetDriveName does not see drives added after
        /// that.
        /// </summary>
        private static DriveInfo[] driveList = null;

        [DllImport("kernel32.dll", EntryPoint = "QueryDosDevice", SetLastError = true)]
        static extern int QueryDosDevice(string deviceName, System.Text.StringBuilder targetPath, int maxLength);

        [DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", SetLastError = true)]
        static extern bool DeviceIoControl(IntPtr deviceHandle, int controlCode, byte[] inBuffer, int inBufferSize, out byte[] outBuffer, int outBufferSize, out int bytesReturned, int overlapped);

        static private bool validDrive(string driveName)
        {
            if(driveName == null || driveName.Length < 1)
                return false;

            if(driveList == null)
                driveList = DriveInfo.GetDrives();

            // Everything from the last backslash on is dropped, so "c:\" and "c:" both become
            // "C:", which is then prefix-matched against each drive name, ignoring case.
            int lastSlash = driveName.LastIndexOf('\\');
            if(lastSlash == -1)
            {
                lastSlash = driveName.Length;
            }
            driveName = driveName.Substring(0, lastSlash).ToUpperInvariant();

            DriveInfo dInfo;
            DriveInfo[] dInfos = DriveInfo.GetDrives();
            foreach(var _temp_dInfo in dInfos)
            {	
                dInfo = _temp_dInfo;
                if(dInfo.Name.StartsWith(driveName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }


        static public string GetDevicePath(string driveName)
        {

            // Trims the trailing part, e.g. "C:\" to "C:", because that is the form QueryDosDevice
            // takes.
            int lastSlash = driveName.LastIndexOf('\\');
            driveName = (lastSlash > -1) ? driveName.Remove(lastSlash) : driveName;

            StringBuilder targetPath = new StringBuilder();
            // Setting Length gives the builder 256 characters of room, matching the maximum length
            // passed to the native call.
            targetPath.Length = 256;

            // This value is checked.
            if(!validDrive(driveName))
                return null;

            // Translate our drive to a device path.
            if(QueryDosDevice(driveName, targetPath, 256) == 0)
            {
                // A zero return means failure; the Win32 error code is read at once and carried in
                // the exception.
                int err = Marshal.GetLastWin32Error();
                throw new ExternalException("Could not translate '" + driveName + "' to a device path.", err);
            }


            return targetPath.ToString();
        }


        static public string GetDriveName(string devicePath)
        {

            string driveName = "";

            if(driveList == null)
                driveList = DriveInfo.GetDrives();

            foreach(var _temp_dInfo in driveList)
            {
				DriveInfo dInfo = _temp_dInfo;
                // Each drive is translated in turn, so an exception from any drive's lookup stops
                // the search; with no match the empty string is returned.
                if(GetDevicePath(dInfo.Name) == devicePath.Trim())
                {
                    int lastSlash = dInfo.Name.LastIndexOf('\\');

                    if(lastSlash == -1)
                        driveName = dInfo.Name.Trim();
                    else
                        driveName = dInfo.Name.Substring(0, lastSlash);

                    break;
                }
            }
            return driveName;
        }

    }
}
