using System;
using System.Xml;

namespace SolriDor.Filters
{
    /// <summary>
    /// Base abstract filter class.
    /// This class defines core principles and signatures used in all other derived classes.
    /// </summary>
    public abstract class BaseFilter
    {
        /// <summary>
        /// The xml filter name.
        /// </summary>
        public const string XmlFilterName = "None";
        /// <summary>
        /// Computes the number of expression bits of the <paramref name="num">non negative
        /// number</paramref>.
        /// </summary>
        /// <param name="num">
        /// A <see cref="uint"/> (non negative) number for which to compute
        /// the number of expression bits.
        /// </param>
        /// <returns>
        /// A <see cref="byte"/> containing the number of expression bits.
        /// </returns>
        protected static byte __CalcNumBits(uint num)
        {
            // Zero still needs one bit to write, so it returns 1 rather than 0; for example 5
            // (binary 101) gives 3 and 8 (binary 1000) gives 4.
            if (num > 0)
            {
                // The count goes up once per right shift until the value reaches zero, so the
                // result is the position of the highest set bit plus one.
                byte r = 0;
                do
                {
                    num >>= 1;
                    r++;
                } while (num > 0);
                return r;
            }
            return 1;
        }

        /// <summary>
        /// Computes the maximum <paramref name="numBits">bits</paramref> value.
        /// </summary>
        /// <param name="numBits">
        /// A <see cref="byte"/> denoting the numbers of bits encoding the value.
        /// </param>
        /// <returns>
        /// A <see cref="uint"/> containing the maximum <paramref name="numBits"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// If the number of <paramref name="numBits"/> is zero.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// If the number of <paramref name="numBits"/> is greater than 32.
        /// </exception>
        protected static uint __CalcMaxValue(byte numBits)
        {
            // This rejects zero even though zero bits would give a maximum of 0; callers get an
            // ArgumentNullException here, not an out-of-range one.
            if (numBits == 0)
            {
                throw new ArgumentNullException("numBits must be non-zero");
            }
            if (numBits > 32)
            {
                throw new ArgumentOutOfRangeException("numBits", numBits, "Exceeds the number of bits for type 'int'.");
            }
            // A 32-bit shift of a uint is masked to zero places in C#, so 1U << 32 would give 1
            // and the result would be 0; this case must be handled before the general formula.
            if (numBits == 32)
            {
                return uint.MaxValue;
            }
            // For example 12 bits gives (1 << 12) - 1 = 4095.
            return (1U << numBits) - 1;
        }

        #region Pixel iteration over raw buffer

        /// <summary>
        /// Gets the <paramref name="pCurr">current</paramref> line of pixels.
        /// </summary>
        /// <param name="pCurr">
        /// A reference to a <see cref="ushort*"/> pointing to the current beginning of line of the raw 
        /// buffer.
        /// </param>
        /// <param name="dwordWidth">
        /// A <see cref="ushort"/> containing the row size in dword.
        /// </param>
        /// <returns>
        /// A pointer pointing to the beginning of line of the next raw buffer row.
        /// <para>
        /// The <paramref name="pCurr"/> variable points to the new row of the raw buffer.
        /// </para>
        /// </returns>
        protected unsafe static ushort* __NextLine16(ref ushort* pCurr, ushort dwordWidth)
        {
            // The row size is given in dwords and the pointer steps in 16-bit units, so each dword
            // is two pixels; for example 100 dwords moves the pointer 200 ushorts, or 400 bytes.
            pCurr = (ushort*)(pCurr + (dwordWidth << 1));
            return pCurr;
        }

        /// <summary>
        /// Gets the <paramref name="pCurr">current</paramref> line of pixels.
        /// </summary>
        /// <param name="pCurr">
        /// A reference to a <see cref="short*"/> pointing to the current beginning of 
        /// line of the raw buffer.
        /// </param>
        /// <param name="dwordWidth">
        /// A <see cref="ushort"/> containing the row size in dword.
        /// </param>
        /// <returns>
        /// A pointer pointing to the beginning of line of the next raw buffer row.
        /// <para>
        /// The <paramref name="pCurr"/> variable points to the new row of the raw buffer.
        /// </para>
        /// </returns>
        protected unsafe static short* __NextLine16(ref short* pCurr, ushort dwordWidth)
        {
            // This is the same stride rule as the ushort overload: dwords times two gives 16-bit
            // elements.
            pCurr = (short*)(pCurr + (dwordWidth << 1));
            return pCurr;
        }

