using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Elravo.Utils.Data;

namespace Elravo.Utils.Manifests
{
	/// <summary>
	/// The process-wide description of the running application: where it is installed, where its
	/// profile and logs are, how it runs. ManifestLauncherBase.Setup loads it from the manifest
	/// file beside the executable (see Load for the format); before that, Instance is a default
	/// manifest for the entry assembly and GetLogger a logger that discards everything.
	/// </summary>
	public class ApplicationManifest
	{
		private static readonly object sThisLock = new object();
		private static ApplicationManifest sInstance;
		private static Logger.Logger sAppLogger = new Logger.DummyLogger();

		private string mLogPath;

		#region Properties

		public static ApplicationManifest Instance
		{
			get
			{
				lock (sThisLock)
				{
					if (sInstance == null)
					{
						Assembly lEntry = Assembly.GetEntryAssembly() ?? typeof(ApplicationManifest).Assembly;
						sInstance = new ApplicationManifest(lEntry.GetName().Name, lEntry, AppDomain.CurrentDomain.BaseDirectory);
					}
					return sInstance;
				}
			}
		}

		/// <summary>
		/// The application logger (ManifestLauncherBase sets it to its boot logger).
		/// </summary>
		internal static Logger.Logger AppLogger
		{
			get { return sAppLogger; }
			set { sAppLogger = value; }
		}

		internal string ApplicationTechnicalName { get; private set; }

		/// <summary>
		/// The installation folder, ending with a separator.
		/// </summary>
		public string BasePath { get; private set; }

		/// <summary>
		/// The folder of the application's data, ending with a separator.
		/// </summary>
		public string ApplicationProfilePath { get; set; }

		/// <summary>
		/// The folder of the log files, ending with a separator; by default "Logs" in the profile.
		/// </summary>
		public string LogPath
		{
			get { return mLogPath ?? ApplicationProfilePath + "Logs" + Path.DirectorySeparatorChar; }
		}

		public PropertyDictionary CustomProperties { get; private set; }
		public Assembly EntryAssembly { get; private set; }

		/// <summary>
		/// A development installation: the manifest says so (see Load).
		/// </summary>
		public bool IsDevelopment { get; private set; }

		/// <summary>
		/// Running inside a unit test run (an xunit assembly is loaded).
		/// </summary>
		public bool IsUnitTested
		{
			get { return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase)); }
		}

		/// <summary>
		/// Always false: the programs built here are release builds of the product, so the
		/// debug-only switches (forcelkey) stay off.
		/// </summary>
		public bool IsDebugBuild
		{
			get { return false; }
		}

		/// <summary>
		/// A user can be asked; false when running as a service.
		/// </summary>
		public bool IsInteractive { get; set; }

		public ApplicationTextRepository TextRepository { get; private set; }

		#endregion

		#region Construction

		private ApplicationManifest(string aTechnicalName, Assembly aEntryAssembly, string aBasePath)
		{
			ApplicationTechnicalName = aTechnicalName;
			EntryAssembly = aEntryAssembly;
			BasePath = StaticUtils.FileUtils.CleanPath(aBasePath);
			ApplicationProfilePath = StaticUtils.FileUtils.CleanPath(Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elravo", aTechnicalName));
			CustomProperties = new PropertyDictionary();
			IsInteractive = true;
			TextRepository = new ApplicationTextRepository();
		}

		/// <summary>
		/// Loads the manifest file and makes it the Instance. The file is plain XML; every element
		/// is optional, so its plainest form is <c>&lt;ApplicationManifest /&gt;</c>, and a missing
		/// file gives the defaults:
		/// <code>
		/// &lt;ApplicationManifest&gt;
		///   &lt;!-- profile folder (database, licence cache); absolute or relative to the
		///        executable's folder, %VARIABLES% expanded;
		///        default: &lt;user application data&gt;/Elravo/&lt;technical name&gt;/ --&gt;
		///   &lt;ProfilePath&gt;Profile&lt;/ProfilePath&gt;
		///   &lt;!-- log folder, same rules; default: the "Logs" folder of the profile --&gt;
		///   &lt;LogPath&gt;Logs&lt;/LogPath&gt;
		///   &lt;!-- a development installation (default false) --&gt;
		///   &lt;Development&gt;false&lt;/Development&gt;
		/// &lt;/ApplicationManifest&gt;
		/// </code>
		/// </summary>
		internal static ApplicationManifest Load(string aFileName, string aTechnicalName, Assembly aEntryAssembly)
		{
			var lManifest = new ApplicationManifest(aTechnicalName, aEntryAssembly, Path.GetDirectoryName(aFileName));
			if (File.Exists(aFileName))
			{
				var lDocument = new XmlDocument();
				lDocument.Load(aFileName);
				XmlElement lRoot = lDocument.DocumentElement;

				string lProfilePath = ReadElement(lRoot, "ProfilePath");
				if (!string.IsNullOrEmpty(lProfilePath))
				{
					lManifest.ApplicationProfilePath = lManifest.MakeFolderPath(lProfilePath);
				}
				string lLogPath = ReadElement(lRoot, "LogPath");
				if (!string.IsNullOrEmpty(lLogPath))
				{
					lManifest.mLogPath = lManifest.MakeFolderPath(lLogPath);
				}
				lManifest.IsDevelopment = string.Equals(ReadElement(lRoot, "Development"), "true", StringComparison.OrdinalIgnoreCase);
			}

			lock (sThisLock)
			{
				sInstance = lManifest;
			}
			return lManifest;
		}

		#endregion

		#region Public Methods

		public static ILogger GetLogger()
		{
			return AppLogger;
		}

		/// <summary>
		/// Reports the fatal error in the log and on the error output and ends the process.
		/// </summary>
		public void FatalExit(string aTitle, string aMessage)
		{
			string lText = string.IsNullOrEmpty(aTitle) ? aMessage : aTitle + ": " + aMessage;
			GetLogger().Error("Fatal error, exiting: {0}", lText);
			Console.Error.WriteLine(lText);
			Environment.Exit(1);
		}

		#endregion

		#region Private Methods

		private static string ReadElement(XmlElement aRoot, string aName)
		{
			XmlNode lNode = aRoot.SelectSingleNode(aName);
			return lNode == null ? null : lNode.InnerText.Trim();
		}

		private string MakeFolderPath(string aPath)
		{
			return StaticUtils.FileUtils.CleanPath(Path.Combine(BasePath, Environment.ExpandEnvironmentVariables(aPath)));
		}

		#endregion
	}
}
