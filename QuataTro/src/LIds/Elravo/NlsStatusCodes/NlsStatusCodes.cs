/*
 * Holds the text keys for the NlsStatusCodes values, with one static class per code holding a
 * Label and, where one exists, a Description constant. Classes are matched to codes by name, not
 * by number, so each class must keep the exact spelling of its enum member.
 */
namespace LIds.Elravo.NlsStatusCodes
{
	/// <summary>
	/// Each class mirrors an NlsStatusCodes enum member by name. Keys follow
	/// "Elravo.NlsStatusCodes.&lt;Name&gt;.Label" and ".Description", and members with only a Label
	/// have no description text.
	/// </summary>
	public static class Ok
	{
		public const string Label = "Elravo.NlsStatusCodes.Ok.Label";
	}
	public static class Busy
	{
		public const string Label = "Elravo.NlsStatusCodes.Busy.Label";
		public const string Description = "Elravo.NlsStatusCodes.Busy.Description";
	}
	public static class InfoPresent
	{
		public const string Label = "Elravo.NlsStatusCodes.InfoPresent.Label";
	}
	/// <summary>
	/// Exception through NotANumber mirror codes 200 to 205; of these, only Exception and Denied
	/// have descriptions.
	/// </summary>
	public static class Exception
	{
		public const string Label = "Elravo.NlsStatusCodes.Exception.Label";
		public const string Description = "Elravo.NlsStatusCodes.Exception.Description";
	}
	public static class NotImplemented
	{
		public const string Label = "Elravo.NlsStatusCodes.NotImplemented.Label";
	}
	public static class TamperedRequest
	{
		public const string Label = "Elravo.NlsStatusCodes.TamperedRequest.Label";
	}
	public static class Denied
	{
		public const string Label = "Elravo.NlsStatusCodes.Denied.Label";
		public const string Description = "Elravo.NlsStatusCodes.Denied.Description";
	}
	public static class MandatoryParameterMissing
	{
		public const string Label = "Elravo.NlsStatusCodes.MandatoryParameterMissing.Label";
	}
	public static class NotANumber
	{
		public const string Label = "Elravo.NlsStatusCodes.NotANumber.Label";
	}
	/// <summary>
	/// DataNotValid through WrongSalesChannel mirror codes 300 to 309, and DataNotValid is the only
	/// one of them without a description.
	/// </summary>
	public static class DataNotValid
	{
		public const string Label = "Elravo.NlsStatusCodes.DataNotValid.Label";
	}
	public static class UnknownKey
	{
		public const string Label = "Elravo.NlsStatusCodes.UnknownKey.Label";
		public const string Description = "Elravo.NlsStatusCodes.UnknownKey.Description";
	}
	public static class RegistrationNotAllowed
	{
		public const string Label = "Elravo.NlsStatusCodes.RegistrationNotAllowed.Label";
		public const string Description = "Elravo.NlsStatusCodes.RegistrationNotAllowed.Description";
	}
	public static class RegistrationCountExceeded
	{
		public const string Label = "Elravo.NlsStatusCodes.RegistrationCountExceeded.Label";
		public const string Description = "Elravo.NlsStatusCodes.RegistrationCountExceeded.Description";
	}
	public static class LicenseExpired
	{
		public const string Label = "Elravo.NlsStatusCodes.LicenseExpired.Label";
		public const string Description = "Elravo.NlsStatusCodes.LicenseExpired.Description";
	}
	public static class CustomerLocked
	{
		public const string Label = "Elravo.NlsStatusCodes.CustomerLocked.Label";
		public const string Description = "Elravo.NlsStatusCodes.CustomerLocked.Description";
	}
	public static class LicenseLocked
	{
		public const string Label = "Elravo.NlsStatusCodes.LicenseLocked.Label";
		public const string Description = "Elravo.NlsStatusCodes.LicenseLocked.Description";
	}
	/// <summary>
	/// Spelled exactly like the enum member ProgramVersionToNew; renaming it here alone would break
	/// the name match.
	/// </summary>
	public static class ProgramVersionToNew
	{
		public const string Label = "Elravo.NlsStatusCodes.ProgramVersionToNew.Label";
		public const string Description = "Elravo.NlsStatusCodes.ProgramVersionToNew.Description";
	}
	public static class Unregistered
	{
		public const string Label = "Elravo.NlsStatusCodes.Unregistered.Label";
		public const string Description = "Elravo.NlsStatusCodes.Unregistered.Description";
	}
	public static class WrongSalesChannel
	{
		public const string Label = "Elravo.NlsStatusCodes.WrongSalesChannel.Label";
		public const string Description = "Elravo.NlsStatusCodes.WrongSalesChannel.Description";
	}
	/// <summary>
	/// SteamLoginRequired and SteamWrongAccount mirror codes 500 and 501. They follow declaration
	/// order, not numeric order, so they sit after the 300 range and before the 400 range.
	/// </summary>
	public static class SteamLoginRequired
	{
		public const string Label = "Elravo.NlsStatusCodes.SteamLoginRequired.Label";
		public const string Description = "Elravo.NlsStatusCodes.SteamLoginRequired.Description";
	}
	public static class SteamWrongAccount
	{
		public const string Label = "Elravo.NlsStatusCodes.SteamWrongAccount.Label";
		public const string Description = "Elravo.NlsStatusCodes.SteamWrongAccount.Description";
	}
	/// <summary>
	/// ServerUnreachable through GatewayError mirror codes 400 to 403, and GatewayError has a label
	/// only.
	/// </summary>
	public static class ServerUnreachable
	{
		public const string Label = "Elravo.NlsStatusCodes.ServerUnreachable.Label";
		public const string Description = "Elravo.NlsStatusCodes.ServerUnreachable.Description";
	}
	public static class ServerException
	{
		public const string Label = "Elravo.NlsStatusCodes.ServerException.Label";
		public const string Description = "Elravo.NlsStatusCodes.ServerException.Description";
	}
	public static class Timeout
	{
		public const string Label = "Elravo.NlsStatusCodes.Timeout.Label";
		public const string Description = "Elravo.NlsStatusCodes.Timeout.Description";
	}
	public static class GatewayError
	{
		public const string Label = "Elravo.NlsStatusCodes.GatewayError.Label";
	}
	/// <summary>
	/// Mirrors the Unknown member, code -1.
	/// </summary>
	public static class Unknown
	{
		public const string Label = "Elravo.NlsStatusCodes.Unknown.Label";
	}
	/// <summary>
	/// Has no same-named member in NlsStatusCodes and holds a description only.
	/// </summary>
	public static class GenericError
	{
		public const string Description = "Elravo.NlsStatusCodes.GenericError.Description";
	}
}
