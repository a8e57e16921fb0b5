namespace Zaltaria.Prodigi.ProdigiCommon.Utils;

/// <summary>
/// Names of the telemetry entries written to the log.
/// </summary>
public static class TelemetryConstants
{
    public static class Files
    {
        public const string LicenseBetaDisclaimer = "LicenseBetaDisclaimer";
        public const string LicenseBetaDisclaimerAccept = "LicenseBetaDisclaimer.Accept";
        public const string LicenseBetaDisclaimerDecline = "LicenseBetaDisclaimer.Decline";
    }
}
