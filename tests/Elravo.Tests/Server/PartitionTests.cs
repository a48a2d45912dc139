/*
 * Exercises partition locks, claim termination, partitioning modes and blob requests against a
 * ProjectServer. Start stores partition info listing A and B for P as a PartitioningColoring blob
 * before any client opens P. Each helper builds one RPC message and returns the raw answer, so
 * tests can check either success or a specific status code. Lock chains Begin and Commit, passing
 * the lock Guid from the begin answer. Notifications pushed to other members are awaited with
 * WaitForEvent and matched by Notifies.
 */
using System;
using System.IO;
using System.Linq;
using AlteTec.Message;
using AlteTec.Rpc;
using Elravo.Server.Server;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.StaticUtils;
using Xunit;

namespace Elravo.Tests.Server
{
	public class PartitionTests
	{
		/// <summary>
		/// Random partition Guids created once per class load; the tests use them only as
		/// identities.
		/// </summary>
		private static readonly Guid sA = Guid.NewGuid(), sB = Guid.NewGuid(), sC = Guid.NewGuid();

		/// <summary>
		/// Partition info bytes: version 1, count, the Guids.
		/// </summary>
		private static byte[] PartData(params Guid[] aPartitions)
		{
			MemoryStream lStream = new MemoryStream();
			using (BinaryWriter lWriter = new BinaryWriter(lStream))
			{
				lWriter.Write(1);
				lWriter.Write(aPartitions.Length);
				foreach (Guid lPartition in aPartitions)
				{
					lWriter.Write(lPartition.ToByteArray());
				}
			}
			// Disposing the writer closes the MemoryStream as well, but ToArray still works on a
			// closed MemoryStream.
			return lStream.ToArray();
		}

		/// <summary>
		/// P with the partitions A and B stored.
		/// </summary>
		private static ProjectServer Start()
		{
			ProjectServer lServer = new ProjectServer();
			byte[] lData = PartData(sA, sB);
			// The blob is keyed by the project's Guid, which links the stored partition list to P.
			lServer.Aws.Database.InsertRow(new Blob { Guid = lServer.P.Guid, BlobType = BlobType.PartitioningColoring, BlobData = lData, Size = lData.Length });
			return lServer;
		}

		private static ServerClient OpenP(ProjectServer aServer, User aUser)
		{
			ServerClient lClient = aServer.Login(aUser);
			lClient.AssertOk(aServer.Open(lClient, aServer.P));
			return lClient;
		}

		private static RpcMessage Begin(ServerClient aClient, Guid aProject, Guid aPartition)
		{
			BeginPartitionLockMessage lBegin = aClient.NewMessage<BeginPartitionLockMessage>();
			lBegin.ProjectId = aProject;
			lBegin.PartitionId = aPartition;
			return aClient.Send(lBegin);
		}

		private static RpcMessage Commit(ServerClient aClient, Guid aProject, Guid aPartition, Guid aLock)
		{
			CommitPartitionLockMessage lCommit = aClient.NewMessage<CommitPartitionLockMessage>();
			lCommit.ProjectGuid = aProject;
			lCommit.PartitionGuid = aPartition;
			lCommit.LockGuid = aLock;
			return aClient.Send(lCommit);
		}

		private static void Lock(ServerClient aClient, Guid aProject, Guid aPartition)
		{
			RpcMessage lBegun = Begin(aClient, aProject, aPartition);
			aClient.AssertOk(lBegun);
			// The commit must carry the lock Guid that the begin answer returned in its Lock node.
			aClient.AssertOk(Commit(aClient, aProject, aPartition, new Guid(lBegun.Content["Lock"].Attributes["Guid"])));
		}

		/// <summary>
		/// aData stays null for modes that carry no partition list.
		/// </summary>
		private static RpcMessage Mode(ServerClient aClient, Guid aProject, PartitioningMode aMode, byte[] aData = null)
		{
			SetPartitioningModeMessage lMessage = aClient.NewMessage<SetPartitioningModeMessage>();
			lMessage.ProjectId = aProject;
			lMessage.Mode = aMode;
			lMessage.PartData = aData;
			return aClient.Send(lMessage);
		}

		private static RpcMessage TerminateAll(ServerClient aClient, Guid aProject, bool aAllowKick)
		{
			InitiateTerminateAllClaimsMessage lMessage = aClient.NewMessage<InitiateTerminateAllClaimsMessage>();
			lMessage.ProjectGuid = aProject;
			lMessage.AllowKick = aAllowKick;
			return aClient.Send(lMessage);
		}

