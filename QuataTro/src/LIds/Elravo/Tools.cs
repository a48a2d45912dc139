/*
 * Holds text keys under the QuataTro prefix: one for denied commercial use and a nested set of
 * license status labels.
 */
namespace LIds.Elravo
{
	public static class Tools
	{
		public const string CommercialUseDenied = "QuataTro.CommercialUseDenied";
		

		/// <summary>
		/// Each constant is named after a LicenseState member, and all six members have one.
		/// </summary>
		public static class LicenseStatus
		{
			public const string Unlicensed = "QuataTro.LicenseStatus.Unlicensed";
			public const string Licensed = "QuataTro.LicenseStatus.Licensed";
			public const string LicenseExpired = "QuataTro.LicenseStatus.LicenseExpired";
			public const string LicenseAboutToExpire = "QuataTro.LicenseStatus.LicenseAboutToExpire";
			public const string LicenseInGracePeriod = "QuataTro.LicenseStatus.LicenseInGracePeriod";
			public const string LicenseNeedsVerification = "QuataTro.LicenseStatus.LicenseNeedsVerification";
		}

	}
}
