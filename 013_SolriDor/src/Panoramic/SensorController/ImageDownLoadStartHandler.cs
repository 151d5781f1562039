/*
 * Delegate signature for download start handlers, receiving the sender and download event
 * arguments.
 */
namespace SolriDor.Panoramic.SensorController
{
    public delegate void ImageDownLoadStartHandler(object sender, ImageDownLoadEventArgs e);
}
