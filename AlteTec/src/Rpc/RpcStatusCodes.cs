/*
 * Defines the named status codes for RPC responses and a table from number to code. The static
 * constructor finds every public static RpcStatusCode field by reflection and enters it in the
 * table, so a field declared here needs no further registration step. Codes are grouped by
 * hundreds under related names. GetCode lets RpcStatusCode.GetLid fall back to the registered name
 * when a code object carries none.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AlteTec.Rpc
{
	public static class RpcStatusCodes
	{
		/// <summary>
		/// This initializer and all the field initializers below run before the static constructor
		/// body, so every code exists when registration starts.
		/// </summary>
		private static readonly Dictionary<Int32, RpcStatusCode> mCodes = new Dictionary<int, RpcStatusCode>();

		/// <summary>
		/// Values must stay unique: the table keeps one code per number, and which of two equal
		/// values wins would depend on reflection order.
		/// </summary>
		public static readonly RpcStatusCode NoError = new RpcStatusCode(0, "NoError");
		public static readonly RpcStatusCode ExceptionCatched = new RpcStatusCode(100, "ExceptionCatched");
		public static readonly RpcStatusCode MandatoryParameterMissing = new RpcStatusCode(101, "MandatoryParameterMissing");
		public static readonly RpcStatusCode NotANumber = new RpcStatusCode(102, "NotANumber");
		public static readonly RpcStatusCode AccessDenied = new RpcStatusCode(103, "AccessDenied");
		public static readonly RpcStatusCode InvalidState = new RpcStatusCode(104, "InvalidState");
		public static readonly RpcStatusCode DataInconsistent = new RpcStatusCode(105, "DataInconsistent");
		public static readonly RpcStatusCode DatabaseException = new RpcStatusCode(106, "DatabaseException");
		public static readonly RpcStatusCode NoSession = new RpcStatusCode(107, "NoSession");
		public static readonly RpcStatusCode Timeout = new RpcStatusCode(108, "Timeout");
		public static readonly RpcStatusCode RemoteTimeout = new RpcStatusCode(109, "RemoteTimeout");
		public static readonly RpcStatusCode NotConnected = new RpcStatusCode(110, "NotConnected");
		public static readonly RpcStatusCode ServerDbUnavailable = new RpcStatusCode(111, "ServerDbUnavailable");
		public static readonly RpcStatusCode ServerFail = new RpcStatusCode(112, "ServerFail");
		public static readonly RpcStatusCode RemoteException = new RpcStatusCode(113, "RemoteException");

		public static readonly RpcStatusCode UserNotFound = new RpcStatusCode(200, "UserNotFound");
		public static readonly RpcStatusCode InvalidPassword = new RpcStatusCode(201, "InvalidPassword");
		public static readonly RpcStatusCode LoginNotAllowed = new RpcStatusCode(202, "LoginNotAllowed");
		public static readonly RpcStatusCode CantCreateUser = new RpcStatusCode(203, "CantCreateUser");
		public static readonly RpcStatusCode CantUpdateUser = new RpcStatusCode(204, "CantUpdateUser");

		public static readonly RpcStatusCode ProjectNotFound = new RpcStatusCode(300, "ProjectNotFound");
		public static readonly RpcStatusCode CantOpenExclusive = new RpcStatusCode(301, "CantOpenExclusive");
		public static readonly RpcStatusCode ProjectAlreadyOpen = new RpcStatusCode(302, "ProjectAlreadyOpen");
		public static readonly RpcStatusCode LocksPresent = new RpcStatusCode(303, "LocksPresent");
		public static readonly RpcStatusCode ProjectAlreadyOpenedExclusive = new RpcStatusCode(304, "ProjectAlreadyOpenedExclusive");
		public static readonly RpcStatusCode ProjectDeactivated = new RpcStatusCode(305, "ProjectDeactivated");
		public static readonly RpcStatusCode ProjectUnavailable = new RpcStatusCode(306, "ProjectUnavailable");
		public static readonly RpcStatusCode UsersWorking = new RpcStatusCode(307, "UsersWorking");

		public static readonly RpcStatusCode NoLockPresent = new RpcStatusCode(400, "NoLockPresent");
		/// <summary>
		/// Partitioning: the client's partitions differ from the server's; no partitioning info
		/// is stored yet; another session is partitioning.
		/// </summary>
		public static readonly RpcStatusCode NeedsFullUpdate = new RpcStatusCode(401, "NeedsFullUpdate");
		public static readonly RpcStatusCode NeedExclusiveModeToCleanup = new RpcStatusCode(402, "NeedExclusiveModeToCleanup");
		public static readonly RpcStatusCode CantEnterPartitioningMode = new RpcStatusCode(403, "CantEnterPartitioningMode");

		public static readonly RpcStatusCode NoLicense = new RpcStatusCode(500, "NoLicense");
		public static readonly RpcStatusCode LicenseExpired = new RpcStatusCode(501, "LicenseExpired");
		public static readonly RpcStatusCode LicenseAlreadyActivated = new RpcStatusCode(502, "LicenseAlreadyActivated");
		public static readonly RpcStatusCode LicenseKeyMismatch = new RpcStatusCode(503, "LicenseKeyMismatch");
		public static readonly RpcStatusCode NoApiLicense = new RpcStatusCode(504, "NoApiLicense");

		public static readonly RpcStatusCode NoCAL = new RpcStatusCode(600, "NoCAL");
		public static readonly RpcStatusCode DowngradeRequired = new RpcStatusCode(602, "DowngradeRequired");
		public static readonly RpcStatusCode InsufficientCAL = new RpcStatusCode(603, "InsufficientCAL");
		public static readonly RpcStatusCode NoCALAvailable = new RpcStatusCode(604, "NoCALAvailable");
		public static readonly RpcStatusCode Underlicensed = new RpcStatusCode(605, "Underlicensed");

		/// <summary>
		/// Runs once, before the first access to any member of this class, including a static field
		/// such as NoError.
		/// </summary>
		static RpcStatusCodes()
		{
			// Only public static fields are found. Private codes, or codes held in other types,
			// enter the table only through AddEntry.
			FieldInfo[] lFields = typeof(RpcStatusCodes).GetFields(BindingFlags.Static | BindingFlags.Public);

			foreach (FieldInfo lFi in lFields)
			{
				// The type test skips any other public static field.
				if (lFi.FieldType == typeof(RpcStatusCode))
				{
					AddEntry(lFi.GetValue(null) as RpcStatusCode);
				}
			}
		}

		public static void AddEntry(RpcStatusCode aCode)
		{
			// Overwrites an existing entry with the same value, so callers outside this class can
			// add new codes or replace predefined ones.
			mCodes[aCode.Value] = aCode;
		}

		public static RpcStatusCode GetCode(Int32 aValue)
		{
			RpcStatusCode lCode;
			// Unknown values give null rather than an exception: 601 has no field, so it returns
			// null and GetLid then uses the bare number.
			if (mCodes.TryGetValue(aValue, out lCode))
			{
				return lCode;
			}
			return null;
		}

		public static List<Int32> GetValues()
		{
			// Returns a copy of the registered numbers in the dictionary's enumeration order, not
			// sorted.
			return new List<Int32>( mCodes.Keys );
		}
	}
}