        /// <summary>
        /// Moves the <paramref name="pCurr">current</paramref> line of pixels.
        /// </summary>
        /// <param name="pCurr">
        /// A reference to a <see cref="ushort*"/> pointing to the current beginning of 
        /// line of the raw buffer.
        /// </param>
        /// <param name="dwordWidth">A <see cref="ushort"/> containing the row size in dword.</param>
        /// <param name="n">A <see cref="int"/> containing the number of rows to move. 
        /// This number should be non negative.
        /// This method doesn't check if the <paramref name="pCurr"/>
        /// variable pointing outside of the raw buffer.</param>
        /// <returns>
        /// A pointer pointing to the beginning of line of the next <paramref name="n"/>th raw buffer 
        /// row.
        /// <para>
        /// The <paramref name="pCurr"/> variable points to the <paramref name="n"/>th row of raw buffer.
        /// </para>
        /// </returns>
        protected unsafe static ushort* __MoveLine16(ref ushort* pCurr, ushort dwordWidth, int n)
        {
            // n * dwordWidth is worked out in int before the shift, so a very large n could
            // overflow; nothing checks that the new pointer stays inside the buffer.
            pCurr = (ushort*)(pCurr + ((n * dwordWidth) << 1));
            return pCurr;
        }

        /// <summary>
        /// Moves the <paramref name="pCurr">current</paramref> line of pixels.
        /// </summary>
        /// <param name="pCurr">
        /// A reference to a <see cref="short*"/> pointing to the current beginning 
        /// of line of the raw buffer.
        /// </param>
        /// <param name="dwordWidth">A <see cref="ushort"/> containing the row size in dword.</param>
        /// <param name="n">A <see cref="int"/> containing the number of rows to move. 
        /// This number should be non negative.
        /// This method doesn't check if the <paramref name="pCurr"/>
        /// variable pointing outside of the raw buffer.</param>
        /// <returns>
        /// A pointer pointing to the beginning of line of the next <paramref name="n"/>th raw buffer 
        /// row.
        /// <para>
        /// The <paramref name="pCurr"/> variable points to the <paramref name="n"/>th row of raw buffer.
        /// </para>
        /// </returns>
        protected unsafe static short* __MoveLine16(ref short* pCurr, ushort dwordWidth, int n)
        {
            // This is the same stride rule as the ushort overload; a negative n moves backwards.
            pCurr = (short*)(pCurr + ((n * dwordWidth) << 1));
            return pCurr;
        }

        /// <summary>
        /// Moves back the <paramref name="pCurr">current</paramref> line of pixels.
        /// </summary>
        /// <param name="pCurr">
        /// A reference to a <see cref="ushort*"/> pointing to the current beginning 
        /// of line of the raw buffer.
        /// </param>
        /// <param name="dwordWidth">A <see cref="ushort"/> containing the row size in dword.</param>
        /// <param name="n">A <see cref="int"/> containing the number of rows to move. 
        /// This number should be positive.
        /// This method doesn't check if the <paramref name="pCurr"/>
        /// variable pointing outside of the raw buffer.</param>
        /// <returns>
        /// A pointer pointing to the beginning of line of the previous <paramref name="n"/>th raw 
        /// buffer row.
        /// <para>
        /// The <paramref name="pCurr"/> variable points to the <paramref name="n"/>th previous row of 
        /// raw buffer.
        /// </para>
        /// </returns>
        protected unsafe static ushort* __MoveBackLine16(ref ushort* pCurr, ushort dwordWidth, int n)
        {
            // This moves back by n rows of dwordWidth * 2 ushorts; nothing checks that the result
            // stays at or after the start of the buffer.
            pCurr = (ushort*)(pCurr - ((n * dwordWidth) << 1));
            return pCurr;
        }

