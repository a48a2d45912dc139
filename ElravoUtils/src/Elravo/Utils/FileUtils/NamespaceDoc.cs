namespace Elravo.Utils.FileUtils
{
	/// <summary>
	/// Keeps the namespace that the server's CommitPartitionLockImpl and DebugInfoImpl import; they use no
	/// type from it.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
