namespace Elravo.Utils.FileUtils
{
	/// <summary>
	/// Keeps the namespace that 001's CommitPartitionLockImpl and DebugInfoImpl import; they use no
	/// type from it.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