        /// <summary>
        /// Moves back the <paramref name="pCurr">current</paramref> line of pixels.
        /// </summary>
        /// <param name="pCurr">
        /// A reference to a <see cref="short*"/> pointing to the current beginning 
        /// of line of the raw buffer.
        /// </param>
        /// <param name="dwordWidth">A <see cref="ushort"/> containing the row size in dword.</param>
        /// <param name="n">A <see cref="int"/> containing the number of rows to move. 
        /// This number should be positive.
        /// This method doesn't check if the <paramref name="pCurr"/>
        /// variable pointing outside of the raw buffer.</param>
        /// <returns>
        /// A pointer pointing to the beginning of line of the previous <paramref name="n"/>th raw 
        /// buffer row.
        /// <para>
        /// The <paramref name="pCurr"/> variable points to the <paramref name="n"/>th previous row of 
        /// raw buffer.
        /// </para>
        /// </returns>
        protected unsafe static short* __MoveBackLine16(ref short* pCurr, ushort dwordWidth, int n)
        {
            // This is the short-typed twin of the ushort move-back; it follows the same stride
            // rule and does not check bounds.
            pCurr = (short*)(pCurr - ((n * dwordWidth) << 1));
            return pCurr;
        }

        // The names BMask and the TDI flat field filter call the line helpers by.
        protected unsafe static ushort* NextLine16(ref ushort* pCurr, ushort dwordWidth) => __NextLine16(ref pCurr, dwordWidth);
        protected unsafe static short* NextLine16(ref short* pCurr, ushort dwordWidth) => __NextLine16(ref pCurr, dwordWidth);
        protected unsafe static ushort* MoveLine16(ref ushort* pCurr, ushort dwordWidth, int n) => __MoveLine16(ref pCurr, dwordWidth, n);
        protected unsafe static short* MoveLine16(ref short* pCurr, ushort dwordWidth, int n) => __MoveLine16(ref pCurr, dwordWidth, n);
        protected unsafe static ushort* MoveBackLine16(ref ushort* pCurr, ushort dwordWidth, int n) => __MoveBackLine16(ref pCurr, dwordWidth, n);
        protected unsafe static short* MoveBackLine16(ref short* pCurr, ushort dwordWidth, int n) => __MoveBackLine16(ref pCurr, dwordWidth, n);

        #endregion

        #region Calculates average and variance

        /// <summary>
        /// Calculates the number of pixels covered by image segments.
        /// </summary>
        /// <param name="imageSegments">
        /// A <see cref="Rectangle16"/>[] where each element describes a rectangle part 
        /// in an image.
        /// </param>
        /// <returns>
        /// The number of pixels covered by the <paramref name="imageSegments"/>.
        /// </returns>
        protected static uint __CalculateNumImagePixels(Rectangle16[] imageSegments)
        {
            // Segments that overlap are counted once for each segment, so the total can be more
            // than the number of distinct pixels.
            ushort numSegments = (ushort)imageSegments.Length;
            uint numPixels = 0;
            for (short i = 0; i < numSegments; i++)
            {
                Rectangle16 segment = imageSegments[i];
                // Both edges are inclusive, hence the +1. Example: X 10..19 and Y 0..4 give 10 * 5
                // = 50 pixels. The maths is done in uint, so X2 < X1 would wrap to a huge count.
                numPixels += ((uint)segment.Y2 - segment.Y1 + 1u) * ((uint)segment.X2 - segment.X1 + 1u);
            }
            return numPixels;
        }

        /// <summary>
        /// Calculates the average brightness over image <paramref name="imageSegments"/>.
        /// No check for overlapping of different segments is performed.
        /// </summary>
        /// <param name="image">
        /// A <see cref="PFImage"/> to process.
        /// </param>
        /// <param name="imageSegments">
        /// A <see cref="Rectangle16"/>[] array where each element describes a rectangle part 
        /// in an image.
        /// </param>
        /// <returns>
        /// A <see cref="double"/> containing a average brightness over image 
        /// <paramref name="imageSegments"/>.
        /// </returns>
        protected unsafe static double __CalculateAverageBrightness(PFImage image,
            Rectangle16[] imageSegments)
        {
            // Every row of the image is walked, and each segment only adds the rows between its Y1
            // and Y2.
            ushort imageHeight = image.Size.H;
            ushort lineSize = image.NumLineDWords;
            ushort numSegments = (ushort)imageSegments.Length;
            //
            long sum = 0;
            fixed (Byte* arrayPtr = image.Pixels)
            {
                // Pixel data starts HeaderLength bytes into the array and is read as 16-bit
                // values.
                ushort* pCurrPixel = (ushort*)(arrayPtr + image.HeaderLength);
                //
                for (ushort i = 0; i < imageHeight; i++)
                {
                    for (short s = 0; s < numSegments; s++)
                    {
                        Rectangle16 segment = imageSegments[s];
                        // Rows outside this segment's vertical span are skipped, but the row
                        // pointer still moves on below, so rows stay in step with i.
                        if (i < segment.Y1 || i > segment.Y2)
                        {
                            continue;
                        }
                        ushort* pFirstPixel = pCurrPixel + segment.X1;
                        ushort* pLastPixel = pCurrPixel + segment.X2;
                        // X2 is inclusive, so the loop runs up to and including the last pixel.
                        for (; pFirstPixel <= pLastPixel; pFirstPixel++)
                        {
                            sum += *pFirstPixel;
                        }
                    }
                    __NextLine16(ref pCurrPixel, lineSize);
                }
            }
            // An empty segment array gives 0 / 0, which is NaN in double arithmetic rather than an
            // exception.
            return (double)sum / __CalculateNumImagePixels(imageSegments);
        }