		/// <summary>
		/// aPartitions is a string of partition Guids; the tests pass a single Guid's text.
		/// </summary>
		private static RpcMessage Conclude(ServerClient aClient, Guid aProject, string aToken, bool aCommit, string aPartitions = null)
		{
			ConcludeTerminateAllClaimsMessage lMessage = aClient.NewMessage<ConcludeTerminateAllClaimsMessage>();
			lMessage.ProjectGuid = aProject;
			lMessage.TransactionToken = aToken;
			lMessage.CommitTransaction = aCommit;
			lMessage.PartitionList = aPartitions;
			return aClient.Send(lMessage);
		}

		private static bool Notifies(PartitionStateNotificationMessage aEvent, PartitionStateType aType, Guid aPartition)
		{
			// Matches both the event type and the partition, because one partitioning step can
			// raise several events.
			return aEvent.EventType == aType && aEvent.Lock.Partition == aPartition;
		}

		[Fact]
		public void ReservedLockIsCommittedByItsSessionOnlyAndShownToTheOtherMember()
		{
			using (ProjectServer lServer = Start())
			{
				ServerClient lAnna = OpenP(lServer, lServer.Anna);
				ServerClient lBen = OpenP(lServer, lServer.Ben);
				Guid lP = lServer.P.Guid;

				RpcMessage lBegun = Begin(lBen, lP, sA);
				lBen.AssertOk(lBegun);
				Guid lLock = new Guid(lBegun.Content["Lock"].Attributes["Guid"]);
				// A second begin on the same partition fails with LocksPresent, and the answer
				// names the existing lock's Guid.
				RpcMessage lBlocked = Begin(lAnna, lP, sA);
				ProjectServer.AssertStatus(RpcStatusCodes.LocksPresent, lBlocked);
				Assert.Equal(lLock.ToString(), lBlocked.Content["Lock"].Attributes["Guid"]);

				// Only the session that began the lock may commit it; another member gets
				// NoLockPresent.
				ProjectServer.AssertStatus(RpcStatusCodes.NoLockPresent, Commit(lAnna, lP, sA, lLock));
				lBen.AssertOk(Commit(lBen, lP, sA, lLock));
				PartitionStateNotificationMessage lEvent = lAnna.WaitForEvent<PartitionStateNotificationMessage>(aEvent => Notifies(aEvent, PartitionStateType.Claimed, sA));
				Assert.Equal(lLock, lEvent.Lock.Guid);
				// After the commit the project holds exactly one lock, owned by the user who
				// reserved it.
				Assert.Equal(lServer.Ben.Guid, lServer.Aws.LockManager.GetLocks(lP).Single().IdLocker);
			}
		}

		[Fact]
		public void TerminatingAllClaimsKicksTheMembersThenCommitsOrRollsBackWithItsToken()
		{
			using (ProjectServer lServer = Start())
			{
				ServerClient lBen = OpenP(lServer, lServer.Ben);
				// This user is logged in but has not opened P; terminating claims works from
				// outside the project.
				ServerClient lAnna = lServer.Login(lServer.Anna);
				Guid lP = lServer.P.Guid;
				Lock(lBen, lP, sA);
				Lock(lBen, lP, sB);

				// Without AllowKick the request is refused while another member has P open.
				ProjectServer.AssertStatus(RpcStatusCodes.UsersWorking, TerminateAll(lAnna, lP, false));
				RpcMessage lAnswer = TerminateAll(lAnna, lP, true);
				lAnna.AssertOk(lAnswer);
				string lToken = lAnswer.Content["Token"].Attributes["Value"];
				// Expected token prefix: the project Guid, "_", the requesting user's Guid and
				// "_".
				Assert.StartsWith(lP + "_" + lServer.Anna.Guid + "_", lToken);
				Assert.NotNull(lBen.WaitForEvent<ClientNotifyEventMessage>(aEvent => aEvent.EventType == ClientNotificationEventType.ClaimKick));
				// The kick also clears the kicked member's current project on the server.
				Assert.Null(lServer.SessionOf(lServer.Ben).CurrentProject);

				// A wrong token is answered OK but changes nothing, so both locks remain.
				lAnna.AssertOk(Conclude(lAnna, lP, "wrong", true));
				Assert.Equal(2, lServer.Aws.LockManager.GetLocks(lP).Count);
				// A rollback limited to A's partition removes A's lock and leaves only B's.
				lAnna.AssertOk(Conclude(lAnna, lP, lToken, false, sA.ToString()));
				Assert.Equal(sB, lServer.Aws.LockManager.GetLocks(lP).Single().Partition);

				lAnswer = TerminateAll(lAnna, lP, false);
				lAnna.AssertOk(lAnswer);
				int lEvents = lServer.Aws.Database.CountEntries("ServerEvents", false);
				// A committing conclude removes every remaining lock and adds exactly one
				// ServerEvents row.
				lAnna.AssertOk(Conclude(lAnna, lP, lAnswer.Content["Token"].Attributes["Value"], true));
				Assert.Empty(lServer.Aws.LockManager.GetLocks(lP));
				Assert.Equal(lEvents + 1, lServer.Aws.Database.CountEntries("ServerEvents", false));
			}
		}

