/*
 * Carries a patient from an incoming agent message into an external imaging program. OnMessage
 * reacts only to "BridgePatient", deserializes the parameters and picks the Dexis or Romexis path
 * from the Bridge name. Either path ends by sending "PatientBridged" back. The Romexis path
 * selects the patient by id and then inserts or updates the record depending on the select result.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using Acquisition_Agent.Wrappers.DexisSoftware;
using Acquisition_Agent.Wrappers.Planmeca;
using Agent.Common;
using Agent.Common.Behaviors;
using Agent.Common.Models;
using GalneZo.Common;

namespace Acquisition_Agent.Behaviors;

public class BridgeBehavior : LoggedBehavior
{
    protected override void OnMessage(AgentMessage agentMessage)
    {
        // Messages other than "BridgePatient" match no case and are ignored.
        switch (agentMessage.Message)
        {
            case "BridgePatient":
                var parameters = MessageBroker.Deserialize<BridgePatientParameters>(agentMessage.Data);

                switch (parameters.Bridge)
                {
                    case "Dexis":
                        BridgeDexis(parameters);
                        break;
                    case "Romexis":
                        BridgeRomexis(parameters);
                        break;
                    default:
                        // An unrecognised bridge name throws instead of replying, so no
                        // "PatientBridged" message is sent.
                        throw new Exception("Unknown bridge.");
                }

                break;
        }
    }

    private void BridgeDexis(BridgePatientParameters parameters)
    {
        // The patient id is formatted with the invariant culture so the number text does not
        // depend on machine locale.
        DexisSoftwareWrapper.OpenDexis(parameters.PatientId.ToString(CultureInfo.InvariantCulture), parameters.LastName, parameters.FirstName,
            parameters.DateOfBirth, parameters.Gender, CancellationToken.None);

        SendAgentMessage("PatientBridged");
    }


    private void BridgeRomexis(BridgePatientParameters parameters)
    {
        // Return code of the select call that sends the flow to inserting a new patient rather
        // than updating one.
        const short PatientNotFound = 3;

        PmBridge.DxStart();

        var newImageCount = new PmBridge.ImageCount();

        // A missing date of birth becomes an empty string; otherwise the epoch-millisecond value
        // is formatted as an eight-digit year, month, day string.
        var dob = parameters.DateOfBirth.HasValue ? parameters.DateOfBirth.Value.ToDateTimeFromEpochMilliseconds()
            .ToString("yyyyMMdd") : string.Empty;
        var patientNum = parameters.PatientId.ToString(CultureInfo.InvariantCulture);
        var ret = PmBridge.DxSelectPatient_Ext(patientNum, ref newImageCount);
        if (ret == PatientNotFound)
        {
            // Patient number and date of birth are passed as ASCII bytes, while the names go as
            // plain strings.
            ret = PmBridge.DxInsertPatientW(Encoding.ASCII.GetBytes(patientNum), parameters.LastName,
                parameters.FirstName, Encoding.ASCII.GetBytes(dob), string.Empty);
            PmBridge.CheckPmBridgeReturn("DxInsertPatientW", ret);
        }
        else
        {
            // Any other select result is checked first, then the existing record is overwritten
            // with the current names and date of birth.
            PmBridge.CheckPmBridgeReturn("DxSelectPatient_Ext", ret);

            ret = PmBridge.DxUpdatePatientW(Encoding.ASCII.GetBytes(patientNum), parameters.LastName,
                parameters.FirstName, Encoding.ASCII.GetBytes(dob), string.Empty);
            PmBridge.CheckPmBridgeReturn("DxUpdatePatientW", ret);
        }

        // Reached only after the insert or update return code has been checked.
        SendAgentMessage("PatientBridged");
    }
}
