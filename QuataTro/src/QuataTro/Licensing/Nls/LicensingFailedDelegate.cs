/*
 * Declares the callback signatures for busy changes, licensing failures and version information,
 * along with the numeric status codes that licensing failures report.
 */
using System;
using LIds.Elravo;

namespace QuataTro.Licensing.Nls
{
    public delegate void BusyChangedDelegate(object sender, bool aIsBusy);
    public delegate void LicensingFailedDelegate(NlsStatusCodes aStatusCode, string aMessage);
    public delegate void VersionInfoAvailableDelegate(VersionInfo.VersionInfo aVersionInfo);

    /// <summary>
    /// Codes are grouped by hundreds: 0 and 1, then 100, 200 to 205, 300 to 309, 400 to 403 and 500
    /// to 501, with Unknown set apart at -1.
    /// </summary>
    public enum NlsStatusCodes
    {
        Ok = 0,
        Busy = 1,
        InfoPresent = 100,
        Exception = 200,
        NotImplemented = 201,
        TamperedRequest = 202,
        Denied = 203,
        MandatoryParameterMissing = 204,
        NotANumber = 205,
        DataNotValid=300,
        UnknownKey=301,
        RegistrationNotAllowed=302,
        RegistrationCountExceeded=303,
        LicenseExpired=304,
        CustomerLocked=305,
        LicenseLocked=306,
        ProgramVersionToNew = 307,
        Unregistered = 308,
        WrongSalesChannel = 309,
        ServerUnreachable = 400,
        ServerException = 401,
        Timeout = 402,
        GatewayError = 403,

        SteamLoginRequired = 500,
        SteamWrongAccount = 501,

        Unknown = -1
    }
}