		[Fact]
		public void PartitioningModesCheckRightsRefreshAndStoredInfo()
		{
			using (ProjectServer lServer = Start())
			{
				ServerClient lAnna = OpenP(lServer, lServer.Anna);
				ServerClient lBen = OpenP(lServer, lServer.Ben);
				Guid lP = lServer.P.Guid;

				// A worker may not initiate partitioning, but may check refresh. The same set in
				// another order (B, A) passes, while a different set (A only) needs a full update.
				ProjectServer.AssertStatus(RpcStatusCodes.AccessDenied, Mode(lBen, lP, PartitioningMode.InitiatePartitioningMode));
				lBen.AssertOk(Mode(lBen, lP, PartitioningMode.CheckRefreshAllowed, PartData(sB, sA)));
				ProjectServer.AssertStatus(RpcStatusCodes.NeedsFullUpdate, Mode(lBen, lP, PartitioningMode.CheckRefreshAllowed, PartData(sA)));
				// The test expects NotifyAboutPartition to be refused for this admin on P, which
				// already has stored info.
				ProjectServer.AssertStatus(RpcStatusCodes.AccessDenied, Mode(lAnna, lP, PartitioningMode.NotifyAboutPartition, PartData(sA)));

				// a project without stored info is first cleaned up in exclusive mode
				Project lR = lServer.AddProject("R");
				lServer.AddRight(lServer.Anna, lR, RightLevel.Admin);
				lAnna.AssertOk(lServer.Open(lAnna, lR));
				// R has no stored partition info yet, so any client list needs a full update.
				ProjectServer.AssertStatus(RpcStatusCodes.NeedsFullUpdate, Mode(lAnna, lR.Guid, PartitioningMode.CheckRefreshAllowed, PartData(sC)));
				lAnna.AssertOk(lServer.Open(lAnna, lR, true));
				// With no stored info, initiating is refused until partition info has been sent
				// through NotifyAboutPartition, even in exclusive mode.
				ProjectServer.AssertStatus(RpcStatusCodes.NeedExclusiveModeToCleanup, Mode(lAnna, lR.Guid, PartitioningMode.InitiatePartitioningMode));
				lAnna.AssertOk(Mode(lAnna, lR.Guid, PartitioningMode.NotifyAboutPartition, PartData(sC)));
				lAnna.AssertOk(Mode(lAnna, lR.Guid, PartitioningMode.InitiatePartitioningMode));
				// After initiating, the hash stored on the Project row equals the hash computed
				// from the current partitioning info.
				Assert.Equal(lServer.Aws.GetPartitioningInfo(lR.Guid).GetPartitionHash(), lServer.Aws.Database.FindRowByPrimaryKey<Project>(lR.Guid).PartitionHash);
			}
		}

