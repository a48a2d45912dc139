namespace QuataTro.Manifests
{
	/// <summary>
	/// Keeps the namespace that the XML export plug-in imports; it uses no type from it.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
