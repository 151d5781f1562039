using Agent.Common;
using System.Linq;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Serves /Simulation when RandomizeSimulationImages is off: the same acquisition as
    /// RandomizedSimulationBehavior, but always with the first matching sample, so that every run
    /// sends the same image.
    /// </summary>
    public class SimulationBehavior : RandomizedSimulationBehavior
    {
        protected override SimulationImage PickImage(SimulationImage[] images) => images.First();
    }
}
