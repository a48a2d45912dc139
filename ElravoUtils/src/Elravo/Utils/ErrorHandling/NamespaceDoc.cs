namespace Elravo.Utils.ErrorHandling
{
	/// <summary>
	/// Keeps the namespace that the comm layer (AclServer.cs) imports; it uses no type from it.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
