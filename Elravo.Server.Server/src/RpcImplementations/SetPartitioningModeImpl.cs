/*
 * Runs one step of a project's partitioning workflow, chosen by the message's Mode: initiate,
 * prepare, enter publishing, commit (keeping or releasing claims), abort, notify, or check whether
 * a client may refresh. The server-wide PartitioningContext carries state between steps.
 * StartPartitioning begins a run, prepare marks the context's mode, publishing puts the pending
 * partition info into it, commit applies that info and ends the run, and abort ends it without
 * applying anything. Only project admins may use any mode except CheckRefreshAllowed.
 * UpdatePartitionInfo keeps the stored partitioning in step across a blob row, the project row's
 * hash and the server's in-memory copy.
 */
using System;
using System.Collections.Generic;

using AlteTec.Rpc;
using AlteTec.Message;
using Elravo.Server.Shared;
using Elravo.Server.Shared.Messages;
using Elravo.Server.Shared.Rows;
using Elravo.Utils.Qml;
using Elravo.Utils.Logging;
using Elravo.Utils.StaticUtils;



namespace Elravo.Server.Server.RpcImplementations
{
    public class SetPartitioningModeImpl : ServerRpcImplementation
    {
        public SetPartitioningModeImpl(RpcImplementation aOther)
            : base(aOther)
        { }

        public SetPartitioningModeImpl(RequestContext aContext)
            : base(aContext)
        { }
        

        protected override MessageBase DoWork()
        {
            SetPartitioningModeMessage lMsg = mContext.CommandMessage as SetPartitioningModeMessage;
            if (lMsg == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "Expected message not given");
            }

