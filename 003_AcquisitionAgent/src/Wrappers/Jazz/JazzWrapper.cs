/*
 * Configures and post-processes intraoral sensor images through the Jazz SDK, using settings read
 * from the sensor's key under HKEY_USERS\.DEFAULT, each with its own fallback default.
 * SetJazzImageProcessing sets the binning mode and the SDK-side filter parameters before capture
 * and returns the output-mode flags to request. JazzDoImagePostProcessing then adjusts, rotates,
 * flips and converts a captured image to 8-bit pixels. The static event callback updates the
 * shared IsArmed, IsTriggered and IsImageReady flags, which persist between captures until
 * ResetProperties clears them. In both methods the Binning value chooses between two parallel sets
 * of settings.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Acquisition_Agent.Wrappers.Jazz
{
	public static class JazzWrapper
	{
		private const string defaultUsersRoot = "HKEY_USERS";

		private const string defaultUsersSubkey = @".DEFAULT\Software\Jazz Imaging LLC\JazzIntraoralXRayDS";

		private const string defaultUsersKeyName = "HKEY_USERS\\.DEFAULT\\Software\\Jazz Imaging LLC\\JazzIntraoralXRayDS";

		public static bool IsArmed { get; private set; }

		public static bool IsTriggered { get; private set; }

		public static bool IsImageReady { get; private set; }

		/// <summary>
		/// The callback sets IsTriggered and IsImageReady but never clears them, so without this
		/// they stay true from an earlier capture.
		/// </summary>
		public static void ResetProperties()
		{
			IsArmed = false;
			IsTriggered = false;
			IsImageReady = false;
		}

		/// <summary>
		/// Holding the delegate in a static readonly field keeps one instance reachable while the
		/// type is loaded, so the object handed to native code is not collected.
		/// </summary>
		public static readonly JazzClientSDK_NET.NativeMethods.EventCallbackFunction MyEventDelegate = LocalEventCallbackFunction;

		public static void LocalEventCallbackFunction(long sensorHandle, JazzSDKTypes.EventTypes eventType, int iEventDetail)
		{
			switch (eventType)
			{
			case JazzSDKTypes.EventTypes.ExposureEvent:
				// Only detail 0 counts as an exposure; other detail values are ignored.
				if (iEventDetail == 0)
				{
					IsTriggered = true;
				}
				break;
			case JazzSDKTypes.EventTypes.SensorArmEvent:
				// The detail is read as a trigger mode: arm-once and auto-rearm mark the sensor
				// armed, disarmed clears the flag, and any other mode leaves IsArmed unchanged.
				switch ((JazzSDKTypes.Jazz_TriggerModes)iEventDetail)
				{
				case JazzSDKTypes.Jazz_TriggerModes.JAZZ_ARM_ONCE:
				case JazzSDKTypes.Jazz_TriggerModes.JAZZ_AUTO_REARM:
					IsArmed = true;
					break;
				case JazzSDKTypes.Jazz_TriggerModes.JAZZ_DISARMED:
					IsArmed = false;
					break;
				}
				break;
			case JazzSDKTypes.EventTypes.ImageReadyEvent:
				IsImageReady = true;
				break;
			}
		}

		public static JazzSDKTypes.ImageOutputModes SetJazzImageProcessing(long sensorHandle)
		{
			// Several settings are stored in hundredths and divided by 100 below, e.g. GammaLevel
			// 65 gives 0.65, HistogramEqualizationScale 10 gives 0.1 and a CLAHE clip limit of 200
			// gives 2.0.
			uint histEqual = GetRegistryUIntValue("HistogramEqualization", 1u);
			uint histLowPercentile = GetRegistryUIntValue("HistogramEqualizationLowPercentile", 2u);
			uint histHighPercentile = GetRegistryUIntValue("HistogramEqualizationHighPercentile", 98u);
			uint histUseSCurve = GetRegistryUIntValue("HistogramEqualizationUseSCurve", 1u);
			uint histScale = GetRegistryUIntValue("HistogramEqualizationScale", 10u);
			uint histMinValue = GetRegistryUIntValue("HistogramEqualizationMinValue", 500u);
			uint histMaxValue = GetRegistryUIntValue("HistogramEqualizationMaxValue", 4095u);
			uint noiseFiltering = GetRegistryUIntValue("NoiseFiltering", 1u);
			uint noiseFilteringLevel = GetRegistryUIntValue("NoiseFilteringLevel", 3u);
			uint gamma = GetRegistryUIntValue("Gamma", 1u);
			uint gammaLevel = GetRegistryUIntValue("GammaLevel", 65u);
			uint sharpen = GetRegistryUIntValue("SharpenImage", 0u);
			uint sharpenSigma = GetRegistryUIntValue("SharpenImageSigma", 200u);
			uint sharpenWeight = GetRegistryUIntValue("SharpenImageWeight", 65u);
			uint sharpenThreshold = GetRegistryUIntValue("SharpenImageThreshold", 0u);
			uint sharpenLowPercentile = GetRegistryUIntValue("SharpenImageLowPercentile", 1u);
			uint sharpenHighPercentile = GetRegistryUIntValue("SharpenImageHighPercentile", 99u);
			uint sharpenMinValue = GetRegistryUIntValue("SharpenImageMinValue", 0u);
			uint sharpenMaxValue = GetRegistryUIntValue("SharpenImageMaxValue", 4095u);
			uint localContrast = GetRegistryUIntValue("LocalContrast", 0u);
			uint claHistEqual = GetRegistryUIntValue("CLAHistogramEqualization", 0u);
			uint claRegionsX = GetRegistryUIntValue("CLAHistogramEqualizationRegionsX", 4u);
			uint claRegionsY = GetRegistryUIntValue("CLAHistogramEqualizationRegionsY", 4u);
			uint claClipLimit = GetRegistryUIntValue("CLAHistogramEqualizationClipLimit", 200u);
			uint histEqualBinned = GetRegistryUIntValue("HistogramEqualizationBinned", 1u);
			uint histLowPercentileBinned = GetRegistryUIntValue("HistogramEqualizationLowPercentileBinned", 2u);
			uint histHighPercentileBinned = GetRegistryUIntValue("HistogramEqualizationHighPercentileBinned", 98u);
			uint histUseSCurveBinned = GetRegistryUIntValue("HistogramEqualizationUseSCurveBinned", 1u);
			uint histScaleBinned = GetRegistryUIntValue("HistogramEqualizationScaleBinned", 10u);
			uint histMinValueBinned = GetRegistryUIntValue("HistogramEqualizationMinValueBinned", 500u);
			uint histMaxValueBinned = GetRegistryUIntValue("HistogramEqualizationMaxValueBinned", 4095u);
			uint noiseFilteringBinned = GetRegistryUIntValue("NoiseFilteringBinned", 1u);
			uint noiseFilteringLevelBinned = GetRegistryUIntValue("NoiseFilteringLevelBinned", 1u);
			uint gammaBinned = GetRegistryUIntValue("GammaBinned", 1u);
			uint gammaLevelBinned = GetRegistryUIntValue("GammaLevelBinned", 65u);
			uint sharpenBinned = GetRegistryUIntValue("SharpenImageBinned", 0u);
			uint sharpenSigmaBinned = GetRegistryUIntValue("SharpenImageSigmaBinned", 200u);
			uint sharpenWeightBinned = GetRegistryUIntValue("SharpenImageWeightBinned", 65u);
			uint sharpenThresholdBinned = GetRegistryUIntValue("SharpenImageThresholdBinned", 0u);
			uint sharpenLowPercentileBinned = GetRegistryUIntValue("SharpenImageLowPercentileBinned", 1u);
			uint sharpenHighPercentileBinned = GetRegistryUIntValue("SharpenImageHighPercentileBinned", 99u);
			uint sharpenMinValueBinned = GetRegistryUIntValue("SharpenImageMinValueBinned", 0u);
			uint sharpenMaxValueBinned = GetRegistryUIntValue("SharpenImageMaxValueBinned", 4095u);
			uint localContrastBinned = GetRegistryUIntValue("LocalContrastBinned", 0u);
			uint claHistEqualBinned = GetRegistryUIntValue("CLAHistogramEqualizationBinned", 0u);
			uint claRegionsXBinned = GetRegistryUIntValue("CLAHistogramEqualizationRegionsXBinned", 4u);
			uint claRegionsYBinned = GetRegistryUIntValue("CLAHistogramEqualizationRegionsYBinned", 4u);
			uint claClipLimitBinned = GetRegistryUIntValue("CLAHistogramEqualizationClipLimitBinned", 200u);
			// A missing Binning value reads as 0, which selects 1x1 and the unbinned settings; any
			// non-zero value selects 2x2 and the *Binned settings, whose defaults differ only in
			// noise filtering level (1 instead of 3).
			uint binning = GetRegistryUIntValue("Binning");
			// Correction is always requested, and each enabled step below ORs in its own flag
			// after setting its parameters. With all defaults, either branch returns correction,
			// outlier removal, histogram equalization and gamma, because CLAHE, sharpening and
			// local contrast default to 0.
			JazzSDKTypes.ImageOutputModes imageOutputModes = JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_CORRECTION;
			if (binning == 0)
			{
				JazzClientSDK_NET.NativeMethods.Jazz_SetBinningMode(sensorHandle, JazzSDKTypes.Jazz_BinningModes.JAZZ_BIN_1x1);
			}
			else
			{
				JazzClientSDK_NET.NativeMethods.Jazz_SetBinningMode(sensorHandle, JazzSDKTypes.Jazz_BinningModes.JAZZ_BIN_2x2);
			}
			if (binning != 0)
			{
				if (noiseFilteringBinned != 0)
				{
					JazzClientSDK_NET.NativeMethods.Jazz_SetFilterThreshold(sensorHandle, noiseFilteringLevelBinned);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_REMOVE_OUTLIERS;
				}
				if (histEqualBinned != 0)
				{
					bool useSCurve = histUseSCurveBinned != 0;
					double scaleFactor = (double)histScaleBinned / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetHistogramPercentilesEx(sensorHandle, histLowPercentileBinned, histHighPercentileBinned, useSCurve, scaleFactor, histMinValueBinned, histMaxValueBinned);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_HIST_EQUAL;
				}
				if (claHistEqualBinned != 0)
				{
					double clipLimit = (double)claClipLimitBinned / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetCLAHistogramEqualizationParams(sensorHandle, claRegionsXBinned, claRegionsYBinned, clipLimit);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_CLAHE_HIST_EQUAL;
				}
				if (sharpenBinned != 0)
				{
					// Sigma, weight and threshold are hundredths, so the defaults 200, 65 and 0
					// pass 2.0, 0.65 and 0.0; the percentiles and the min and max values pass
					// through unchanged.
					JazzClientSDK_NET.NativeMethods.Jazz_SetSharpenFilterParamsEx(sensorHandle, (double)sharpenSigmaBinned / 100.0, (double)sharpenWeightBinned / 100.0, (double)sharpenThresholdBinned / 100.0, sharpenLowPercentileBinned, sharpenHighPercentileBinned, sharpenMinValueBinned, sharpenMaxValueBinned);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_SHARPEN;
				}
				if (localContrastBinned != 0)
				{
					// Local contrast is configured through the same histogram percentile call,
					// with the same values, as histogram equalization.
					bool useSCurve = histUseSCurveBinned != 0;
					double scaleFactor = (double)histScaleBinned / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetHistogramPercentilesEx(sensorHandle, histLowPercentileBinned, histHighPercentileBinned, useSCurve, scaleFactor, histMinValueBinned, histMaxValueBinned);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_LOCAL_CONTRAST;
				}
				if (gammaBinned != 0)
				{
					double gammaValue = (double)gammaLevelBinned / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetGamma(sensorHandle, gammaValue);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_GAMMA;
				}
			}
			else
			{
				if (noiseFiltering != 0)
				{
					JazzClientSDK_NET.NativeMethods.Jazz_SetFilterThreshold(sensorHandle, noiseFilteringLevel);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_REMOVE_OUTLIERS;
				}
				if (histEqual != 0)
				{
					bool useSCurve = histUseSCurve != 0;
					double scaleFactor = (double)histScale / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetHistogramPercentilesEx(sensorHandle, histLowPercentile, histHighPercentile, useSCurve, scaleFactor, histMinValue, histMaxValue);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_HIST_EQUAL;
				}
				if (claHistEqual != 0)
				{
					double clipLimit = (double)claClipLimit / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetCLAHistogramEqualizationParams(sensorHandle, claRegionsX, claRegionsY, clipLimit);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_CLAHE_HIST_EQUAL;
				}
				if (sharpen != 0)
				{
					JazzClientSDK_NET.NativeMethods.Jazz_SetSharpenFilterParamsEx(sensorHandle, (double)sharpenSigma / 100.0, (double)sharpenWeight / 100.0, (double)sharpenThreshold / 100.0, sharpenLowPercentile, sharpenHighPercentile, sharpenMinValue, sharpenMaxValue);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_SHARPEN;
				}
				if (localContrast != 0)
				{
					bool useSCurve = histUseSCurve != 0;
					double scaleFactor = (double)histScale / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetHistogramPercentilesEx(sensorHandle, histLowPercentile, histHighPercentile, useSCurve, scaleFactor, histMinValue, histMaxValue);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_LOCAL_CONTRAST;
				}
				if (gamma != 0)
				{
					double gammaValue = (double)gammaLevel / 100.0;
					JazzClientSDK_NET.NativeMethods.Jazz_SetGamma(sensorHandle, gammaValue);
					imageOutputModes |= JazzSDKTypes.ImageOutputModes.JAZZ_IMAGE_GAMMA;
				}
			}
			return imageOutputModes;
		}

		public static byte[] JazzDoImagePostProcessing(long sensorHandle, JazzSDKTypes.Jazz_ImageInfo imageInfo, IntPtr localImagePointer)
		{
			// Reads the same Binning value as SetJazzImageProcessing, so both methods take the
			// same branch as long as the registry is unchanged between the calls.
			uint binning = GetRegistryUIntValue("Binning");
			uint postFilteringBinned = GetRegistryUIntValue("NoisePostFilteringBinned", 1u);
			uint postFilteringLevelBinned = GetRegistryUIntValue("NoisePostFilteringLevelBinned", 1u);
			int contrastBinned = GetRegistryIntValue("ContrastBinned");
			int brightnessBinned = GetRegistryIntValue("BrightnessBinned");
			int contrast = GetRegistryIntValue("Contrast");
			int brightness = GetRegistryIntValue("Brightness");
			uint rotate = GetRegistryUIntValue("Rotate", 3u);
			uint flip = GetRegistryUIntValue("Flip");
			uint invert = GetRegistryUIntValue("Invert", 1u);
			if (binning != 0)
			{
				if (postFilteringBinned != 0)
				{
					// This call gets only the sensor handle, not the image pointer, so it does not
					// take this buffer as input.
					JazzClientSDK_NET.NativeMethods.Jazz_SetFilterThreshold(sensorHandle, postFilteringLevelBinned);
				}
				// Contrast and brightness are hundredths and default to 0, so the adjustment runs
				// only when either is non-zero; e.g. a Contrast of 25 passes 0.25.
				if (contrastBinned != 0 || brightnessBinned != 0)
				{
					JazzClientSDK_NET.NativeMethods.Jazz_AdjustImage(imageInfo.width, imageInfo.height, localImagePointer, (double)contrastBinned / 100.0, (double)brightnessBinned / 100.0);
				}
			}
			else if (contrast != 0 || brightness != 0)
			{
				JazzClientSDK_NET.NativeMethods.Jazz_AdjustImage(imageInfo.width, imageInfo.height, localImagePointer, (double)contrast / 100.0, (double)brightness / 100.0);
			}
			if (rotate != 0)
			{
				// Width and height are passed by ref, so the rotation can change imageInfo's
				// dimensions before the flip and the size calculation use them. Rotate defaults to
				// 3, so a missing value still rotates; only 0 skips this step.
				JazzClientSDK_NET.NativeMethods.Jazz_RotateImage(ref imageInfo.width, ref imageInfo.height, localImagePointer, (JazzSDKTypes.JazzImageRotateFormat)rotate);
			}
			if (flip != 0)
			{
				JazzClientSDK_NET.NativeMethods.Jazz_FlipImage(imageInfo.width, imageInfo.height, localImagePointer, (JazzSDKTypes.JazzImageFlipFormat)flip);
			}
			// One byte per pixel after conversion, e.g. 1000 x 1500 gives 1,500,000 bytes; the
			// unmanaged buffer is freed in finally even if the conversion or the copy throws.
			int imageSize = (int)(imageInfo.width * imageInfo.height);
			IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(imageSize);
			byte[] pixels = new byte[imageSize];
			try
			{
				// Invert defaults to 1, so the output is inverted unless the registry holds 0.
				if (invert != 0)
				{
					JazzClientSDK_NET.NativeMethods.Jazz_ConvertImage(imageInfo.width, imageInfo.height, localImagePointer, buffer, JazzSDKTypes.JazzImageOutputFormat.FORMAT_8BPP_INVERTED);
				}
				else
				{
					JazzClientSDK_NET.NativeMethods.Jazz_ConvertImage(imageInfo.width, imageInfo.height, localImagePointer, buffer, JazzSDKTypes.JazzImageOutputFormat.FORMAT_8BPP);
				}
				System.Runtime.InteropServices.Marshal.Copy(buffer, pixels, 0, imageSize);
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			}
			return pixels;
		}

		public static uint GetJazzBinning()
		{
			// Same key and default as in the processing methods, so callers see the same value
			// those methods use.
			return GetRegistryUIntValue("Binning");
		}

		public static JazzSDKTypes.JazzImageRotateFormat GetJazzRotation()
		{
			// Default 3 matches JazzDoImagePostProcessing, so this reports the rotation that
			// method applies.
			return (JazzSDKTypes.JazzImageRotateFormat)GetRegistryUIntValue("Rotate", 3u);
		}

		private static uint GetRegistryUIntValue(string keyName, uint defaultValue = 0u)
		{
			uint result = defaultValue;
			// Registry.GetValue returns null when the key is missing and the supplied default when
			// only the named value is missing, so both cases end at defaultValue; a stored DWORD
			// comes back as an int and is then converted.
			object value = Registry.GetValue("HKEY_USERS\\.DEFAULT\\Software\\Jazz Imaging LLC\\JazzIntraoralXRayDS", keyName, defaultValue);
			if (value != null)
			{
				result = Convert.ToUInt32(value);
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}

		private static int GetRegistryIntValue(string keyName, int defaultValue = 0)
		{
			int result = defaultValue;
			// Same lookup as GetRegistryUIntValue but converted to a signed int, so contrast and
			// brightness settings can be negative.
			object value = Registry.GetValue("HKEY_USERS\\.DEFAULT\\Software\\Jazz Imaging LLC\\JazzIntraoralXRayDS", keyName, defaultValue);
			if (value != null)
			{
				result = Convert.ToInt32(value);
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}
	}
}
