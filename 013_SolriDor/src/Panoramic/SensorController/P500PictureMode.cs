namespace SolriDor.Panoramic.SensorController
{
    public enum P500PictureMode
    {
        Image16bitMode = 0,
        /// <summary>
        /// Flag bits; the 16-bit mode is zero, so it is the default with no flags set.
        /// </summary>
        Image8bitMode = 0x20000000,  // use 8 bits per pixel image
        ImagePreviewMode = 0x40000000 // low resolution image - fast preview mode
    }
}
