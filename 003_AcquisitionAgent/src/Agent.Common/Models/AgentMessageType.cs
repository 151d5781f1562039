/*
 * Lists the message names as string constants. Each constant's text equals its identifier, so the
 * string sent is the name itself. Changing a string changes what goes over the wire, while
 * renaming only the identifier does not.
 */
namespace Agent.Common.Models
{
    /// <summary>
    /// Message names exchanged with the browser.
    /// </summary>
    public static class AgentMessageType
    {
        public const string Initialized = "Initialized";
        public const string Armed = "Armed";
        public const string Triggered = "Triggered";
        public const string ImageReady = "ImageReady";
        public const string TriggerSimulation = "TriggerSimulation";
        public const string BeginAcquisition = "BeginAcquisition";
        public const string CancelAcquisition = "CancelAcquisition";
        public const string Cancelled = "Cancelled";
        public const string Completed = "Completed";
        public const string Error = "Error";
        public const string Image = "Image";
        public const string PreviewImage = "PreviewImage";
        public const string Model = "Model";
        public const string Volume = "Volume";
        public const string Thumbnail = "Thumbnail";
        public const string ListDevices = "ListDevices";
    }
}
