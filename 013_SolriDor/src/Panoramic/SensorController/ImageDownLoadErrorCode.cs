/*
 * Download result codes: zero means no error, and negative one marks a socket failure.
 */
namespace SolriDor.Panoramic.SensorController
{
    public enum ImageDownLoadErrorCode
    {
        NO_ERROR = 0,
        SOCKET_ERROR = -1,
    }
}
