/*
 * Checks the shared server helpers over the real write and read path. A response payload made of
 * rows, a named item list and typed properties is turned into message bytes and loaded into a
 * fresh message. Other tests cover password hashing, mapping license GUID lists to a right level,
 * and reading action log entries from QML. Each value is compared after reading, so a change to
 * the wire format or to how lenient the readers are fails here.
 */
using System;
using System.Collections.Generic;
using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using QuataTro.Licensing;
using Xunit;

namespace Elravo.Tests.Shared
{
	public class AwsUtilsTests
	{
		[Fact]
		public void Response_CarriesRowsItemListsAndProperties()
		{
			// Filled gives every mapped column a non-default value, so a column lost on the way
			// reads back as its default and fails the comparison.
			var lProjects = new List<Project> { (Project)RowTests.Filled(typeof(Project)), (Project)RowTests.Filled(typeof(Project)) };
			var lUser = (User)RowTests.Filled(typeof(User));
			Guid lServerGuid = Guid.NewGuid();
			var lDict = new AwsPropertyDictionary();
			// The text carries angle brackets, an ampersand and quotes, which the writer must
			// escape and the reader restore.
			lDict.Add(new PropertyValue("Licensee", "ACME <&> \"x\""));
			lDict.Add(new PropertyValue("SrvBits", 64));
			// 1L << 40 is 1099511627776, above the int range, so this entry only survives if the
			// long type is kept.
			lDict.Add(new PropertyValue("DbSize", 1L << 40));
			lDict.Add(new PropertyValue("SvnAvail", true));
			lDict.Add(new PropertyValue("Hosted", false));
			lDict.Add(new PropertyValue("SrvGuid", lServerGuid));
			var lPayload = new ResponsePayload();
			lPayload.ContentFrags.Add(new ItemList<Project>(lProjects, "Projects"));
			lPayload.ContentFrags.Add(lUser);
			lPayload.ContentFrags.Add(lDict);

			var lRead = new RpcMessage(null);
			// Writing one message to bytes and loading them into another is the path a received
			// response takes; everything below reads only from lRead.
			lRead.FromBytes(new RpcMessage(null, null, lPayload, null, false).GetBytes());

			// The list name must match the one given to ItemList above.
			List<Project> lRows = AwsUtils.GetRows<Project>(lRead, "Projects", null);
			Assert.Equal(2, lRows.Count);
			RowTests.AssertSameValues(lProjects[0], lRows[0]);
			RowTests.AssertSameValues(lProjects[1], lRows[1]);
			RowTests.AssertSameValues(lUser, AwsUtils.GetRow<User>(lRead));
			// No Lock was sent, so the lookup gives null rather than throwing.
			Assert.Null(AwsUtils.GetRow<Lock>(lRead));

			// Unknown or missing type tags are dropped on reading.
			lRead.Content["Properties"].AddNode(new QmlElementNode("Beyond", "Value", "1", "Type", ((int)PropertyType._Count).ToString()));
			// This entry has no Type attribute at all; the key set check below shows that both
			// added entries are skipped.
			lRead.Content["Properties"].AddNode(new QmlElementNode("Untyped", "Value", "1"));
			AwsPropertyDictionary lProps = lRead.GetProperties();
			Assert.Equal(new HashSet<string>(lDict.Keys), new HashSet<string>(lProps.Keys));
			Assert.Equal("ACME <&> \"x\"", lProps["Licensee"].AsString());
			// A value written as int keeps the Int tag and is not widened to Long.
			Assert.Equal(PropertyType.Int, lProps["SrvBits"].DataType);
			Assert.Equal(64, lProps["SrvBits"].AsInt());
			Assert.Equal(1L << 40, lProps["DbSize"].AsLong());
			Assert.True(lProps["SvnAvail"].AsBool());
			Assert.False(lProps["Hosted"].AsBool());
			Assert.Equal(lServerGuid, lProps["SrvGuid"].AsGuid());
		}

		[Fact]
		public void Properties_DateEnumAndFloat_ReadBackEqual()
		{
			var lDate = new DateTime(2026, 12, 13, 8, 30, 0, DateTimeKind.Utc);
			var lDict = new AwsPropertyDictionary();
			lDict.Add(new PropertyValue("When", lDate));
			// Kind gets no value from the constructor; setting DataType to Enum with an integer
			// checks that both the tag and the number survive.
			lDict.Add(new PropertyValue("Kind") { DataType = PropertyType.Enum, ValueInteger = 2 });
			// 2.5 is exact in binary floating point, so plain equality is a fair check after the
			// text round trip.
			lDict.Add(new PropertyValue("Ratio", 2.5));
			var lPayload = new ResponsePayload();
			lPayload.ContentFrags.Add(lDict);

			var lRead = new RpcMessage(null);
			lRead.FromBytes(new RpcMessage(null, null, lPayload, null, false).GetBytes());
			AwsPropertyDictionary lProps = lRead.GetProperties();
			Assert.Equal(lDate, lProps["When"].AsDateTime());
			Assert.Equal(PropertyType.Enum, lProps["Kind"].DataType);
			Assert.Equal(2, lProps["Kind"].AsInt());
			Assert.Equal(2.5, lProps["Ratio"].AsFloat());
		}

