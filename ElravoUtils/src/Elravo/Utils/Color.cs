// Elravo.Utils.Color is a namespace: files alias it ("using Color = Elravo.Utils.Color;") without
// using a member, and a type named Color in Elravo.Utils would clash with the Color types of the
// files that import Elravo.Utils beside other namespaces.
namespace Elravo.Utils.Color
{
    /// <summary>
    /// Keeps the namespace Elravo.Utils.Color in existence.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
