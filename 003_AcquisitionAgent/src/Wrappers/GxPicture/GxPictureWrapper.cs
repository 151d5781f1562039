/*
 * Drives a picture-acquisition ActiveX control: it creates the control, selects a device, starts a
 * scan and hands back the image files the control reports. Every public method re-invokes itself
 * on the main form's thread when called from another thread, so the control is only touched there.
 * The usual order is CreateGxPicture, SelectGxPictureDevice, StartAcquisition, then polling
 * IsImageReady and IsScanEnded, GetImage for each file, Commit, and FreeGxPicture. Event handlers
 * fill a shared path list and a scan-ended flag, which the polling methods read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Acquisition_Agent.Models;
using Acquisition_Agent.Win32;
using Agent.Common;
using AxGxPictureLib;
using GxPictureLib;
using SixLabors.ImageSharp;
using ImageUtility;
using System.Threading;

namespace Acquisition_Agent.Wrappers.GxPicture
{
    public class GxPictureWrapper
    {
        /// <summary>
        /// Null until CreateGxPicture and again after FreeGxPicture; every other public method
        /// dereferences it, so they need a created control.
        /// </summary>
        private AxGxPictureCtrl _gxPicture;
        /// <summary>
        /// File paths reported by ImageReadyFile; cleared on each device selection and consumed
        /// last-first by GetImage.
        /// </summary>
        private readonly List<string> _paths = new List<string>();
        /// <summary>
        /// True while the ImageReadyFile handler is attached, so FreeGxPicture detaches it only
        /// once.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Reset by StartAcquisition and set by the EndingScan handler.
        /// </summary>
        private bool _isScanEnded;

        public void CreateGxPicture()
        {
            // Invoke runs the same method synchronously on the form's thread, and the caller waits
            // for it.
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm?.Invoke((Action)(() => { CreateGxPicture(); }));
                return;
            }

            // Calling this again replaces the existing control, detaching its handler and
            // disposing it first.
            if (_gxPicture != null)
            {
                FreeGxPicture();
            }

            _gxPicture = new AxGxPictureCtrl();
            _gxPicture.CreateControl();
            // -1 is ASFW_ANY, which lets any process bring its window to the foreground.
            User32.AllowSetForegroundWindow(-1);
        }

        public void FreeGxPicture()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm?.Invoke((Action)(() => { FreeGxPicture(); }));
                return;
            }

            if (_isSelected)
            {
                _gxPicture.ImageReadyFile -= GxPictureImageReadyFile;
                _isSelected = false;
            }
            
            _gxPicture.Dispose();
            _gxPicture = null;
        }

        public bool SelectGxPictureDevice(string deviceName)
        {
            if (Program.MainForm.InvokeRequired)
            {
                // Invoke returns object, so the result is cast back to bool.
                return (bool)Program.MainForm?.Invoke((Func<string, bool>)SelectGxPictureDevice, deviceName);
            }

            var vixTempPath = @"C:\VixTemp";
            // GetFiles throws if C:\VixTemp is missing. TopDirectoryOnly leaves subfolders,
            // including Orphans, in place, and leftovers go into a new Orphans\<UTC ticks> folder.
            var vixTempFiles = Directory.GetFiles(@"C:\VixTemp", "*.*", SearchOption.TopDirectoryOnly);
            if (vixTempFiles.Length > 0)
            {
                Program.Logger.LogWarning($"Found {vixTempFiles.Length} files in the VixTemp path.");

                var orphanFolderPath = Path.Combine(vixTempPath, "Orphans", DateTime.UtcNow.Ticks.ToString());
                if (!Directory.Exists(orphanFolderPath))
                {
                    Directory.CreateDirectory(orphanFolderPath);
                }

                foreach (var fileName in vixTempFiles)
                {
                    Program.Logger.LogInfo($"Moving file to orphan folder: {fileName}");
                    try
                    {
                        // A failed move is logged, and the loop goes on with the next file.
                        File.Move(fileName, Path.Combine(orphanFolderPath, Path.GetFileName(fileName)));
                    }
                    catch (Exception ex)
                    {
                        Program.Logger.LogError($"Error moving orphan file: {ex.Message}");
                        Program.Logger.LogError(ex);
                    }
                }
            }

            // Drops paths from any earlier session before a new handler can add more.
            _paths.Clear();

            GxAcqusitionSource device;
            // An unlisted name throws. The three generic names map to iGA_UNKNOWN, which means no
            // specific device.
            switch (deviceName)
            {
                case "VisualixGxs":
                    device = GxAcqusitionSource.iGA_VISUALIXGXS;
                    break;
                case "VisualixEhd":
                    device = GxAcqusitionSource.iGA_VISUALIXEHD;
                    break;
                case "DigeXam":
                    device = GxAcqusitionSource.iGA_DIGEXAM;
                    break;
                case "Orthoralix":
                    device = GxAcqusitionSource.iGA_ORTHORALIX;
                    break;
                case "Gxdp300":
                    device = GxAcqusitionSource.iGA_GXDP300;
                    break;
                case "Gxdp700":
                    device = GxAcqusitionSource.iGA_GXDP700;
                    break;
                case "Gxps500":
                    device = GxAcqusitionSource.iGA_GXPS500;
                    break;
                case "DenoptixQst":
                    device = GxAcqusitionSource.iGA_DENOPTIX;
                    break;
                case "KavoSe":
                    device = GxAcqusitionSource.iGA_KAVO_SE;
                    break;
                case "KavoSeOne":
                    device = GxAcqusitionSource.iGA_KAVO_SE_1;
                    break;
                case "GxPicture":
                case "GxPictureSensor":
                case "GxPicturePhosphorPlate":
                    device = GxAcqusitionSource.iGA_UNKNOWN;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // In the generic case, Select() without an argument is used if at least one device
            // exists. With zero devices, or when no listed ID matches below, no handler is
            // attached.
            if (device == GxAcqusitionSource.iGA_UNKNOWN && _gxPicture.Devices.Count > 0)
            {
                _isSelected = true;
                _gxPicture.ImageReadyFile += GxPictureImageReadyFile;
                _gxPicture.Select();
            }
            else if (device != GxAcqusitionSource.iGA_UNKNOWN)
            {
                // The device list is indexed from 1 to Count inclusive.
                for (short i = 1; i <= _gxPicture.Devices.Count; i++)
                {
                    if (_gxPicture.Devices.get_DeviceID(i) == device)
                    {
                        _isSelected = true;
                        _gxPicture.ImageReadyFile += GxPictureImageReadyFile;
                        _gxPicture.Select((short) device);
                        break;
                    }
                }
            }

            return _isSelected;
        }

        public void StartAcquisition()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm?.Invoke((Action)(() => { StartAcquisition(); }));
                return;
            }

            // The flag is reset before subscribing. The handler removes itself at scan end, so
            // each call adds exactly one subscription.
            _isScanEnded = false;
            _gxPicture.EndingScan += GxPictureEndingScan;
            _gxPicture.StartAcquisition();
        }

        public bool IsImageReady()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (bool)Program.MainForm?.Invoke((Func<bool>)IsImageReady);
            }

            return _paths.Count > 0;
        }

        public bool IsScanEnded()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (bool)Program.MainForm?.Invoke((Func<bool>)IsScanEnded);
            }

            return _isScanEnded;
        }

        public GendexDeviceAttributes GetDeviceAttributes()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (GendexDeviceAttributes)Program.MainForm?.Invoke((Func<GendexDeviceAttributes>)GetDeviceAttributes);
            }

            // All three values are read from the control on the form's thread.
            return new GendexDeviceAttributes
            {
                PixelSpacing = _gxPicture.PixelSize,
                SerialNumber = _gxPicture.SerialNumber,
                Resolution = _gxPicture.Resolution
            };
        }

        public Image GetImage()
        {
            if (Program.MainForm.InvokeRequired)
            {
                return (Image)Program.MainForm?.Invoke((Func<Image>)GetImage);
            }

            // Paths are taken last-first. An empty list makes index -1 throw
            // ArgumentOutOfRangeException, so check IsImageReady first.
            var path = _paths[_paths.Count - 1];
            _paths.RemoveAt(_paths.Count - 1);

            // A locked file gets a single 250 ms wait on the form's thread, and the load is
            // attempted either way.
            if (Utility.IsFileLocked(path))
            {
                System.Threading.Thread.Sleep(250);
            }

            // TIFF files go through BitmapHelper; anything else is loaded by ImageSharp.
            var image = BitmapHelper.IsTiffFile(path) 
                ? BitmapHelper.LoadTiffFromFile(path) 
                : Image.Load(path);

            try
            {
                // The file is deleted only after loading. A failed delete is logged, and the image
                // is still returned.
                File.Delete(path);
            }
            catch (Exception ex)
            {
                Program.Logger.LogError("Error removing GxPicture file.");
                Program.Logger.LogError(ex);
            }

            return image;
        }

        public void Commit()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm?.Invoke((Action)(() => { Commit(); }));
                return;
            }

            _gxPicture.Commit();
        }

        private void GxPictureImageReadyFile(object sender, _IGxPictureEvents_ImageReadyFileEvent e)
        {
            Program.Logger.LogInfo($"GxPicture ImageReadyFile -  Position: {e.nPosition} Source: {e.nSource} Modality: {e.sModality} Name: {e.sName}");
            // Only the reported file name is kept, for GetImage and IsImageReady.
            _paths.Add(e.sName);
        }

        private void GxPictureEndingScan(object sender, EventArgs e)
        {
            _isScanEnded = true;
            // Unsubscribing here keeps the next StartAcquisition from adding a second handler.
            _gxPicture.EndingScan -= GxPictureEndingScan;
        }
    }
}
