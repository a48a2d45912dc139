using System.IO;
using System.Reflection;
using Elravo.Utils.Logger;
using Elravo.Utils.Manifests;

namespace Elravo.Utils.Bootstrapping
{
	/// <summary>
	/// Base of a program's start-up class: takes the program's switches, loads its application
	/// manifest from the file beside the executable and sets up the logging the program asks for.
	/// </summary>
	public abstract class ManifestLauncherBase
	{
		private readonly string mManifestFilename;

		#region Properties

		protected abstract string ApplicationName { get; }
		protected abstract string ApplicationTechnicalName { get; }

		/// <summary>
		/// No logging at all (the boot and application logger discard everything); set before Setup.
		/// </summary>
		public bool DisableNitroLogger { get; set; }

		/// <summary>
		/// The log is also written to the console; set before Setup.
		/// </summary>
		public bool AddConsoleLogger { get; set; }

		/// <summary>
		/// The application logger, available after Setup.
		/// </summary>
		public Logger.Logger BootLogger { get; private set; }

		#endregion

		#region Construction

		/// <param name="aArgs">The program's arguments; CommandLineParams reads the switches from them.</param>
		/// <param name="aManifestFilename">The name of the manifest file in the executable's folder.</param>
		protected ManifestLauncherBase(string[] aArgs, string aManifestFilename)
		{
			mManifestFilename = aManifestFilename;
			CommandLineParams.Initialize(aArgs);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Loads the manifest (ApplicationManifest.Instance), creates the profile folder, attaches
		/// the console and file loggers as asked and creates the boot logger.
		/// </summary>
		public void Setup()
		{
			// the executable's folder; under mono-service the application base is the current folder
			Assembly lEntryAssembly = GetType().Assembly;
			string lManifestFile = Path.Combine(Path.GetDirectoryName(lEntryAssembly.Location), mManifestFilename);
			ApplicationManifest lManifest = ApplicationManifest.Load(lManifestFile, ApplicationTechnicalName, lEntryAssembly);
			Directory.CreateDirectory(lManifest.ApplicationProfilePath);

			if (!DisableNitroLogger)
			{
				if (AddConsoleLogger)
				{
					NitroLogger.AttachLogger(new ConsoleLogger());
				}
				if (NitroLogger.AutoAttachFileLogger)
				{
					NitroLogger.AttachLogger(new FileLogger(lManifest.LogPath + ApplicationTechnicalName + ".log", true));
				}
				BootLogger = NitroLogger.GetLogger(ApplicationName);
			}
			else
			{
				BootLogger = new DummyLogger();
			}
			ApplicationManifest.AppLogger = BootLogger;
		}

		/// <summary>
		/// Ends the logging Setup started; the log file is closed.
		/// </summary>
		public void TearDown()
		{
			NitroLogger.DetachAll();
		}

		#endregion
	}
}
