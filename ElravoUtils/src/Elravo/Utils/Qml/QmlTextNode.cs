using System.Xml;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// Plain text, escaped when written.
	/// </summary>
	public class QmlTextNode : QmlTextNodeBase
	{
		public QmlTextNode(string aText)
			: base(aText)
		{
		}

		internal override void WriteTo(XmlWriter aWriter, QmlWriteSettings aSettings)
		{
			aWriter.WriteString(Text);
		}
	}
}
