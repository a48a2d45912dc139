/*
 * Checks that LicenseManifest reads a license manifest tree into its key, binding key, licensee,
 * global properties and typed licenses, and that VersionInfo deep-clones, writes itself to QML and
 * sorts its items. Manifest builds the document in memory, writes it to text and parses it again,
 * so each assertion sees what a round trip through text yields, including values with "<", "&" and
 * newlines. Lic supplies every License node in the same shape. Item and AssertSame build version
 * items with every field set and compare them field by field.
 */
using System;
using System.Collections.Generic;
using Elravo.Utils.Qml;
using QuataTro.Licensing;
using QuataTro.VersionInfo;
using Xunit;

namespace Elravo.Tests.QuataTroTests
{
	public class LicensingTests
	{
		/// <summary>
		/// Builds one License node: a Type child whose Value attribute holds the type name, and a
		/// Name child whose Guid attribute holds the license Guid.
		/// </summary>
		private static QmlElementNode Lic(Guid aGuid, string aType)
		{
			var lNode = new QmlElementNode("License");
			lNode.AddNode(new QmlElementNode("Type", "Value", aType));
			lNode.AddNode(new QmlElementNode("Name", "Guid", aGuid.ToString()));
			return lNode;
		}

		/// <summary>
		/// A manifest document in the shape SteamWrapper.CreateManifest builds, read back from its text.
		/// </summary>
		private static QmlDocument Manifest(bool aFull)
		{
			// The root carries Version="1"; Global, Licensee and Licenses all sit under a single
			// Content node.
			var lDoc = new QmlDocument("TalmeviaLicenseFile", "Version", "1");
			var lContent = new QmlElementNode("Content");
			var lGlobal = new QmlElementNode("Global");
			var lLicensee = new QmlElementNode("Licensee");
			var lLicenses = new QmlElementNode("Licenses");
			lDoc.DocumentElement.AddNode(lContent);
			lContent.AddNode(lGlobal);
			lContent.AddNode(lLicensee);
			lContent.AddNode(lLicenses);
			lGlobal.AddNode(new QmlElementNode("Key", "Value", "KEY-1"));
			// The binding key comes from the same call the first test repeats, so the expected
			// value is whatever CreateQueryInfo returns on this machine.
			lGlobal.AddNode(new QmlElementNode("BindingKey", "Value", LicenseHelper.CreateQueryInfo()));
			lLicensee.AddNode(new QmlElementNode("Name", "Value", "ACME <Ltd>"));
			lLicenses.AddNode(Lic(LicenseGlobals.LDAPConnector, "Component"));
			// This type name matches no LicenseType; the tests expect HasLicense to answer false
			// for this Guid even though a node for it is present.
			lLicenses.AddNode(Lic(LicenseGlobals.XlsxExport, "NoSuchType"));
			// Without aFull the manifest has no global Properties and no Product license, which
			// the second test relies on to check the empty and null defaults.
			if (aFull)
			{
				var lProperties = new QmlElementNode("Properties");
				// Key=value lines with "&" in a value, to check that escaping survives the text
				// round trip and the value splits at the first "=".
				lProperties.AddSmartText("ServerEdition=Team & more\nSalesChannel=Shop");
				lGlobal.AddNode(lProperties);
				QmlElementNode lProduct = Lic(LicenseGlobals.AwsGuid, "Product");
				// Expiry is stored as a tick count in a string; the Component license has no
				// Expiry, and the test expects DateTime.MaxValue.Ticks for it.
				lProduct.AddNode(new QmlElementNode("Expiry", "Value", new DateTime(2030, 1, 1).Ticks.ToString()));
				var lCustom = new QmlElementNode("Properties");
				lCustom.AddText("Seats=5");
				lProduct.AddNode(lCustom);
				lLicenses.AddNode(lProduct);
			}
			// Serializing and re-parsing makes the tests read the manifest from text rather than
			// from the nodes built above.
			return QmlDocument.CreateFromString(lDoc.ToString());
		}

		[Fact]
		public void Manifest_FromQml_AnswersLicensesLicenseeAndProperties()
		{
			var lManifest = new LicenseManifest(Manifest(true));

			Assert.Equal("KEY-1", lManifest.Key);
			Assert.Equal(LicenseHelper.CreateQueryInfo(), lManifest.BindingKey);
			Assert.Equal("ACME <Ltd>", lManifest.Licensee.DisplayName);
			Assert.Equal("Team & more", lManifest.Properties["ServerEdition", ""]);
			Assert.Equal("Shop", lManifest.Properties["SalesChannel", ""]);
			// Three License nodes are written, but the test expects only two in Licenses, with the
			// Product license also answered by ProductLicense.
			Assert.Equal(2, lManifest.Licenses.Count);
			Assert.True(lManifest.HasLicense(LicenseGlobals.LDAPConnector));
			Assert.False(lManifest.HasLicense(LicenseGlobals.XlsxExport));
			Assert.Equal(LicenseType.Component, lManifest.Licenses[0].Type);
			Assert.Equal(DateTime.MaxValue.Ticks, lManifest.Licenses[0].Expiry);
			Assert.Equal(LicenseGlobals.AwsGuid, lManifest.ProductLicense.Id);
			Assert.Equal(LicenseType.Product, lManifest.ProductLicense.Type);
			Assert.Equal(new DateTime(2030, 1, 1).Ticks, lManifest.ProductLicense.Expiry);
			// The custom Properties text "Seats=5" is expected back as the key "Seats" with the
			// value "5".
			Assert.Equal("5", lManifest.ProductLicense.CustomProperties["Seats"]);
		}

