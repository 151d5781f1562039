/*
 * Builds the device list for the agent endpoint from one fixed table of devices, each with its
 * endpoint path and image categories, filtered through AgentSettings. The filter is a deferred
 * LINQ query, so the settings are read again each time the list is enumerated. Simulation devices
 * are checked against the simulation switch alone. Every other device is checked through
 * IsDeviceEnabled, which receives whether the name is in DefaultDevices. GetDevices, the base
 * class hook, returns that query unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;

namespace Acquisition_Agent.Behaviors
{
    /// <summary>
    /// The /Agent endpoint: lists the devices this agent offers. A device is offered when the
    /// [Devices] section of the INI enables it (Name=True); file import is on unless switched
    /// off there, and the simulation devices follow EnableSimulationDevices.
    /// </summary>
    public class AgentBehavior : AgentBehaviorBase
    {
        /// <summary>
        /// All eight categories; FileImport and Simulation carry this array. Static field
        /// initializers run in textual order, and KnownDevices reads this array and
        /// BridgeCategories while it is built. Both must therefore stay above KnownDevices, or
        /// those devices would capture null as their categories.
        /// </summary>
        private static readonly string[] AllCategories =
        {
            AgentCategory.DigitalSensor, AgentCategory.Panoramic, AgentCategory.Cephalometric, AgentCategory.PhosphorPlate,
            AgentCategory.IntraoralCamera, AgentCategory.DigitalCamera, AgentCategory.ThreeDeeModel, AgentCategory.ThreeDeeVolume
        };

        /// <summary>
        /// Matched with Enumerable.Contains, which compares strings ordinally and case-sensitively,
        /// so each entry must equal a KnownDevices name exactly. These names never reach
        /// IsDeviceEnabled, so their own INI entries have no effect; only EnableSimulationDevices
        /// decides.
        /// </summary>
        private static readonly string[] SimulationDevices = { "Simulation", "PhosphorPlateSimulation" };

        /// <summary>
        /// Decides the default argument handed to IsDeviceEnabled: true for these two names and
        /// false for every other non-simulation device. That default is the only thing that sets
        /// them apart from the rest.
        /// </summary>
        private static readonly string[] DefaultDevices = { "FileImport", "PhosphorPlateFileImport" };

        /// <summary>
        /// Shared by most software bridge entries: digital sensor, panoramic, cephalometric,
        /// intraoral camera and 3D volume. It leaves out phosphor plate, digital camera and 3D
        /// model. Like AllCategories, it must be initialized before KnownDevices.
        /// </summary>
        private static readonly string[] BridgeCategories =
        {
            AgentCategory.DigitalSensor, AgentCategory.Panoramic, AgentCategory.Cephalometric, AgentCategory.IntraoralCamera,
            AgentCategory.ThreeDeeVolume
        };

        /// <summary>
        /// Every device the endpoints serve, by name, endpoint and categories.
        /// </summary>
        private static readonly AgentDevice[] KnownDevices =
        {
            Device("FileImport", "/FileImport", AllCategories),
            Device("PhosphorPlateFileImport", "/MultiFileImport", AgentCategory.PhosphorPlate),
            Device("Simulation", "/Simulation", AllCategories),
            Device("PhosphorPlateSimulation", "/PhosphorPlateSimulation", AgentCategory.PhosphorPlate),
            Device("GenericIntraoralCamera", "/IntraoralCamera", AgentCategory.IntraoralCamera),
            Device("DexisDexcam3", "/IntraoralCamera", AgentCategory.IntraoralCamera),
            Device("DigitalDocIris", "/IntraoralCamera", AgentCategory.IntraoralCamera),
            Device("SoProActeon", "/IntraoralCamera", AgentCategory.IntraoralCamera),
            Device("DexisCariVu", "/LegacyIntraoralCamera", AgentCategory.IntraoralCamera),
            Device("DexisDexcam4", "/LegacyIntraoralCamera", AgentCategory.IntraoralCamera),
            Device("LegacyCaptureDevice", "/LegacyIntraoralCamera", AgentCategory.IntraoralCamera),
            Device("CarestreamCS7600", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("DenoptixQst", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("DigoraOptime", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("GxPicturePhosphorPlate", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("Gxps500", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("InstruExpress", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("InstruOrigo", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("KavoSe", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("KavoSeOne", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("ScanX", "/PhosphorPlate", AgentCategory.PhosphorPlate, AgentCategory.Panoramic, AgentCategory.Cephalometric),
            Device("SoProPsPix", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("VistaScan", "/PhosphorPlate", AgentCategory.PhosphorPlate),
            Device("KavoDevices", "/ConeBeam", AgentCategory.ThreeDeeVolume),
            Device("Owandy", "/ConeBeam", AgentCategory.ThreeDeeVolume),
            Device("ActeonAisSoftware", "/SoftwareBridge", BridgeCategories),
            Device("CarestreamSoftware", "/SoftwareBridge", BridgeCategories),
            Device("DSCoreSoftware", "/SoftwareBridge", BridgeCategories),
            Device("DexisSoftware", "/SoftwareBridge", BridgeCategories),
            Device("DtxStudioSoftware", "/SoftwareBridge", BridgeCategories),
            Device("ImageWorksSoftware", "/SoftwareBridge", BridgeCategories),
            Device("JMoritaSoftware", "/SoftwareBridge", BridgeCategories),
            Device("PrexionSoftware", "/SoftwareBridge", AgentCategory.ThreeDeeVolume),
            Device("RomexisSoftware", "/SoftwareBridge", BridgeCategories),
            Device("ShadewaveSoftware", "/SoftwareBridge", AgentCategory.IntraoralCamera, AgentCategory.DigitalCamera),
            Device("SidexisSoftware", "/SoftwareBridge", BridgeCategories),
            Device("VatechSoftware", "/SoftwareBridge", BridgeCategories),
            Device("VixWinSoftware", "/SoftwareBridge", BridgeCategories),
            Device("iTeroSoftware", "/SoftwareBridge", AgentCategory.ThreeDeeModel),
            Device("AgentNative", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Acuity", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("CARINA", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("ClioPrime", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("DCAir", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Dexis", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Duo", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("e2v", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("EzSensor", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("GEM", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("GxPictureSensor", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Hamamatsu", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Handy", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("IRayPluto", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Jazz", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("OwandySensor", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Schick", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("Sirona", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("VisualixEhd", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("VisualixGxs", "/IntraoralSensor", AgentCategory.DigitalSensor),
            Device("DigeXam", "/DigitalPanCeph", AgentCategory.Panoramic, AgentCategory.Cephalometric),
            Device("GxPicture", "/DigitalPanCeph", AgentCategory.Panoramic, AgentCategory.Cephalometric),
            Device("Gxdp300", "/DigitalPanCeph", AgentCategory.Panoramic, AgentCategory.Cephalometric),
            Device("Gxdp700", "/DigitalPanCeph", AgentCategory.Panoramic, AgentCategory.Cephalometric),
            Device("Orthoralix", "/DigitalPanCeph", AgentCategory.Panoramic, AgentCategory.Cephalometric),
            Device("Planmeca", "/DigitalPanCeph", AgentCategory.Panoramic, AgentCategory.Cephalometric)
        };

        /// <summary>
        /// The devices the settings enable.
        /// </summary>
        public static IEnumerable<AgentDevice> Devices =>
            KnownDevices.Where(device => SimulationDevices.Contains(device.Name)
                ? AgentSettings.EnableSimulationDevices
                : AgentSettings.IsDeviceEnabled(device.Name, DefaultDevices.Contains(device.Name)));

        /// <summary>
        /// Returns the deferred Where query itself, not a snapshot. A settings change therefore
        /// shows in the next enumeration without rebuilding anything, and two enumerations can
        /// differ if the settings change between them.
        /// </summary>
        protected override IEnumerable<AgentDevice> GetDevices()
        {
            return Devices;
        }

        /// <summary>
        /// When a call passes AllCategories or BridgeCategories, the params parameter receives that
        /// same array instance. Every device built from it then shares one Categories array, so
        /// writing into one device's Categories would change all of them. A call with separate
        /// strings gets a fresh array; ScanX, for example, gets one with three entries.
        /// </summary>
        private static AgentDevice Device(string name, string endpoint, params string[] categories)
        {
            return new AgentDevice { Name = name, Endpoint = endpoint, Categories = categories };
        }
    }
}
