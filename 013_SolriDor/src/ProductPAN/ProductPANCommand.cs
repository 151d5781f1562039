/*
 * Command keyword strings for ProductPAN: status and control words first, then parameter, capture,
 * get and heartbeat commands.
 */
namespace SolriDor.ProductPAN
{
    public static class ProductPANCommand
    {
        public const string STATUS = "STATUS";
        public const string CLOSE = "CLOSE";
        public const string RESET = "RESET";
        public const string CANCELCAPTURE = "CANCELCAPTURE";
        public const string ERROR = "ERROR";
        public const string FATAL = "FATAL"; 

        public const string GETPARAM = "GETPARAM";
        public const string SETPARAM = "SETPARAM";
        public const string CAPTURE = "CAPTURE";
        public const string GET = "GET";
        /// <summary>
        /// Referenced in code as HEARTBIT, but the string value is "HEARTBEAT".
        /// </summary>
        public const string HEARTBIT = "HEARTBEAT";
    }
}
