using System;
using System.Xml;

namespace SolriDor.Filters
{
  /// <summary>
  /// Applies SoftClip filter to image or part of image.
  /// </summary>
  public class SoftClip : BaseFilter
  {

    //****************************************************************************************
    // SoftClip
    //****************************************************************************************
    /// <summary>
    /// Xml Filter name
    /// </summary>
    public const string XmlFilterName = "SoftClip";

    /// <summary>
    /// Filter parameter - upper limit
    /// </summary>
    public double Threshold1 = 10000.0;

    /// <summary>
    /// Filter parameter - max rank for gradient change
    /// </summary>
    public double Power = 6.0;

    /// <summary>
    /// With 65536 entries every UInt16 value is a valid index, so LUT[*p] never goes out of range.
    /// </summary>
    private UInt16[] LUT = new UInt16[65536];

    /// <summary>
    /// Class constructor.
    /// <param name="reader">XmlNodeReader</param>
    /// </summary>
    public SoftClip(XmlNodeReader reader)
    {
      Threshold1 = getXmlParameter(reader, XmlFilterName, "Threshold", 10000.0);
      Power = getXmlParameter(reader, XmlFilterName, "Power", 6.0);
    }

    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="threshold1">upper limit</param>
    /// <param name="power">max rank for intensity change</param>
    public SoftClip(double threshold1, double power)
    {
      Threshold1 = threshold1;
      Power = power;
    }
    
    /// <summary>
    /// Create Look up table given a clip level and power
    /// </summary>
    /// <param name="clip">clip level</param>
    /// <param name="power">curve transition at this level</param>
    public void createLUT(double clip, double power)
    {
      double maxValue = 65535.0;

      double powerClip = Math.Pow(clip / maxValue, power);
      double powerMax = 1.0 / power;

      double val;
      for (int i = 0; i < 65536; i++)
      {
        // The output is 65535 * ((clip/65535)^p + (i/65535)^p)^(1/p). With clip 10000 and p 6, an
        // input of 10000 maps to about 11225.
        val = maxValue * (Math.Pow((powerClip + Math.Pow(((double)i / maxValue), power)), powerMax));

        // Large inputs push the value past 65535, so it is clamped; the cast drops the fraction.
        if (val > maxValue)
          LUT[i] = (UInt16)maxValue;
        else
          LUT[i] = (UInt16)val;
      }
      // Without this, input 0 would map to the clip level (10000 with the defaults).
      LUT[0] = 0;

    }

    #region BaseFilter Members
    /// <summary>
    /// Computes the correction of a given image
    /// </summary>
    /// <param name="image">the image to be corrected</param>
    unsafe public override void ApplyFilter(PFImage image)
    {
      // The filter works on a copy, and the whole pixel buffer is copied back at the end.
      PFImage testImage = new PFImage(image);
      testImage.MedianROI();
      createLUT(Threshold1, Power);

      fixed (Byte* data = &(testImage.Pixels[0]))
      {
        // This skips the header, which is HeaderLength 16-bit words long.
        UInt16* tmp = (UInt16*)(data + (image.HeaderLength * sizeof(UInt16)));
        UInt16* tmpEnd = tmp;
        tmpEnd = __NextLine16(ref tmpEnd, image.NumLineDWords);
        UInt16* end = tmp;
        end = __MoveLine16(ref end, (UInt16)(image.NumLineDWords - 1), (Int32)image.Size.H);

        while (tmp < end)
        {
          for (UInt16* p = tmp; p < tmpEnd; p++)
            *p = LUT[*p];

          // Both pointers move one line forward, so tmp and tmpEnd always frame the current line.
          __NextLine16(ref tmp, image.NumLineDWords);
          __NextLine16(ref tmpEnd, image.NumLineDWords);
        }
      }
      Array.Copy(testImage.Pixels, image.Pixels, image.Pixels.Length);
    }
    #endregion
  }

}
