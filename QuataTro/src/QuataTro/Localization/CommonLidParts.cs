/*
 * Suffixes appended to a text key to select its self, caption, description or default-name entry.
 */
namespace QuataTro.Localization
{
	public static class CommonLidParts
	{
		public const string Self = "._Self_";
		public const string Caption = ".Caption";
		public const string Description = ".Description";

		public const string NewObjectDisplayName = ".Default";
	}
}
