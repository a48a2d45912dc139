using System.Xml;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// Text written as a CDATA section.
	/// </summary>
	public class QmlCDataNode : QmlTextNodeBase
	{
		public QmlCDataNode(string aText)
			: base(aText)
		{
		}

		/// <summary>
		/// A reader turns CR in CDATA into line feeds, so such text is written as escaped text,
		/// which keeps it unchanged.
		/// </summary>
		internal override void WriteTo(XmlWriter aWriter, QmlWriteSettings aSettings)
		{
			if (Text.IndexOf('\r') >= 0)
			{
				aWriter.WriteString(Text);
			}
			else
			{
				aWriter.WriteCData(Text);
			}
		}
	}
}
