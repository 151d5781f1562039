/*
 * Drives a Schick CDR acquisition COM control and turns its pictures into ImageSharp images. The
 * control is static and shared by every instance, while the acquired image belongs to each
 * instance. Each method that touches COM objects re-calls itself on Program.MainForm's thread
 * through Invoke when needed, so the COM work always runs on that thread. The expected order is
 * CreateAcquireCtrl, SetAutoAcquire and AcquireImage, polling GetImageStatus, then
 * GetDeviceAttributes and GetImage, and finally FreeAcquireCtrl. CheckBinningOption works apart
 * from the control and edits the CDR settings file.
 */
using Acquisition_Agent.Win32;
using Agent.Common.Models;
using CDRDATALib;
using CDRImageProcessLib;
using CDRXrayLib;
using SixLabors.ImageSharp;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CDRImageProcessorClass = CDRImageProcessLib.CDRImageProcessorClass;
using CDRDataFactoryClass = CDRDATALib.CDRDataFactoryClass;
using CDRViewSetItemClass = CDRDATALib.CDRViewSetItemClass;

namespace Acquisition_Agent.Wrappers.Schick
{
    public class SchickWrapper
    {
        /// <summary>
        /// Shared across instances: CreateAcquireCtrl on any instance creates it once, and
        /// FreeAcquireCtrl on any instance clears it for all.
        /// </summary>
        private static ICDRAcquire _cdrAcquire;
        /// <summary>
        /// Set by AcquireImage; GetDeviceAttributes and GetImage read it, so they need AcquireImage
        /// to have run first.
        /// </summary>
        private ICDRImage _cdrImage;

        public static void CheckBinningOption()
        {
            if (AgentSettings.SchickBinnedCheckComplete)
            {
                return;
            }

            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Schick Technologies\CDR\CDRSettings.xml");
            // Without the settings file the flag stays unset, so the check runs again on the next
            // call.
            if (!File.Exists(path))
            {
                return;
            }

            var text = File.ReadAllText(path, System.Text.Encoding.UTF8);
            // This is an exact text match, and the flag is set only after a rewrite, so a file
            // already holding another value is read again on every call.
            if (text.Contains(@"<setting name=""MAXIMUS_BINNED_MODE"" type=""numerical"" value=""1""/>"))
            {
                // Sensor is not properly set to use binning, change and save file.
                text = text.Replace(@"<setting name=""MAXIMUS_BINNED_MODE"" type=""numerical"" value=""1""/>", 
                                    @"<setting name=""MAXIMUS_BINNED_MODE"" type=""numerical"" value=""2""/>");
                File.WriteAllText(path, text, System.Text.Encoding.UTF8);
                AgentSettings.SchickBinnedCheckComplete = true;
            }
        }

        public void CreateAcquireCtrl()
        {
            // Invoke blocks until the UI thread runs this same method, where InvokeRequired is
            // false, and the early return keeps the body from running twice.
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(CreateAcquireCtrl));
                return;
            }

            // A control already created by any instance is kept.
            if (_cdrAcquire != null)
            {
                // Already created, return.
                return;
            }