            // Session is checked before the project and rights checks below, because both read it.
            if (Session== null)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "Session has vanished");
            }

            if (Session.CurrentProject == null ||
                Session.CurrentProject.Guid != lMsg.ProjectId)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "Wrong project");
            }

            // CheckRefreshAllowed is open to every member. For example, a non-admin sending
            // CommitPartitioningAndKeepClaims gets AccessDenied before the switch is reached.
            if (Session.RightLevel != RightLevel.Admin &&
                lMsg.Mode!= PartitioningMode.CheckRefreshAllowed)
            {
                throw new AbortProcessingException(RpcStatusCodes.AccessDenied,
                    "Only allowed to project admins");
            }

            // Each step reports failure only by throwing, so reaching the return means the step
            // succeeded.
            switch (lMsg.Mode)
            {
                case PartitioningMode.InitiatePartitioningMode:
                    StartPartitioningMode(lMsg);
                    break;

                case PartitioningMode.PreparePartitioningMode:
                    PreparePartitioningMode(lMsg);
                    break;

                case PartitioningMode.EnterPublishingMode:
                    EnterPublishingMode(lMsg);
                    break;

                case PartitioningMode.CommitPartitioningAndKeepClaims:
                    CommitPartitioning(lMsg, true);
                    break;

                case PartitioningMode.CommitPartitioningAndReleaseClaims:
                    CommitPartitioning(lMsg, false);
                    break;

                case PartitioningMode.AbortPartitioningMode:
                    AbortPartitioning(lMsg);
                    break;
                case PartitioningMode.NotifyAboutPartition:
                    NotifyPartitioning(lMsg);
                    break;

                case PartitioningMode.CheckRefreshAllowed:
                    CheckRefreshAllowed(lMsg);
                    break;

                default:
                    throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                        "Unknown Mode: '{0}'", lMsg.Mode);
            }

            // project update notification happens within ProjectsChanged !

            return null;
        }


        /// <summary>
        /// Returns silently when the client's partitioning data matches the stored one. An
        /// exclusively locked project is denied outright, and missing stored partitioning or any
        /// difference is reported as NeedsFullUpdate.
        /// </summary>
        private void CheckRefreshAllowed(SetPartitioningModeMessage aMessage)
        {
            if (Session.CurrentProject.ExclusivelyLocked)
            {
                throw new AbortProcessingException( RpcStatusCodes.AccessDenied );
            }

            byte[] lPartData = aMessage.PartData;
            Guid lPGuid = aMessage.ProjectId;

            if (Session.CurrentProject == null ||
                  Session.CurrentProject.Guid != lPGuid)
            {
                throw new AbortProcessingException( RpcStatusCodes.InvalidState,
                    "No or wrong project found" );
            }

            if (lPartData == null)
            {
                throw new AbortProcessingException( RpcStatusCodes.MandatoryParameterMissing,
                    "Partitioning data required" );
            }

            AwsPartitionInfo lOldPartitioning = Aws.GetPartitioningInfo( aMessage.ProjectId );
            // with no stored partitioning the client's one cannot match it
            if (lOldPartitioning == null)
            {
                throw new AbortProcessingException( RpcStatusCodes.NeedsFullUpdate );
            }

            // check if the local partitioning differs from the one we have
            List<Guid> lAdditionalPartitions;
            List<Guid> lRemovedPartitions;

            // Differences count in both directions. For example, client data with one extra
            // partition and none missing gives one added and zero removed, which already forces a
            // full update.
            lOldPartitioning.CalculateDifference( new AwsPartitionInfo(lPartData), out lAdditionalPartitions, out lRemovedPartitions );
            if (lAdditionalPartitions.Count > 0 || lRemovedPartitions.Count>0)
            {
                throw new AbortProcessingException( RpcStatusCodes.NeedsFullUpdate );
            }
        }

        /// <summary>
        /// Stores the client's partitioning data directly, without going through the
        /// PartitioningContext, and only while the project is exclusively locked.
        /// </summary>
        private void NotifyPartitioning( SetPartitioningModeMessage aMessage )
        {
            if (!Session.CurrentProject.ExclusivelyLocked)
            {
                throw new AbortProcessingException( RpcStatusCodes.AccessDenied );
            }

            byte[] lPartData = aMessage.PartData;
            Guid lPGuid = aMessage.ProjectId;

            if (Session.CurrentProject == null ||
                  Session.CurrentProject.Guid != lPGuid)
            {
                throw new AbortProcessingException( RpcStatusCodes.InvalidState,
                    "No or wrong project found" );
            }

            // Only the bytes are passed here, so UpdatePartitionInfo parses them and rejects
            // invalid data before anything is written.
            UpdatePartitionInfo( lPGuid, lPartData );
        }
        /// <summary>
        /// Ends the session's partitioning run; nothing from the pending partition info is written.
        /// </summary>
        private void AbortPartitioning( SetPartitioningModeMessage aMessage )
        {
            Aws.EndPartitioning( Session );
        }



        /// <summary>
        /// Applies the pending partition info held in the context. Partitions it drops are unlocked
        /// and announced as Unclaimed. Partitions it adds are claimed for the session when claims
        /// are kept, and the session's own locks are released when they are not. The new info is
        /// then stored, the project properties are recalculated, the run is ended and the change
        /// announced.
        /// </summary>
        private void CommitPartitioning(SetPartitioningModeMessage aMessage, bool aKeepClaims)
        {
            // use new partitioning data, cause of the user added partitions?
            if (Aws.PartitioningContext == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "Expecting a valid partitioning context");
            }

            AwsPartitionInfo lOldInfo = Aws.GetPartitioningInfo( aMessage.ProjectId );

            // build a new lock claim for all users as they don't know about the new parts yet
            List<Guid> lAdded; List<Guid> lRemoved;
            // lRemoved gets the parts only the stored info has, lAdded those only the pending one has.
            lOldInfo.CalculateDifference( Aws.PartitioningContext.PendingPartitionInfo, out lRemoved, out lAdded );
            foreach (Guid lPartId in lRemoved)
            {
                // A lock with an empty lock guid is what UnlockPartition gets to drop whatever
                // lock or claim the removed partition had.
                Lock lUnlockOldPartition = Aws.LockManager.CreateLock( Session, lPartId, Guid.Empty );
                
                // unlock if there was a lock, else get rid of the claim/reservation
                Aws.LockManager.UnlockPartition( Session.CurrentProject, lUnlockOldPartition );


                PartitionStateNotificationMessage lNotification = new PartitionStateNotificationMessage( Aws )
                {
                    Lock = lUnlockOldPartition,
                    EventType = PartitionStateType.Unclaimed,
                    HasChanges = true
                };

                Aws.BroadcastToAllProjectMembersButMe( mContext, lUnlockOldPartition.IdProject, lNotification );

            }

            if (aKeepClaims)
            {
                foreach (Guid lPartId in lAdded)
                {
                    Lock lClaimNewPartition = Aws.LockManager.CreateLock( Session, lPartId );
                    // A non-null result means something already held the new partition, so that
                    // partition is skipped and neither committed nor announced.
                    Lock lClaimReservation = Aws.LockManager.TryLockPartition( aMessage.ProjectId, lClaimNewPartition );
                    if (lClaimReservation != null) // there was already a locking or claim there..
                    {
                        // that could be one for an exclusive mode...
                        Aws.Logger.Warning( "Existing lock found for newly created partition" );
                        continue;
                    }

                    // generate a visual claim for all users
                    Aws.LockManager.CommitPartitionLock( aMessage.ProjectId, lClaimNewPartition );

                    // change the new lock into a claim for all users
                    lClaimNewPartition = Aws.LockManager.CreateLock( Session, lPartId, Guid.Empty );
                    Aws.LockManager.UnlockPartition( Session.CurrentProject, lClaimNewPartition );

                    PartitionStateNotificationMessage lNotification = new PartitionStateNotificationMessage(Aws)
                    {
                        Lock = lClaimNewPartition,
                        EventType = PartitionStateType.Claimed
                    };
                    Aws.BroadcastToAllProjectMembersButMe( mContext, lClaimNewPartition.IdProject, lNotification );
                    // and also update coloring for the new parts
                    lNotification = new PartitionStateNotificationMessage( Aws )
                    {
                        Lock = lClaimNewPartition,
                        EventType = PartitionStateType.Claimed
                    };
                    Aws.BroadcastToAllProjectMembersButMe( mContext, lClaimNewPartition.IdProject, lNotification );

                }
            }

            ////////////////////////////////////////////////////////////////
            // release all locks, only if requested
            if (aKeepClaims == false)
            {
                // Only locks whose locker is the session's user on the same machine are released,
                // with machine names compared ignoring case. Locks the same user holds from
                // another machine stay.
                foreach (Lock lLock in Aws.LockManager.GetLocks( aMessage.ProjectId ))
                {
                    if (lLock.IdLocker != Session.User.Guid ||
                        !lLock.MachineName.Equals( Session.MachineName, StringComparison.InvariantCultureIgnoreCase ))
                    {
                        continue;
                    }

                    Aws.LockManager.UnlockPartition( aMessage.ProjectId, lLock );

                    PartitionStateNotificationMessage lNotif = new PartitionStateNotificationMessage( Aws )
                    {
                        Lock = lLock,
                        EventType = PartitionStateType.Unclaimed,
                        HasChanges = true
                    };

                    Aws.BroadcastToAllProjectMembersButMe( mContext, lLock.IdProject, lNotif );

                }
            }


            // update database
            UpdatePartitionInfo( aMessage.ProjectId, null, Aws.PartitioningContext.PendingPartitionInfo );
            
            Aws.SetCalculatedProjectProperties( Session, Session.CurrentProject );

            // The run ends only after the pending info has been read from the context and stored,
            // and the last-change update and notice follow it.
            Aws.EndPartitioning(Session);
            Aws.UpdateLastChange(Session.CurrentProject.Guid);

            Aws.ProjectsChanged( mContext, aMessage.ProjectId );
        }
        
        /// <summary>
        /// Puts the client's new partition data into the running context as pending info; nothing
        /// reaches the database until a commit, and the context's mode is left as it was.
        /// </summary>
        private void EnterPublishingMode(SetPartitioningModeMessage aMessage)
        {
            if (aMessage.PartData == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "the new partition info is expected when entering publishing mode");
            }
            
            PartitioningContext lCtx = Aws.PartitioningContext;
            lCtx.PendingPartitionInfo = new AwsPartitionInfo( aMessage.PartData );
        }

        /// <summary>
        /// A run starts only if the project already has stored partitioning; without it the client
        /// is told to clean up in exclusive mode first.
        /// </summary>
        private void StartPartitioningMode(SetPartitioningModeMessage aMessage)
        {
            AwsPartitionInfo lCurrentPartitions = Aws.GetPartitioningInfo(aMessage.ProjectId);
            if (lCurrentPartitions == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.NeedExclusiveModeToCleanup);
            }

            // A null result means the run started. Otherwise the returned session is the one in
            // the way, and its user and machine go into the error tags of the
            // CantEnterPartitioningMode reply.
            AwsServerSession lOther = Aws.StartPartitioning(Session);
            if (lOther == null)
            {
                return;
                // only me active or no one around to complain..
            }

            mEnvelope.ErrorTags["Reason"] = "rc_part";
            mEnvelope.ErrorTags["User"] = lOther.User.DisplayName;
            mEnvelope.ErrorTags["Machine"] = lOther.MachineName;
            throw new AbortProcessingException(RpcStatusCodes.CantEnterPartitioningMode);

        }

        /// <summary>
        /// Only marks the running context as preparing. InitiateTerminateAllClaimsImpl checks this
        /// mode and refuses to kick users while it is set.
        /// </summary>
        private void PreparePartitioningMode(SetPartitioningModeMessage aMessage)
        {
            PartitioningContext lCtx = Aws.PartitioningContext;
            if (lCtx == null)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "Expecting active partitioning context");
            }

            lCtx.CurrentMode = PartitioningMode.PreparePartitioningMode;
        }


        /// <summary>
        /// Takes the partitioning as bytes, as parsed info, or both, and derives whichever one is
        /// missing. For example, commit passes only the info, so the bytes come from ToBytes, while
        /// notify passes only bytes, so they are parsed. The info must be Valid before anything is
        /// written.
        /// </summary>
        private void UpdatePartitionInfo(Guid aProjectGuid, byte[] aPartitionInfoBytes = null, AwsPartitionInfo aPartitionInfo = null)
        {

            if (aPartitionInfo == null && aPartitionInfoBytes==null)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "Expecting at least one form of partitioning info");
            }
            if (aPartitionInfoBytes == null)
            {
                aPartitionInfoBytes = aPartitionInfo.ToBytes();
            }

            if (aPartitionInfo == null)
            {
                aPartitionInfo = new AwsPartitionInfo(aPartitionInfoBytes);
            }

            if (!aPartitionInfo.Valid)
            {
                throw new AbortProcessingException(RpcStatusCodes.DataInconsistent,
                    "PartitionInfo has wrong version or is corrupt");
            }

            // The blob is keyed by the project guid and written with UpdateOrInsertRow, so the
            // project's one coloring blob is replaced or created, along with its size and SHA-256
            // fingerprint.
            Blob lBlob = new Blob()
            {
                Guid = aProjectGuid,
                BlobType = BlobType.PartitioningColoring,
                Size = aPartitionInfoBytes.Length,
                FingerPrint = CryptoUtils.GetHashAsString( HashType.Sha256, aPartitionInfoBytes ),
                BlobData = aPartitionInfoBytes
            };

            Aws.Database.UpdateOrInsertRow(lBlob);

            // update the hash in the project table as well, for easier lookup in Projects table
            Aws.Database.UpdateRow( "Projects", aProjectGuid, 
                new Dictionary<PropertyInfoEx, object>
                {
                    { Project.PartitionHashProperty, aPartitionInfo.GetPartitionHash() }
                } );

            // update local copy
            Aws.SetPartitioningInfo(aProjectGuid, aPartitionInfo);
        }


    }
}
