/*
 * Turns captured images into sanitized byte arrays and sends them on. Each path first decides
 * grayscale from the agent category. Most devices then get a SanitizeSettings built from that
 * device's INI data and filter settings. The device named "Recovery" instead goes through the
 * recovery sanitizer, which takes no settings. Both paths end in BitmapHelper, whose two-element
 * array result is passed on unchanged.
 */
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using ImageUtility;
using SixLabors.ImageSharp;

namespace Acquisition_Agent.Behaviors;

public abstract class AcquisitionBehavior : Agent.Common.Behaviors.AcquisitionBehavior
{
    public static byte[][] SanitizeImage(byte[] imageBytes, string category, string deviceName)
    {
        // ImageSharp throws here if the bytes are not a recognised image format, before any
        // sanitizing starts.
        var image = Image.Load(imageBytes);
        var isGrayscale = AgentCategory.IsGrayscale(category);
        byte[][] image8And24Bit;
        if (deviceName != "Recovery")
        {
            image8And24Bit = SanitizeImage(image, isGrayscale, deviceName);
        }
        else
        {
            // The JPEG check is made on the raw input bytes rather than on the decoded image.
            var isJpeg = BitmapHelper.IsJpegFile(imageBytes);
            image8And24Bit = BitmapHelper.SanitizeRecoveryBitmap(image, isGrayscale, isJpeg);
        }

        return image8And24Bit;
    }

    private static byte[][] SanitizeImage(Image image, bool createGrayscale, string deviceName)
    {
        // No settings file for recovery
        var forceJpeg = SettingsUtility.ReadJpegSetting(IniData, deviceName);
        var grayscaleJpegQuality = AgentSettings.GrayscaleJpegQuality;
        var filterSettings = SettingsUtility.ReadFilterSettings(IniData, deviceName);

        var settings = new SanitizeSettings()
        {
            CreateGrayscale = createGrayscale,
            ForceJpeg = forceJpeg,
            GrayscaleJpegQuality = grayscaleJpegQuality,
            ApplyGamma = filterSettings.ApplyGamma,
            GammaAmount = filterSettings.GammaAmount,
            ApplyPreMedian = filterSettings.ApplyPreMedian,
            PreMedianRadius = filterSettings.PreMedianRadius,
            ApplyUnsharpMask = filterSettings.ApplyUnsharpMask,
            UnsharpMaskRadius = filterSettings.UnsharpMaskRadius,
            UnsharpMaskAmount = filterSettings.UnsharpMaskAmount,
            ApplyPostMedian = filterSettings.ApplyPostMedian,
            PostMedianRadius = filterSettings.PostMedianRadius,
        };
        // Every filter flag, radius and amount is copied one for one from the device's filter
        // settings, so a new filter option has to appear both in SanitizeSettings and in this
        // initializer.
        return BitmapHelper.SanitizeBitmap(image, settings);
    }

    protected void SendPreviewImage(Image image, string category)
    {
        var isGrayscale = AgentCategory.IsGrayscale(category);
        var jpgThumbnail = BitmapHelper.SanitizePreviewBitmap(image, isGrayscale);
        SendPreviewImage(jpgThumbnail);
    }

    protected void SendImageAndThumbnail(Image image, string category, string deviceName)
    {
        var isGrayscale = AgentCategory.IsGrayscale(category);
        var bitmaps8And24 = SanitizeImage(image, isGrayscale, deviceName);
        // The first array goes out as the image and the second as the thumbnail, so this relies on
        // the order BitmapHelper returns them in. Unlike the public byte-array overload, this path
        // has no "Recovery" branch and always reads settings for deviceName.
        SendImageAndThumbnail(bitmaps8And24[0], bitmaps8And24[1]);
    }
}
