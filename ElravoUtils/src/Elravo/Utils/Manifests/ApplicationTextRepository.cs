namespace Elravo.Utils.Manifests
{
	/// <summary>
	/// Gives the texts of the application by their localisation ids. No text tables ship with the
	/// programs, so every id is unknown and comes back unchanged; the caller formats the result
	/// with the same arguments.
	/// </summary>
	public class ApplicationTextRepository
	{
		public string LocalizeString(string aId, params object[] aArgs)
		{
			return aId;
		}
	}
}