		[Fact]
		public void Manifest_WithoutPropertiesOrProduct_HasEmptyPropertiesAndNoProductLicense()
		{
			var lManifest = new LicenseManifest(Manifest(false));

			Assert.Equal(0, lManifest.Properties.Count);
			// The two-argument indexer returns its second argument when the key is missing, so an
			// absent Properties node yields "".
			Assert.Equal("", lManifest.Properties["ServerEdition", ""]);
			Assert.Null(lManifest.ProductLicense);
			Assert.True(lManifest.HasLicense(LicenseGlobals.LDAPConnector));
		}

		/// <summary>
		/// Each item gets a fresh random ProductGuid and a Notes value containing both "=" and a
		/// newline, so the QML round trip has to keep separator characters inside a value.
		/// </summary>
		private static VersionInfoItem Item(string aProduct, string aPlatform, string aVersion)
		{
			var lItem = new VersionInfoItem
			{
				ProductGuid = Guid.NewGuid(), ProductName = aProduct, PlatformName = aPlatform, VersionNumber = aVersion,
				InfoUrl = "http://127.0.0.1/info", DownloadUrl = "http://127.0.0.1/dl", Fingerprint = "F1",
				TypeTechName = "ServicePack", TypeDisplayNameSuggestion = "Service Pack", Length = 1234567
			};
			lItem.CustomProperties["Notes"] = "a=b\nc";
			return lItem;
		}

		/// <summary>
		/// Both sides are packed into object arrays, so a single Assert.Equal reports every
		/// differing field; CustomProperties are compared through their DumpToString text.
		/// </summary>
		private static void AssertSame(VersionInfoItem aExpected, VersionInfoItem aActual)
		{
			Assert.Equal(
				new object[] { aExpected.ProductGuid, aExpected.ProductName, aExpected.PlatformName, aExpected.VersionNumber, aExpected.InfoUrl, aExpected.DownloadUrl, aExpected.Fingerprint, aExpected.TypeTechName, aExpected.TypeDisplayNameSuggestion, aExpected.Length, aExpected.CustomProperties.DumpToString() },
				new object[] { aActual.ProductGuid, aActual.ProductName, aActual.PlatformName, aActual.VersionNumber, aActual.InfoUrl, aActual.DownloadUrl, aActual.Fingerprint, aActual.TypeTechName, aActual.TypeDisplayNameSuggestion, aActual.Length, aActual.CustomProperties.DumpToString() });
		}

		/// <summary>
		/// GetServerInfo clones the server's version info, filters the clone and writes it.
		/// </summary>
		[Fact]
		public void VersionInfo_ClonesDeep_AndWritesItsItems()
		{
			var lInfo = new VersionInfo();
			lInfo.Items.Add(Item("Server", "x64", "2.3.1"));
			lInfo.Items.Add(Item("Client", "x86", "1.0"));

			// The clone is then changed at three depths: a nested dictionary value, a scalar field
			// and the item list. The original has to keep all three, which shows the copy is deep.
			var lClone = (VersionInfo)lInfo.Clone();
			lClone.Items[0].CustomProperties["Notes"] = "changed";
			lClone.Items[0].VersionNumber = "9";
			lClone.Items.RemoveAt(1);
			Assert.Equal(2, lInfo.Items.Count);
			Assert.Equal("a=b\nc", lInfo.Items[0].CustomProperties["Notes"]);
			Assert.Equal("2.3.1", lInfo.Items[0].VersionNumber);

			var lDoc = new QmlDocument("Content");
			lInfo.AddToQml(lDoc.DocumentElement);
			// The written QML is re-parsed before reading, and the VersionInfos node is looked up
			// by the tag constant, so a renamed tag still matches.
			QmlElementNode lNode = QmlDocument.CreateFromString(lDoc.ToString()).DocumentElement[VersionInfo.TagVersionInfos];
			var lRead = new List<VersionInfoItem>();
			foreach (QmlElementNode lItemNode in lNode.SelectNodes(VersionInfoItem.TagVersionInfo))
			{
				var lItem = new VersionInfoItem();
				lItem.ReadFromQml(lItemNode);
				lRead.Add(lItem);
			}
			Assert.Equal(2, lRead.Count);
			AssertSame(lInfo.Items[0], lRead[0]);
			AssertSame(lInfo.Items[1], lRead[1]);

			// items sort by product, then platform, then newest version first
			lRead.Add(Item("Client", "x86", "1.2"));
			// Trace: Client/x86/1.2 and Client/x86/1.0 come before Server/x64/2.3.1 by product,
			// and 1.2 comes before 1.0 because the newer version sorts first.
			lRead.Sort();
			Assert.Equal(new[] { "1.2", "1.0", "2.3.1" }, lRead.ConvertAll(aItem => aItem.VersionNumber));
		}
	}
}
