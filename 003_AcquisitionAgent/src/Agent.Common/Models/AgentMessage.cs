namespace Agent.Common.Models
{
    /// <summary>
    /// One message to or from the browser: a name and its JSON-encoded data.
    /// </summary>
    public class AgentMessage
    {
        public string Message { get; set; }

        public string Data { get; set; }
    }
}
