/*
 * Loads button bitmaps from resources embedded in the running assembly when the class is first
 * used, and on request builds grayscale copies of them for the not-selected button states. The
 * color images come from static field initializers. The NotSelected fields stay null until
 * LoadGrayscaleImages runs, and IsGrayscaleImagesLoaded reports whether that call got through.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace SolriDor.Panoramic.WinCE
{
    internal static class VTouchCommon  
    {
        public static string namespacestr
        {
            get
            {
                return "SolriDor.Panoramic.ModuleEmulator.Resources.";
            }
        }
       
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above the bitmap
        /// fields that read it; if it were moved below them, it would still be null when they load.
        /// </summary>
        private static Assembly assembly = Assembly.GetExecutingAssembly();
        public static Bitmap ImageButtonStandard=new Bitmap(assembly.GetManifestResourceStream(namespacestr + "StandardButton.jpg"));
        public static Bitmap ImageButtonStandardPressed= new Bitmap(assembly.GetManifestResourceStream(namespacestr + "StandardButtonPressed.jpg"));
        public static Bitmap ImageButtonWide= new Bitmap(assembly.GetManifestResourceStream(namespacestr + "WideButton.jpg"));
        public static Bitmap ImageButtonWidePressed= new Bitmap(assembly.GetManifestResourceStream(namespacestr + "WideButtonPressed.jpg"));
        public static Bitmap ImageButtonExtraWide= new Bitmap(assembly.GetManifestResourceStream(namespacestr + "ExtraWideButton.jpg"));
        public static Bitmap ImageButtonExtraWidePressed= new Bitmap(assembly.GetManifestResourceStream(namespacestr + "ExtraWideButtonPressed.jpg"));
        public static Bitmap ImageButtonStandardNotSelected;
        public static Bitmap ImageButtonWideNotSelected;
        public static Bitmap ImageButtonExtraWideNotSelected;
        public static bool IsGrayscaleImagesLoaded=false;

        public static Bitmap ImageButtonDemoModeNotSelected;
        
        public static void LoadGrayscaleImages()
        {
	        try 
	        {
                ImageButtonExtraWideNotSelected = ConvertToGrayscale(ImageButtonExtraWide);
                ImageButtonWideNotSelected = ConvertToGrayscale(ImageButtonWide);
                ImageButtonStandardNotSelected = ConvertToGrayscale(ImageButtonStandard);
                ImageButtonDemoModeNotSelected = ConvertToGrayscale(new Bitmap(assembly.GetManifestResourceStream(namespacestr + "demo_off.jpg")));
                // Set only if nothing above threw. After a failure, the fields assigned earlier
                // keep their grayscale images, but the flag stays false.
                IsGrayscaleImagesLoaded = true;
	        }
	        catch (Exception)
	        {
	        }
        }

        public static Bitmap ConvertToGrayscale(Bitmap source)
        {
	        try 
	        {	
		        //create a blank bitmap the same size as original
		        Bitmap newBitmap = new Bitmap(source.Width, source.Height);
		    
		        //hints: use per-pixel operations + GetPixel + SetPixel 
		        
		        for(int h = 0; h < newBitmap.Height; h++)
		        {
			        for(int w = 0; w < newBitmap.Width; w++)
			        {
				        Color colorPixel = source.GetPixel(w, h);
				        // The weights sum to 1.0, so gray stays within 0 to 255. Example: R=200,
				        // G=100, B=50 gives 60 + 59 + 5.5 = 124.5, which truncates to 124.
				        int gray = (int)(colorPixel.R* 0.30+colorPixel.G * 0.59+colorPixel.B*0.11);
				        // This overload sets alpha to 255, so any source transparency is lost.
				        newBitmap.SetPixel(w, h, Color.FromArgb(gray, gray, gray));
			        }
		        }
		        return newBitmap;
	        }
	        catch (Exception)
	        {
	            // The caller gets the original color bitmap itself, not a copy.
	            return source;
	        }
        }        
    }
}