		[Fact]
		public void PasswordHash_IsSaltedUpperMd5_OfPlainOrPrehashedPassword()
		{
			string lPlain = CryptoUtils.GetHashAsString(HashType.MD5, "Geheim!");
			// Expected: MD5 hex of the lowered login name, an underscore, the MD5 hex of the
			// password, an underscore and the salt.
			string lExpected = CryptoUtils.GetHashAsString(HashType.MD5, "serveradmin_" + lPlain + "_s4lt");
			Assert.Equal(lExpected, AwsUtils.GetPasswordHash("ServerAdmin", "Geheim!", "s4lt", false));
			// With the last argument true, the password is taken as already hashed; the lower-case
			// hex gives the same result as the upper-case one used above.
			Assert.Equal(lExpected, AwsUtils.GetPasswordHash("ServerAdmin", lPlain.ToLower(), "s4lt", true));
			Assert.NotEqual(lExpected, AwsUtils.GetPasswordHash("ServerAdmin", "Geheim!", "other", false));
		}

		[Fact]
		public void LicenseGuids_GiveHighestRightLevel()
		{
			// A piece that is no GUID and a GUID that is no known license both give NoRight.
			Assert.Equal(RightLevel.NoRight, AwsUtils.GetMaximumRightLevelForLicenses("garbage;" + Guid.NewGuid()));
			Assert.Equal(RightLevel.Guest, AwsUtils.GetMaximumRightLevelForLicenses(LicenseGlobals.DraftViewerGuid.ToString("N")));
			// With several licenses the highest level wins, and blanks around the semicolon are
			// tolerated.
			Assert.Equal(RightLevel.Admin, AwsUtils.GetMaximumRightLevelForLicenses(LicenseGlobals.DraftMultiUserGuid + " ; " + LicenseGlobals.DraftViewerGuid));
		}

		[Fact]
		public void ActionLogInfos_RoundTrip_AndReadBadActionsLeniently()
		{
			var lDoc = new QmlDocument("Content");
			lDoc.DocumentElement.AddNode(ActionLogInfo.GetActionLogInfos(new[]
			{
				new ActionLogInfo(ActionLogInfo.LicenseAction.Downgrade, "P1"),
				new ActionLogInfo(ActionLogInfo.LicenseAction.NeedsDowngrade, "P <2>")
			}));
			QmlElementNode lList = QmlDocument.CreateFromString(lDoc.ToString()).DocumentElement;
			// Added after the text round trip: a lower-case action name, an entry with no action,
			// an unknown action and a child with another tag.
			lList["ActionLogInfos"].AddNode(new QmlElementNode("ActionLogInfo", "Action", "remove"));
			lList["ActionLogInfos"].AddNode(new QmlElementNode("ActionLogInfo", "ProjectName", "P4"));
			lList["ActionLogInfos"].AddNode(new QmlElementNode("ActionLogInfo", "Action", "Bogus"));
			lList["ActionLogInfos"].AddNode(new QmlElementNode("Other", "Action", "None"));

			ActionLogInfo[] lInfos = ActionLogInfo.GetActionLogInfos(lList);
			// The two written entries plus three ActionLogInfo children; the Other element is not
			// counted.
			Assert.Equal(5, lInfos.Length);
			Assert.Equal(ActionLogInfo.LicenseAction.Downgrade, lInfos[0].Action);
			Assert.Equal("P1", lInfos[0].ProjectName);
			Assert.Equal(ActionLogInfo.LicenseAction.NeedsDowngrade, lInfos[1].Action);
			Assert.Equal("P <2>", lInfos[1].ProjectName);
			Assert.Equal(ActionLogInfo.LicenseAction.Remove, lInfos[2].Action);
			// A missing ProjectName reads as an empty string, not null.
			Assert.Equal("", lInfos[2].ProjectName);
			Assert.Equal(ActionLogInfo.LicenseAction.None, lInfos[3].Action);
			Assert.Equal(ActionLogInfo.LicenseAction.Invalid, lInfos[4].Action);
			// A Content element without an ActionLogInfos child gives an empty array.
			Assert.Empty(ActionLogInfo.GetActionLogInfos(new QmlElementNode("Content")));
		}
	}
}
