/*
 * Runs LdapConnector against a real slapd. SlapdFixture copies the config into a temp folder,
 * loads the LDIF with slapadd, starts slapd on a free loopback port and waits until it accepts TCP
 * connections. xUnit creates one fixture per test class, while each LdapTests instance writes the
 * LDAPSettings.xml file the connector reads and deletes it again in Dispose. Run passes a job once
 * through a JobScheduler. The tests read the connector's private dictionaries by reflection to see
 * which accounts and groups a run loaded, and they also check password storage, the license gate
 * and credential checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using Elravo.Server.Server;
using Elravo.ServiceApi;
using Elravo.Utils;
using Elravo.Utils.Manifests;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using QuataTro.Licensing;
using Xunit;

namespace Elravo.Tests.Server
{
	/// <summary>
	/// A slapd of its own (stubs/ldap: the stand-in for the Active Directory domain elravo.test)
	/// on a free port of 127.0.0.1, with the stub data loaded; stopped and removed on Dispose.
	/// </summary>
	public class SlapdFixture : IDisposable
	{
		/// <summary>
		/// Unique temp folder for this fixture's config and database; Dispose deletes it
		/// recursively.
		/// </summary>
		private readonly string mFolder;
		private readonly Process mSlapd;

		public int Port { get; private set; }

		public SlapdFixture()
		{
			// Walks up from the test binaries' folder until a folder containing stubs/ldap is
			// found. TrimEnd drops the trailing separator, so GetDirectoryName returns the parent
			// and not the same folder.
			string lStubs = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(lStubs, "stubs", "ldap")))
			{
				lStubs = Path.GetDirectoryName(lStubs.TrimEnd(Path.DirectorySeparatorChar));
			}
			lStubs = Path.Combine(lStubs, "stubs", "ldap");

			// A Guid in "N" format makes the folder name unique, so parallel runs do not share a
			// database.
			mFolder = Path.Combine(Path.GetTempPath(), "elravo-slapd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(mFolder);
			string lConfig = Path.Combine(mFolder, "slapd.conf");
			// The template's @STUBS@ and @DIR@ placeholders are replaced with the data folder and
			// this fixture's folder before the config is written.
			File.WriteAllText(lConfig, File.ReadAllText(Path.Combine(lStubs, "slapd.conf")).Replace("@STUBS@", lStubs).Replace("@DIR@", mFolder));
			// slapadd loads the directory offline before slapd starts; it must exit with code 0
			// within 30 seconds.
			using (Process lAdd = Process.Start(new ProcessStartInfo("/usr/sbin/slapadd", "-f \"" + lConfig + "\" -l \"" + Path.Combine(lStubs, "directory.ldif") + "\"") { UseShellExecute = false }))
			{
				Assert.True(lAdd.WaitForExit(30000) && lAdd.ExitCode == 0, "slapadd failed");
			}

			Port = ServerFixture.GetFreePort();
			// -d 0 keeps slapd in the foreground, so this process is the one to stop
			mSlapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", string.Format("-h ldap://127.0.0.1:{0}/ -f \"{1}\" -d 0", Port, lConfig)) { UseShellExecute = false });
			// Polls every 100 ms for up to 15 seconds. The assertion fails at once if slapd has
			// already exited, and a refused connection only leads to another try.
			DateTime lEnd = DateTime.UtcNow.AddSeconds(15);
			while (true)
			{
				try
				{
					using (new TcpClient("127.0.0.1", Port))
					{
						break;
					}
				}
				catch (SocketException)
				{
					Assert.True(DateTime.UtcNow < lEnd && !mSlapd.HasExited, "slapd did not start");
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		public void Dispose()
		{
			// WaitForExit after Kill lets the process end before its folder is deleted.
			if (!mSlapd.HasExited)
			{
				mSlapd.Kill();
				mSlapd.WaitForExit(10000);
			}
			Directory.Delete(mFolder, true);
		}
	}

	/// <summary>
	/// IClassFixture shares one slapd across the class's tests; IDisposable runs after each test to
	/// remove the settings file.
	/// </summary>
	public class LdapTests : IClassFixture<SlapdFixture>, IDisposable
	{
		private const string cBindDn = "CN=LDAP Sync,CN=Users,DC=elravo,DC=test";
		private const string cAliceDn = "CN=Alice Adams,CN=Users,DC=elravo,DC=test";
		private const string cUsersGroupDn = "CN=Elravo Users,CN=Users,DC=elravo,DC=test";

		private readonly SlapdFixture mSlapd;
		private readonly string mSettingsFile;

		public LdapTests(SlapdFixture aSlapd)
		{
			mSlapd = aSlapd;
			// where LdapConnector looks for its settings
			mSettingsFile = ApplicationManifest.Instance.BasePath + "LDAPSettings.xml";
			// CreateDirectory does nothing when the folder already exists, so repeated test
			// instances can call it safely.
			Directory.CreateDirectory(Path.GetDirectoryName(mSettingsFile));
		}

		public void Dispose()
		{
			File.Delete(mSettingsFile);
		}

		/// <summary>
		/// The Type attribute selects how the connector treats the password; these tests use
		/// "plain", "encrypted" and "usecfg".
		/// </summary>
		private void WriteSettings(string aPasswordType, string aPassword)
		{
			File.WriteAllText(mSettingsFile, string.Format(
				"<LDAPSettings>\n\t<Domain>elravo.test</Domain>\n\t<Server>127.0.0.1:{0}</Server>\n\t<Username>{1}</Username>\n\t<Password Type=\"{2}\">{3}</Password>\n</LDAPSettings>\n",
				mSlapd.Port, cBindDn, aPasswordType, aPassword));
		}

		/// <summary>
		/// null gives a processor with no LicenseManifest at all; a Guid gives a manifest holding
		/// one Component license for that Guid.
		/// </summary>
		private static ServerAwsProcessor Processor(Guid? aComponent)
		{
			var lAws = new ServerAwsProcessor(null);
			if (aComponent != null)
			{
				lAws.LicenseManifest = new LicenseManifest();
				lAws.LicenseManifest.Licenses.Add(ServerFixture.CreateLicense("Component", aComponent.Value));
			}
			return lAws;
		}

		/// <summary>
		/// One run of the job, as the worker's scheduler runs it.
		/// </summary>
		private static LdapConnector Run(LdapConnector aJob)
		{
			var lScheduler = new JobScheduler();
			lScheduler.AddJob(aJob);
			lScheduler.RunDueJobs(DateTime.UtcNow);
			return aJob;
		}

		private static IDictionary Map(LdapConnector aJob, string aField)
		{
			// Reads a private instance field by name, so renaming that field in LdapConnector
			// makes these lookups fail at run time.
			return (IDictionary)typeof(LdapConnector).GetField(aField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aJob);
		}

		private static string[] Keys(LdapConnector aJob, string aField)
		{
			// Sorting the keys makes the assertions independent of dictionary order.
			return Map(aJob, aField).Keys.Cast<string>().OrderBy(k => k).ToArray();
		}

		[Fact]
		public void ServerStartStoresTheSettingsPasswordEncryptedAndTheNextRunReadsItBack()
		{
			// a starting server runs the job: the plain password is stored encrypted
			WriteSettings("plain", "SyncPass1");
			// Starting a ServerFixture runs the job. The loop waits up to 15 seconds for the file
			// to show "encrypted", and on timeout the assertions below fail.
			using (new ServerFixture())
			{
				DateTime lEnd = DateTime.UtcNow.AddSeconds(15);
				while (!File.ReadAllText(mSettingsFile).Contains("encrypted") && DateTime.UtcNow < lEnd)
				{
					System.Threading.Thread.Sleep(100);
				}
			}

			QmlElementNode lPassword = QmlDocument.CreateFromFile(mSettingsFile, new System.Xml.XmlReaderSettings()).DocumentElement.Nodes
				.OfType<QmlElementNode>().Single(n => n.TagName == "Password");
			Assert.Equal("encrypted", lPassword.Attributes["Type"]);
			string lDescription;
			// The stored text has to decrypt with this description string back to the original
			// password.
			Assert.Equal("SyncPass1", DpApi.Decrypt(lPassword.InnerText, "LDAP Connector encrypted value", out lDescription));
			Assert.DoesNotContain("SyncPass1", File.ReadAllText(mSettingsFile));

			// the next run (a new job, as after a restart) reads the encrypted form and keeps the file
			string lSaved = File.ReadAllText(mSettingsFile);
			LdapConnector lNext = Run(new LdapConnector(Processor(null)));
			Assert.Equal("SyncPass1", StringUtils.SecureStringToString(lNext.Password));
			// A run that finds an encrypted password has to leave the file byte-for-byte
			// unchanged.
			Assert.Equal(lSaved, File.ReadAllText(mSettingsFile));

			// usecfg takes the password from the ldap_pw switch and stores it encrypted
			WriteSettings("usecfg", string.Empty);
			try
			{
				// CommandLineParams is process-wide state; the finally block restores the real
				// arguments so later tests see no ldap_pw switch.
				CommandLineParams.Initialize(new[] { "-ldap_pw=Other#Pw" });
				Run(new LdapConnector(Processor(null)));
			}
			finally
			{
				CommandLineParams.Initialize(Environment.GetCommandLineArgs().Skip(1).ToArray());
			}
			LdapConnector lReread = Run(new LdapConnector(Processor(null)));
			Assert.Equal("Other#Pw", StringUtils.SecureStringToString(lReread.Password));
			Assert.Contains("Type=\"encrypted\"", File.ReadAllText(mSettingsFile));
		}

		[Fact]
		public void WithoutTheLdapComponentTheRunStopsBeforeBinding()
		{
			WriteSettings("plain", "SyncPass1");
			// Both cases are checked: a processor with no manifest, and a manifest licensing only
			// an unrelated component.
			foreach (ServerAwsProcessor lAws in new[] { Processor(null), Processor(LicenseGlobals.XlsxExport) })
			{
				LdapConnector lJob = Run(new LdapConnector(lAws));

				Assert.False(lJob.HasLicense());
				Assert.Empty(Keys(lJob, "mAccountsByName"));
				Assert.Empty(Keys(lJob, "mGroups"));
				// Even a correct password fails here, because the run stopped before loading or
				// binding.
				Assert.False(lJob.ValidateUser(cAliceDn, "AlicePw1"));
			}
		}

		[Fact]
		public void RunLoadsTheDirectorysUsersAndGroups()
		{
			WriteSettings("plain", "SyncPass1");
			LdapConnector lJob = Run(new LdapConnector(Processor(LicenseGlobals.LDAPConnector)));

			// person users only, deleted ones and computers left out
			Assert.Equal(new[] { "alice", "bob", "ldapsync" }, Keys(lJob, "mAccountsByName"));
			Assert.Equal(new[] { cAliceDn, "CN=Bob Brown,CN=Users,DC=elravo,DC=test", cBindDn }, Keys(lJob, "mAccountsByDN"));
			// The SID map is keyed by the SID string form; the test only checks that this
			// account's key is present.
			Assert.Contains("S-1-5-21-523124044-1516993549-287454020-1105", Keys(lJob, "mAccountsBySid"));
			object lAlice = Map(lJob, "mAccountsByName")["alice"];
			// Groups holds the distinguished names of the groups the account belongs to.
			Assert.Equal(new[] { cUsersGroupDn }, (List<string>)lAlice.GetType().GetProperty("Groups").GetValue(lAlice));
			Assert.Equal("Alice Adams", lAlice.GetType().GetProperty("DisplayName").GetValue(lAlice));

			Assert.Equal(new[] { "CN=Elravo Admins,CN=Users,DC=elravo,DC=test", "CN=Elravo Guests,CN=Users,DC=elravo,DC=test", cUsersGroupDn }, Keys(lJob, "mGroups"));
			object lGroup = Map(lJob, "mGroups")[cUsersGroupDn];
			// Members holds member distinguished names in the order shown.
			Assert.Equal(new[] { cAliceDn, "CN=Bob Brown,CN=Users,DC=elravo,DC=test" }, (List<string>)lGroup.GetType().GetProperty("Members").GetValue(lGroup));
			Assert.Equal("S-1-5-21-523124044-1516993549-287454020-1109", lGroup.GetType().GetProperty("Sid").GetValue(lGroup).ToString());
		}

		[Fact]
		public void ValidateUserChecksTheDirectoryPassword()
		{
			WriteSettings("plain", "SyncPass1");
			LdapConnector lJob = Run(new LdapConnector(Processor(LicenseGlobals.LDAPConnector)));

			// A correct password validates and a wrong one does not, against the directory loaded
			// by the same run.
			Assert.True(lJob.ValidateUser(cAliceDn, "AlicePw1"));
			Assert.False(lJob.ValidateUser(cAliceDn, "AlicePw2"));
		}
	}
}
