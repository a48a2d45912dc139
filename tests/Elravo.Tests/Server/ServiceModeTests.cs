/*
 * Starts real programs as child processes: ElravoServer.exe under mono-service, and
 * InplaceServerExample.exe under mono, with or without -server. It also checks
 * AwsServiceInstaller's settings without running anything. Each test gets a fresh temporary home,
 * used as XDG_CONFIG_HOME, and a free loopback port; Dispose deletes the home. RunningProgram
 * collects a child's standard output and error under one lock, and tests wait on that text for log
 * lines, connect with retries until the server listens, and stop the child with SIGTERM or an
 * Enter key before checking its exit code and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using AlteTec.Message;
using Elravo.Server;
using Elravo.Server.Server.Database;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Rows;
using Xunit;

namespace Elravo.Tests.Server
{
	/// <summary>
	/// ElravoServer.exe as a service under mono-service, its installer, and the in-process server
	/// as InplaceServerExample.exe hosts it (a failed start ends that process, so it runs apart).
	/// Every program gets a profile of its own below a temporary XDG_CONFIG_HOME.
	/// </summary>
	public class ServiceModeTests : IDisposable
	{
		/// <summary>
		/// Sixty seconds for a child to listen, print a line or exit.
		/// </summary>
		private const int cTimeout = 60000;

		/// <summary>
		/// Field initializers run per test, since xUnit makes a new instance for each test.
		/// </summary>
		private readonly string mHome = Path.Combine(Path.GetTempPath(), "elravo-svc-" + Guid.NewGuid().ToString("N"));
		private readonly int mPort = ServerFixture.GetFreePort();

		public void Dispose()
		{
			if (Directory.Exists(mHome))
			{
				Directory.Delete(mHome, true);
			}
		}

		/// <summary>
		/// Mirrors where a program puts its profile below XDG_CONFIG_HOME, with a trailing
		/// separator so a file name can be appended directly.
		/// </summary>
		private string ProfilePath(string aTechnicalName)
		{
			return Path.Combine(mHome, "Elravo", aTechnicalName) + Path.DirectorySeparatorChar;
		}

		#region Service mode

		[Fact]
		public void MonoServiceStartsTheServiceAndSigtermStopsIt()
		{
			using (RunningProgram lService = StartService())
			{
				using (ServerClient lClient = lService.Connect(mPort))
				{
					lClient.AssertOk(lClient.GetInfo());
				}
				// SIGTERM stands in for the service control manager; the test fails unless
				// mono-service exits with 0.
				lService.StopService();
			}
		}

		/// <summary>
		/// No "talmevia" key exists, so the check fails; a service writes no log, so what shows is
		/// the database staying in the profile and no "Profile" folder beside the exe.
		/// </summary>
		[Fact]
		public void RedirectFileThatFailsVerificationLeavesTheProfile()
		{
			string lProfile = ProfilePath(AwsService.AppTechName);
			Directory.CreateDirectory(lProfile);
			// Placed where the service looks for its profile before it starts.
			File.WriteAllBytes(lProfile + "redirect.dat", new byte[] { 1, 2, 3, 4 });
			string lRedirected = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profile");

			using (RunningProgram lService = StartService())
			{
				using (ServerClient lClient = lService.Connect(mPort))
				{
					lClient.AssertOk(lClient.Login(User.ServerAdminUserName, ServerFixture.AdminPassword));
					RpcMessage lInfo = lClient.GetInfo(AwsGlobals.PropName_Extended);
					lClient.AssertOk(lInfo);
					// The database path in the extended info shows the server kept its profile.
					Assert.Equal(lProfile + Database.FileName, lInfo.GetProperties()[AwsGlobals.PropName_DbPath].ValueText);
				}
				lService.StopService();
			}
			// The redirect would have made a Profile folder beside the exe, so its absence is the
			// second sign.
			Assert.False(Directory.Exists(lRedirected));
		}

		/// <summary>
		/// mono-service in the foreground (its lock file in the temporary folder), running
		/// ElravoServer.exe from the test folder on the loopback adapter.
		/// </summary>
		private RunningProgram StartService()
		{
			string lDirectory = AppDomain.CurrentDomain.BaseDirectory;
			Directory.CreateDirectory(mHome);
			// --no-daemon keeps mono-service as the started process, so the test can track it,
			// read its output and send it SIGTERM; -d makes it find ElravoServer.exe in the test
			// folder.
			return new RunningProgram(mHome, "mono-service", string.Format("--no-daemon -l:\"{0}\" -d:\"{1}\" ElravoServer.exe -listenport={2} -adapter=127.0.0.1",
				Path.Combine(mHome, "service.lock"), lDirectory, mPort));
		}

		#endregion

		#region Installer

		[Fact]
		public void InstallerTakesTheServiceFromSetProperties()
		{
			using (AwsServiceInstaller lInstaller = new AwsServiceInstaller())
			{
				// Single also asserts that exactly one installer of each kind is registered.
				ServiceProcessInstaller lProcess = lInstaller.Installers.OfType<ServiceProcessInstaller>().Single();
				ServiceInstaller lService = lInstaller.Installers.OfType<ServiceInstaller>().Single();

				Assert.Equal(ServiceAccount.LocalSystem, lProcess.Account);
				Assert.Equal(AwsService.AppTechName, lService.ServiceName);
				Assert.Equal(AwsService.AppDisplayName, lService.DisplayName);
				Assert.Equal(AwsService.AppDescription, lService.Description);
				Assert.Equal(new[] { "LanmanWorkstation" }, lService.ServicesDependedOn);
			}
		}

		#endregion

		#region In-process server

		[Fact]
		public void InplaceServerWithServerSwitchAnswersUntilDeinitialized()
		{
			using (RunningProgram lHost = StartInplaceHost("-server"))
			{
				using (ServerClient lClient = lHost.Connect(mPort))
				{
					lClient.AssertOk(lClient.GetInfo());
				}
				string lOutput = lHost.EndInplaceHost();
				// IndexOf gives -1 if the line is missing, which falls outside the range below.
				int lStopped = lOutput.IndexOf("Worker AwsWorker stopped", StringComparison.Ordinal);
				// The worker must stop before the packages are deinitialized.
				Assert.InRange(lStopped, 0, lOutput.IndexOf("Packages deinitialized", StringComparison.Ordinal));
			}
		}

		[Fact]
		public void InplaceServerWithoutServerSwitchStartsNothing()
		{
			using (RunningProgram lHost = StartInplaceHost())
			{
				lHost.WaitForOutput("Packages initialized");
				// The constructor throws when nothing listens; Dispose runs only if a connection
				// did succeed, and then Throws fails.
				Assert.Throws<InvalidOperationException>(() => new ServerClient("127.0.0.1", mPort).Dispose());
				lHost.EndInplaceHost();
			}
			// Without -server, no database is created in the example's profile.
			Assert.False(File.Exists(ProfilePath("InplaceServerExample") + Database.FileName));
		}

		[Fact]
		public void FailedInplaceStartEndsTheApplicationAfterTheWorkersStopped()
		{
			// Holding the port makes the in-process server's start fail.
			TcpListener lBlocker = new TcpListener(IPAddress.Loopback, mPort);
			lBlocker.Start();
			try
			{
				using (RunningProgram lHost = StartInplaceHost("-server"))
				{
					// A failed start ends the host with exit code 1.
					string lOutput = lHost.WaitForExit(1);
					Assert.Contains("Failed to start local AWS services.", lHost.Errors);
					Assert.DoesNotContain("Packages initialized", lOutput);
					int lStopped = lOutput.IndexOf("Worker AwsWorker stopped", StringComparison.Ordinal);
					// The worker is stopped before the fatal error is reported.
					Assert.InRange(lStopped, 0, lOutput.IndexOf("Fatal error", StringComparison.Ordinal));
				}
			}
			finally
			{
				lBlocker.Stop();
			}
		}

		private RunningProgram StartInplaceHost(string aSwitch = "")
		{
			// The home must exist before the child starts, since it is set as XDG_CONFIG_HOME.
			Directory.CreateDirectory(mHome);
			return new RunningProgram(mHome, "mono", string.Format("\"{0}\" {1} -listenport={2} -adapter=127.0.0.1",
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InplaceServerExample.exe"), aSwitch, mPort));
		}

		#endregion

		/// <summary>
		/// A program started with XDG_CONFIG_HOME set, its output collected; killed on Dispose if it
		/// still runs.
		/// </summary>
		internal sealed class RunningProgram : IDisposable
		{
			/// <summary>
			/// The child process; Dispose kills it if it is still running.
			/// </summary>
			private readonly Process mProcess;
			private readonly StringBuilder mOutput = new StringBuilder();
			/// <summary>
			/// Both builders are guarded by the lock on mOutput, which is also the monitor that
			/// WaitForOutput waits on.
			/// </summary>
			private readonly StringBuilder mErrors = new StringBuilder();

			public RunningProgram(string aHome, string aFileName, string aArguments)
			{
				ProcessStartInfo lStart = new ProcessStartInfo(aFileName, aArguments)
				{
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
				};
				lStart.EnvironmentVariables["XDG_CONFIG_HOME"] = aHome;
				mProcess = Process.Start(lStart);
				// Handlers run on pool threads; a null line at the end of a stream is appended as
				// an empty line.
				mProcess.OutputDataReceived += (aSender, aArgs) => Append(mOutput, aArgs.Data);
				mProcess.ErrorDataReceived += (aSender, aArgs) => Append(mErrors, aArgs.Data);
				mProcess.BeginOutputReadLine();
				mProcess.BeginErrorReadLine();
			}

			public string Errors
			{
				get { lock (mOutput) return mErrors.ToString(); }
			}

			private void Append(StringBuilder aText, string aLine)
			{
				lock (mOutput)
				{
					aText.AppendLine(aLine);
					// Wakes WaitForOutput on every line, from either stream.
					Monitor.PulseAll(mOutput);
				}
			}

			/// <summary>
			/// Builds the text for failure messages, holding the lock so neither builder changes
			/// meanwhile.
			/// </summary>
			private string Describe()
			{
				lock (mOutput)
				{
					return string.Format("output:\n{0}\nerrors:\n{1}", mOutput, mErrors);
				}
			}

			/// <summary>
			/// Connects as soon as the program listens.
			/// </summary>
			public ServerClient Connect(int aPort)
			{
				DateTime lEnd = DateTime.UtcNow.AddMilliseconds(cTimeout);
				while (true)
				{
					try
					{
						// ServerClient throws InvalidOperationException while nothing listens yet;
						// it is retried every 250 ms.
						return new ServerClient("127.0.0.1", aPort);
					}
					catch (InvalidOperationException e)
					{
						// Gives up early if the child has died, with its output attached.
						if (mProcess.HasExited || DateTime.UtcNow > lEnd)
						{
							throw new InvalidOperationException("The program did not answer; " + Describe(), e);
						}
						Thread.Sleep(250);
					}
				}
			}

			public void WaitForOutput(string aText)
			{
				DateTime lEnd = DateTime.UtcNow.AddMilliseconds(cTimeout);
				lock (mOutput)
				{
					while (!mOutput.ToString().Contains(aText))
					{
						TimeSpan lLeft = lEnd - DateTime.UtcNow;
						Assert.True(lLeft > TimeSpan.Zero && !mProcess.HasExited, "no \"" + aText + "\"; " + Describe());
						// Waits at most 500 ms at a time so a child that exits without printing is
						// noticed.
						Monitor.Wait(mOutput, TimeSpan.FromMilliseconds(Math.Min(lLeft.TotalMilliseconds, 500)));
					}
				}
			}

			/// <summary>
			/// Waits for the end with the exit code; returns the output.
			/// </summary>
			public string WaitForExit(int aExitCode)
			{
				// The overload with a timeout bounds the wait; the one without a timeout then
				// waits until the redirected output has been fully read.
				Assert.True(mProcess.WaitForExit(cTimeout), "still running; " + Describe());
				mProcess.WaitForExit();
				Assert.True(aExitCode == mProcess.ExitCode, "exit code " + mProcess.ExitCode + "; " + Describe());
				lock (mOutput)
				{
					return mOutput.ToString();
				}
			}

			/// <summary>
			/// What the service control manager does to stop the service: SIGTERM to mono-service.
			/// </summary>
			public void StopService()
			{
				// Runs kill and waits for it, so the signal is sent before the exit wait begins.
				Process.Start("kill", "-TERM " + mProcess.Id).WaitForExit();
				WaitForExit(0);
			}

			/// <summary>
			/// Enter ends InplaceServerExample, which deinitializes its packages.
			/// </summary>
			public string EndInplaceHost()
			{
				// One empty line is the Enter that ends the host.
				mProcess.StandardInput.WriteLine();
				string lOutput = WaitForExit(0);
				Assert.Contains("Packages deinitialized", lOutput);
				return lOutput;
			}

			public void Dispose()
			{
				if (!mProcess.HasExited)
				{
					mProcess.Kill();
					mProcess.WaitForExit();
				}
				mProcess.Dispose();
			}
		}
	}
}
