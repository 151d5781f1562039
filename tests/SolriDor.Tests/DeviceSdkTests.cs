/*
 * Checks device discovery, creation and selection against XML device files that each test writes
 * into the devices folder. PlaceDevice wraps the given attributes in a Configuration/Device
 * document. The tests then ask MelraviaLibrary for names and selection results, drive the device
 * factory with a resolver that records the class names it is asked for, and call the Win32 wrapper
 * through Initialize, GetAllDevices, SelectDevice and capture. The Collection attribute keeps
 * these tests from running in parallel with other tests in the MelraviaData collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolriDor.Common;
using SolriDor.Filters;
using SolriDor.Win32;
using Xunit;

namespace SolriDor.Tests
{
    /// <summary>
    /// 005/007/020: the device files found in the devices folder, the device factory and the
    /// selection errors, through MelraviaLibrary and the Win32 wrapper.
    /// </summary>
    [Collection("MelraviaData")]
    public class DeviceSdkTests : MelraviaDataTest
    {
        public DeviceSdkTests() : base("sdk")
        {
        }

        private void PlaceDevice(string fileName, string deviceAttributes)
        {
            // Every file gets the same wrapper, so devices differ only in the attributes passed
            // in.
            File.WriteAllText(Path.Combine(Rules.MelraviaDevicesDirectory, fileName),
                "<Configuration><Device>" + deviceAttributes + "</Device></Configuration>");
        }

        [Fact]
        public void LibraryListsDeviceFilesAndReportsSelectionErrors()
        {
            PlaceDevice("Sensor500.xml", "<Attribute Name=\"Sensor500\"/><Attribute Family=\"500\"/>");
            PlaceDevice("NoFamily.xml", "<Attribute Name=\"NoFamily\"/>");
            PlaceDevice("Psp.xml", "<Attribute Family=\"800\"/>");   // no 800 driver exists
            // A non-XML file is placed to show that it is left out of the list.
            File.WriteAllText(Path.Combine(Rules.MelraviaDevicesDirectory, "notes.txt"), "");

            using (MelraviaLibrary library = new MelraviaLibrary())
            {
                List<string> devices = new List<string>();
                library.LoadDeviceNamesList(ref devices);
                // The list is sorted before comparing, so the order in which files are found does
                // not matter.
                devices.Sort();
                // Psp has no Name attribute yet is listed, so a file without one is named after
                // its file name.
                Assert.Equal(new[] { "NoFamily", "Psp", "Sensor500" }, devices.ToArray());

                // Each failure has its own code: a null name, an unknown name, a device without a
                // Family, and a Family for which no class is found.
                Assert.Equal(MelraviaLibraryErrorCode.GeneralFailure, library.SelectDevice(null));
                Assert.Equal(MelraviaLibraryErrorCode.DeviceNotFound, library.SelectDevice("Missing"));
                Assert.Equal(MelraviaLibraryErrorCode.DeviceInitFailed, library.SelectDevice("NoFamily"));
                Assert.Equal(MelraviaLibraryErrorCode.GeneralFailure, library.SelectDevice("Psp"));
                // None of the failed selections leaves a device selected, so a capture request
                // reports DeviceNotOpen.
                Assert.Null(library.CurrentDevice);
                Assert.Equal(MelraviaLibraryErrorCode.DeviceNotOpen, library.SendCapture(ImageMode.Image16bit));
            }

            Assert.Equal(4, new DeviceCatalog().Length);
        }

        [Fact]
        public void FactoryGuessesClassFromFamilyAndReadsTheDeviceFile()
        {
            PlaceDevice("Bench.xml", "<Attribute Name=\"Bench\"/><Attribute Family=\"Test\"/>");

            // "Test" is tried as Test, then ProductTest, then ProductTestDevice.
            List<string> tried = new List<string>();
            // The resolver records each name the factory asks for and returns a type only for
            // ProductTestDevice.
            DeviceBase device = DeviceBase.CreateInstanceFromXml("Bench", name =>
            {
                tried.Add(name);
                return name == typeof(ProductTestDevice).Name ? typeof(ProductTestDevice) : null;
            });

            Assert.Equal(new[] { "Test", "ProductTest", "ProductTestDevice" }, tried);
            Assert.Equal("Bench", device.Name);
            // ConfigurationRead received the device name Bench, not a file path.
            Assert.Equal("Bench", ((ProductTestDevice)device).ReadFrom);
            // PreFilters is set even though this device's ConfigurationRead does nothing with
            // filters.
            Assert.NotNull(device.PreFilters);

            // A resolver that finds no class makes the family lookup return null rather than
            // throw, while a device name with no file throws ArgumentOutOfRangeException.
            Assert.Null(DeviceBase.CreateInstanceByFamily("Unknown", "Bench", name => null));
            Assert.Throws<ArgumentOutOfRangeException>(() => DeviceBase.CreateInstanceFromXml("Missing", DeviceCatalog.GetQualifiedType));
        }

        [Fact]
        public void Win32WrapperListsDevicesAndKeepsItsCommandGateOpenAfterAFailedSelection()
        {
            using (SolriDorWin32Wrap wrap = new SolriDorWin32Wrap())
            {
                // Before Initialize, the call fails with a status of DS_NULL_CLASS_PTR; after it,
                // an empty folder gives DS_NO_DEVICES_FOUND.
                Assert.Equal((int)DeviceServiceErrorCodes.DS_ERROR, wrap.GetAllDevices());
                Assert.Equal((int)DeviceServiceErrorCodes.DS_NULL_CLASS_PTR, wrap.GetStatus.ErrorCode);

                Assert.Equal((int)DeviceServiceErrorCodes.DS_ERROR_NONE, wrap.Initialize());
                Assert.Equal((int)DeviceServiceErrorCodes.DS_ERROR, wrap.GetAllDevices());
                Assert.Equal((int)DeviceServiceErrorCodes.DS_NO_DEVICES_FOUND, wrap.GetStatus.ErrorCode);

                PlaceDevice("Sensor500.xml", "<Attribute Family=\"500\"/>");
                // Once one file exists, the call succeeds and the status reports its name and a
                // count of 1.
                Assert.Equal((int)DeviceServiceErrorCodes.DS_ERROR_NONE, wrap.GetAllDevices());
                Assert.Equal(new[] { "Sensor500" }, wrap.GetStatus.Devices.ToArray());
                Assert.Equal(1u, wrap.GetStatus.NumberOfDevices);

                // A failed selection reopens the command gate, so the next command does not block.
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal((int)DeviceServiceErrorCodes.DS_ERROR, wrap.SelectDevice("Missing", Resolution.Raw));
                    // The wrapper returns DS_ERROR, while its status carries the library's
                    // DeviceNotFound code; a second pass can only reach this if the first did not
                    // leave commands blocked.
                    Assert.Equal((int)MelraviaLibraryErrorCode.DeviceNotFound, wrap.GetStatus.ErrorCode);
                }
            }
        }

        [Fact]
        public void Win32WrapperHandsBackTheWhole630Image()
        {
            // The 630 has no DeviceSensor, so SelectDevice gives the wrapper's buffers no room.
            PlaceDevice("Sensor630.xml", "<Attribute Name=\"Sensor630\"/><Attribute Family=\"630\"/><Attribute CalBypass=\"True\"/>");
            using (SolriDorWin32Wrap wrap = new SolriDorWin32Wrap())
            {
                Assert.Equal((int)DeviceServiceErrorCodes.DS_ERROR_NONE, wrap.Initialize());
                Assert.Equal((int)DeviceServiceErrorCodes.DS_ERROR_NONE, wrap.SelectDevice("Sensor630", Resolution.Raw));
                wrap.StartDeviceCapture(true);
                Image image = wrap.GetStoredImage;
                // Polls up to 120 times, storing the acquired data each time, until the image
                // reports completion.
                for (int i = 0; i < 120 && !image.ImageCompleted; i++)
                {
                    wrap.StoreAcquiredImage();
                    image = wrap.GetStoredImage;
                }

                // 1000 by 1300 pixels at two bytes each is 2,600,000 bytes, the whole image.
                Assert.Equal(1000u * 1300 * 2, image.ActualDataSize);
                // The stand-in's exposure away from the frame, unfiltered.
                Assert.Equal(16383, BitConverter.ToUInt16(image.Data, (int)(image.Height / 2 * image.LineNumberOfDWords * 4 + image.Width)));
            }
        }

        /// <summary>A device class for the factory: it records what it was asked to read.</summary>
        public class ProductTestDevice : IdleTestDevice
        {
            /// <summary>
            /// Set by ConfigurationRead, so the test can see which name the factory passed.
            /// </summary>
            public string ReadFrom;

            public ProductTestDevice(string xmlFileName) : base(xmlFileName) { }

            /// <summary>
            /// Records the name and reports success without opening the file.
            /// </summary>
            public override bool ConfigurationRead(string fileName) { ReadFrom = fileName; return true; }
        }
    }
}
