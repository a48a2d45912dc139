/*
 * Tests several utilities against known inputs. The password check scores strength from length and
 * character classes and reports failures by an error id. TypeInfoManager builds identifiers from a
 * TypeId Guid or 0 plus assembly, namespace, nesting class and name; it resolves previous
 * identifiers to the current type and keeps property and attribute metadata per version.
 * SteamWrapper is driven through native helper functions that set ownership, DLCs and the user,
 * and the test reads back the licence state and the manifest built from it. WmiUtils turns a
 * ushort buffer into a string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Elravo.Steam;
using Elravo.Utils.StaticUtils;
using QuataTro.Licensing;
using QuataTro.Licensing.Nls;
using QuataTro.Security;
using QuataTro.StaticUtils;
using Xunit;

namespace Elravo.Tests.QuataTro.LibraryJobs
{
	public class PasswordConformanceTests
	{
		[Fact]
		public void GoodPasswordPassesWithItsStrength()
		{
			double lStrength;
			string lErrorId;
			// The default constructor is used with the too-weak report switched on; a strong
			// password still passes and leaves the error id null.
			var lCheck = new DefaultPasswordConformanceCheck { ReportTooWeakPassword = true };

			// "Abc123!x" has eight characters, both cases, a digit and '!', so the sum is 8/6 + 4
			// = 32/6 and the strength 32/36 = 16/18, about 0.889.
			Assert.True(lCheck.CheckPasswordConformance("Abc123!x".ToSecureString(), out lStrength, out lErrorId));
			Assert.Null(lErrorId);
			// (8/6 for length + mixed case 2 + digit 1 + special 1) / 6
			Assert.Equal(16.0 / 18.0, lStrength, 6);
		}

		[Fact]
		public void ShortInvalidAndWeakPasswordsAreReportedWithTheirIds()
		{
			double lStrength;
			string lErrorId;
			// Six as minimum length and 0.5 as weak threshold: "Ab1!" has four characters and
			// fails on length, and 14/36 falls under 0.5.
			var lCheck = new DefaultPasswordConformanceCheck(6, 0.5);

			Assert.False(lCheck.CheckPasswordConformance("Ab1!".ToSecureString(), out lStrength, out lErrorId));
			Assert.Equal("PasswordTooShort", lErrorId);
			// A tab is not an allowed character, and an invalid password gets strength 0 rather
			// than a partial score.
			Assert.False(lCheck.CheckPasswordConformance("Abc\t123!".ToSecureString(), out lStrength, out lErrorId));
			Assert.Equal("PasswordInvalidCharacters", lErrorId);
			Assert.Equal(0.0, lStrength);

			// "abcdefgh" scores (8/6 + 1) / 6: below 0.5, reported only when asked for
			Assert.True(lCheck.CheckPasswordConformance("abcdefgh".ToSecureString(), out lStrength, out lErrorId));
			// 8/6 + 1 = 14/6, divided by 6, is about 0.389.
			Assert.Equal(14.0 / 36.0, lStrength, 6);
			// The switch can be turned on after construction; the same password now fails with
			// PasswordTooWeak.
			lCheck.ReportTooWeakPassword = true;
			Assert.False(lCheck.CheckPasswordConformance("abcdefgh".ToSecureString(), out lStrength, out lErrorId));
			Assert.Equal("PasswordTooWeak", lErrorId);
		}
	}

	public class TypeInfoManagerTests
	{
		/// <summary>
		/// The TypeId Guid takes the place of the leading 0 that types without one get in their
		/// identifier.
		/// </summary>
		[TypeId("5b1c7e0a-3f42-4c8e-9a61-2d7f0e4b9c13")]
		[Version(2)]
		[PreviousIdentifier("0:OldAssembly:Old.Namespace::OldSample")]
		public class Sample
		{
			public int Count { get; set; }

			[Description("the name")]
			public string Name { get; set; }
		}

		private const string cSampleId = "5b1c7e0a-3f42-4c8e-9a61-2d7f0e4b9c13";
		/// <summary>
		/// Identifier of DescriptionAttribute: 0 for no TypeId, then assembly, namespace, an empty
		/// nesting part and the name.
		/// </summary>
		private const string cDescription = "0:System:System.ComponentModel::DescriptionAttribute";

		[Fact]
		public void TypesGetIdentifiersAndAreFoundByIdentifierIndexAndId()
		{
			TypeInfo lInfo = TypeInfoManager.GetTypeInfo(typeof(Sample));

			// Parts separated by colons: type id, assembly, namespace, nesting class and type
			// name.
			Assert.Equal(cSampleId + ":Elravo.Tests:Elravo.Tests.QuataTro.LibraryJobs:TypeInfoManagerTests:Sample", lInfo.Identifier);
			Assert.Equal(2, lInfo.LoadedVersion);
			// The identifier, the index and the Guid all lead back to the same entry.
			Assert.Equal(lInfo, TypeInfoManager.GetTypeInfo(lInfo.Identifier));
			Assert.Equal(typeof(Sample), TypeInfoManager.GetTypeInfo(lInfo.Index).DotNetType);
			Assert.Equal(lInfo.Index, TypeInfoManager.GetIndex(new Guid(cSampleId)));
			Assert.Equal("TypeInfoManagerTests", TypeInfoManager.GetNestingClass(lInfo.Index));

			TypeInfo lList = TypeInfoManager.GetTypeInfo(typeof(List<int>));
			// Generic arguments follow in brackets as full identifiers of their own.
			Assert.Equal("0:mscorlib:System.Collections.Generic::List`1[0:mscorlib:System::Int32,0]", lList.Identifier);
			Assert.True(TypeInfoManager.IsGeneric(lList.Index));
			Assert.Equal(typeof(int), TypeInfoManager.GetGenericArguments(lList.Index).Single().DotNetType);
			// an argument that is generic itself
			Assert.Equal(typeof(List<int>), TypeInfoManager.GetGenericArguments(TypeInfoManager.GetTypeInfo(typeof(List<List<int>>)).Index).Single().DotNetType);
			// A new TypeInfo built from the identifier string resolves the generic type as well.
			Assert.Equal(typeof(List<int>), new TypeInfo(lList.Identifier).DotNetType);
		}

		[Fact]
		public void PreviousIdentifiersAndTypeIdsFindTheCurrentType()
		{
			TypeInfo lInfo = TypeInfoManager.GetTypeInfo(typeof(Sample));
			int lIndex = lInfo.Index;

			// a legacy identifier gets a handle of its own, equal to the current type's (by index)
			TypeInfo lOld = TypeInfoManager.GetTypeInfo("0:OldAssembly:Old.Namespace::OldSample");
			Assert.NotSame(lInfo, lOld);
			Assert.Contains(lOld, new HashSet<TypeInfo> { lInfo });
			// Another assembly, namespace and name with the same TypeId Guid still resolve to
			// Sample's index.
			Assert.Equal(lIndex, TypeInfoManager.GetTypeInfo(cSampleId + ":Renamed:Renamed.Ns::Moved").Index);

			// an identifier of an assembly that is not loaded gets an entry without a .NET type
			TypeInfo lGone = TypeInfoManager.GetTypeInfo("0:NoSuchAssembly:Gone.Ns::Gone");
			Assert.Null(lGone.DotNetType);
			// The unresolvable identifier is still registered, under an index distinct from
			// Sample's.
			Assert.NotEqual(lIndex, lGone.Index);
		}

		[Fact]
		public void PropertyAndAttributeMetadataPerVersion()
		{
			int lIndex = TypeInfoManager.GetTypeInfo(typeof(Sample)).Index;

			// the loaded version (2) comes from reflection
			Assert.Equal(new[] { "Count", "Name" }, TypeInfoManager.GetPropertyNames(lIndex).OrderBy(aName => aName));
			Assert.Equal(typeof(int), TypeInfoManager.GetPropertyTypeInfo(lIndex, "Count").DotNetType);
			// Count's type, int, has no Version attribute and reports version 1.
			Assert.Equal(1, TypeInfoManager.GetPropertyTypeVersion(lIndex, "Count"));
			Assert.Equal("the name", TypeInfoManager.GetPropertyAttributes<DescriptionAttribute>(lIndex, "Name").Single().Description);
			Assert.Equal(2, ((VersionAttribute)TypeInfoManager.GetAttributes(lIndex, typeof(VersionAttribute)).Single()).Version);
			// An unknown property name throws from GetPropertyTypeInfo but gives false from
			// TryGetPropertyAttributes.
			Assert.Throws<TypeInfoManager.PropertyDoesNotExistException>(() => TypeInfoManager.GetPropertyTypeInfo(lIndex, "Missing"));
			List<Attribute> lFound = null;
			Assert.False(TypeInfoManager.TryGetPropertyAttributes(lIndex, "Missing", ref lFound));

			// version 1 as saved data describes it
			TypeInfoManager.SetPropertyTypeInfo(lIndex, "Title", "0:mscorlib:System::String", 1, new List<string> { cDescription }, 1);
			// Marks version 1's property set complete before the queries below read it.
			TypeInfoManager.SetPropertyInfoComplete(lIndex, 1);
			TypeInfoManager.SetAttributes(lIndex, new List<string> { cDescription, "0:NoSuchAssembly:Gone.Ns::GoneAttribute" }, 1);
			Assert.Equal(new[] { "Title" }, TypeInfoManager.GetPropertyNames(lIndex, 1));
			Assert.Equal(typeof(string), TypeInfoManager.GetPropertyTypeInfo(lIndex, "Title", 1).DotNetType);
			Assert.IsType<DescriptionAttribute>(TypeInfoManager.GetPropertyAttributes(lIndex, "Title", 1).Single());
			// Of the two attribute identifiers set for version 1, only the resolvable
			// DescriptionAttribute comes back.
			Assert.IsType<DescriptionAttribute>(TypeInfoManager.GetAttributes(lIndex, 1).Single());

			// a version neither loaded nor saved is not known
			Assert.Throws<ArgumentException>(() => TypeInfoManager.GetPropertyNames(lIndex, 3));
		}
	}

	// The helper's state is process-wide: every Steam call stays in this one test.
	public class SteamWrapperTests
	{
		/// <summary>
		/// Native helper library whose exported functions change what SteamWrapper reports, as the
		/// test shows.
		/// </summary>
		private const string cHelper = "SteamHelper.dll";

		[DllImport(cHelper, CallingConvention = CallingConvention.Cdecl)]
		private static extern void NvSteamStub_SetOwned(uint aAppId, int aOwned);

		[DllImport(cHelper, CallingConvention = CallingConvention.Cdecl)]
		private static extern void NvSteamStub_AddDlc(uint aAppId, string aName, int aOwned);

		[DllImport(cHelper, CallingConvention = CallingConvention.Cdecl)]
		private static extern void NvSteamStub_SetUser(long aUserId, string aName, string aLicenseKey);

		[Fact]
		public void NothingIsOwnedUntilTheTestBuysThenTheSteamManifestIsBuilt()
		{
			// The app id set here is read back as AppId after Initialize.
			Environment.SetEnvironmentVariable("SteamAppId", "230790");
			NlsConnector.MajorVersion = "2";

			Assert.True(SteamWrapper.Initialize());
			Assert.Equal(230790u, SteamWrapper.AppId);
			Assert.Equal(0, SteamWrapper.DlcCount);
			Assert.False(SteamWrapper.LicenseKeyAvailable);
			Assert.Equal(SteamWrapper.ELicenseResult.Invalid, SteamWrapper.OwnsApplication(230790));
			Assert.False(SteamWrapper.OwnsDlc(230791));
			// Nothing is owned yet, so no manifest is built.
			Assert.Null(SteamWrapper.CreateManifest());

			NvSteamStub_SetUser(0x0110000100ABCDEF, "Tester", "STEAM-KEY-1");
			NvSteamStub_SetOwned(230790, 1);
			NvSteamStub_AddDlc(230791, "Version 2", 1);
			NvSteamStub_AddDlc(230792, "Soundtrack", 0);

			// Initialize is called again so that the user, key and DLCs set above are read.
			Assert.True(SteamWrapper.Initialize());
			Assert.True(SteamWrapper.LicenseKeyAvailable);
			Assert.Equal("STEAM-KEY-1", SteamWrapper.LicenseKey);
			// Both added DLCs count, owned or not.
			Assert.Equal(2, SteamWrapper.DlcCount);
			Assert.Equal(0x0110000100ABCDEF, SteamWrapper.GetSteamId());
			Assert.Equal("Tester", SteamWrapper.GetUserName());
			Assert.Equal(SteamWrapper.ELicenseResult.Valid, SteamWrapper.OwnsApplication(230790));
			Assert.True(SteamWrapper.OwnsDlc(230791));
			uint lAppId;
			bool lInstalled, lOwned;
			string lName;
			// DLC indexes start at 0 in the order the DLCs were added, so index 1 is the unowned
			// Soundtrack.
			Assert.True(SteamWrapper.GetDlcInfo(1, out lAppId, out lInstalled, out lOwned, out lName));
			Assert.Equal(230792u, lAppId);
			Assert.False(lOwned);
			Assert.Equal("Soundtrack", lName);
			// The list holds the app id and the owned DLC ids; 230792 is left out because it is
			// not owned.
			Assert.Equal("230790,230791", SteamWrapper.GetAppIdList());

			LicenseManifest lManifest = SteamWrapper.CreateManifest();
			Assert.Equal("STEAM-KEY-1", lManifest.Key);
			Assert.Equal(LicenseHelper.CreateQueryInfo(), lManifest.BindingKey);
			Assert.Equal("SteamStore", lManifest.Properties["SalesChannel"]);
			// The display name is the user name, a CRLF and the edition suffix.
			Assert.Equal("Tester\r\n(Steam Edition)", lManifest.Licensee.DisplayName);
			Assert.Equal(LicenseGlobals.ElravoDraftSEGuid, lManifest.ProductLicense.Id);
			Assert.True(lManifest.HasLicense(LicenseGlobals.XmlExport));
			Assert.True(lManifest.HasLicense(LicenseGlobals.XlsxExport));
			// 230790 is among the owned ids, so CommercialUse is left out
			Assert.False(lManifest.HasLicense(LicenseGlobals.CommercialUse));
		}
	}

	public class WmiUtilsTests
	{
		[Fact]
		public void WCharStringsAreConvertedUpToTheTerminatorOrLength()
		{
			// A zero element ends the string, so the 'X' after it is never read; 0x00C4 becomes Ä.
			ushort[] lData = { 'D', 'E', 'L', 0x00C4, 0, 'X' };

			Assert.Equal("DEL\u00C4", WmiUtils.ConvertWCharString(lData));
			Assert.Equal("DE", WmiUtils.ConvertWCharString(lData, 2));
			// A length past the terminator still stops at the terminator, and a null array gives
			// null.
			Assert.Equal("DEL\u00C4", WmiUtils.ConvertWCharString(lData, 99));
			Assert.Null(WmiUtils.ConvertWCharString(null));
		}
	}
}
