/*
 * Holds a single resource key string for a description text.
 */
namespace LIds.Elravo.Aws
{
	public static class ClientToOld
	{
		public const string Description = "Elravo.Aws.ClientToOld.Description";
	}
}
