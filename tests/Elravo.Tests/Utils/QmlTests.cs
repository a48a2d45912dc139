/*
 * Tests the QML document classes. Text, CDATA and smart text with awkward content must read back
 * unchanged through the string, byte and stream paths. Other tests cover the child and attribute
 * indexers with their defaults, tag path selection below a node, and a file round trip with
 * prefixes, a comment, an XML declaration and tab indentation. The last test also checks the
 * canonical single-element form with sorted attributes.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Elravo.Utils.Qml;
using Xunit;

namespace Elravo.Tests.Utils
{
	public class QmlTests
	{
		/// <summary>
		/// Markup, quotes, an entity, CRLF, a tab and the sequence ]]&gt;, which XML does not allow
		/// raw inside a CDATA section.
		/// </summary>
		private const string cAwkward = "<a href=\"x\">'&amp;'</a>\r\n\tline2 ]]> end";

		private static QmlDocument CreateSample()
		{
			var lDoc = new QmlDocument();
			// A null attribute value is not written and reads back as null.
			lDoc.AddNode(new QmlElementNode("Response", "Attr", cAwkward, "Null", null));
			var lText = new QmlElementNode("Text");
			lText.AddText(cAwkward);
			var lCData = new QmlElementNode("ErrorText");
			lCData.AddNode(new QmlCDataNode(cAwkward));
			var lSmart = new QmlElementNode("StatusCode", "Value", "108");
			// The smart text holds < and &; the check below shows it is stored as a single CDATA
			// node.
			lSmart.AddSmartText("a < b && c");
			lDoc.DocumentElement.AddNode(lText);
			lDoc.DocumentElement.AddNode(lCData);
			lDoc.DocumentElement.AddNode(lSmart);
			// Empty gets a null Value and no children, so it reads back with neither.
			lDoc.DocumentElement.AddNode("Empty", "Value", null);
			return lDoc;
		}

		[Fact]
		public void WrittenForms_ReadBackUnchanged()
		{
			QmlDocument lDoc = CreateSample();
			var lBuffered = (MemoryStream)lDoc.ToStream();
			var lCopies = new[]
			{
				QmlDocument.CreateFromString(lDoc.ToString()),
				QmlDocument.CreateFromStream(new MemoryStream(lDoc.GetBytes())),
				QmlDocument.CreateFromStream(new MemoryStream(lBuffered.GetBuffer(), 0, (int)lBuffered.Length))
			};

			foreach (QmlDocument lCopy in lCopies)
			{
				QmlElementNode lRoot = lCopy.DocumentElement;
				Assert.Equal("Response", lRoot.TagName);
				Assert.Equal(cAwkward, lRoot.Attributes["Attr"]);
				Assert.Null(lRoot.Attributes["Null"]);
				Assert.Equal(cAwkward, lRoot["Text"].InnerText);
				Assert.Equal(cAwkward, lRoot["ErrorText"].InnerText);
				Assert.Equal("a < b && c", lRoot["StatusCode"].InnerText);
				Assert.IsType<QmlCDataNode>(lRoot["StatusCode"].Nodes.Single());
				Assert.Empty(lRoot["Empty"].Nodes);
				Assert.Null(lRoot["Empty", "Value"]);
			}
		}

		[Fact]
		public void Indexers_GiveChildrenAttributesAndDefaults()
		{
			QmlElementNode lRoot = QmlDocument.CreateFromString(
				"<Root><Envelope><Tags Value=\"t\"/><Code Value=\"12\" Bad=\"x\"/></Envelope><Properties>A=1</Properties></Root>").DocumentElement;
			QmlElementNode lEnvelope = lRoot["Envelope"];

			Assert.Null(lRoot["Missing"]);
			Assert.Equal("t", lEnvelope["Tags", "Value"]);
			Assert.Null(lEnvelope["Tags", "Other"]);
			Assert.Null(lEnvelope["Missing", "Value"]);
			Assert.Equal("d", lEnvelope["Missing", "Value", "d"]);
			// An empty attribute name gives the child's inner text instead of an attribute.
			Assert.Equal("A=1", lRoot["Properties", string.Empty]);
			Assert.Null(lRoot["Missing", string.Empty]);

			QmlAttributes lAttributes = lEnvelope["Code"].Attributes;
			// Value parses as 12; Bad is not a number and None is absent, so both give -1.
			Assert.Equal(12, lAttributes["Value", -1]);
			Assert.Equal(-1, lAttributes["Bad", -1]);
			Assert.Equal(-1, lAttributes["None", -1]);
			Assert.Null(lAttributes["None", null]);
			// Setting an existing attribute keeps its place and Add appends, as the order Value,
			// Bad, New shows.
			lAttributes["Bad"] = "y";
			lAttributes.Add("New", "z");
			Assert.Equal(new[] { "Value=12", "Bad=y", "New=z" }, lAttributes.Select(aPair => aPair.Key + "=" + aPair.Value).ToArray());
		}

		[Fact]
		public void Selection_FollowsTagPathsBelowTheNode()
		{
			QmlDocument lDoc = QmlDocument.CreateFromString(
				"<TalmeviaLicenseFile><Content><Global/><Licenses><License N=\"1\"/><!--c--><License N=\"2\"/></Licenses>" +
				"<Licenses><License N=\"3\"/></Licenses></Content></TalmeviaLicenseFile>");
			QmlElementNode lRoot = lDoc.DocumentElement;

			// The document indexer by root tag gives the same element instance.
			Assert.Same(lRoot, lDoc["TalmeviaLicenseFile"]);
			// A leading slash still starts at this node, not at the document, and both Licenses
			// elements are followed, giving 1, 2 and 3.
			Assert.Equal(new[] { "1", "2", "3" }, lRoot.SelectNodes("/Content/Licenses/License").Select(aNode => aNode.Attributes["N"]).ToArray());
			Assert.Equal(3, lRoot["Content"].SelectNodes("Licenses/License").Count);
			Assert.Equal("Global", lRoot.SelectSingleNode("/Content/Global").TagName);
			Assert.Null(lRoot.SelectSingleNode("/Content/Licensee"));
			Assert.Empty(lRoot.SelectNodes("Content/Missing/License"));
			// SelectNodes without a path skips the comment, while Nodes counts it: two against
			// three.
			Assert.Equal(2, lRoot["Content"]["Licenses"].SelectNodes().Count);
			Assert.Equal(3, lRoot["Content"]["Licenses"].Nodes.Count);
		}

		[Fact]
		public void Prefixes_CommentsAndSettings_SurviveFileRoundTrip()
		{
			var lDoc = new QmlDocument() { WriteXmlDeclaration = true };
			lDoc.AddNode(new QmlElementNode("Export", "xmlns:n", "urn:n", "xmlns", "urn:d"));
			var lNote = new QmlElementNode("n:Note", "n:Id", "5", "b", "2", "a", "1");
			lNote.AddNode(new QmlElementNode("Content", "xml:space", "preserve"));
			lNote["Content"].AddText("  text  ");
			lDoc.DocumentElement.AddNode(new QmlCommentNode(" note "));
			lDoc.DocumentElement.AddNode(lNote);

			string lPath = Path.GetTempFileName();
			try
			{
				lDoc.SaveToFile(lPath, new QmlWriteSettings { IndentionMode = IndentionMode.Tabs, DeclarationEncoding = new UTF8Encoding(true) });
				byte[] lBytes = File.ReadAllBytes(lPath);
				// EF BB BF is the UTF-8 byte order mark that UTF8Encoding(true) asks for.
				Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, lBytes.Take(3).ToArray());
				// Tab indentation puts Note on its own line, one tab deep.
				Assert.Contains("\n\t<n:Note", Encoding.UTF8.GetString(lBytes));

				// Comments are kept on reading, so the comment node comes back first.
				QmlDocument lRead = QmlDocument.CreateFromFile(lPath, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = false });
				Assert.True(lRead.WriteXmlDeclaration);
				QmlElementNode lReadNote = lRead.DocumentElement["n:Note"];
				Assert.IsType<QmlCommentNode>(lRead.DocumentElement.Nodes[0]);
				Assert.Equal("5", lReadNote.Attributes["n:Id"]);
				Assert.Equal("urn:n", lRead.DocumentElement.Attributes["xmlns:n"]);
				Assert.Equal("preserve", lReadNote["Content", "xml:space"]);
				// The padded text keeps its leading and trailing spaces.
				Assert.Equal("  text  ", lReadNote["Content"].InnerText);

				// Sorted attributes, no indentation: the canonical bytes of a signed element.
				string lCanonical = Encoding.UTF8.GetString(lReadNote.GetBytes(new QmlWriteSettings
				{
					IndentionMode = IndentionMode.Off,
					AttributeOrderer = new QmlSortedAttributeOrderer()
				}));
				// Attributes come in ordinal order a, b, n:Id, xmlns:n; the n prefix declared on
				// the parent is written on the element so that it stands alone.
				Assert.StartsWith("<n:Note a=\"1\" b=\"2\" n:Id=\"5\" xmlns:n=\"urn:n\"", lCanonical);
				// For the same reason, the parent's default namespace appears on Content.
				Assert.EndsWith("><Content xml:space=\"preserve\" xmlns=\"urn:d\">  text  </Content></n:Note>", lCanonical);
			}
			finally
			{
				// The temp file is removed even when an assertion fails.
				File.Delete(lPath);
			}
		}
	}
}
