/*
 * Answers the Agent endpoint's device query: a "ListDevices" message gets back, under the same
 * message name, the devices a subclass yields from GetDevices, and every other message gets an
 * "Error" reply. DeviceNameMap is one static dictionary shared by all sessions, mapping device
 * names to display names. Because the getter returns the dictionary itself, code elsewhere can add
 * or change entries.
 */
using System.Collections.Generic;
using System.Linq;
using Agent.Common.Models;

namespace Agent.Common.Behaviors
{
    /// <summary>
    /// The Agent endpoint: "ListDevices" is answered with the devices this agent offers; any
    /// other message is an error.
    /// </summary>
    public abstract class AgentBehaviorBase : LoggedBehavior
    {
        /// <summary>
        /// Display names of the device names that are not plain words.
        /// </summary>
        public static Dictionary<string, string> DeviceNameMap { get; } = new Dictionary<string, string>
        {
            { "FileImport", "File Import" },
            { "PhosphorPlateFileImport", "Phosphor Plate File Import" },
            { "Simulation", "Simulation" },
            { "PhosphorPlateSimulation", "Phosphor Plate Simulation" },
            { "GenericIntraoralCamera", "Generic Intraoral Camera" },
            { "DexisDexcam3", "DEXIS DexCAM 3" },
            { "DexisDexcam4", "DEXIS DexCAM 4" },
            { "DexisCariVu", "DEXIS CariVu" },
            { "DigitalDocIris", "Digital Doc IRIS" },
            { "SoProActeon", "Acteon SoPro" },
            { "LegacyCaptureDevice", "Video Capture Device" },
            { "CarestreamCS7600", "Carestream CS 7600" },
            { "DenoptixQst", "Gendex DenOptix QST" },
            { "DigoraOptime", "Soredex Digora Optime" },
            { "GxPicturePhosphorPlate", "Gendex GXPS-500 (GxPicture)" },
            { "Gxps500", "Gendex GXPS-500" },
            { "InstruExpress", "Instrumentarium Express" },
            { "InstruOrigo", "Instrumentarium Express Origo" },
            { "KavoSe", "KaVo Scan eXam" },
            { "KavoSeOne", "KaVo Scan eXam One" },
            { "ScanX", "Air Techniques ScanX" },
            { "SoProPsPix", "Acteon PSPIX" },
            { "VistaScan", "Dürr VistaScan" },
            { "KavoDevices", "KaVo 3D" },
            { "Owandy", "Owandy 3D" },
            { "ActeonAisSoftware", "Acteon AIS" },
            { "CarestreamSoftware", "Carestream Imaging" },
            { "DSCoreSoftware", "DS Core" },
            { "DexisSoftware", "DEXIS" },
            { "DtxStudioSoftware", "DTX Studio" },
            { "ImageWorksSoftware", "ImageWorks" },
            { "JMoritaSoftware", "J. Morita i-Dixel" },
            { "PrexionSoftware", "PreXion" },
            { "RomexisSoftware", "Planmeca Romexis" },
            { "ShadewaveSoftware", "Shadewave" },
            { "SidexisSoftware", "Sidexis" },
            { "VatechSoftware", "Vatech EzDent" },
            { "VixWinSoftware", "VixWin" },
            { "iTeroSoftware", "iTero" }
        };

        /// <summary>
        /// LoggedBehavior calls this only after the text frame has parsed to an AgentMessage with a
        /// non-empty Message. Any exception thrown here, including one from GetDevices, is caught
        /// there and sent back as an "Error" message.
        /// </summary>
        protected override void OnMessage(AgentMessage agentMessage)
        {
            // This is ordinary string equality, so it is case-sensitive: a message differing only
            // in letter case takes the error branch.
            if (agentMessage.Message == AgentMessageType.ListDevices)
            {
                // ToArray runs the GetDevices sequence here, on the session's message thread. The
                // array is never null, so SendAgentMessage serializes it as Data; no devices gives
                // an empty array, not missing data.
                SendAgentMessage(AgentMessageType.ListDevices, GetDevices().ToArray());
            }
            else
            {
                // Error logs the text and sends it as the data of an "Error" message; the session
                // stays open.
                Error($"Unknown message: {agentMessage.Message} in {BehaviorName}.");
            }
        }

        /// <summary>
        /// The devices to list, as the program's settings enable them.
        /// </summary>
        protected abstract IEnumerable<AgentDevice> GetDevices();
    }
}
