namespace ImageUtility
{
    /// <summary>
    /// The agent's name for BitmapUtility.SanitizeSettings (006), which holds the fields: one set
    /// of settings serves both forms of BitmapHelper.
    /// </summary>
    public class SanitizeSettings : BitmapUtility.SanitizeSettings
    {
    }
}
