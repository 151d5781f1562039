/*
 * Plain data classes mirroring the iTero JSON. Most responses wrap their payload in a Data
 * property, and a pairing response carries a fresh token set in PairResponseData.OAuthResponse.
 * The only logic is two ToString overrides, which give the ITeroSettingsDialog combo boxes their
 * item text, since those boxes set no display member.
 */
namespace Acquisition_Agent.Wrappers.ITero
{
    // Shapes of the iTero third-party API's JSON, as ITeroWrapper reads and writes them.

    public class TokenResponse
    {
        /// <summary>
        /// The snake_case names match the standard OAuth 2.0 token response fields; expires_in is
        /// in seconds.
        /// </summary>
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
    }

    public class RelatedAccount
    {
        public int AccountId { get; set; }
        public string AccountName { get; set; }

        /// <summary>
        /// Shown in the account list, for example "Main Clinic (42)".
        /// </summary>
        public override string ToString() => $"{AccountName} ({AccountId})";
    }

    public class RelatedAccountsResponse
    {
        public RelatedAccount[] Data { get; set; }
    }

    public class PairRequest
    {
        /// <summary>
        /// The id of the related account chosen for pairing.
        /// </summary>
        public int AccountId { get; set; }
    }

    public class PairResponseData
    {
        public TokenResponse OAuthResponse { get; set; }
    }

    public class PairResponse
    {
        public PairResponseData Data { get; set; }
    }

    public class PracticeDoctor
    {
        public string DoctorId { get; set; }
        public string DoctorName { get; set; }

        /// <summary>
        /// Shown in the doctor list as the name followed by the id in parentheses.
        /// </summary>
        public override string ToString() => $"{DoctorName} ({DoctorId})";
    }

    public class PracticeConfiguration
    {
        public PracticeDoctor[] Doctors { get; set; }
    }

    public class PracticeConfigurationResponse
    {
        public PracticeConfiguration Data { get; set; }
    }

    public class ScanRequest
    {
        public int CompanyId { get; set; }
        public string DoctorId { get; set; }
        public string LicenseNumber { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientLastName { get; set; }
        public string PatientChartNumber { get; set; }
        public string Gender { get; set; }
        public string DateOfBirth { get; set; }
    }

    public class ScanRequestResponse
    {
        /// <summary>The Rx id of the created request.</summary>
        public string Data { get; set; }
    }

    public class PracticeOrder
    {
        public int OrderId { get; set; }
        public string Status { get; set; }
        public string ViewerUrl { get; set; }
    }

    public class PracticeOrderResponse
    {
        public PracticeOrder Data { get; set; }
    }
}
