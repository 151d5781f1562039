using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;



namespace SolriDor.Filters
{
    /// <summary>
    /// Dexela sharp filter.
    /// This class defines parameters, constructors and the processing function used in the filter.
    /// </summary>
    public class DexelaFilter : BaseFilter
    {
        /// <summary>
        /// The xml filter name.
        /// </summary>
        public new const string XmlFilterName = "DSharpen";
        /// <summary>
        /// The sharpness factor.
        /// </summary>
        public float Sharpness = 0.5f;
        /// <summary>
        ///  The gamma factor.
        /// </summary>
        public float Gamma = 1.0f;
        /// <summary>
        /// The maxiumum number of cores.
        /// </summary>
        public int AllowedCPUs = 10;
        /// <summary>
        /// The file location of the license key
        /// </summary>
        public string LicensePath = Common.Rules.MelraviaDirectory + "DexDentalLic";

        /// <summary>
        /// Boolean check for lower threshold
        /// </summary>
        public bool SpineComp = false;

        /// <summary>
        /// Constructor: Creates a DexelaFilter from an XMLReader
        /// </summary>
        /// <param name="reader">The filter's XMLReader</param>
        public DexelaFilter(System.Xml.XmlNodeReader reader)
        {
            // This default (0.5) matches the field's starting value.
            Sharpness = (float)getXmlParameter(reader, XmlFilterName, "Sharpness", 0.5);
            // When the attribute is missing, the XML path gives gamma 0.6, while the field starts
            // at 1.0 and the parameter constructor uses whatever it is passed.
            Gamma = (float)getXmlParameter(reader, XmlFilterName, "Gamma", 0.6);
            SpineComp = getXmlParameter(reader, XmlFilterName, "SpineComp", false);
            // The CPU count is read as a decimal and cast to int, so any fraction is cut off.
            AllowedCPUs = (int)getXmlParameter(reader, XmlFilterName, "NumCPUs", 10m);
        }

        /// <summary>
        /// Constructor: Creates a DexelaFilter from a set of parameters.
        /// </summary>
        /// <param name="sharpness"> The original sharpness factor.</param>
        /// <param name="gamma"> The desired gamma factor for the new image.</param>
        /// <param name="spinecomp"> Boolean to indicate filter override behavior for cephas or another
        ///        image type with a very light background. This boolean does not effect the appearance
        /// of the underlying filter in any way. Use False for dental images.
        /// </param>
        /// 
        public DexelaFilter(double sharpness, double gamma, bool spinecomp, int allowedcpus)
        {
            Sharpness = (float)sharpness;
            Gamma = (float)gamma;
            SpineComp = spinecomp;
            AllowedCPUs = allowedcpus;
        }

        /// <summary>
        /// Uses Dexela's DExelaSharp to sharpen the image.
        /// </summary>
        /// <param name="image"> The image to be processed.
        /// </param>
        /// <seealso cref="BaseFilter.ApplyFilter"/>
        public override unsafe void ApplyFilter(PFImage image)
        {
            // Both copies are built from the same image; the native call reads one and writes the
            // other, so the input never changes while it is being processed.
            var source = new PFImage(image);
            var target = new PFImage(image);
            string errorstring;
            // The licence path goes to the native code as ANSI bytes. GetBytes adds no terminating
            // zero, and an empty path would make lpath[0] throw here.
            byte[] lpath = System.Text.Encoding.ASCII.GetBytes(LicensePath);
            fixed (byte* ptrinbuf = &source.Pixels[0])
            {
                fixed (byte* ptroutbuf = &target.Pixels[0])
                {
                    var inbuf = (ushort*)ptrinbuf;
                    var outbuf = (ushort*)ptroutbuf;
                    //Sets license path
                    fixed (byte* fnm = &lpath[0])
                    {
                        //returns dll result
                    
						
						var result = DexDentalImageEnhancementUShort(inbuf, outbuf, image.Size.W, image.Size.H, Sharpness, Gamma, SpineComp, AllowedCPUs, fnm);
						// A return of 1 means success, and only then is the result copied back
						// into the caller's image; on failure the image is left unchanged.
						if (result == 1)
						{
							Array.Copy(target.Pixels, image.Pixels, image.Pixels.Length);
						}
						else //if error
						{
							// The error text buffer is 300 sbytes and its length is passed, so the
							// native side knows how much room it has.
							sbyte[] stringbuf = new sbyte[300];
							GetDexDentalErrorString(result, stringbuf, stringbuf.Length);
							fixed (sbyte* fnm3 = &stringbuf[0])
							{
								// new string(sbyte*) reads up to the first zero byte, so the
								// native side has to end the text with a zero.
								errorstring = new string(fnm3);
							}
							errorstring += ".";
							// Failure is shown to the user in a message box rather than thrown, so
							// callers cannot see from the call that it failed.
							Common.Rules.TopMostMessageBox.Show("Filter failure, please check installation. \n Error: " + errorstring, "Melravia DX Filter");
						}
                    }
                }
            }
        }


        /// <summary>
        /// Both entry points are imported from the 32-bit library ddie_32.dll, so the process has
        /// to run as 32-bit to load it.
        /// </summary>
        [DllImport("ddie_32.dll", CharSet = CharSet.Unicode)]
        private static extern void GetDexDentalErrorString(short result, [Out, MarshalAs(UnmanagedType.LPArray)] sbyte[] errorstring, int size);

        /// <summary>
        /// A DLL call to Dexela's DexelaSharp functionality
        /// </summary>
        /// <param name="inBuf"> The image buffer</param>
        /// <param name="outBuf"> The output buffer for the filter's result</param>
        /// <param name="imageWidth"> The input image's calculated width</param>
        /// <param name="imageHeight"> The input image's calculated height</param>
        /// <param name="fSharpnessFactor"> The original sharpness factor.</param>
        /// <param name="fGammFactor"> The desired gamma factor for the new image.</param>
        /// <param name="bUsePanoramic"> Boolean to indicate filter override behavior for cephas or another
        /// image type with a very light background. This boolean does not effect the appearance
        /// of the underlying filter in any way. Use False for dental images.</param>
        /// <param name="iMaxAllowedCPUs"> The max number of CPUs this function can utilize to process the image.</param>
        /// <param name="strLicFilename"> The sting containing the license path.</param>
        /// <returns>Short: A 1 if succesfull, error code if there is an error string.</returns>
        ///
        [DllImport("ddie_32.dll", CharSet = CharSet.Ansi)]
        public static extern unsafe Int16 DexDentalImageEnhancementUShort(
		UInt16* inBuf,
		UInt16* outBuf,
		Int32 imageWidth,
		Int32 imageHeight,
		[In] float fSharpnessFactor,
		[In] float fGammFactor,
		[In] bool bUsePanoramic,
		[In] int iMaxAllowedCPUs,
		Byte* strLicFilename
		);









    }

}
