/*
 * Parameter name strings for ProductPAN: patient name, test image and last image.
 */
namespace SolriDor.ProductPAN
{
    public static class ProductPANGetParam
    {
        public const string PATNAME = "PatientName";
        public const string TESTIMAGE = "TestImage";
        public const string LASTIMAGE = "LastImage";
    }
}
