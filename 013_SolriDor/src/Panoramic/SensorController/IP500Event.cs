/*
 * Declares a contract whose implementers expose an InComingMessageEvent event.
 */
namespace SolriDor.Panoramic.SensorController
{
    #region NameSpaces
    using System.Timers;
    #endregion end of NameSpaces

    public interface IP500Event {
        event InComingMessageHandler InComingMessageEvent;
	}
}
