using System.Xml;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// A comment; kept when a document is read and written back.
	/// </summary>
	public class QmlCommentNode : QmlNode
	{
		public QmlCommentNode(string aText)
		{
			Text = aText ?? string.Empty;
		}

#region Properties
		public string Text { get; private set; }
#endregion

		internal override void WriteTo(XmlWriter aWriter, QmlWriteSettings aSettings)
		{
			aWriter.WriteComment(Text);
		}
	}
}
