/*
 * Delegate signature for download progress handlers, receiving the sender and download event
 * arguments.
 */
namespace SolriDor.Panoramic.SensorController
{
    public delegate void ImageDownLoadProgressHandler(object sender, ImageDownLoadEventArgs e);
}
