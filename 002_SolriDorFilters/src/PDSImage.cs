/*
 * Wraps a PFImage, which holds the pixels, mode, chromaticity and size, and adds resolution,
 * serial-number and timestamp fields kept in this object. Width, height, mode and chromaticity
 * properties read and write straight through to the wrapped PFImage, so one must exist before they
 * are set. Images enter through the copy constructor, the FilterImage setter or LoadFromBmp, which
 * converts a 24-bit, 16-bit grayscale or 8-bit indexed bitmap into 16-bit monochrome pixels.
 * Dispose drops the PFImage and clears the metadata, and the remoting lifetime override keeps a
 * proxied instance from expiring.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using SolriDor.Common;
using SolriDor.Filters;

namespace SolriDor.Filters
{
    [Serializable]
    public class PDSImage : MarshalByRefObject, IDisposable
    {
        private bool disposed;
        #region private members
        private PFImage pfImage;
        private float dpiX;            // total distance in pixels/inch between left and right edges of image
        private float dpiY;            // total distance in pixels/inch between top and bottom edges of image
        private string sensorSerialNumber = "";   // sensor's serial number
        private string unitSerialNumber = ""; // unit's serial number
        private System.DateTime imageDateTime = DateTime.Now;
        #endregion
        #region public properties
        public ImageMode ImgMode
        {
            set { pfImage.Mode = value; }
            get { return pfImage.Mode; }
        }
        public ImageChromaticity Chromaticity
        {
            set { pfImage.Chromaticity = value; }
            get { return pfImage.Chromaticity; }
        }

        public UInt32 ImageWidth
        {
            set
            {
                // Accepts 1 through 32767 (Int16.MaxValue) and stores the value narrowed to
                // UInt16; the getter reads back from the PFImage's Size rather than a local copy.
                if (value < 1 || value > Int16.MaxValue) throw new ArgumentOutOfRangeException("ImageWidth", value, "Must be between 1 and Int16.MaxValue.");
                pfImage.Width = (UInt16)value;
            }
            get { return pfImage.Size.W; }
        }
        public UInt32 ImageHeight
        {
            set
            {
                // Only values above Int16.MaxValue throw here; the value is narrowed to UInt16 on
                // the PFImage.
                if (value < 0 || value > Int16.MaxValue) throw new ArgumentOutOfRangeException("ImageHeight", value, "Must be between 1 and Int16.MaxValue.");
                pfImage.Height = (UInt16)value;
            }
            get { return pfImage.Size.H; }
        }

        public float DpiX
        {
            set { dpiX = value; }
            get { return dpiX; }
        }
        public float DpiY
        {
            set { dpiY = value; }
            get { return dpiY; }
        }

        // Sensor Name is 16 byte string
        public string SensorSerialNumber
        {
            get { return sensorSerialNumber; }
            set { sensorSerialNumber = value; }
        }

        public string UnitSerialNumber
        {
            get { return unitSerialNumber; }
            set { unitSerialNumber = value; }
        }

        public DateTime ImageDateTime
        {
            get { return imageDateTime; }
            set { imageDateTime = value; }
        }
        [Obsolete]
        public Byte[] ImageData
        {
            set
            {
                // A null value leaves the current pixels untouched.
                if (value == null) return;
                // Copies into a fresh array so later changes to the caller's buffer do not reach
                // the image; any exception, including one from a null pfImage, is logged and
                // swallowed.
                try
                {

                    pfImage.Pixels = new Byte[value.Length];
                    Array.Copy(value, 0, pfImage.Pixels, 0, value.Length);
                }
                catch (Exception ex)
                {
                    MelraviaTrace.TraceError("ImageData: exception: ", ex);
                }
            }
            get { return pfImage.Pixels; }
        }
        public PFImage FilterImage
        {
            // Stores a PFImage constructed from value, not the caller's instance itself.
            set { pfImage = new PFImage(value); }
            get
            {
                return pfImage;
            }
        }
        #endregion

        #region constructor

        [Obsolete]
        public PDSImage()
        {
            // Starts with zero resolution, an empty PFImage and empty serial numbers.
            Init(0, 0, new PFImage(), "", "");

        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public PDSImage(PDSImage image)
        {
            // Size is checked before any field is copied, so an oversized source throws before any
            // field of this object is set.
            if ((image.ImageHeight > Int16.MaxValue) || (image.ImageWidth > Int16.MaxValue))
            {
                Size32 size = new Size32();
                size.H = image.ImageHeight;
                size.W = image.ImageWidth;
                throw new ArgumentOutOfRangeException("image", size.ToString(), "The image size must be between 1 and Int16.MaxValue.");
            }
            dpiX = image.dpiX;
            dpiY = image.dpiY;
            if (image != null)
                pfImage = new PFImage(image);
            else pfImage = null;
            sensorSerialNumber = image.sensorSerialNumber;
            unitSerialNumber = image.unitSerialNumber;
            // These property setters write into pfImage, so they must run after pfImage is created
            // above; they overwrite chromaticity and size with the source's values.
            Chromaticity = image.Chromaticity;
            imageDateTime = image.ImageDateTime;
            ImageHeight = image.ImageHeight;
            ImageWidth = image.ImageWidth;
        }
        private void Init(float dpiX, float dpiY, PFImage image, string sensorSerialNumber, string unitSerialNumber)
        {
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            this.pfImage = image;
            this.sensorSerialNumber = sensorSerialNumber;
            this.unitSerialNumber = unitSerialNumber;
        }
        #endregion

        /// <summary>
        /// On the finalizer path Dispose(false) only sets the disposed flag and leaves the fields
        /// alone.
        /// </summary>
        ~PDSImage()
        {
            Dispose(false);
        }
        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so the remoting lifetime
        /// manager does not release it while clients hold a proxy.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        #region public methods
        /// <summary>
        /// Rotate the image 90 deg counterclockwise
        /// </summary>
        public void Rotate90()
        {
            // Delegates to the wrapped PFImage.
            FilterImage.Rotate90();
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Fields are cleared only on an explicit Dispose; a later call finds disposed set
                // and clears nothing again.
                if (disposing)
                {
                    dpiX = 0;            // total distance in pixels/inch between left and right edges of image
                    dpiY = 0;            // total distance in pixels/inch between top and bottom edges of image
                    pfImage = null;
                    sensorSerialNumber = null;   // sensor's serial number
                    unitSerialNumber = null; // unit's serial number
                    imageDateTime = DateTime.Now;
                }
            }
            disposed = true;
        }

        public unsafe void LoadFromBmp(Bitmap bitmap)
        {
            // Convert.ToUInt16 throws OverflowException above 65535, and because this runs outside
            // the try block the exception reaches the caller.
            UInt16 width = System.Convert.ToUInt16(bitmap.Width);
            UInt16 height = System.Convert.ToUInt16(bitmap.Height);
            try
            {
                // Output is packed two bytes per pixel, width*height*2 bytes, with no row padding.
                byte[] imagedata = new byte[width * height * 2];
                // Locking with the bitmap's own format makes Scan0 point at native rows that are
                // Stride bytes apart; the row loop steps by Stride to skip each row's padding.
                BitmapData _pict = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bitmap.PixelFormat);

                IntPtr Scan0 = _pict.Scan0;
                byte* start = (byte*)Scan0.ToPointer();
                byte* end = start + _pict.Height * _pict.Stride;
                int x = 0;

                // Formats other than the three handled below write nothing, so imagedata stays all
                // zero.
                for (byte* Ypos = start; Ypos < end; Ypos = Ypos + _pict.Stride)
                {
                    byte* cur = Ypos;

                    // Takes the first byte of each three-byte pixel as the high byte and writes
                    // zero as the low byte, so an 8-bit sample s becomes s*256.
                    if (bitmap.PixelFormat == PixelFormat.Format24bppRgb)
                    {
                        byte* xend = cur + (width * 3);
                        for (byte* Xpos = cur; Xpos < xend; Xpos = Xpos + 3)
                        {
                            imagedata[x + 1] = *Xpos;
                            imagedata[x] = 0;
                            x = x + 2;
                        }
                    }
                    // Swaps the two bytes of each source pixel while copying.
                    if (bitmap.PixelFormat == PixelFormat.Format16bppGrayScale)
                    {
                        byte* xend = cur + (width * 2);
                        for (byte* Xpos = cur; Xpos < xend; Xpos = Xpos + 2)
                        {
                            imagedata[x] = *(Xpos + 1);
                            imagedata[x + 1] = *Xpos;
                            x = x + 2;
                        }
                    }
                    // Puts the index byte in the high position with a zero low byte; the palette
                    // itself is not consulted.
                    if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        byte* xend = cur + (width * 1);
                        for (byte* Xpos = cur; Xpos < xend; Xpos = Xpos + 1)
                        {
                            imagedata[x] = 0;
                            imagedata[x + 1] = *Xpos;
                            x = x + 2;
                        }
                    }
                }


                // The bits are unlocked before the PFImage is built from the copied buffer.
                bitmap.UnlockBits(_pict);
                Chromaticity = ImageChromaticity.Monochrome;
                // The line-length argument rounds a row's 2*width bytes up to whole dwords: width
                // 5 gives (10+3)>>2 = 3.
                FilterImage = new PFImage(imagedata, 16, 0, height, width, (UInt16)((((width * 16) / 8) + 3) >> 2), ImageChromaticity.Monochrome, false);
                ImageHeight = height;
                ImageWidth = width;
                ImgMode = ImageMode.Image16bit;
            }
            catch (Exception e)
            {
                // Failures are only written to the console; when they happen before FilterImage is
                // assigned, the previous image stays in place.
                Console.WriteLine(e.Message.ToString());
            }
        }

        public void Dispose()
        {
            // GC.SuppressFinalize skips the finalizer because cleanup has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
