/*
 * Delegate signature for download error handlers, receiving the sender and download event
 * arguments.
 */
namespace SolriDor.Panoramic.SensorController
{
    public delegate void ImageDownLoadErrorHandler(object sender, ImageDownLoadEventArgs e);
}
