/*
 * Holds shared row helpers and the row tests. Filled sets every mapped property through reflection
 * to a non-default sample, AssertSameValues compares two rows column by column, and WriteAndParse
 * sends a row through QML text. The tests check that each row type reads back from that text and
 * clones deeply, how ReadFromQml treats missing and unknown children, and which columns each
 * visibility mode of User and Project leaves out. The message and payload tests use Filled and
 * AssertSameValues too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;
using Xunit;

namespace Elravo.Tests.Shared
{
	public class RowTests
	{
		/// <summary>
		/// A row with every mapped property set to a value other than its default.
		/// </summary>
		internal static IRow Filled(Type aRowType)
		{
			var lRow = (IRow)Activator.CreateInstance(aRowType);
			// GetPropertyInfo lists the mapped columns; only those are filled.
			foreach (PropertyInfoEx lProp in lRow.GetPropertyInfo().Values)
			{
				lProp.PropertyInfo.SetValue(lRow, Sample(lProp), null);
			}
			return lRow;
		}

		private static object Sample(PropertyInfoEx aProp)
		{
			switch (aProp.Type)
			{
				// The name makes each string unique, and the brackets, ampersand, quote and ü test
				// escaping and encoding.
				case PropertyType.String: return aProp.Name + " <&\"x\"> ü";
				case PropertyType.Int: return 42;
				case PropertyType.Long: return 1L << 40;
				case PropertyType.Bool: return true;
				case PropertyType.Date: return new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
				case PropertyType.Guid: return Guid.NewGuid();
				case PropertyType.Blob: return new byte[] { 0, 1, 254, 255 };
				case PropertyType.Float: return 2.5;
				// Any other column type is taken as an enum; Enum.GetValues throws
				// ArgumentException for a type that is not one.
				default: return Enum.GetValues(aProp.PropertyInfo.PropertyType).Cast<object>().Last();
			}
		}

		internal static void AssertSameValues(IRow aExpected, IRow aActual)
		{
			// The Guid is compared on its own before the mapped columns.
			Assert.Equal(aExpected.Guid, aActual.Guid);
			foreach (PropertyInfoEx lProp in aExpected.GetPropertyInfo().Values)
			{
				// xUnit compares byte arrays element by element, so a copied blob passes.
				Assert.Equal(lProp.PropertyInfo.GetValue(aExpected, null), lProp.PropertyInfo.GetValue(aActual, null));
			}
		}

		private static QmlElementNode WriteAndParse(IRow aRow)
		{
			var lDoc = new QmlDocument();
			aRow.AddToQml(lDoc);
			// Parsing the written text rather than using the in-memory document makes escaping
			// part of the test; the returned element is the row's own.
			return QmlDocument.CreateFromString(lDoc.ToString()).DocumentElement;
		}

		[Theory]
		[InlineData(typeof(User))]
		[InlineData(typeof(Project))]
		[InlineData(typeof(Lock))]
		[InlineData(typeof(Blob))]
		[InlineData(typeof(PropertyValue))]
		[InlineData(typeof(ServerInfo))]
		[InlineData(typeof(ServerEvent))]
		[InlineData(typeof(PrimaryRight))]
		public void Row_RoundTripsThroughQmlText_AndClonesDeep(Type aRowType)
		{
			IRow lRow = Filled(aRowType);

			QmlElementNode lNode = WriteAndParse(lRow);
			// The row element is named after its type.
			Assert.Equal(aRowType.Name, lNode.TagName);
			var lRead = (IRow)Activator.CreateInstance(aRowType);
			lRead.ReadFromQml(lNode);
			AssertSameValues(lRow, lRead);

			var lClone = (IRow)lRow.Clone();
			AssertSameValues(lRow, lClone);
			foreach (PropertyInfoEx lProp in lRow.GetPropertyInfo().Values.Where(aProp => aProp.Type == PropertyType.Blob))
			{
				// Blob arrays must be new instances in the clone, so changing one row's bytes
				// cannot change the other's.
				Assert.NotSame(lProp.PropertyInfo.GetValue(lRow, null), lProp.PropertyInfo.GetValue(lClone, null));
			}
		}

		[Fact]
		public void PropertyValue_KeepsItsFloatInQmlAndClone()
		{
			var lValue = new PropertyValue("Ratio", 2.5);
			var lRead = new PropertyValue();
			lRead.ReadFromQml(WriteAndParse(lValue));
			Assert.Equal(2.5, lRead.AsFloat());
			Assert.Equal(2.5, ((PropertyValue)lValue.Clone()).AsFloat());
		}

		[Fact]
		public void ReadFromQml_UnknownChildTag_Throws_AndMissingGuidKeepsOwn()
		{
			var lNode = new QmlElementNode("Lock");
			lNode.AddNode(new QmlElementNode("LockerName", "Value", "me"));
			var lLock = new Lock();
			Guid lOwn = lLock.Guid;
			// The node has only LockerName, so reading keeps the Guid the new Lock was created
			// with.
			lLock.ReadFromQml(lNode);
			Assert.Equal(lOwn, lLock.Guid);
			Assert.Equal("me", lLock.LockerName);

			lNode.AddNode(new QmlElementNode("NoSuchColumn", "Value", "1"));
			// A child tag that matches no column makes ReadFromQml throw instead of skipping it.
			Assert.Throws<KeyNotFoundException>(() => new Lock().ReadFromQml(lNode));
		}

		private static HashSet<string> Written(IRow aRow)
		{
			// These are the tag names of the written element's children, so a hidden column shows
			// up as a missing name.
			return new HashSet<string>(WriteAndParse(aRow).SelectNodes().Select(aNode => aNode.TagName));
		}

		[Fact]
		public void VisibilityModes_HideWhatTheySay_AndHiddenSetIsCloned()
		{
			var lUser = (User)Filled(typeof(User));
			int lAll = User.Properties.Count;

			lUser.SetPropertyVisibility(User.UserVisibilityMode.Normal);
			HashSet<string> lNormal = Written(lUser);
			// Normal hides exactly Password and ExternalReference.
			Assert.Equal(lAll - 2, lNormal.Count);
			Assert.DoesNotContain("Password", lNormal);
			Assert.DoesNotContain("ExternalReference", lNormal);
			// A clone writes the same set, so the hidden columns travel with it.
			Assert.Equal(lNormal, Written((IRow)lUser.Clone()));

			lUser.SetPropertyVisibility(User.UserVisibilityMode.Storable);
			HashSet<string> lStorable = Written(lUser);
			// Storable hides nine columns, among them Licenses.
			Assert.Equal(lAll - 9, lStorable.Count);
			Assert.DoesNotContain("Licenses", lStorable);
			Assert.Contains("LoginName", lStorable);

			lUser.SetPropertyVisibility(User.UserVisibilityMode.All);
			Assert.Equal(lAll, Written(lUser).Count);

			lUser.AvatarImage = null;
			// A null value is not written, even in All mode.
			Assert.DoesNotContain("AvatarImage", Written(lUser));

			var lProject = (Project)Filled(typeof(Project));
			int lPrjAll = Project.Properties.Count;
			lProject.SetPropertyVisibility(Project.ProjectVisibilityMode.Normal);
			// For Project, Normal hides nothing, Profile hides four columns and WorkingCopy
			// eleven.
			Assert.Equal(lPrjAll, Written(lProject).Count);
			lProject.SetPropertyVisibility(Project.ProjectVisibilityMode.Profile);
			HashSet<string> lProfile = Written(lProject);
			Assert.Equal(lPrjAll - 4, lProfile.Count);
			Assert.DoesNotContain("ReasonCode", lProfile);
			lProject.SetPropertyVisibility(Project.ProjectVisibilityMode.WorkingCopy);
			HashSet<string> lWorkingCopy = Written(lProject);
			Assert.Equal(lPrjAll - 11, lWorkingCopy.Count);
			Assert.DoesNotContain("RightLevel", lWorkingCopy);
			Assert.Contains("DisplayName", lWorkingCopy);
		}
	}
}
