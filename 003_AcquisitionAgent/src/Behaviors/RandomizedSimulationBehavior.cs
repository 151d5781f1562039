/*
 * Simulates an acquisition for the device name "Simulation". It waits through fixed delays, then
 * waits up to 10 seconds for a TriggerSimulation message. It picks a random sample from the
 * simulation catalog, filtered by category, teeth, gender and file type, and sends it as a raw
 * model, a volume path or an image. Grayscale images get random pixels inverted before sanitizing.
 * The trigger flag is shared between the message handler and the acquisition task, and every
 * access to it holds _locker.
 */
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using Acquisition_Agent.Properties;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Acquisition_Agent.Behaviors
{
    public class RandomizedSimulationBehavior : AcquisitionBehavior
    {
        /// <summary>
        /// The three wait times are in milliseconds.
        /// </summary>
        private const int InitializeWait = 1000;

        private const int ArmWait = 1000;

        private const int TriggerWait = 10000;

        /// <summary>
        /// Set by OnMessage, cleared at the start of each acquisition, and read by the trigger wait
        /// loop.
        /// </summary>
        protected bool _triggerSimulation;

        protected override void OnMessage(AgentMessage agentMessage)
        {
            // The base handler runs first; only then is the simulation trigger recorded.
            base.OnMessage(agentMessage);
            if (agentMessage.Message == AgentMessageType.TriggerSimulation)
            {
                lock (_locker)
                {
                    _triggerSimulation = true;
                }
            }
        }

        protected override void BeginAcquisition(AcquisitionParameters parameters)
        {
            if (parameters.Name == "Simulation")
            {
                RunAcquisitionTask(AcquireSimulation);
            }
            else
            {
                Error(string.Format("Unknown device name: {0} in {1} BeginAcquisition.", parameters.Name, BehaviorName));
            }
        }

        private void AcquireSimulation(AcquisitionParameters parameters, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // This changes the caller's parameters object, so the later filters keep only .png
            // samples, and the sample goes out as an image.
            if (parameters.Category == AgentCategory.ThreeDeeVolume && Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Windows Forms 3D viewer not supported in mono.
                parameters.IsImageAcquisition = true;
            }
            lock (_locker)
            {
                // Cleared so that a trigger left over from an earlier run does not end this run's
                // wait at once.
                _triggerSimulation = false;
            }
            Thread.Sleep(InitializeWait);
            SendAgentMessage(AgentMessageType.Initialized);
            cancellationToken.ThrowIfCancellationRequested();
            if (parameters.Category == AgentCategory.DigitalSensor)
            {
                // Digital sensors get one more second before Armed, for a total of two seconds
                // after start.
                Thread.Sleep(1000);
            }
            SendAgentMessage(AgentMessageType.Armed);
            var stopwatch = DateTime.Now;
            // Sleeps 250 ms and then checks the flag. A trigger at 3.1 s ends the wait at about
            // 3.25 s; with no trigger, Triggered is still sent after about 10 s.
            while (DateTime.Now - stopwatch < TimeSpan.FromMilliseconds(TriggerWait))
            {
                Thread.Sleep(250);
                lock (_locker)
                {
                    if (_triggerSimulation)
                    {
                        break;
                    }
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
            SendAgentMessage(AgentMessageType.Triggered);
            var images = SimulationImage.NarrowCandidatesByCategory(SimulationImage.SimulationImages, parameters.Category);
            // With tooth numbers the candidates are narrowed by those teeth; without them, only
            // samples that have no tooth numbers are kept.
            images = parameters.ToothNumbers.Length != 0
                ? SimulationImage.NarrowCandidatesByTeeth(images, parameters.ToothNumbers)
                : images.Where(i => i.ToothNumbers.Length == 0).ToArray();
            if (parameters.Category == AgentCategory.DigitalCamera)
            {
                images = images.Where(i => i.Gender == parameters.Gender).ToArray();
            }
            // 3D categories keep .png samples for image acquisition and all other extensions for
            // model or volume output.
            if (parameters.Category == AgentCategory.ThreeDeeModel || parameters.Category == AgentCategory.ThreeDeeVolume)
            {
                images = parameters.IsImageAcquisition
                    ? images.Where(i => Path.GetExtension(i.ImagePath).ToLower() == ".png").ToArray()
                    : images.Where(i => Path.GetExtension(i.ImagePath).ToLower() != ".png").ToArray();
            }
            // PickImage chooses a random index from 0 up to but not including the array length.
            var image = PickImage(images);
            var attributes = new SimulationDeviceAttributes()
            {
                Gender = image.Gender,
                Category = parameters.Category,
                ToothNumbers = image.ToothNumbers
            };
            if (parameters.Category == AgentCategory.ThreeDeeModel && !parameters.IsImageAcquisition)
            {
                // Keep this around to test legacy STL 3D imaging.
                var buffer = File.ReadAllBytes(image.ImagePath);
                SendAgentMessage(AgentMessageType.ImageReady, attributes);
                SendModelAndThumbnail(buffer);
                return;
            }
            // The volume sample is sent as a one-element path array, not as bytes.
            if (parameters.Category == AgentCategory.ThreeDeeVolume && !parameters.IsImageAcquisition)
            {
                SendAgentMessage(AgentMessageType.ImageReady, attributes);
                SendVolumeAndThumbnail(new[] { image.ImagePath });
                return;
            }
            var sourceBuffer = File.ReadAllBytes(image.ImagePath);
            if (AgentCategory.IsGrayscale(parameters.Category))
            {
                // CR and PSP simulation inverts some random pixels to pretend a hotspot.
                using (var sourceImage = Image.Load<L8>(sourceBuffer))
                {
                    var random = new Random();
                    // The hotspot count is random, from half the height inclusive to the height
                    // exclusive; a height of 1000 gives 500 to 999 pixels. Rows and columns are
                    // drawn independently, so a pixel can be picked twice and inverted back.
                    var randomRows = new int[random.Next(sourceImage.Height / 2, sourceImage.Height)];
                    for (var i = 0; i < randomRows.Length; i++)
                    {
                        randomRows[i] = random.Next(sourceImage.Height);
                    }
                    var randomCols = new int[randomRows.Length];
                    for (var i = 0; i < randomCols.Length; i++)
                    {
                        randomCols[i] = random.Next(sourceImage.Width);
                    }
                    sourceImage.ProcessPixelRows(accessor =>
                    {
                        for (var i = 0; i < randomRows.Length; i++)
                        {
                            var pixelRow = accessor.GetRowSpan(randomRows[i]);
                            // Inverts the 8-bit value; for example, 30 becomes 255 - 30 = 225.
                            pixelRow[randomCols[i]].PackedValue = (byte)(byte.MaxValue - pixelRow[randomCols[i]].PackedValue);
                        }
                    });
                    using (var memoryStream = new MemoryStream())
                    {
                        // The modified pixels are encoded again as a grayscale PNG, which replaces
                        // the source buffer.
                        sourceImage.SaveAsPng(memoryStream, new PngEncoder()
                        {
                            ColorType = PngColorType.Grayscale
                        });
                        sourceBuffer = memoryStream.ToArray();
                    }
                }
            }
            // The two-element result of the shared handler is passed on in order to
            // SendImageAndThumbnail.
            var result = AcquisitionBehavior.SanitizeImageHandler(sourceBuffer, parameters.Category, parameters.Name);
            SendAgentMessage(AgentMessageType.ImageReady, attributes);
            SendImageAndThumbnail(result[0], result[1]);
        }

        /// <summary>
        /// The sample sent out of the matching candidates; SimulationBehavior takes the first one.
        /// </summary>
        protected virtual SimulationImage PickImage(SimulationImage[] images) => images.ElementAt(new Random().Next(images.Length));

        /// <summary>
        /// Guards _triggerSimulation between the message handler and the acquisition task.
        /// </summary>
        protected readonly object _locker = new object();
    }
}
