/*
 * Holds the display-name text keys for license kinds, each as a string constant in a static class
 * named after the license.
 */
namespace LIds.Elravo.LicenseNames
{
	/// <summary>
	/// Each class holds one display-name text key in the form
	/// "Elravo.LicenseNames.&lt;Class&gt;.DisplayName". The class name and the key segment must
	/// agree.
	/// </summary>
	public static class XlsxExport
	{
		/// <summary>
		/// XlsxExport, XmlExport and CommercialUse share their names with the LicenseGlobals
		/// members that SteamWrapper.CreateManifest adds as license components.
		/// </summary>
		public const string DisplayName = "Elravo.LicenseNames.XlsxExport.DisplayName";
	}

	public static class ApiUsage
	{
		public const string DisplayName = "Elravo.LicenseNames.ApiUsage.DisplayName";
	}

	public static class XmlExport
	{
		public const string DisplayName = "Elravo.LicenseNames.XmlExport.DisplayName";
	}

	public static class CommercialUse
	{
		public const string DisplayName = "Elravo.LicenseNames.CommercialUse.DisplayName";
	}

	public static class DraftMultiUserLicense
	{
		public const string DisplayName = "Elravo.LicenseNames.DraftMultiUserLicense.DisplayName";
	}

	public static class DraftViewerLicense
	{
		public const string DisplayName = "Elravo.LicenseNames.DraftViewerLicense.DisplayName";
	}

	public static class UnknownLicense
	{
		public const string DisplayName = "Elravo.LicenseNames.UnknownLicense.DisplayName";
	}

	public static class AccessExport
	{
		public const string DisplayName = "Elravo.LicenseNames.AccessExport.DisplayName";
	}
}
