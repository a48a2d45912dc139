/*
 * Finds every concrete command message type in the shared messages assembly by reflection and
 * checks each one in two ways. First, filled with sample values, it must come back property by
 * property after being written to bytes and read into a new instance created through the registry.
 * Second, loaded from empty bytes, its properties must read as the listed defaults, and exactly
 * the two named getters may throw. Sample picks a value per property type that differs from the
 * default, and falls back to a filled row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlteTec.Message;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;
using Xunit;

namespace Elravo.Tests.Shared
{
	public class MessageTests
	{
		/// <summary>
		/// Every non-abstract CommandMessage subtype in the assembly holding LoginMessage, so a new
		/// message type there is tested without being listed.
		/// </summary>
		private static readonly Type[] sMessageTypes = typeof(LoginMessage).Assembly.GetTypes()
			.Where(aType => typeof(CommandMessage).IsAssignableFrom(aType) && !aType.IsAbstract).ToArray();

		/// <summary>
		/// Only properties declared by types in the message's own assembly, so those declared by
		/// base types from other assemblies are skipped.
		/// </summary>
		private static IEnumerable<PropertyInfo> Fields(Type aType)
		{
			return aType.GetProperties().Where(aProp => aProp.DeclaringType.Assembly == aType.Assembly);
		}

		private static object Sample(PropertyInfo aProp, object aMessage)
		{
			Type lType = aProp.PropertyType;
			// A space, an equals sign and a line break test escaping in the wire form.
			if (lType == typeof(string)) return "v " + aProp.Name + "=x\ny";
			if (lType == typeof(Guid)) return Guid.NewGuid();
			// Flipping the current value guarantees a change from whatever the constructor set.
			if (lType == typeof(bool)) return !(bool)aProp.GetValue(aMessage, null);
			if (lType == typeof(int)) return 7;
			if (lType == typeof(byte[])) return new byte[] { 1, 2, 3, 250 };
			if (lType.IsEnum) return Enum.GetValues(lType).Cast<object>().Last();
			if (lType == typeof(QmlDocument)) return new QmlDocument("Param", "Value", "<x>");
			// Any other property type is treated as a row; Filled casts the new instance to IRow,
			// so a type that is not a row fails with an InvalidCastException.
			return RowTests.Filled(lType);
		}

		/// <summary>
		/// Every shared command message, filled on one side, comes back field by field from its wire
		/// bytes on the other, created through its message id like a received message.
		/// </summary>
		[Fact]
		public void EveryMessage_RoundTripsThroughWireBytes()
		{
			// Guards against the reflection scan finding nothing, which would let the loop pass
			// without checking anything.
			Assert.Contains(typeof(SetPartitioningModeMessage), sMessageTypes);
			var lRegistry = new MessageRegistry(null);
			var lIds = new HashSet<ulong>();
			foreach (Type lType in sMessageTypes)
			{
				ulong lId = lRegistry.RegisterMessage(lType);
				// Ids must be unique per type; the type name is the failure message.
				Assert.True(lIds.Add(lId), lType.Name);

				var lSent = (CommandMessage)lRegistry.CreateMessage(lId);
				// Read-only properties are not set, but they are still compared below.
				foreach (PropertyInfo lProp in Fields(lType).Where(aProp => aProp.CanWrite))
				{
					lProp.SetValue(lSent, Sample(lProp, lSent), null);
				}

				var lReceived = (CommandMessage)lRegistry.CreateMessage(lId);
				Assert.IsType(lType, lReceived);
				lReceived.FromBytes(lSent.GetBytes());

				// CommandName is read as a public static field, which FlattenHierarchy lets come
				// from a base class, and must equal the command read from the bytes.
				Assert.Equal(lType.GetField("CommandName", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null), lReceived.Command);
				foreach (PropertyInfo lProp in Fields(lType))
				{
					object lExpected = lProp.GetValue(lSent, null);
					object lActual = lProp.GetValue(lReceived, null);
					// Rows and QML documents lack value equality, so rows are compared column by
					// column and documents by their text.
					if (lExpected is IRow)
						RowTests.AssertSameValues((IRow)lExpected, (IRow)lActual);
					else if (lExpected is QmlDocument)
						Assert.Equal(lExpected.ToString(), lActual.ToString());
					else
						Assert.Equal(lExpected, lActual);
				}
			}
		}

		/// <summary>
		/// A received message starts from the wire alone: the import drops what the constructor
		/// set, and absent keys read as their defaults.
		/// </summary>
		[Fact]
		public void AbsentKeys_ReadAsDefaults()
		{
			var lValues = new Dictionary<string, object>();
			var lThrowing = new List<string>();
			foreach (Type lType in sMessageTypes)
			{
				// Each message type needs a public constructor taking a ProcessorBase; it is
				// called with null.
				var lMessage = (CommandMessage)lType.GetConstructor(new[] { typeof(AlteTec.Processors.ProcessorBase) }).Invoke(new object[] { null });
				// Empty bytes hold no keys, so every property has to fall back to its default.
				lMessage.FromBytes(new byte[0]);
				foreach (PropertyInfo lProp in Fields(lType))
				{
					// A getter that throws surfaces through reflection as
					// TargetInvocationException; such properties are collected and checked as one
					// list instead of failing at once.
					try
					{
						lValues[lType.Name + "." + lProp.Name] = lProp.GetValue(lMessage, null);
					}
					catch (TargetInvocationException)
					{
						lThrowing.Add(lType.Name + "." + lProp.Name);
					}
				}
			}

			// Status and action are stored by name and required.
			Assert.Equal(new[] { "LicenseServerResponeNotificationMessage.NlsStatusCode", "LicensingActionMessage.Action" }, lThrowing.OrderBy(aName => aName));
			// ExtraParams is not null even though no key was read.
			Assert.NotNull(lValues["LicenseServerResponeNotificationMessage.ExtraParams"]);
			var lExpected = new Dictionary<string, object>
			{
				{ "LoginMessage.MachineName", null }, { "LoginMessage.MachineToken", null }, { "LoginMessage.EncryptedPassword", null },
				{ "LoginMessage.AsApiUser", false }, { "GetProjectListMessage.IncludeImages", false },
				{ "GetProjectListMessage.ProjectId", Guid.Empty }, { "CloseProjectMessage.PartitionHash", "" },
				{ "CloseProjectMessage.SaveFileVersion", 0 }, { "CloseProjectMessage.MaxId", 0 },
				{ "UpdateUserInProjectMessage.RightLevel", RightLevel.Guest }, { "CommitPartitionLockMessage.HasChanges", true },
				{ "PartitionStateNotificationMessage.UserName", "" }, { "PartitionStateNotificationMessage.HasChanges", true },
				{ "PartitionStateNotificationMessage.Lock", null }, { "UpdateProjectMessage.Project", null },
				{ "ClientNotifyEventMessage.EventType", ClientNotificationEventType.Unknown },
				{ "SetPartitioningModeMessage.Mode", (PartitioningMode)(-1) }, { "SetPartitioningModeMessage.PartData", null },
			};
			foreach (var lPair in lExpected)
			{
				// object.Equals compares boxed values by value and treats two nulls as equal.
				Assert.True(Equals(lPair.Value, lValues[lPair.Key]), lPair.Key);
			}
		}
	}
}
