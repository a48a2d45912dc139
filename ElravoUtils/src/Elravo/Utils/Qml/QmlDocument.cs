using System.IO;
using System.Linq;
using System.Xml;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// A Qml document: its child nodes are the document element and any comments around it. It is
	/// read and written through System.Xml; texts, CDATA sections and attribute values come back
	/// unchanged from a written document.
	/// </summary>
	public class QmlDocument : QmlElementNode
	{
		private const string cDocumentTag = "#document";

		public QmlDocument()
			: base(cDocumentTag)
		{
		}

		/// <summary>
		/// A document with a document element carrying the given attribute name/value pairs.
		/// </summary>
		public QmlDocument(string aRootTag, params string[] aAttributePairs)
			: this()
		{
			AddNode(new QmlElementNode(aRootTag, aAttributePairs));
		}

#region Properties
		/// <summary>
		/// The first element added, null while there is none.
		/// </summary>
		public QmlElementNode DocumentElement
		{
			get { return Nodes.OfType<QmlElementNode>().FirstOrDefault(); }
		}

		/// <summary>
		/// Whether "&lt;?xml ...?&gt;" is written; set when a read document had one.
		/// </summary>
		public bool WriteXmlDeclaration { get; set; }
#endregion

#region Reading
		public static QmlDocument CreateFromString(string aText)
		{
			using (XmlReader lReader = XmlReader.Create(new StringReader(aText), new XmlReaderSettings()))
			{
				return Read(lReader);
			}
		}

		public static QmlDocument CreateFromStream(Stream aStream)
		{
			return CreateFromStream(aStream, new XmlReaderSettings());
		}

		public static QmlDocument CreateFromStream(Stream aStream, XmlReaderSettings aSettings)
		{
			using (XmlReader lReader = XmlReader.Create(aStream, aSettings))
			{
				return Read(lReader);
			}
		}

		public static QmlDocument CreateFromFile(string aPath, XmlReaderSettings aSettings)
		{
			using (Stream lStream = File.OpenRead(aPath))
			{
				return CreateFromStream(lStream, aSettings);
			}
		}

		private static QmlDocument Read(XmlReader aReader)
		{
			var lDocument = new QmlDocument();
			QmlElementNode lCurrent = lDocument;
			while (aReader.Read())
			{
				switch (aReader.NodeType)
				{
					case XmlNodeType.XmlDeclaration:
						lDocument.WriteXmlDeclaration = true;
						break;
					case XmlNodeType.Element:
						{
							var lElement = new QmlElementNode(aReader.Name);
							bool lIsEmpty = aReader.IsEmptyElement;
							if (aReader.MoveToFirstAttribute())
							{
								do
								{
									lElement.Attributes[aReader.Name] = aReader.Value;
								}
								while (aReader.MoveToNextAttribute());
								aReader.MoveToElement();
							}
							lCurrent.AddNode(lElement);
							if (!lIsEmpty)
							{
								lCurrent = lElement;
							}
							break;
						}
					case XmlNodeType.EndElement:
						lCurrent = lCurrent.Parent;
						break;
					case XmlNodeType.Text:
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:
						// Text outside the document element is only layout.
						if (lCurrent != lDocument)
						{
							lCurrent.AddText(aReader.Value);
						}
						break;
					case XmlNodeType.CDATA:
						lCurrent.AddNode(new QmlCDataNode(aReader.Value));
						break;
					case XmlNodeType.Comment:
						lCurrent.AddNode(new QmlCommentNode(aReader.Value));
						break;
				}
			}
			return lDocument;
		}
#endregion

#region Writing
		/// <summary>
		/// The document as UTF-8 bytes in a MemoryStream (positioned at its start) whose buffer can
		/// be read.
		/// </summary>
		public Stream ToStream()
		{
			var lStream = new MemoryStream();
			Save(lStream, new QmlWriteSettings());
			lStream.Position = 0;
			return lStream;
		}

		public byte[] GetBytes()
		{
			return GetBytes(new QmlWriteSettings());
		}

		/// <summary>
		/// Writes the document to the file, replacing it.
		/// </summary>
		public void SaveToFile(string aPath, QmlWriteSettings aSettings)
		{
			using (Stream lStream = File.Create(aPath))
			{
				Save(lStream, aSettings);
			}
		}

		/// <summary>
		/// Writes the document with the default settings; the stream stays open.
		/// </summary>
		public void SaveToStream(Stream aStream)
		{
			Save(aStream, new QmlWriteSettings());
		}

		/// <summary>
		/// Writes the document; the declaration names the writer's encoding.
		/// </summary>
		public void WriteTo(TextWriter aWriter, QmlWriteSettings aSettings)
		{
			Write(aWriter, aSettings);
		}

		protected override XmlWriterSettings CreateXmlSettings(QmlWriteSettings aSettings)
		{
			XmlWriterSettings lSettings = base.CreateXmlSettings(aSettings);
			lSettings.OmitXmlDeclaration = !WriteXmlDeclaration;
			lSettings.ConformanceLevel = WriteXmlDeclaration ? ConformanceLevel.Document : ConformanceLevel.Auto;
			return lSettings;
		}

		internal override void WriteTo(XmlWriter aWriter, QmlWriteSettings aSettings)
		{
			foreach (QmlNode lNode in Nodes)
			{
				lNode.WriteTo(aWriter, aSettings);
			}
		}
#endregion
	}
}
