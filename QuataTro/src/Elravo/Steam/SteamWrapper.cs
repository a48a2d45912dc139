/*
 * Wraps the native Steam helper library in a static facade and turns Steam ownership into a
 * license manifest. Initialize must run first: it starts the native side and stores the app ID and
 * the DLC count in static properties. When the user holds a license, it also stores the license
 * key. GetAppIds and GetAppIdList then walk the stored DLC count to collect owned app IDs.
 * CreateManifest combines those IDs with the stored key, the user name and the Steam ID into a QML
 * license document. Native strings arrive as UTF-8 bytes in buffers that each caller allocates and
 * then decodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Text;
using QuataTro.Licensing.Nls;
using Elravo.Utils.Qml;
using Elravo.Utils;
using Elravo.Utils.Manifests;
using System.Runtime.InteropServices;
using LIds.Elravo;

namespace Elravo.Steam
{
	public static class SteamWrapper
	{
		private const string HelperDLL = "SteamHelper.dll";
		private const string SteamCmdSwitch = "steam";

		/// <summary>
		/// Assigned only by Initialize, and only after a positive license result; it is null when
		/// the native copy returns zero bytes.
		/// </summary>
		public static string LicenseKey { get; private set; }
		public static bool LicenseKeyAvailable { get; private set; }
		public static UInt32 AppId { get; private set; }
		public static Int32 DlcCount { get; private set; }

		/// <summary>
		/// Mirrors the Int32 that NvSteam_UserHasLicense returns; Initialize treats any value at or
		/// below zero as no license.
		/// </summary>
		public enum ELicenseResult
		{
			Invalid = 0,
			Valid = 1,
			Timeout = -1,
		}

		#region native C interface to SteamHelper.dll

		[DllImport(HelperDLL,
				   CallingConvention=CallingConvention.Cdecl,
				   CharSet = CharSet.Auto,
				   ExactSpelling = true,
				   SetLastError = true)]
		static extern bool NvSteam_Initialize( UInt32 aAppId = 0 );

		[DllImport(HelperDLL,
				   CallingConvention=CallingConvention.Cdecl,
				   CharSet = CharSet.Auto,
				   ExactSpelling=true,
				   SetLastError = true)]
		static extern void NvSteam_Shutdown();

		[DllImport(HelperDLL,
				   CallingConvention=CallingConvention.Cdecl,
				   CharSet = CharSet.Auto,
				   ExactSpelling = true,
				   SetLastError = true)]
		static extern Int64 NvSteam_UserGetId();


		[DllImport(HelperDLL,
				   CallingConvention=CallingConvention.Cdecl,
				   CharSet = CharSet.Auto,
				   ExactSpelling = true,
				   SetLastError = true)]
		static extern int NvSteam_UserGetName([Out]byte[] aNameBuffer, int aBufferLength);

		[DllImport(HelperDLL,
			CallingConvention=CallingConvention.Cdecl,
			CharSet = CharSet.Auto,
			ExactSpelling=true,
			SetLastError = true)]
		static extern Int32 NvSteam_UserHasLicense(UInt32 aAppId, Int32 aTimeOutMs);

		/// <summary>
		/// Receives no capacity argument; GetLicenseKey passes a 64-byte buffer and treats a
		/// returned length of 0 as no key.
		/// </summary>
		[DllImport(HelperDLL,
			CallingConvention=CallingConvention.Cdecl,
			CharSet=CharSet.Auto,
			ExactSpelling=true,
			SetLastError = true)]
		static extern Int32 NvSteam_CopyLicenseKey([Out]byte[] aKeyBuffer);


		[DllImport(HelperDLL,
			CallingConvention=CallingConvention.Cdecl,
			CharSet=CharSet.Auto,
			ExactSpelling=true,
			SetLastError = true)]
		static extern bool NvSteam_UserHasDLC(UInt32 aAppId);

		[DllImport(HelperDLL,
			CallingConvention=CallingConvention.Cdecl,
			CharSet = CharSet.Auto,
			ExactSpelling=true,
			SetLastError = true)]
		static extern Int32 NvSteam_GetDlcCount();

		[DllImport(HelperDLL,
			CallingConvention=CallingConvention.Cdecl,
			CharSet = CharSet.Auto,
			ExactSpelling=true,
			SetLastError = true)]
		static extern bool NvSteam_GetDlcInfo(	Int32 aIndex, 
												[Out]out UInt32 aAppId, 
												[Out]out bool aInstalled, 
												[Out]out bool aOwned,
												[Out]byte[] aNameBuffer,
												ref Int32 aBufferLength);

		[DllImport(HelperDLL,
			CallingConvention=CallingConvention.Cdecl,
			CharSet = CharSet.Auto,
			ExactSpelling=true,
			SetLastError = true)]
		static extern UInt32 NvSteam_GetAppId();

		#endregion

		/// <summary>
		/// Returns false only when native startup fails; on success it returns true whether or not
		/// a license was found, so callers must check LicenseKeyAvailable. For example, a license
		/// query that times out yields -1, which is at or below zero, so the method returns true
		/// with LicenseKeyAvailable false.
		/// </summary>
		public static bool Initialize()
		{
			bool init = NvSteam_Initialize();

			if( init )
			{
				AppId = GetAppId();
				DlcCount = GetDlcCount();

				Int32 requested = NvSteam_UserHasLicense(AppId, 4000);

				// In debug builds the forcelkey switch treats the license as reported, so
				// GetLicenseKey runs, and it may then take its value from the same switch.
				if(ApplicationManifest.Instance.IsDebugBuild &&
					CommandLineParams.HasSwitch("forcelkey"))
				{
					requested = 1;
				}

				// Cleared before the early return so the flag reads false whenever the license
				// check comes back zero or negative.
				LicenseKeyAvailable = false;
				if(requested <= 0)
					return true;

				LicenseKey = GetLicenseKey();

				LicenseKeyAvailable = LicenseKey != null;
			}

			return init;
		}

		public static void Shutdown()
		{
			NvSteam_Shutdown();
		}
		
		public static Int64 GetSteamId()
		{
			return NvSteam_UserGetId();
		}

		/// <summary>
		/// Decodes only the byte count that the native call reports, so the unused tail of the
		/// 128-byte buffer is not part of the string.
		/// </summary>
		public static string GetUserName()
		{
			byte[] output = new byte[128];
			int real_size = NvSteam_UserGetName(output, output.Length);
			string s = Encoding.UTF8.GetString(output, 0, real_size);
			return s;
		}

		public static ELicenseResult OwnsApplication( UInt32 aAppId )
		{
			return (ELicenseResult) NvSteam_UserHasLicense(aAppId, 4000);
		}

		/// <summary>
		/// In debug builds a non-empty forcelkey switch value replaces the native key; an empty or
		/// missing value falls through to the native copy.
		/// </summary>
		private static string GetLicenseKey()
		{
			if(ApplicationManifest.Instance.IsDebugBuild)
			{
				string manual = CommandLineParams.GetSwitchValue("forcelkey", null);
				if(!string.IsNullOrEmpty(manual))
				{
					return manual;
				}
			}

			byte[] buffer = new byte[64];
			int length = NvSteam_CopyLicenseKey(buffer);
			if(length != 0)
			{
				return Encoding.UTF8.GetString(buffer, 0, length);
			}
			else
			{
				return null;
			}
		}

		public static bool OwnsDlc( UInt32 aAppId )
		{
			return NvSteam_UserHasDLC( aAppId );
		}

		public static Int32 GetDlcCount()
		{
			return NvSteam_GetDlcCount();
		}

		/// <summary>
		/// The name is decoded using the byte count that the native call writes back into
		/// bufferLength, and it is decoded even when the call returns false.
		/// </summary>
		public static bool GetDlcInfo( Int32 aIndex, out UInt32 aAppId, out bool aInstalled, out bool aOwned, out string aName)
		{
			byte[] buf = new byte[1024];
			int bufferLength = buf.Length;

			bool ret = NvSteam_GetDlcInfo( aIndex, out aAppId, out aInstalled, out aOwned, buf, ref bufferLength);
			aName = Encoding.UTF8.GetString( buf, 0, bufferLength );
			return ret;
		}

		public static UInt32 GetAppId()
		{
			return NvSteam_GetAppId();
		}
		
		/// <summary>
		/// Produces the base app ID followed by each owned DLC ID, separated by commas; DLC entries
		/// whose lookup fails are skipped. For example, AppId 100 with index 0 owned as 200 and
		/// index 1 not owned gives "100,200".
		/// </summary>
		public static string GetAppIdList()
		{
			StringBuilder appIds = new StringBuilder( 50 );
			appIds.Append( AppId );
			// debug
			ILogger log = ApplicationManifest.GetLogger();
			for( Int32 i=0; i<DlcCount; ++i )
			{
				UInt32 appId;
				bool installed;
				bool owned;
				string name;

				if( GetDlcInfo( i, out appId, out installed, out owned, out name ) )
				{
					log.Debug("Idx: {0}, Aid: {1}, Installed: {2}, owned={4}, Name='{3}'", i, appId, installed, name, owned);

					if(owned)
						appIds.Append( "," ).Append( appId );
				}
			}
			return appIds.ToString();
		}

		public static List<UInt32> GetAppIds()
		{
			List<UInt32> ids = new List<uint>();

			ids.Add(AppId);
			for (Int32 i = 0; i < DlcCount; ++i)
			{
				UInt32 appId;
				bool installed;
				bool owned;
				string name;

				if (GetDlcInfo(i, out appId, out installed, out owned, out name))
					if (owned)
						ids.Add(appId);
			}

			return ids;
		}

		public static bool IsSteamVersion()
		{
			return CommandLineParams.HasSwitch(SteamCmdSwitch);
		}

		private static QmlElementNode CreateLic(Guid aGuid, string aType)
		{
			QmlElementNode ret = new QmlElementNode("License");
			ret.AddNode(new QmlElementNode("Type", "Value", aType));
			ret.AddNode(new QmlElementNode("Name", "Guid", aGuid.ToString()));

			return ret;
		}

		/// <summary>
		/// Returns null when the licensing major version is "2" and app ID 230791 is not among the
		/// owned IDs. Otherwise it builds the manifest from the values Initialize stored, and the
		/// Key node takes LicenseKey as it stands.
		/// </summary>
		public static QuataTro.Licensing.LicenseManifest CreateManifest()
		{
			List<UInt32> ids = GetAppIds();
			if (QuataTro.Licensing.Nls.NlsConnector.MajorVersion == "2" &&
				!ids.Contains(230791u))
			{
				return null;
			}

			QmlDocument doc = new QmlDocument("TalmeviaLicenseFile", "Version", "1");
			QmlElementNode content = new QmlElementNode("Content");
			doc.DocumentElement.AddNode(content);

			QmlElementNode global = new QmlElementNode("Global");
			QmlElementNode licensee = new QmlElementNode("Licensee");
			QmlElementNode licenses = new QmlElementNode("Licenses");

			content.AddNode(global);
			content.AddNode(licensee);
			content.AddNode(licenses);

			global.AddNode(new QmlElementNode("Key", "Value", SteamWrapper.LicenseKey));
			global.AddNode(new QmlElementNode("BindingKey", "Value", QuataTro.Licensing.LicenseHelper.CreateQueryInfo()));
			
			QmlElementNode properties = new QmlElementNode("Properties");
			properties.AddSmartText("SalesChannel=SteamStore");
			global.AddNode(properties);

			licensee.AddNode(new QmlElementNode("Name", "Value", string.Format("{0}\r\n(Steam Edition)", GetUserName())));
			// The Steam ID is written as 16 uppercase hex digits with zero padding, so an ID of
			// 255 becomes SUA-00000000000000FF.
			licensee.AddNode(new QmlElementNode("CustNo", "Value", string.Format("SUA-{0:X16}", GetSteamId())));

			licenses.AddNode(CreateLic(QuataTro.Licensing.LicenseGlobals.ElravoDraftSEGuid, "Product"));
			licenses.AddNode(CreateLic(QuataTro.Licensing.LicenseGlobals.XmlExport, "Component"));
			licenses.AddNode(CreateLic(QuataTro.Licensing.LicenseGlobals.XlsxExport, "Component"));

			// The commercial use component is added only when app ID 230790 is not among the owned
			// IDs.
			if (!ids.Contains(230790u))
			{
				licenses.AddNode(CreateLic(QuataTro.Licensing.LicenseGlobals.CommercialUse, "Component"));
			}

			return new QuataTro.Licensing.LicenseManifest(doc);
		}
	}
}