            _cdrAcquire = new AcquireCtrlClass {AutoAccept = true};
            // Per the Win32 call, -1 lets any process bring its window to the foreground.
            User32.AllowSetForegroundWindow(-1);
        }

        public void FreeAcquireCtrl()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(FreeAcquireCtrl));
                return;
            }

            // Clears the shared control for every instance, along with this instance's image.
            _cdrAcquire = null;
            _cdrImage = null;
        }

        public void ShowPropertiesDialog()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(ShowPropertiesDialog));
                return;
            }

            // Needs CreateAcquireCtrl to have run, otherwise _cdrAcquire is null and this throws.
            _cdrAcquire.ShowPropertiesDialog();
        }

        public void SetAutoAcquire(bool autoAcquire)
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action<bool>(SetAutoAcquire), autoAcquire);
                return;
            }

            _cdrAcquire.AutoAcquire = autoAcquire;
        }

        public int GetImageStatus()
        {
            // Invoke returns object, so the cast unboxes the int produced on the UI thread.
            return Program.MainForm.InvokeRequired ? (int)Program.MainForm.Invoke(new Func<int>(GetImageStatus)) : _cdrAcquire.GetImageStatus();
        }

        public void AcquireImage()
        {
            if (Program.MainForm.InvokeRequired)
            {
                Program.MainForm.Invoke(new Action(AcquireImage));
                return;
            }

            // Each acquisition gets a fresh image that replaces the previous one, so later
            // attribute and image reads refer to the latest acquisition.
            var dataFactory = new CDRDataFactoryClass();
            _cdrImage = ((ICDRDataFactory)dataFactory).CreateUnassignedImage();

            var viewSet = new CDRViewSetItemClass();
            _cdrAcquire.AcquireImage(_cdrImage, viewSet);
        }

        public DeviceAttributes GetDeviceAttributes()
        {
            return Program.MainForm.InvokeRequired
                ? (DeviceAttributes)Program.MainForm.Invoke(new Func<DeviceAttributes>(GetDeviceAttributes))
                : new DeviceAttributes
                {
                    PixelSpacing = _cdrImage.MicronsPerPixel,
                    SerialNumber = _cdrImage.SensorNumber
                };
        }

        /// <summary>
        /// The filter name travels as the Invoke argument, so the UI thread call sees the same
        /// value.
        /// </summary>
        public SixLabors.ImageSharp.Image GetImage(string deviceFilter)
        {
            return Program.MainForm.InvokeRequired
                ? (SixLabors.ImageSharp.Image)Program.MainForm.Invoke(new Func<string, SixLabors.ImageSharp.Image>(GetImage), deviceFilter)
                : GetSchickImage(deviceFilter);
        }

        private SixLabors.ImageSharp.Image GetSchickImage(string deviceFilter)
        {
            // A null, empty or "No Filter" value skips the processing block and converts the raw
            // acquired picture at the end.
            if (!(string.IsNullOrEmpty(deviceFilter) || deviceFilter == "No Filter")) // Use Maximus image processing
            {
                CDRImageProcessor imageProcessor = new CDRImageProcessorClass();
                object responseImageList = null;

                string blendingWeight;
                // Each named filter takes its sharpening weight from settings, and any other name
                // throws before the processor is called.
                switch (deviceFilter)
                {
                    case "Endodontic":
                        blendingWeight = AgentSettings.EndodonticSharp;
                        break;
                    case "Periodontic":
                        blendingWeight = AgentSettings.PeriodonticSharp;
                        break;
                    case "General":
                        blendingWeight = AgentSettings.GeneralSharp;
                        break;
                    case "Caries":
                        blendingWeight = AgentSettings.CariesSharp;
                        break;
                    case "Hygiene":
                        blendingWeight = AgentSettings.HygieneSharp;
                        break;
                    default:
                        throw new Exception("Bad Schick 33 Filter value.");
                }

                var enhancementMode = AgentSettings.UseEdgePro ? "edgePro" : "edgeHigh";
                // For example, "Caries" with UseEdgePro false gives <ProcessusMaximus
                // enhancementMode='edgeHigh' mappingName='Caries' blendingWeight='…' />, where the
                // weight is the CariesSharp text inserted unescaped.
                string parameters = "<ProcessusMaximus enhancementMode='" + enhancementMode +
                                    "' mappingName='" + deviceFilter + "' blendingWeight='" +
                                    blendingWeight + "' />";

                // Because of short-circuiting, ProcessusMaximus runs only when
                // IsProcessusMaximusAvailable is true, and a false from either call throws.
                if (!(imageProcessor.IsProcessusMaximusAvailable(_cdrImage) && 
                      imageProcessor.ProcessusMaximus(_cdrImage, out responseImageList, ref parameters)))
                {
                    throw new Exception("Maximus processing failure!");
                }
                
                var images = (ICDRImageList)responseImageList;
                
                try
                {
                    // The entry used is the one at index 3 of the returned list. Its HBITMAP goes
                    // through a GDI+ bitmap and BMP bytes in memory so that ImageSharp can load
                    // it.
                    using var bitmap = System.Drawing.Image.FromHbitmap((IntPtr)images[3].Picture.Handle);
                    using var stream = new MemoryStream();
                    bitmap.Save(stream, ImageFormat.Bmp);
                    // Save leaves the stream at its end, so it is rewound before Load reads it.
                    stream.Position = 0;
                    return SixLabors.ImageSharp.Image.Load(stream);
                }
                finally
                {
                    // Runs even if the conversion throws, so the returned COM list is always
                    // released.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(images);
                }
            }

            // The unfiltered path does the same HBITMAP-to-BMP-to-ImageSharp conversion on the
            // acquired picture itself.
            using var sourceBitmap = System.Drawing.Image.FromHbitmap((IntPtr)_cdrImage.Picture.Handle);
            using var originalStream = new MemoryStream();
            sourceBitmap.Save(originalStream, ImageFormat.Bmp);
            originalStream.Position = 0;
            return SixLabors.ImageSharp.Image.Load(originalStream);
        }
    }
}
