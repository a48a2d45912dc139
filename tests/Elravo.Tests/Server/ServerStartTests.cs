/*
 * Tests the server in two ways: as the ElravoServer.exe program started under mono with a
 * temporary XDG_CONFIG_HOME, and in-process through ServerFixture, each on its own database and
 * free loopback port. The program test reuses ServiceModeTests.RunningProgram to start, connect to
 * and SIGTERM the process, and compares the server guid across two starts. The fixture tests drive
 * GetInfo, Login and Logout through ServerClient and pass each answer, with the expected status
 * code, to ProjectServer.AssertStatus. A second connected client watches for the broadcasts that a
 * login or logout sends.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Server.Database;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.StaticUtils;
using QuataTro.Licensing.Nls;
using Xunit;

namespace Elravo.Tests.Server
{
	public class ServerStartTests
	{
		#region The program

		[Fact]
		public void ProgramCreatesItsDatabaseListensAndStopsOnSigterm()
		{
			// A unique home per run, so two runs or two test processes never share a profile; the
			// program puts its profile at Elravo/ElravoServer below XDG_CONFIG_HOME.
			string lHome = Path.Combine(Path.GetTempPath(), "elravo-prg-" + Guid.NewGuid().ToString("N"));
			string lProfile = Path.Combine(lHome, "Elravo", "ElravoServer");
			int lPort = ServerFixture.GetFreePort();
			try
			{
				// The first run creates the database, and -commlog makes it write CommLog files
				// into the profile's Logs folder.
				string lFirstGuid = RunProgram(lHome, lPort);
				Assert.True(File.Exists(Path.Combine(lProfile, Database.FileName)));
				Assert.NotEmpty(Directory.GetFiles(Path.Combine(lProfile, "Logs"), "CommLog-*.log"));

				// the second start reopens the same database
				Assert.Equal(lFirstGuid, RunProgram(lHome, lPort));
			}
			finally
			{
				// Cleanup runs even when an assertion failed, but only if the program got as far
				// as making the folder.
				if (Directory.Exists(lHome))
				{
					Directory.Delete(lHome, true);
				}
			}
		}

		/// <summary>
		/// Runs ElravoServer.exe -con with the profile under aHome, asks it for its server guid and
		/// stops it with SIGTERM.
		/// </summary>
		private static string RunProgram(string aHome, int aPort)
		{
			// RunningProgram sets XDG_CONFIG_HOME to aHome; -adapter and -listenport keep the
			// server on the loopback address and the free port.
			using (ServiceModeTests.RunningProgram lProgram = new ServiceModeTests.RunningProgram(aHome, "mono", string.Format("\"{0}\" -con -commlog -listenport={1} -adapter=127.0.0.1",
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElravoServer.exe"), aPort)))
			{
				string lGuid;
				// The client is disposed before the stop, so the SIGTERM does not race an open
				// connection.
				using (ServerClient lClient = lProgram.Connect(aPort))
				{
					RpcMessage lInfo = lClient.GetInfo();
					lClient.AssertOk(lInfo);
					lGuid = lInfo.GetProperties()[AwsGlobals.PropName_ServerGuid].ValueText;
				}
				// Connect has already succeeded, so this only checks that the listen line also
				// reached standard output.
				lProgram.WaitForOutput("Listening on tcp://127.0.0.1:" + aPort);
				// Sends SIGTERM and fails the test unless the program ends with exit code 0.
				lProgram.StopService();
				return lGuid;
			}
		}

		#endregion

		#region GetInfo

		[Fact]
		public void GetInfoAnswersWithoutLoginPlainWithVersionAndExtendedToTheServerAdmin()
		{
			using (ServerFixture lServer = new ServerFixture())
			{
				ServerClient lClient = lServer.Connect();

				// No login and no flags: the plain answer.
				RpcMessage lPlain = lClient.GetInfo();
				lClient.AssertOk(lPlain);
				// Without the client version flag the answer carries schema version 0; it carries
				// Database.SchemaVersion only when the flag is sent.
				Assert.Equal(0, AwsUtils.GetRow<ServerInfo>(lPlain).DbSchemaVersion);
				AwsPropertyDictionary lProperties = lPlain.GetProperties();
				Assert.Equal("2.2.0", lProperties[AwsGlobals.PropName_MinimumClientVersion].ValueText);
				// The guid in the answer must be the one stored as a database property.
				Assert.Equal(new Guid(lProperties[AwsGlobals.PropName_ServerGuid].ValueText), lServer.Aws.Database.GetPropertyValue(Elravo.Server.Server.ServerConsts.ServerGuidPropGuid, false).AsGuid());
				Assert.False(lProperties.ContainsKey(AwsGlobals.PropName_DbPath));
				// the session's public key, as CSP blob
				new RSACryptoServiceProvider().ImportCspBlob(Convert.FromBase64String(lProperties["PubKey"].ValueText));

				Assert.Equal(Database.SchemaVersion, AwsUtils.GetRow<ServerInfo>(lClient.GetInfo(AwsGlobals.PropName_ClientVersion)).DbSchemaVersion);

				// the extended information is the server admin's only
				Assert.False(lClient.GetInfo(AwsGlobals.PropName_ClientVersion, AwsGlobals.PropName_Extended).GetProperties().ContainsKey(AwsGlobals.PropName_DbPath));
				// ConnectAsAdmin is used only once here, since a second admin login from the same
				// machine is refused.
				AwsPropertyDictionary lExtended = lServer.ConnectAsAdmin().GetInfo(AwsGlobals.PropName_ClientVersion, AwsGlobals.PropName_Extended).GetProperties();
				Assert.Equal(lServer.DatabasePath, lExtended[AwsGlobals.PropName_DbPath].ValueText);
				Assert.Equal(new FileInfo(lServer.DatabasePath).Length, lExtended[AwsGlobals.PropName_DbSize].ValueInteger);
				// A fresh database holds only the server admin and no project, hence the counts 1,
				// 1 and 0.
				Assert.Equal(1, lExtended[AwsGlobals.PropName_TotalUserCount].ValueInteger);
				Assert.Equal(1, lExtended[AwsGlobals.PropName_ActiveUserCount].ValueInteger);
				Assert.Equal(0, lExtended[AwsGlobals.PropName_TotalProjectCount].ValueInteger);
				// The fixture server runs in this process, so its bit count follows IntPtr.Size: 8
				// bytes gives 64.
				Assert.Equal(IntPtr.Size * 8, lExtended[AwsGlobals.PropName_ServerBitCount].ValueInteger);
			}
		}

		#endregion

		#region Login and logout

		[Fact]
		public void AdminLoginAnswersTheUserAndIsBroadcast()
		{
			using (ServerFixture lServer = new ServerFixture())
			{
				ServerClient lOther = lServer.Connect();
				ServerClient lAdmin = lServer.Connect();
				// Taken before the login; the check allows one second of slack for timestamp
				// rounding.
				DateTime lBefore = DateTime.UtcNow;

				RpcMessage lAnswer = lAdmin.Login(User.ServerAdminUserName, ServerFixture.AdminPassword);
				lAdmin.AssertOk(lAnswer);
				User lUser = AwsUtils.GetRow<User>(lAnswer);
				Assert.Equal(User.ServerAdminGuid, lUser.Guid);
				// The user row comes back without its password hash.
				Assert.Null(lUser.Password);
				Assert.NotNull(lAnswer.Content[Elravo.Server.Server.ServerRpcImplementation.TagClientSettings]);
				Assert.True(lServer.Aws.Database.FindUser(User.ServerAdminGuid).LastLoginTimestamp >= lBefore.AddSeconds(-1));

				// The other client is not logged in and still receives the broadcast; WaitForEvent
				// gives up after 20 seconds and returns null.
				Assert.NotNull(lOther.WaitForEvent<ClientNotifyEventMessage>(e => e.EventType == ClientNotificationEventType.UserLogin && e.GuidRef == User.ServerAdminGuid));
				// The fixture has no licence yet, so the licence notification reports
				// Unregistered.
				Assert.NotNull(lAdmin.WaitForEvent<LicenseServerResponeNotificationMessage>(e => e.NlsStatusCode == NlsStatusCodes.Unregistered));
				// the session is logged in: a second login on it is refused
				ProjectServer.AssertStatus(RpcStatusCodes.InvalidState, lAdmin.Login(User.ServerAdminUserName, ServerFixture.AdminPassword));
			}
		}

		[Fact]
		public void LoginRefusesWrongPasswordUnknownAndUnlicensedUsers()
		{
			using (ServerFixture lServer = new ServerFixture())
			{
				ServerClient lClient = lServer.Connect();
				lServer.AddUser("anna", "secret");

				// A wrong password for the server admin is refused as InvalidPassword even without
				// a licence.
				ProjectServer.AssertStatus(RpcStatusCodes.InvalidPassword, lClient.Login(User.ServerAdminUserName, "wrong"));
				// without a licence only the server admin may log in
				ProjectServer.AssertStatus(RpcStatusCodes.NoLicense, lClient.Login("anna", "secret"));
				// The licence check comes before the user lookup, so an unknown name also gives
				// NoLicense here.
				ProjectServer.AssertStatus(RpcStatusCodes.NoLicense, lClient.Login("nobody", "secret"));

				// A product licence with no client access licence: now unknown users give
				// UserNotFound and known ones NoCAL.
				lServer.SetLicense();
				ProjectServer.AssertStatus(RpcStatusCodes.UserNotFound, lClient.Login("nobody", "secret"));
				ProjectServer.AssertStatus(RpcStatusCodes.NoCAL, lClient.Login("anna", "secret"));
				// a directory account's password is checked by the directory, which without the
				// LDAP connector refuses every one
				lServer.Aws.Database.InsertRow(new User { LoginName = "dora", DisplayName = "dora", AccountType = AccountType.DirectoryService });
				ProjectServer.AssertStatus(RpcStatusCodes.InvalidPassword, lClient.Login("dora", "secret"));
			}
		}

		[Fact]
		public void LicensedUserGetsItsClientIdWhileTheLicenceCountsHold()
		{
			using (ServerFixture lServer = new ServerFixture())
			{
				// One client access licence id assigned to both users.
				Guid lCal = Guid.NewGuid();
				foreach (string lName in new[] { "anna", "ben" })
				{
					lServer.Aws.Database.InsertRow(new UserLicense { IdUser = lServer.AddUser(lName, "secret").Guid, IdLicense = lCal });
				}
				ServerClient lFirst = lServer.Connect();

				lServer.SetLicense(lCal);
				// One licence entry for two users assigned to it is too few.
				ProjectServer.AssertStatus(RpcStatusCodes.Underlicensed, lFirst.Login("anna", "secret"));

				// Two entries cover both users, so the login succeeds.
				lServer.SetLicense(lCal, lCal);
				RpcMessage lAnswer = lFirst.Login("anna", "secret");
				lFirst.AssertOk(lAnswer);
				long lClientId = lAnswer.GetProperties()["ClientId"].ValueInteger;
				// A client id of 0 or less would mean none was given.
				Assert.True(lClientId > 0);
				// the same user on the same machine keeps its client id
				Assert.Equal(lClientId, lServer.Connect().Login("anna", "secret").GetProperties()["ClientId"].ValueInteger);
			}
		}

		[Fact]
		public void SecondAdminLoginFromTheSameMachineIsRefused()
		{
			using (ServerFixture lServer = new ServerFixture())
			{
				// The fixture keeps this admin session logged in until Dispose.
				lServer.ConnectAsAdmin();

				RpcMessage lAnswer = lServer.Connect().Login(User.ServerAdminUserName, ServerFixture.AdminPassword);
				ProjectServer.AssertStatus(RpcStatusCodes.LoginNotAllowed, lAnswer);
				// The refusal names its reason and the machine that holds the account.
				Assert.Equal(AwsGlobals.ReasonAccountUsed, lAnswer.ErrorTags[AwsGlobals.ReasonCode]);
				Assert.Equal(NetUtils.GetMachineName(), lAnswer.ErrorTags[AwsGlobals.MachineName]);
			}
		}

		[Fact]
		public void LogoutIsBroadcastAndEndsTheLogin()
		{
			using (ServerFixture lServer = new ServerFixture())
			{
				ServerClient lOther = lServer.Connect();
				ServerClient lAdmin = lServer.ConnectAsAdmin();

				// After a successful logout, the other client gets a UserLogoff broadcast for the
				// server admin.
				lAdmin.AssertOk(lAdmin.Logout());
				Assert.NotNull(lOther.WaitForEvent<ClientNotifyEventMessage>(e => e.EventType == ClientNotificationEventType.UserLogoff && e.GuidRef == User.ServerAdminGuid));

				// no longer logged in, and no longer in the way of a new admin login
				ProjectServer.AssertStatus(RpcStatusCodes.InvalidState, lAdmin.Logout());
				// The same machine can log in as admin again because the first session has logged
				// out.
				lOther.AssertOk(lOther.Login(User.ServerAdminUserName, ServerFixture.AdminPassword));
			}
		}

		#endregion
	}
}
