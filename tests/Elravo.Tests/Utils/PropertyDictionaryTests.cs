/*
 * Tests the text form and the indexers of PropertyDictionary. Dumping and importing must restore
 * any key and value, in order. Importing reads hand-written key=value lines and replaces the old
 * content. Typed indexers fall back to the given default when a key is missing or its text does
 * not parse.
 */
using System.Linq;
using Elravo.Utils.Data;
using Elravo.Utils.Qml;
using Xunit;

namespace Elravo.Tests.Utils
{
	public class PropertyDictionaryTests
	{
		private static PropertyDictionary RoundTrip(PropertyDictionary aSource)
		{
			var lResult = new PropertyDictionary();
			// Importing into a fresh dictionary keeps anything from the source from leaking
			// through.
			lResult.ImportFromString(aSource.DumpToString());
			return lResult;
		}

		[Fact]
		public void DumpAndImport_RestoreAnyValueInOrder()
		{
			var lDoc = new QmlDocument("Row", "Guid", "a\"b'c");
			lDoc.DocumentElement.AddNode(new QmlCDataNode("x<y>&\r\nz"));
			var lSource = new PropertyDictionary();
			lSource["Z"] = "last=first & \"quoted\"";
			// The key holds a line break, an equals sign and a trailing backslash; the value holds
			// CRLF, LF, a literal backslash-n, a control character and a tab, all of which the
			// dump must carry.
			lSource["multi\nline=key\\"] = "line1\r\nline2\n\\n\\\u0001\t";
			lSource["Empty"] = string.Empty;
			lSource["Doc"] = lDoc.ToString();

			PropertyDictionary lCopy = RoundTrip(lSource);

			Assert.Equal(lSource.GetKeyList(), lCopy.GetKeyList());
			foreach (string lKey in lSource.GetKeyList())
			{
				Assert.Equal(lSource[lKey], lCopy[lKey]);
			}
			// The carriage return inside the CDATA section survives both the dump and the QML
			// parse.
			Assert.Equal("x<y>&\r\nz", QmlDocument.CreateFromString(lCopy["Doc"]).DocumentElement.InnerText);
		}

		[Fact]
		public void Import_ReplacesContentAndReadsPlainText()
		{
			var lDict = new PropertyDictionary();
			lDict["IncImg"] = "1";
			// Both CRLF and LF end a line, and only the first equals sign splits. The blank line
			// is skipped, and NoValue, having no equals sign, becomes a key with an empty value:
			// four keys in all.
			lDict.ImportFromString("SalesChannel=SteamStore\r\nPath=C:\\Temp\\x\nExpr=a=b\n\nNoValue");

			Assert.False(lDict.ContainsKey("IncImg"));
			Assert.False(lDict["IncImg", false]);
			Assert.Equal("SteamStore", lDict["SalesChannel"]);
			Assert.Equal("C:\\Temp\\x", lDict["Path"]);
			Assert.Equal("a=b", lDict["Expr"]);
			Assert.Equal(string.Empty, lDict["NoValue"]);
			Assert.Equal(4, lDict.Count);

			lDict.ImportFromString(null);
			Assert.Equal(0, lDict.Count);
		}

		[Fact]
		public void Indexers_GiveDefaultsWhenAbsentOrUnreadable()
		{
			var lDict = new PropertyDictionary();
			lDict["b1"] = "1";
			lDict["b0"] = "0";
			lDict["bx"] = "yes";
			lDict["i"] = "-42";
			lDict["ix"] = "4.2";

			Assert.Null(lDict["missing"]);
			Assert.Null(lDict["missing", null]);
			Assert.Equal("d", lDict["missing", "d"]);
			Assert.True(lDict["b1", false]);
			Assert.False(lDict["b0", true]);
			// yes is not read as a bool, so the default true comes back.
			Assert.True(lDict["bx", true]);
			Assert.Equal(-42, lDict["i", 0]);
			// 4.2 does not parse as int, so the default 7 is returned.
			Assert.Equal(7, lDict["ix", 7]);

			// A null value is an absent key: removed, not counted, default on reading.
			lDict["i"] = null;
			Assert.False(lDict.ContainsKey("i"));
			Assert.Equal(5, lDict["i", 5]);
			// From five keys down to four.
			Assert.Equal(4, lDict.Count);
			Assert.False(lDict.Remove("i"));
			Assert.True(lDict.Remove("b1"));
			Assert.Equal(new[] { "b0", "bx", "ix" }, lDict.GetKeyList().ToArray());
		}
	}
}
