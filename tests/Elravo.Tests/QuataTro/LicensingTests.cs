using System;
using Elravo.Utils.Qml;
using QuataTro.Licensing;
using QuataTro.VersionInfo;
using Xunit;

namespace Elravo.Tests.QuataTroTests
{
	public class LicensingTests
	{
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
			lGlobal.AddNode(new QmlElementNode("BindingKey", "Value", LicenseHelper.CreateQueryInfo()));
			lLicensee.AddNode(new QmlElementNode("Name", "Value", "ACME <Ltd>"));
			lLicenses.AddNode(Lic(LicenseGlobals.LDAPConnector, "Component"));
			lLicenses.AddNode(Lic(LicenseGlobals.XlsxExport, "NoSuchType"));
			if (aFull)
			{
				var lProperties = new QmlElementNode("Properties");
				lProperties.AddSmartText("ServerEdition=Team & more\nSalesChannel=Shop");
				lGlobal.AddNode(lProperties);
				QmlElementNode lProduct = Lic(LicenseGlobals.AwsGuid, "Product");
				lProduct.AddNode(new QmlElementNode("Expiry", "Value", new DateTime(2030, 1, 1).Ticks.ToString()));
				var lCustom = new QmlElementNode("Properties");
				lCustom.AddText("Seats=5");
				lProduct.AddNode(lCustom);
				lLicenses.AddNode(lProduct);
			}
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
			Assert.Equal(2, lManifest.Licenses.Count);
			Assert.True(lManifest.HasLicense(LicenseGlobals.LDAPConnector));
			Assert.False(lManifest.HasLicense(LicenseGlobals.XlsxExport));
			Assert.Equal(LicenseType.Component, lManifest.Licenses[0].Type);
			Assert.Equal(DateTime.MaxValue.Ticks, lManifest.Licenses[0].Expiry);
			Assert.Equal(LicenseGlobals.AwsGuid, lManifest.ProductLicense.Id);
			Assert.Equal(LicenseType.Product, lManifest.ProductLicense.Type);
			Assert.Equal(new DateTime(2030, 1, 1).Ticks, lManifest.ProductLicense.Expiry);
			Assert.Equal("5", lManifest.ProductLicense.CustomProperties["Seats"]);
		}

		[Fact]
		public void Manifest_WithoutPropertiesOrProduct_HasEmptyPropertiesAndNoProductLicense()
		{
			var lManifest = new LicenseManifest(Manifest(false));

			Assert.Equal(0, lManifest.Properties.Count);
			Assert.Equal("", lManifest.Properties["ServerEdition", ""]);
			Assert.Null(lManifest.ProductLicense);
			Assert.True(lManifest.HasLicense(LicenseGlobals.LDAPConnector));
		}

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

		private static void AssertSame(VersionInfoItem aExpected, VersionInfoItem aActual)
		{
			Assert.Equal(
				new object[] { aExpected.ProductGuid, aExpected.ProductName, aExpected.PlatformName, aExpected.VersionNumber, aExpected.InfoUrl, aExpected.DownloadUrl, aExpected.Fingerprint, aExpected.TypeTechName, aExpected.TypeDisplayNameSuggestion, aExpected.Length, aExpected.CustomProperties.DumpToString() },
				new object[] { aActual.ProductGuid, aActual.ProductName, aActual.PlatformName, aActual.VersionNumber, aActual.InfoUrl, aActual.DownloadUrl, aActual.Fingerprint, aActual.TypeTechName, aActual.TypeDisplayNameSuggestion, aActual.Length, aActual.CustomProperties.DumpToString() });
		}

		[Fact]
		public void VersionInfo_RoundTripsSortedNewestFirst_AndClonesDeep()
		{
			var lInfo = new VersionInfo();
			lInfo.Items.Add(Item("Server", "x64", "2.3.1"));
			lInfo.Items.Add(Item("Server", "x64", "2.10.0"));
			lInfo.Items.Add(Item("Client", "x86", "1.0"));
			var lDoc = new QmlDocument("Content");
			lInfo.AddToQml(lDoc.DocumentElement);
			QmlElementNode lNode = QmlDocument.CreateFromString(lDoc.ToString()).DocumentElement[VersionInfo.TagVersionInfos];
			lNode.AddNode(new QmlElementNode(VersionInfoItem.TagVersionInfo, "ProductName", "Zeta", "Type", "Hotfix"));

			var lRead = new VersionInfo();
			lRead.ReadFromQml(lNode);

			Assert.Equal(4, lRead.Items.Count);
			AssertSame(lInfo.Items[2], lRead.Items[0]);
			AssertSame(lInfo.Items[1], lRead.Items[1]);
			AssertSame(lInfo.Items[0], lRead.Items[2]);
			VersionInfoItem lBare = lRead.Items[3];
			Assert.Equal(Guid.Empty, lBare.ProductGuid);
			Assert.Equal("http://www.talmevia.example", lBare.InfoUrl);
			Assert.Equal("x86", lBare.PlatformName);
			Assert.Equal("Hotfix", lBare.TypeDisplayNameSuggestion);
			Assert.Null(lBare.VersionNumber);
			Assert.Equal(0, lBare.Length);

			var lClone = (VersionInfo)lRead.Clone();
			lClone.Items[0].CustomProperties["Notes"] = "changed";
			lClone.Items[1].VersionNumber = "9";
			lClone.Items.RemoveAt(3);
			Assert.Equal(4, lRead.Items.Count);
			AssertSame(lInfo.Items[2], lRead.Items[0]);
			AssertSame(lInfo.Items[1], lRead.Items[1]);
		}
	}
}
