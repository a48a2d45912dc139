namespace Elravo.Utils.Debug
{
	/// <summary>
	/// Keeps the namespace that QuataTro's NlsWebClient imports; it uses no type from it.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
