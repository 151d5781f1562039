/*
 * Delegate signature for sensor event handlers, which receive only device message arguments,
 * without a sender.
 */
using SolriDor;

namespace SolriDor.ProductPAN
{
    public delegate void SensorEventHandler(DeviceMessageArgs e);
}
