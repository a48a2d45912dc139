using System.Xml;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// A node of a Qml document: element, text, CDATA or comment.
	/// </summary>
	public abstract class QmlNode
	{
#region Properties
		/// <summary>
		/// The element the node was added to, null while it stands alone.
		/// </summary>
		internal QmlElementNode Parent { get; set; }
#endregion

		internal abstract void WriteTo(XmlWriter aWriter, QmlWriteSettings aSettings);
	}
}