        /// <summary>
        /// Calculates the brightness variance over image <paramref name="imageSegments"/>.
        /// No check for overlapping of different segments is performed.
        /// </summary>
        /// <param name="image">
        /// A <see cref="PFImage"/> to process.
        /// </param>
        /// <param name="imageSegments">
        /// A <see cref="Rectangle16"/>[] array where each element describes a rectangle part 
        /// in an image.
        /// </param>
        /// <returns>
        /// A <see cref="double"/> containing a brightness variance over image 
        /// <paramref name="imageSegments"/>.
        /// </returns>
        protected unsafe double __CalculateBrightnessDeviation(PFImage image, Rectangle16[] imageSegments)
        {
            ushort imageHeight = image.Size.H;
            ushort lineSize = image.NumLineDWords;
            ushort numSegments = (ushort)imageSegments.Length;
            //
            ulong sum = 0;
            fixed (Byte* arrayPtr = image.Pixels)
            {
                // This uses the same layout as the average: header bytes first, then rows of
                // NumLineDWords dwords.
                ushort* pCurrPixel = (ushort*)(arrayPtr + image.HeaderLength);
                //
                for (ushort i = 0; i < imageHeight; i++)
                {
                    for (short s = 0; s < numSegments; s++)
                    {
                        Rectangle16 segment = imageSegments[s];
                        if (i < segment.Y1 || i > segment.Y2)
                        {
                            continue;
                        }
                        ushort* pFirstPixel = pCurrPixel + segment.X1;
                        ushort* pLastPixel = pCurrPixel + segment.X2;
                        for (; pFirstPixel <= pLastPixel; pFirstPixel++)
                        {
                            // The square is computed in int and cast to uint. The largest 16-bit
                            // value squared (65535²) is above int.MaxValue, but the bit pattern
                            // survives the cast, so the unsigned value is exact.
                            sum += (uint)(*pFirstPixel * *pFirstPixel);
                        }
                    }
                    __NextLine16(ref pCurrPixel, lineSize);
                }
            }
            uint numPixels = __CalculateNumImagePixels(imageSegments);
            //
            // sum(x-xa)^2 = sum(x)^2 - sum(x*xa) - sum(xa*xa) + xa*xa = 
            // = sum(x^2) - 2*sum(x)*sum(xa) + n*xa^2
            //
            double average = __CalculateAverageBrightness(image, imageSegments);
            // This uses sum(x²) - n·mean², which equals sum((x - mean)²); the name "variance" here
            // holds that sum of squares, not yet divided by n.
            double variance = sum - numPixels * average * average;
            // Rounding can make the result a little negative, and NaN also fails this test, so
            // both cases return 0 instead of taking the square root of a bad value.
            if (!(variance > 0))
            {
                return 0;
            }
            // Dividing by n - 1 gives the sample standard deviation. A single pixel gives a sum of
            // 0 and returns 0 above, so it never divides by zero here.
            return Math.Sqrt(variance / (numPixels - 1d));
        }

        #endregion

