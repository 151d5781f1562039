/*
 * Wraps a detector SDK object. Initialize creates it with OnSdkCallback as its event handler,
 * connects, brings two detector attributes to required values and then reads the serial number.
 * Images arrive later through the callback, which sets Triggered, reads PixelSpacing from the
 * image properties, runs AutoExposure with a corner mask built from calib.ini, and stores an
 * inverted 8-bit copy in AcquiredImage or a message in ImageError. Callers poll these public
 * fields. ThrowIfRequestFailed turns failed SDK calls into exceptions, and Dispose disconnects and
 * releases the detector.
 */
using iDetector;
using ImageUtility;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Acquisition_Agent.Wrappers.IRayPluto
{
    public class IRayPlutoWrapper
    {
        private Detector _detector;

        /// <summary>
        /// Set at the start of an image event, before decoding, so it is true even when decoding
        /// then fails; Initialize resets it but does not reset AcquiredImage or ImageError.
        /// </summary>
        public bool Triggered;
        public Image AcquiredImage;
        public string ImageError;

        public string SerialNumber;
        /// <summary>
        /// Changes only when the image reports one of the two model strings in OnSdkCallback;
        /// otherwise it keeps its previous value, 0 until first set.
        /// </summary>
        public double PixelSpacing;

        public int Initialize()
        {
            this._detector = new Detector();

            this.Triggered = false;
            // OnSdkCallback is registered here, so no image can be received before this call; a
            // non-zero code here has no SDK error lookup and throws a plain exception.
            var responseCode = this._detector.Create(AgentSettings.IRayPlutoWorkDirectory, this.OnSdkCallback);
            if (responseCode != 0)
                throw new Exception("Error creating detector object.");
            responseCode = this._detector.SyncInvoke(2, 5000);
            this.ThrowIfRequestFailed(responseCode, "Connect");

            var result = new AttrResult();
            // Bits 17, 4 and 2 combined: 131072 + 16 + 4 = 131092. It is written only when the
            // attribute currently holds a different value.
            const int correctOption = (1 << 17) + (1 << 4) + (1 << 2);
            this._detector.GetAttr(5022, ref result);
            if (result.nVal != correctOption)
            {
                responseCode = this._detector.SyncInvoke(6, correctOption, 2000);
                this.ThrowIfRequestFailed(responseCode, "SetCorrectOption");
            }

            // The same result object is reused for each GetAttr. If this attribute does not read
            // 6, the value 6 is set and then written by a synchronous request before continuing.
            this._detector.GetAttr(2019, ref result);
            if (result.nVal != 6)
            {
                this._detector.SetAttr(2506, 6);
                responseCode = this._detector.SyncInvoke(2002, 4000);
                this.ThrowIfRequestFailed(responseCode, "WriteUserROM");
            }

            this._detector.GetAttr(3062, ref result);
            this.SerialNumber = result.strVal;

            // Always returns 0; every failure path throws instead.
            return 0;
        }

        private void OnSdkCallback(int nEventID, int nEventLevel, string pszMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            if (nEventID == 1001)
            {
                this.Triggered = true;
                try
                {
                    var image = (IRayImage)Marshal.PtrToStructure(pParam, typeof(IRayImage));
                    var data = image.pData;
                    var width = image.nWidth;
                    var height = image.nHeight;

                    var items = new IRayVariantMapItem[image.propList.nItemCount];
                    SdkParamConvertor<IRayVariantMapItem>.IntPtrToStructArray(image.propList.pItems, ref items);
                    // Only the first property with key 272 is inspected; the loop stops there
                    // whether or not its string matched.
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i].nMapKey == 272)
                        {
                            switch (items[i].varMapVal.val.strVal)
                            {
                                case "Pluto0001X":
                                case "Pluto0002X":
                                    this.PixelSpacing = 20.0;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        }
                    }

                    // Apply receives the SDK pixel buffer itself and finishes before the copy
                    // below; the mask is disposed as soon as it returns.
                    using (var mask = this.CreateSensorMask(width, height))
                    {
                        AutoExposure.Apply(data, mask, width, height, true);
                    }

                    // Two bytes per pixel, so a 1000 x 800 image copies 1,600,000 bytes.
                    var bytes = new byte[width * height * 2];
                    Marshal.Copy(data, bytes, 0, bytes.Length);

                    var convertedBytes = new byte[width * height];
                    for (int i = 0; i < convertedBytes.Length; i++)
                    {
                        // Keeps the second byte of each pixel, the high-order byte in
                        // little-endian memory, then inverts it: 0x1234 gives 0x12 and then 0xED
                        // (237).
                        convertedBytes[i] = bytes[i * 2 + 1];
                        convertedBytes[i] = (byte)~convertedBytes[i];
                    }

                    this.AcquiredImage = Image.LoadPixelData<L8>(convertedBytes, width, height);
                }
                catch (Exception ex)
                {
                    // Exceptions stay inside the callback; the caller reads the message here, with
                    // Triggered already true.
                    this.ImageError = ex.Message;
                }
            }
        }

        private Image<L8> CreateSensorMask(int width, int height)
        {
            var mask = new Image<L8>(width, height);
            // The triangles are drawn in the bottom corners and then flipped vertically into the
            // top corners; the rest of the mask stays 0. Example: width 100, height 80 and a
            // configured length of 5 give 6, so the left triangle is (0,74), (6,80), (0,80) before
            // the flip.
            var chamferingLength = GetChamferingLength() + 1;
            PointF[] bottomLeft =
            {
                new PointF(0, height - chamferingLength),
                new PointF(chamferingLength, height),
                new PointF(0, height),
            };
            PointF[] bottomRight =
            {
                new PointF(width, height - chamferingLength),
                new PointF(width - chamferingLength, height),
                new PointF(width, height),
            };

            mask.Mutate(x =>
            {
                x.FillPolygon(Color.White, bottomLeft)
                .FillPolygon(Color.White, bottomRight);
            });
            mask.Mutate(x => x.Flip(FlipMode.Vertical));

            return mask;
        }

        private static int GetChamferingLength()
        {
            var iniFile = Path.Combine(AgentSettings.IRayPlutoWorkDirectory, "calib.ini");
            if (!File.Exists(iniFile))
                throw new FileNotFoundException(iniFile + " not found.");
            var parser = new IniParser.FileIniDataParser(new IniParser.Parser.IniDataParser(new IniParser.Model.Configuration.IniParserConfiguration
            {
                CommentString = "#"
            }));
            // A missing file throws FileNotFoundException; a missing or non-numeric key fails
            // TryParse and throws too.
            if (!int.TryParse(parser.ReadFile(iniFile)["else"]["Cfg_ChamferingLength"], out var chamferingLength))
                throw new Exception("Cfg_ChamferingLength not found in calib.ini.");
            return chamferingLength;
        }

        public bool IsConnected()
        {
            var result = new AttrResult();
            this._detector.GetAttr(5003, ref result);
            // Connected only when attribute 5003 reads 4; any other value counts as not connected.
            return result.nVal == 4;
        }

        public void Dispose()
        {
            if (this._detector == null)
                return;
            // Issues the same Invoke(3) that ThrowIfRequestFailed uses, but only while the
            // detector reports itself connected; nulling the field makes later calls return early.
            if (this.IsConnected())
                this._detector.Invoke(3);
            this._detector.Dispose();
            this._detector = null;
        }

        private void ThrowIfRequestFailed(int responseCode, string taskName)
        {
            switch (responseCode)
            {
                // Both OK and the asynchronous-handle code count as success and return without
                // throwing.
                case iErrorCode.SDK_ERROR_CODE_OK:
                    break;
                case iErrorCode.SDK_ERROR_CODE_ASYNC_HANDLE:
                    break;
                default:
                    this._detector.Invoke(3);
                    ErrorInfo errorInfo = new ErrorInfo();
                    SdkInterface.GetErrInfo(responseCode, ref errorInfo);
                    // Drops the first and last character of the description, e.g. "(text)" becomes
                    // "text".
                    var errorDescription = errorInfo.strDescription.Substring(1, errorInfo.strDescription.Length - 2);
                    // Only the scanner-unconnected code gets the task name appended, e.g. "...
                    // (Connect)".
                    if (responseCode == iErrorCode.XDR_ERROR_CODE_SCANNER_UNCONNECT)
                        errorDescription += " (" + taskName + ")";
                    throw new Exception(errorDescription);
            }
        }
    }
}