		[Fact]
		public void PartitioningIsCommittedByOneAdminAndTheMembersSeeTheChangedPartitions()
		{
			using (ProjectServer lServer = Start())
			{
				ServerClient lAnna = OpenP(lServer, lServer.Anna);
				ServerClient lBen = OpenP(lServer, lServer.Ben);
				ServerClient lCleo = OpenP(lServer, lServer.Cleo);
				Guid lP = lServer.P.Guid;

				// nothing started: no partitioning context to prepare or commit
				ProjectServer.AssertStatus(RpcStatusCodes.DataInconsistent, Mode(lAnna, lP, PartitioningMode.CommitPartitioningAndKeepClaims));
				ProjectServer.AssertStatus(RpcStatusCodes.DataInconsistent, Mode(lAnna, lP, PartitioningMode.PreparePartitioningMode));

				lAnna.AssertOk(Mode(lAnna, lP, PartitioningMode.InitiatePartitioningMode));
				// While one admin holds partitioning mode, a second is refused, and ErrorTags name
				// the holding user and machine.
				RpcMessage lBlocked = Mode(lCleo, lP, PartitioningMode.InitiatePartitioningMode);
				ProjectServer.AssertStatus(RpcStatusCodes.CantEnterPartitioningMode, lBlocked);
				Assert.Equal(lServer.Anna.DisplayName, lBlocked.ErrorTags["User"]);
				Assert.Equal(lServer.SessionOf(lServer.Anna).MachineName, lBlocked.ErrorTags["Machine"]);

				// keeping claims: B is removed, C added
				lAnna.AssertOk(Mode(lAnna, lP, PartitioningMode.PreparePartitioningMode));
				// Publishing A and C against the stored A and B makes B the removed partition and
				// C the added one.
				lAnna.AssertOk(Mode(lAnna, lP, PartitioningMode.EnterPublishingMode, PartData(sA, sC)));
				lAnna.AssertOk(Mode(lAnna, lP, PartitioningMode.CommitPartitioningAndKeepClaims));
				Assert.NotNull(lBen.WaitForEvent<PartitionStateNotificationMessage>(aEvent => Notifies(aEvent, PartitionStateType.Unclaimed, sB)));
				Assert.NotNull(lBen.WaitForEvent<PartitionStateNotificationMessage>(aEvent => Notifies(aEvent, PartitionStateType.Claimed, sC)));
				// After the commit the stored list is A and C, so a member holding exactly that
				// set may refresh.
				lBen.AssertOk(Mode(lBen, lP, PartitioningMode.CheckRefreshAllowed, PartData(sA, sC)));

				// aborting frees partitioning for another admin
				lCleo.AssertOk(Mode(lCleo, lP, PartitioningMode.InitiatePartitioningMode));
				lCleo.AssertOk(Mode(lCleo, lP, PartitioningMode.AbortPartitioningMode));

				// releasing claims drops the admin's own locks
				Lock(lAnna, lP, sA);
				lAnna.AssertOk(Mode(lAnna, lP, PartitioningMode.InitiatePartitioningMode));
				lAnna.AssertOk(Mode(lAnna, lP, PartitioningMode.EnterPublishingMode, PartData(sA, sC)));
				// After the release commit the member sees A unclaimed and the project holds no
				// locks.
				lAnna.AssertOk(Mode(lAnna, lP, PartitioningMode.CommitPartitioningAndReleaseClaims));
				Assert.NotNull(lBen.WaitForEvent<PartitionStateNotificationMessage>(aEvent => Notifies(aEvent, PartitionStateType.Unclaimed, sA)));
				Assert.Empty(lServer.Aws.LockManager.GetLocks(lP));
			}
		}

		[Fact]
		public void BlobRequestAnswersTheStoredBytesAndFingerprint()
		{
			using (ProjectServer lServer = Start())
			{
				byte[] lIcon = { 1, 2, 3, 4, 5 };
				Blob lBlob = new Blob { BlobType = BlobType.ProjectIcon, BlobData = lIcon, Size = lIcon.Length };
				lServer.Aws.Database.InsertRow(lBlob);
				ServerClient lAnna = lServer.Login(lServer.Anna);
				RequestBlobMessage lRequest = lAnna.NewMessage<RequestBlobMessage>();
				lRequest.Guid = lBlob.Guid;

				// Sent through Connection.Request and cast, because the answer comes back as a
				// BlobDataMessage, which Login registered.
				BlobDataMessage lAnswer = (BlobDataMessage)lAnna.Connection.Request(lRequest, ServerClient.Timeout);
				Assert.Equal(BlobState.DataIncluded, lAnswer.State);
				Assert.Equal(lIcon, lAnswer.BlobData);
				// The fingerprint is expected to be the MD5 of the bytes, compared
				// case-insensitively since hex case may differ.
				Assert.Equal(CryptoUtils.GetHashAsString(HashType.MD5, lIcon), lAnswer.FingerPrint, StringComparer.OrdinalIgnoreCase);

				// Sending the current fingerprint gets NotChanged instead of the data; an unknown
				// Guid gets NotFound.
				lRequest.FingerPrint = lAnswer.FingerPrint;
				Assert.Equal(BlobState.NotChanged, ((BlobDataMessage)lAnna.Connection.Request(lRequest, ServerClient.Timeout)).State);
				lRequest.Guid = Guid.NewGuid();
				Assert.Equal(BlobState.NotFound, ((BlobDataMessage)lAnna.Connection.Request(lRequest, ServerClient.Timeout)).State);
			}
		}
	}
}