        #region When reading Xml file, you have to know the type of parameters
        /// <summary>
        /// Gets the <paramref name="parameterName"/> of type <see cref="decimal"/> in the filter named <paramref name="filterName"/>.
        /// </summary>
        /// <param name="parameterName"> A <see cref="string"/> the name of the parameter.</param>
        /// <param name="reader">An <see cref="XmlReader"/> that is used to read the filter definition from.</param>
        /// <param name="defaultValue">A <paramref name="defaultValue"/> of type <see cref="decimal"/> to be used if the <paramref name="parameterName"/> is not found only in the filter named <paramref name="filterName"/>.</param>
        /// <param name="filterName">Name of the filter.</param>
        /// <returns>
        /// The <paramref name="parameterName"/> only in the filter named <paramref name="filterName"/>; or <paramref name="defaultValue"/> is not foundl.
        /// </returns>
        protected static decimal getXmlParameter(XmlReader reader, string filterName, string parameterName, decimal defaultValue)
        {
            // The reader must sit on an element whose first attribute is "Name"; if the name does
            // not match, or the first attribute is something else, the default is returned.
            reader.MoveToContent();
            reader.MoveToFirstAttribute();
            if (reader.Name == "Name" && reader.Value == filterName)
            {
                // Only the attributes after "Name" are searched, and the first one whose name
                // matches wins.
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Name == parameterName)
                    {
                        // Text that cannot be parsed as a decimal throws rather than falling back
                        // to the default.
                        return reader.ReadContentAsDecimal();
                    }
                }
            }
            // The reader stays on whatever attribute it reached, and the next call starts again
            // from MoveToContent.
            return defaultValue;
        }

        /// <summary>
        /// Integer defaults (e.g. <c>getXmlParameter(reader, name, "Mode", 0)</c>) read the value as a
        /// <see cref="decimal"/>, so fractional attribute text still parses.
        /// </summary>
        protected static decimal getXmlParameter(XmlReader reader, string filterName, string parameterName, int defaultValue)
        {
            return getXmlParameter(reader, filterName, parameterName, (decimal)defaultValue);
        }

        /// <summary>
        /// Gets the <paramref name="parameterName"/> of type <see cref="Double"/> in the filter named <paramref name="filterName"/>.
        /// </summary>
        /// <param name="parameterName"> A <see cref="string"/> the name of the parameter.</param>
        /// <param name="reader">An <see cref="XmlReader"/> that is used to read the filter definition from.</param>
        /// <param name="defaultValue">A <paramref name="defaultValue"/> of type <see cref="Double"/> to be used if the <paramref name="parameterName"/> is not found only in the filter named <paramref name="filterName"/>.</param>
        /// <param name="filterName">Name of the filter.</param>
        /// <returns>
        /// The <paramref name="parameterName"/> only in the filter named <paramref name="filterName"/>; or <paramref name="defaultValue"/> is not foundl.
        /// </returns>
        protected static double getXmlParameter(XmlReader reader, string filterName, string parameterName, double defaultValue)
        {
            reader.MoveToContent();
            reader.MoveToFirstAttribute();
            // This follows the same matching rule as the decimal overload: the filter name must be
            // the first attribute.
            if (reader.Name == "Name" && reader.Value == filterName)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Name == parameterName)
                    {
                        // An attribute that cannot be parsed as a double throws; it does not fall
                        // back to the default.
                        return reader.ReadContentAsDouble();
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the <paramref name="parameterName"/> of type <see cref="bool"/> in the filter named <paramref name="filterName"/>.
        /// </summary>
        /// <param name="parameterName"> A <see cref="string"/> the name of the parameter.</param>
        /// <param name="reader">An <see cref="XmlReader"/> that is used to read the filter definition from.</param>
        /// <param name="defaultValue">A <paramref name="defaultValue"/> of type <see cref="bool"/> to be used if the <paramref name="parameterName"/> is not found only in the filter named <paramref name="filterName"/>.</param>
        /// <param name="filterName">Name of the filter.</param>
        /// <returns>
        /// The <paramref name="parameterName"/> only in the filter named <paramref name="filterName"/>; or <paramref name="defaultValue"/> is not foundl.
        /// </returns>
        protected static bool getXmlParameter(XmlReader reader, string filterName, string parameterName, bool defaultValue)
        {
            reader.MoveToContent();
            reader.MoveToFirstAttribute();
            // This is the same lookup as the other overloads, for a value read as XML boolean
            // text.
            if (reader.Name == "Name" && reader.Value == filterName)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Name == parameterName)
                    {
                        // XmlReader takes "true", "false", "1" and "0"; any other text throws.
                        return reader.ReadContentAsBoolean();
                    }
                }
            }
            return defaultValue;
        }

        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Gets the default instance of <see cref="NoFilter"/>.
        /// </summary>
        /// <value>
        /// A <see cref="NoFilter"/> instance.
        /// </value>
        public static NoFilter NoFilter
        {
            get
            {
                // One shared instance is used for every caller.
                return _noFilter;
            }
        }

        /// <summary>
        /// Main check to be called by all filters.
        /// </summary>
        /// <param name="image">
        /// A <see cref="PFImage"/> to check.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The image is null.-or- <paramref name="image"/>.<see cref="PFImage.Pixels"/> is null.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <paramref name="image"/>.<see cref="PFImage.Mode"/> is unsupported.-or- 
        /// <paramref name="image"/>.<see cref="PFImage.NumLineDWords"/> is not valid.-or-
        /// <paramref name="image"/>.<see cref="PFImage.HeaderLength"/> is not valid.-or-
        /// <paramref name="image"/>.<see cref="PFImage.Size"/>.<see cref="Size16.W"/> is
        /// not valid.-or-
        /// <paramref name="image"/>.<see cref="PFImage.Size"/>.<see cref="Size16.H"/> is not 
        /// valid.
        /// </exception>
        protected virtual void CheckApplyFilterInput(PFImage image)
        {
            // The checks run in order so that each later check can safely read fields the earlier
            // ones have confirmed.
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            if (image.Pixels == null)
            {
                throw new ArgumentNullException("image.Pixels");
            }
            if (image.Mode != ImageMode.Image16bit)
            {
                throw new ArgumentOutOfRangeException("image.Mode", image.Mode,
                                                      "Only 16-bit images are supported.");
            }
            // The row must hold W 16-bit pixels, rounded up to whole bytes; for example W = 100
            // needs 200 bytes, so at least 50 dwords. The + and * bind before >>, so this reads (W
            // * 16 + 7) >> 3.
            if (0 >= image.NumLineDWords ||
                image.NumLineDWords * sizeof(uint) < image.Size.W * 16 + 7 >> 3)
            {
                throw new ArgumentOutOfRangeException("image.NumLineDWords",
                                                      image.NumLineDWords, "Not valid.");
            }
            // The header plus H full rows must fit inside Pixels; otherwise the pointer loops
            // above would read past the end of the array.
            if (image.HeaderLength + image.Size.H * (image.NumLineDWords * sizeof(uint)) >
                image.Pixels.Length)
            {
                throw new ArgumentOutOfRangeException("image.HeaderLength", image.Size.W,
                                                      "Not valid");
            }
            // The size is checked last; it is a separate validator.
            image.Size.IsValid("image.Size");
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <param name="image">
        /// A <see cref="PFImage"/> to process.
        /// </param>
        /// <seealso cref="CheckApplyFilterInput"/>
        public virtual void ApplyFilter(PFImage image)
        {
            // The base class only checks the input; derived filters override this to do the real
            // work.
            CheckApplyFilterInput(image);
        }

        /// <summary>
        /// Applies the filter to the supplied image.
        /// </summary>
        /// <param name="imageData">
        /// A <see cref="byte"/>[] containing image data.
        /// </param>
        /// <param name="numberBitsPerPixel">
        /// A <see cref="ushort"/> containing the number of bits per pixel.
        /// </param>
        /// <param name="headerLen">
        /// A <see cref="uint"/> containing the header length of the image.
        /// </param>
        /// <param name="height">
        /// A <see cref="ushort"/> containing the height of the image.
        /// </param>
        /// <param name="width">
        /// A <see cref="ushort"/> containing the width of the image.
        /// </param>
        /// <param name="numImgDWords">
        /// A <see cref="ushort"/> containing the number of dwords per image line.
        /// </param>
        [Obsolete("Use ApplyFilter(PFImage)")]
        public void ApplyFilter(byte[] imageData, ushort numberBitsPerPixel, uint headerLen,
                                ushort height, ushort width, ushort numImgDWords)
        {
            // The raw parameters are wrapped as a monochrome image and then go through the same
            // checks as the PFImage overload.
            PFImage img = new PFImage(imageData, numberBitsPerPixel, headerLen, height, width,
                                      numImgDWords, ImageChromaticity.Monochrome, false);
            CheckApplyFilterInput(img);
            // This virtual call reaches the derived override, which normally runs
            // CheckApplyFilterInput again.
            ApplyFilter(img);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected BaseFilter()
        {
        }

        /// <summary>
        /// The instance of <see cref="NoFilter"/> class.
        /// </summary>
        protected static readonly NoFilter _noFilter = new NoFilter();

        #endregion
    }
}
