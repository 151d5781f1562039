using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// /Utility: "GetVersion" is answered with "Version", whose data is the agent's version, so
    /// that the browser can tell which agent it talks to.
    /// </summary>
    public class UtilityBehavior : LoggedBehavior
    {
        protected override void OnMessage(AgentMessage agentMessage)
        {
            if (agentMessage.Message == "GetVersion")
            {
                SendAgentMessage("Version", AutoUpdate.CoreVersion);
                return;
            }

            Error($"Unknown message: {agentMessage.Message} in {BehaviorName}.");
        }
    }
}
