using SolriDor.Panoramic.SensorController;

namespace SolriDor.Product500
{
    /// <summary>
    /// The MODE= values of CAPTURE and GET, sent as decimal: the unit's picture modes.
    /// </summary>
    public static class Product500ImageMode
    {
        public const int MODE_COLOR = (int)P500PictureMode.Image16bitMode;
        public const int MODE_GRAYSCALE = (int)P500PictureMode.Image8bitMode;
        public const int MODE_BINARY = (int)P500PictureMode.ImagePreviewMode;
    }
}
