/*
 * Delegate signature for incoming message handlers, receiving the sender and message event
 * arguments.
 */
namespace SolriDor.Panoramic.SensorController
{
    public delegate void InComingMessageHandler(object sender, InComingMessageEventArgs e);
}
