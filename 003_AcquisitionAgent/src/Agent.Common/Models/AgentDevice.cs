namespace Agent.Common.Models
{
    /// <summary>
    /// A device the agent offers: its name, the endpoint that serves it and its categories.
    /// </summary>
    public class AgentDevice
    {
        public string Name { get; set; }

        public string Endpoint { get; set; }

        public string[] Categories { get; set; } = new string[0];
    }
}
