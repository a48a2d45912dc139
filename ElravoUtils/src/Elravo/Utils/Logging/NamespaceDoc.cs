namespace Elravo.Utils.Logging
{
	/// <summary>
	/// Keeps the namespace that the server's CloseProjectImpl, DebugInfoImpl, InitiateTerminateAllClaimsImpl
	/// and SetPartitioningModeImpl import; they use no type from it.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
