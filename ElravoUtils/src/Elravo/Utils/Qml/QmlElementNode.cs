using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Elravo.Utils.Qml
{
	/// <summary>
	/// An element with attributes and an ordered list of child nodes.
	/// </summary>
	public class QmlElementNode : QmlNode, IQmlSerializable
	{
		private const string cXmlNamespace = "http://www.w3.org/XML/1998/namespace";
		private const string cXmlnsNamespace = "http://www.w3.org/2000/xmlns/";

		public QmlElementNode(string aTagName)
		{
			TagName = aTagName;
			Attributes = new QmlAttributes();
			Nodes = new List<QmlNode>();
		}

		/// <summary>
		/// An element with attributes given as name/value pairs.
		/// </summary>
		public QmlElementNode(string aTagName, params string[] aNameValuePairs)
			: this(aTagName)
		{
			AddAttributes(aNameValuePairs);
		}

#region Properties
		/// <summary>
		/// The tag as given, a prefix ("n:Tag") included.
		/// </summary>
		public string TagName { get; private set; }

		public QmlAttributes Attributes { get; private set; }

		public List<QmlNode> Nodes { get; private set; }

		/// <summary>
		/// The joined text of the text and CDATA children.
		/// </summary>
		public string InnerText
		{
			get { return string.Concat(Nodes.OfType<QmlTextNodeBase>().Select(aNode => aNode.Text)); }
		}

		/// <summary>
		/// The first child element with the tag, null when none.
		/// </summary>
		public QmlElementNode this[string aChildTag]
		{
			get { return Nodes.OfType<QmlElementNode>().FirstOrDefault(aNode => aNode.TagName == aChildTag); }
		}

		/// <summary>
		/// The attribute of the first child element with the tag, or, for an empty attribute name,
		/// the child's text; null when the child or the attribute is missing.
		/// </summary>
		public string this[string aChildTag, string aAttributeName]
		{
			get
			{
				QmlElementNode lChild = this[aChildTag];
				if (lChild == null)
				{
					return null;
				}
				return string.IsNullOrEmpty(aAttributeName) ? lChild.InnerText : lChild.Attributes[aAttributeName];
			}
		}

		public string this[string aChildTag, string aAttributeName, string aDefaultValue]
		{
			get { return this[aChildTag, aAttributeName] ?? aDefaultValue; }
		}
#endregion

#region Building
		public void AddNode(QmlNode aNode)
		{
			aNode.Parent = this;
			Nodes.Add(aNode);
		}

		/// <summary>
		/// Adds a child element with one attribute.
		/// </summary>
		public void AddNode(string aTagName, string aAttributeName, string aAttributeValue)
		{
			AddNode(new QmlElementNode(aTagName, aAttributeName, aAttributeValue));
		}

		public void AddAttributes(params string[] aNameValuePairs)
		{
			for (int i = 0; i < aNameValuePairs.Length; i += 2)
			{
				Attributes[aNameValuePairs[i]] = aNameValuePairs[i + 1];
			}
		}

		public void AddText(string aText)
		{
			AddNode(new QmlTextNode(aText));
		}

		/// <summary>
		/// Adds the text as CDATA when it holds markup characters and CDATA keeps it unchanged,
		/// else as escaped text.
		/// </summary>
		public void AddSmartText(string aText)
		{
			if (aText != null && aText.IndexOfAny(new[] { '<', '>', '&' }) >= 0 && aText.IndexOf('\r') < 0 && !aText.Contains("]]>"))
			{
				AddNode(new QmlCDataNode(aText));
			}
			else
			{
				AddText(aText);
			}
		}

		/// <summary>
		/// Appends this element to aParent.
		/// </summary>
		public void AddToQml(QmlElementNode aParent)
		{
			aParent.AddNode(this);
		}
#endregion

#region Selection
		/// <summary>
		/// All child elements.
		/// </summary>
		public QmlNodeList SelectNodes()
		{
			var lResult = new QmlNodeList();
			lResult.AddRange(Nodes.OfType<QmlElementNode>());
			return lResult;
		}

		/// <summary>
		/// The elements reached from this node by a "/"-separated path of tags, each step taking
		/// every matching child. A leading "/" also starts at this node.
		/// </summary>
		public QmlNodeList SelectNodes(string aPath)
		{
			var lResult = new QmlNodeList();
			lResult.Add(this);
			foreach (string lTag in aPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var lNext = new QmlNodeList();
				foreach (QmlElementNode lNode in lResult)
				{
					lNext.AddRange(lNode.Nodes.OfType<QmlElementNode>().Where(aNode => aNode.TagName == lTag));
				}
				lResult = lNext;
			}
			return lResult;
		}

		/// <summary>
		/// The first element SelectNodes finds, null when none.
		/// </summary>
		public QmlElementNode SelectSingleNode(string aPath)
		{
			return SelectNodes(aPath).FirstOrDefault();
		}
#endregion

#region Writing
		/// <summary>
		/// The element written with the settings.
		/// </summary>
		public byte[] GetBytes(QmlWriteSettings aSettings)
		{
			using (var lStream = new MemoryStream())
			{
				Save(lStream, aSettings);
				return lStream.ToArray();
			}
		}

		public override string ToString()
		{
			var lText = new StringWriter();
			Write(lText, new QmlWriteSettings());
			return lText.ToString();
		}

		internal void Save(Stream aStream, QmlWriteSettings aSettings)
		{
			var lXmlSettings = CreateXmlSettings(aSettings);
			lXmlSettings.Encoding = aSettings.DeclarationEncoding ?? new UTF8Encoding(false);
			using (XmlWriter lWriter = XmlWriter.Create(aStream, lXmlSettings))
			{
				WriteTo(lWriter, aSettings);
			}
		}

		internal void Write(TextWriter aTextWriter, QmlWriteSettings aSettings)
		{
			using (XmlWriter lWriter = XmlWriter.Create(aTextWriter, CreateXmlSettings(aSettings)))
			{
				WriteTo(lWriter, aSettings);
			}
		}

		protected virtual XmlWriterSettings CreateXmlSettings(QmlWriteSettings aSettings)
		{
			return new XmlWriterSettings()
			{
				Indent = aSettings.IndentionMode == IndentionMode.Tabs,
				IndentChars = "\t",
				// Entities for CR (and line breaks in attributes) let every text read back unchanged.
				NewLineHandling = NewLineHandling.Entitize,
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Auto,
				CloseOutput = false
			};
		}

		internal override void WriteTo(XmlWriter aWriter, QmlWriteSettings aSettings)
		{
			string lPrefix, lLocalName;
			SplitName(TagName, out lPrefix, out lLocalName);
			aWriter.WriteStartElement(lPrefix, lLocalName, LookupNamespace(lPrefix) ?? string.Empty);

			IEnumerable<KeyValuePair<string, string>> lAttributes = Attributes;
			if (aSettings.AttributeOrderer != null)
			{
				lAttributes = aSettings.AttributeOrderer.Order(lAttributes);
			}
			foreach (var lAttribute in lAttributes)
			{
				if (lAttribute.Value == null)
				{
					continue;
				}
				SplitName(lAttribute.Key, out lPrefix, out lLocalName);
				if (lAttribute.Key == "xmlns")
				{
					aWriter.WriteAttributeString(null, "xmlns", cXmlnsNamespace, lAttribute.Value);
				}
				else if (lPrefix.Length == 0)
				{
					aWriter.WriteAttributeString(lLocalName, lAttribute.Value);
				}
				else
				{
					aWriter.WriteAttributeString(lPrefix, lLocalName, LookupNamespace(lPrefix), lAttribute.Value);
				}
			}

			foreach (QmlNode lNode in Nodes)
			{
				lNode.WriteTo(aWriter, aSettings);
			}

			if (Nodes.Count == 0 && !aSettings.PreferEmptyElement)
			{
				aWriter.WriteFullEndElement();
			}
			else
			{
				aWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// The namespace a prefix ("" for the default) stands for at this element, from the
		/// xmlns attributes of the element and its ancestors; null when undeclared.
		/// </summary>
		private string LookupNamespace(string aPrefix)
		{
			if (aPrefix == "xml")
			{
				return cXmlNamespace;
			}
			if (aPrefix == "xmlns")
			{
				return cXmlnsNamespace;
			}
			string lDeclaration = aPrefix.Length == 0 ? "xmlns" : "xmlns:" + aPrefix;
			for (QmlElementNode lNode = this; lNode != null; lNode = lNode.Parent)
			{
				string lNamespace = lNode.Attributes[lDeclaration];
				if (lNamespace != null)
				{
					return lNamespace;
				}
			}
			return null;
		}

		private static void SplitName(string aName, out string aPrefix, out string aLocalName)
		{
			int lColon = aName.IndexOf(':');
			aPrefix = lColon < 0 ? string.Empty : aName.Substring(0, lColon);
			aLocalName = aName.Substring(lColon + 1);
		}
#endregion
	}
}
