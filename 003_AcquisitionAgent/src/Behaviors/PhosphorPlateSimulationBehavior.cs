using Agent.Common;
using Agent.Common.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// Simulates a phosphor plate scanner on /PhosphorPlateSimulation: once armed, every plate fed
    /// in (a TriggerSimulation message, or TriggerWait without one) is scanned and sent, the
    /// matching samples taken in turn, until the acquisition is cancelled, or
    /// after the first plate for a single acquisition. The TriggerSimulation flag is
    /// RandomizedSimulationBehavior's; its own acquisition is not used here.
    /// </summary>
    public class PhosphorPlateSimulationBehavior : RandomizedSimulationBehavior
    {
        private const int TriggerWait = 10000;

        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            if (parameters.Name == "PhosphorPlateSimulation")
            {
                RunAcquisitionTask(AcquirePlates);
            }
            else
            {
                Error(string.Format("Unknown device name: {0} in {1} BeginAcquisition.", parameters.Name, BehaviorName));
            }
        }

        private void AcquirePlates(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Narrowed as the simulation does: by teeth when some are asked for, else the samples
            // that show none.
            var images = SimulationImage.NarrowCandidatesByCategory(SimulationImage.SimulationImages, parameters.Category);
            images = parameters.ToothNumbers.Length != 0
                ? SimulationImage.NarrowCandidatesByTeeth(images, parameters.ToothNumbers)
                : images.Where(i => i.ToothNumbers.Length == 0).ToArray();
            if (images.Length == 0)
            {
                throw new Exception($"No simulation images for category {parameters.Category}.");
            }

            lock (_locker)
            {
                _triggerSimulation = false;
            }

            SendAgentMessage(AgentMessageType.Initialized);
            SendAgentMessage(AgentMessageType.Armed);
            for (var plate = 0; ; plate++)
            {
                var waitStart = DateTime.Now;
                while (DateTime.Now - waitStart < TimeSpan.FromMilliseconds(TriggerWait))
                {
                    Thread.Sleep(100);
                    cancellationToken.ThrowIfCancellationRequested();
                    lock (_locker)
                    {
                        if (_triggerSimulation)
                        {
                            _triggerSimulation = false;
                            break;
                        }
                    }
                }

                SendAgentMessage(AgentMessageType.Triggered);
                var image = images[plate % images.Length];
                var result = SanitizeImageHandler(File.ReadAllBytes(image.ImagePath), parameters.Category, parameters.Name);
                SendAgentMessage(AgentMessageType.ImageReady, new SimulationDeviceAttributes
                {
                    Gender = image.Gender,
                    Category = parameters.Category,
                    ToothNumbers = image.ToothNumbers
                });
                SendImageAndThumbnail(result[0], result[1]);
                if (parameters.IsSingleAcquisition)
                {
                    return;
                }
            }
        }
    }
}
