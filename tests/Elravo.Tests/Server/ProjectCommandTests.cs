/*
 * ProjectServer wraps a ServerFixture. It inserts a client access license row, sets the server
 * license, creates project P and three users who each hold that license and a right on P. Its
 * helpers log clients in, open projects, find server sessions and compare status codes.
 * ProjectCommandTests use it to check project listing and lookup, the user list with its license
 * overview, password changes and the SVN auth file that follows them, opening and closing,
 * deactivation and deletion, and the debug session dump gated by a command-line switch.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Server;
using Elravo.Server.Server.Database;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils;
using Elravo.Utils.Qml;
using Elravo.Utils.StaticUtils;
using Xunit;

namespace Elravo.Tests.Server
{
	/// <summary>
	/// A running server (ServerFixture) with project P and three licensed users whose password is
	/// their login: anna (admin of P), ben (worker in P), cleo (admin of P). The licence is set in
	/// memory by the test's own call.
	/// </summary>
	public sealed class ProjectServer : IDisposable
	{
		public ServerFixture Fixture { get; private set; }
		/// <summary>
		/// Forwards to the fixture's processor so tests can reach its database, lock manager and
		/// sessions directly.
		/// </summary>
		public ServerAwsProcessor Aws { get { return Fixture.Aws; } }
		public User Anna { get; private set; }
		public User Ben { get; private set; }
		public User Cleo { get; private set; }
		public Project P { get; private set; }

		public ProjectServer()
		{
			Fixture = new ServerFixture();
			Guid lCal = Guid.NewGuid();
			Aws.Database.InsertRow(new ClientAccessLicense { Guid = lCal, DisplayName = "Studio CAL" });
			// The same CAL Guid is passed in all three positions.
			Fixture.SetLicense(lCal, lCal, lCal);
			// P has to exist before AddUser runs, because AddUser grants each user a right on P.
			P = AddProject("P");
			Anna = AddUser("anna", lCal, RightLevel.Admin);
			Ben = AddUser("ben", lCal, RightLevel.Worker);
			Cleo = AddUser("cleo", lCal, RightLevel.Admin);
		}

		public Project AddProject(string aName)
		{
			Project lProject = new Project { DisplayName = aName };
			Aws.Database.InsertRow(lProject);
			return lProject;
		}

		private User AddUser(string aLogin, Guid aCal, RightLevel aLevel)
		{
			// The password equals the login name; Login below depends on that when it signs in.
			User lUser = Fixture.AddUser(aLogin, aLogin);
			// Each user holds the one CAL, which the user list test later counts as used.
			Aws.Database.InsertRow(new UserLicense { IdUser = lUser.Guid, IdLicense = aCal });
			AddRight(lUser, P, aLevel);
			return lUser;
		}

		public void AddRight(User aUser, Project aProject, RightLevel aLevel)
		{
			Aws.Database.InsertRow(new PrimaryRight { IdUser = aUser.Guid, IdProject = aProject.Guid, RightLevel = aLevel });
		}

		/// <summary>
		/// A client logged in as the user; it knows the partition and blob messages too.
		/// </summary>
		public ServerClient Login(User aUser)
		{
			ServerClient lClient = Fixture.Connect();
			lClient.Processor.RegisterMessage(typeof(PartitionStateNotificationMessage));
			lClient.Processor.RegisterMessage(typeof(BlobDataMessage));
			lClient.AssertOk(lClient.Login(aUser.LoginName, aUser.LoginName));
			return lClient;
		}

		public RpcMessage Open(ServerClient aClient, Project aProject, bool aExclusive = false)
		{
			OpenProjectMessage lOpen = aClient.NewMessage<OpenProjectMessage>();
			lOpen.ProjectGuid = aProject.Guid;
			lOpen.OpenExclusive = aExclusive;
			return aClient.Send(lOpen);
		}

		public AwsServerSession SessionOf(User aUser)
		{
			// Single throws unless exactly one session belongs to the user, so a test that logs a
			// user in twice would fail here.
			return Aws.GetSessions(true).Single(aSession => aSession.User.Guid == aUser.Guid);
		}

		public static void AssertStatus(RpcStatusCode aExpected, RpcMessage aAnswer)
		{
			// Codes are compared by Value; the failure message shows the actual code's name and
			// the server's error text.
			Assert.True(aExpected.Value == aAnswer.StatusCode.Value, aAnswer.StatusCode.Name + ": " + aAnswer.ErrorText);
		}

		public void Dispose()
		{
			Fixture.Dispose();
		}
	}

	public class ProjectCommandTests
	{
		private static bool IsProjectsChanged(ClientNotifyEventMessage aEvent, Guid aProject)
		{
			return aEvent.EventType == ClientNotificationEventType.ProjectsChanged && aEvent.GuidRef == aProject;
		}

		[Fact]
		public void ServerAdminListsAllProjectsAndGetsOneByGuid()
		{
			using (ProjectServer lServer = new ProjectServer())
			{
				Project lOther = lServer.AddProject("Other");
				ServerClient lAdmin = lServer.Fixture.ConnectAsAdmin();

				RpcMessage lList = lAdmin.Send(lAdmin.NewMessage<GetProjectListMessage>());
				lAdmin.AssertOk(lList);
				// A server admin sees every project, including ones it has no right on; names are
				// sorted before comparing.
				Assert.Equal(new[] { "Other", "P" }, lList.Content["Projects"].SelectNodes().Cast<QmlElementNode>().Select(aNode => aNode["DisplayName", "Value"]).OrderBy(aName => aName));

				GetProjectInfoMessage lInfo = lAdmin.NewMessage<GetProjectInfoMessage>();
				lInfo.GuidRef = lOther.Guid;
				RpcMessage lAnswer = lAdmin.Send(lInfo);
				lAdmin.AssertOk(lAnswer);
				Assert.Equal(lOther.Guid.ToString(), lAnswer.Content["Project"].Attributes["Guid"]);

				lInfo.GuidRef = Guid.NewGuid();
				// Reusing the message with a random Guid must answer ProjectNotFound.
				ProjectServer.AssertStatus(RpcStatusCodes.ProjectNotFound, lAdmin.Send(lInfo));
			}
		}

		[Fact]
		public void UserListHidesTheServerAdminAndShowsOnlineUsersAndLicences()
		{
			using (ProjectServer lServer = new ProjectServer())
			{
				lServer.Login(lServer.Anna);
				ServerClient lAdmin = lServer.Fixture.ConnectAsAdmin();

				RpcMessage lAnswer = lAdmin.Send(lAdmin.NewMessage<GetUserListMessage>());
				lAdmin.AssertOk(lAnswer);
				var lUsers = AwsUtils.GetRows<User>(lAnswer, "Users", null);
				// The server admin account is expected to be absent from the list, and only the
				// user logged in above is online.
				Assert.Equal(new[] { "anna", "ben", "cleo" }, lUsers.Select(aUser => aUser.LoginName).OrderBy(aName => aName));
				Assert.Equal(new[] { "anna" }, lUsers.Where(aUser => aUser.IsOnline).Select(aUser => aUser.LoginName));

				QmlElementNode lLicense = lAnswer.Content["LicenseOverview"]["License"];
				Assert.Equal("Studio CAL", lLicense.Attributes["DisplayName"]);
				// Purchased and Used are both "3": three users hold the CAL.
				Assert.Equal("3", lLicense["Purchased", "Value"]);
				Assert.Equal("3", lLicense["Used", "Value"]);
				Assert.NotNull(lAnswer.Content["ComponentOverview"]);
			}
		}

		[Fact]
		public void PasswordChangesByAdminAndOwnerOnlyAndTheSvnAuthFileFollows()
		{
			using (ProjectServer lServer = new ProjectServer())
			{
				string lRepository = Path.Combine(lServer.Fixture.ProfilePath, "svnrepo");
				// The local repository URL is a file URI inside the fixture's profile folder; the
				// scheduled auth update writes conf/passwd under it.
				SetServerProperty(lServer, ServerProps.SVN.LocalRepositoryUrl, new Uri(lRepository).AbsoluteUri);
				SetServerProperty(lServer, ServerProps.SVN.RemoteRepositoryUrl, "svn://127.0.0.1/elravo");
				ServerClient lAdmin = lServer.Fixture.ConnectAsAdmin();
				ServerClient lAnna = lServer.Login(lServer.Anna);
				string lNewHash = CryptoUtils.GetHashAsString(HashType.MD5, "new secret");

				// An admin may set another user's password without an old hash, and the user then
				// has to change it.
				lAdmin.AssertOk(lAdmin.Send(ChangePassword(lAdmin, lServer.Ben, null, lNewHash)));
				User lBen = lServer.Aws.Database.FindUser(lServer.Ben.Guid);
				Assert.Equal(lNewHash, lBen.Password);
				Assert.True(lBen.MustChangePassword);

				// The old hash is derived from login, password and this connection's salt, the
				// same form a client sends.
				string lOldHash = AwsUtils.GetPasswordHash("anna", "anna", lAnna.Connection.Salt, false);
				// A wrong old hash is refused, a non-admin changing another user is refused, and
				// changing one's own password works and clears MustChangePassword.
				ProjectServer.AssertStatus(RpcStatusCodes.InvalidPassword, lAnna.Send(ChangePassword(lAnna, lServer.Anna, AwsUtils.GetPasswordHash("anna", "wrong", lAnna.Connection.Salt, false), lNewHash)));
				ProjectServer.AssertStatus(RpcStatusCodes.AccessDenied, lAnna.Send(ChangePassword(lAnna, lServer.Ben, lOldHash, lNewHash)));
				lAnna.AssertOk(lAnna.Send(ChangePassword(lAnna, lServer.Anna, lOldHash, lNewHash)));
				Assert.False(lServer.Aws.Database.FindUser(lServer.Anna.Guid).MustChangePassword);

				// the scheduled SVN auth update writes the new hash
				string lPasswd = Path.Combine(lRepository, "conf", "passwd");
				// Polls every 100 ms for up to 20 seconds until the passwd file contains the new
				// hash for the user who changed it.
				DateTime lEnd = DateTime.UtcNow.AddSeconds(20);
				while (!(File.Exists(lPasswd) && File.ReadAllText(lPasswd).Contains("anna = " + lNewHash)))
				{
					Assert.True(DateTime.UtcNow < lEnd, "SVN auth file not updated");
					Thread.Sleep(100);
				}
				Assert.Contains("ben = " + lNewHash, File.ReadAllText(lPasswd));
				// InternalSvnUrl is expected to be the remote repository property's value.
				Assert.Equal("svn://127.0.0.1/elravo", lServer.Aws.InternalSvnUrl);
			}
		}

		private static ChangePasswordMessage ChangePassword(ServerClient aClient, User aUser, string aOldHash, string aNewHash)
		{
			ChangePasswordMessage lMessage = aClient.NewMessage<ChangePasswordMessage>();
			// UserGuid is sent as a string; a null old hash means the change is made without proof
			// of the old password.
			lMessage.UserGuid = aUser.Guid.ToString();
			lMessage.OldPasswordHash = aOldHash;
			lMessage.NewPasswordHash = aNewHash;
			return lMessage;
		}

		private static void SetServerProperty(ProjectServer aServer, string aName, string aValue)
		{
			PropertyDefinition lDefinition = new PropertyDefinition { PropertyName = aName, ValueType = PropertyType.String, AssociatedTo = PropertyAssociation.Server };
			// The definition row is inserted first, and the value row then points at it through
			// IdDefinition.
			aServer.Aws.Database.InsertRow(lDefinition);
			PropertyValue lValue = new PropertyValue { IdDefinition = lDefinition.Guid };
			lValue.SetText(aValue);
			aServer.Aws.Database.InsertRow(lValue);
		}

		[Fact]
		public void OpenedProjectIsTheSessionsUntilClosedOrLoggedOut()
		{
			using (ProjectServer lServer = new ProjectServer())
			{
				ServerClient lAnna = lServer.Login(lServer.Anna);
				ServerClient lBen = lServer.Login(lServer.Ben);

				RpcMessage lOpened = lServer.Open(lAnna, lServer.P);
				lAnna.AssertOk(lOpened);
				Assert.Equal(lServer.P.Guid.ToString(), lOpened.Content["Project"].Attributes["Guid"]);
				AwsServerSession lSession = lServer.SessionOf(lServer.Anna);
				Assert.Equal(lServer.P.Guid, lSession.CurrentProject.Guid);
				Assert.Equal(RightLevel.Admin, lSession.RightLevel);

				CloseProjectMessage lClose = lAnna.NewMessage<CloseProjectMessage>();
				lClose.ProjectGuid = Guid.NewGuid();
				// Closing a project that is not the session's open one gives InvalidState and
				// leaves the open project in place.
				ProjectServer.AssertStatus(RpcStatusCodes.InvalidState, lAnna.Send(lClose));
				Assert.NotNull(lSession.CurrentProject);

				lClose.ProjectGuid = lServer.P.Guid;
				RpcMessage lClosed = lAnna.Send(lClose);
				lAnna.AssertOk(lClosed);
				Assert.Equal(lServer.P.Guid.ToString(), lClosed.Content["Project"].Attributes["Guid"]);
				Assert.Null(lSession.CurrentProject);
				// Closing notifies other logged-in users with ProjectsChanged for that project,
				// even if they never opened it.
				Assert.NotNull(lBen.WaitForEvent<ClientNotifyEventMessage>(aEvent => IsProjectsChanged(aEvent, lServer.P.Guid)));

				// logging out closes the open project
				lAnna.AssertOk(lServer.Open(lAnna, lServer.P));
				// Logging out clears the session's project without an explicit close.
				lAnna.AssertOk(lAnna.Logout());
				Assert.Null(lSession.CurrentProject);
			}
		}

		[Fact]
		public void DeactivationNotifiesTheMembersAndOnlyDeactivatedProjectsAreDeleted()
		{
			using (ProjectServer lServer = new ProjectServer())
			{
				Project lActive = lServer.AddProject("Active");
				lServer.AddRight(lServer.Anna, lActive, RightLevel.Admin);
				ServerClient lAnna = lServer.Login(lServer.Anna);
				ServerClient lBen = lServer.Login(lServer.Ben);
				lBen.AssertOk(lServer.Open(lBen, lServer.P));
				// The count is taken first so that the test can check deactivation adds exactly
				// one server event.
				int lEvents = lServer.Aws.Database.CountEntries("ServerEvents", false);

				DeactivateProjectMessage lDeactivate = lAnna.NewMessage<DeactivateProjectMessage>();
				lDeactivate.GuidRef = lServer.P.Guid;
				lAnna.AssertOk(lAnna.Send(lDeactivate));
				Assert.NotNull(lBen.WaitForEvent<ClientNotifyEventMessage>(aEvent => aEvent.EventType == ClientNotificationEventType.ProjectDeactivated));
				Assert.False(lServer.Aws.Database.FindRowByPrimaryKey<Project>(lServer.P.Guid).Active);
				Assert.Equal(lEvents + 1, lServer.Aws.Database.CountEntries("ServerEvents", false));

				DeleteProjectMessage lDelete = lAnna.NewMessage<DeleteProjectMessage>();
				lDelete.GuidRef = lActive.Guid;
				// Only a deactivated project may be deleted; deleting an active one gives
				// InvalidState and removes nothing.
				ProjectServer.AssertStatus(RpcStatusCodes.InvalidState, lAnna.Send(lDelete));
				lDelete.GuidRef = lServer.P.Guid;
				lAnna.AssertOk(lAnna.Send(lDelete));
				Assert.Null(lServer.Aws.Database.FindRowByPrimaryKey<Project>(lServer.P.Guid));
				Assert.NotNull(lServer.Aws.Database.FindRowByPrimaryKey<Project>(lActive.Guid));
			}
		}

		[Fact]
		public void SessionDumpNeedsTheAwsdSwitch()
		{
			using (ProjectServer lServer = new ProjectServer())
			{
				ServerClient lAdmin = lServer.Fixture.ConnectAsAdmin();
				DebugMessage lDebug = lAdmin.NewMessage<DebugMessage>();
				lDebug.InfoCode = 0;
				try
				{
					// With no switches the debug dump is refused. With -awsd the answer has to
					// list the admin's own session, and the finally block restores the real
					// arguments.
					CommandLineParams.Initialize(new string[0]);
					ProjectServer.AssertStatus(RpcStatusCodes.AccessDenied, lAdmin.Send(lDebug));

					CommandLineParams.Initialize(new[] { "-awsd" });
					RpcMessage lAnswer = lAdmin.Send(lDebug);
					lAdmin.AssertOk(lAnswer);
					Assert.Contains(lAnswer.Content["Sessions"].SelectNodes().Cast<QmlElementNode>(), aNode => aNode.Attributes["User"] == User.ServerAdminUserName);
				}
				finally
				{
					CommandLineParams.Initialize(Environment.GetCommandLineArgs().Skip(1).ToArray());
				}
			}
		}
	}
}
