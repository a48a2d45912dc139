using System;
using System.Collections.Generic;

using AlteTec.Rpc;
using Elravo.Server.Shared.Rows;

namespace Elravo.Server.Server
{
    /// <summary>
    /// Partition locks per project, held in memory. A lock is first reserved (TryLockPartition)
    /// and then committed (CommitPartitionLock) by the same user on the same machine; a partition
    /// holds at most one reservation or lock.
    /// </summary>
    public class LockManager
    {
        #region Members

        private readonly object mThisLock = new object();

        /// <summary>
        /// Committed locks: project guid, then partition guid.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<Guid, Lock>> mLocks = new Dictionary<Guid, Dictionary<Guid, Lock>>();

        /// <summary>
        /// Reservations not yet committed: project guid, then partition guid.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<Guid, Lock>> mReservations = new Dictionary<Guid, Dictionary<Guid, Lock>>();

        #endregion

        #region Public Methods

        /// <summary>
        /// A lock on a partition of the session's current project, with a new lock guid.
        /// </summary>
        public Lock CreateLock(AwsServerSession aSession, Guid aPartition)
        {
            return CreateLock(aSession, aPartition, Guid.NewGuid());
        }

        /// <summary>
        /// A lock on a partition of the session's current project; it is only a value until it is
        /// handed to TryLockPartition, CommitPartitionLock or UnlockPartition.
        /// </summary>
        public Lock CreateLock(AwsServerSession aSession, Guid aPartition, Guid aLockGuid)
        {
            return new Lock()
            {
                Guid = aLockGuid,
                IdProject = aSession.CurrentProject.Guid,
                Partition = aPartition,
                DateAquired = DateTime.UtcNow,
                LockerName = aSession.User.DisplayName,
                IdLocker = aSession.User.Guid,
                MachineName = aSession.MachineName
            };
        }

        /// <summary>
        /// Reserves the lock's partition. Returns the lock or reservation that blocks it, or null
        /// when the reservation was made.
        /// </summary>
        public Lock TryLockPartition(Guid aProject, Lock aLock)
        {
            lock (mThisLock)
            {
                Lock lExisting;
                if (Get(mLocks, aProject).TryGetValue(aLock.Partition, out lExisting))
                {
                    return lExisting;
                }
                // a reservation of the same locker is replaced
                if (Get(mReservations, aProject).TryGetValue(aLock.Partition, out lExisting) && !IsSameLocker(lExisting, aLock))
                {
                    return lExisting;
                }
                Get(mReservations, aProject)[aLock.Partition] = aLock;
                return null;
            }
        }

        public void CommitPartitionLock(Project aProject, Lock aLock)
        {
            CommitPartitionLock(aProject.Guid, aLock);
        }

        /// <summary>
        /// Turns the reservation with the lock's guid into a lock; throws NoLockPresent when the
        /// partition holds no such reservation of the same locker.
        /// </summary>
        public void CommitPartitionLock(Guid aProject, Lock aLock)
        {
            lock (mThisLock)
            {
                Dictionary<Guid, Lock> lReservations = Get(mReservations, aProject);
                Lock lReservation;
                if (!lReservations.TryGetValue(aLock.Partition, out lReservation) ||
                    lReservation.Guid != aLock.Guid || !IsSameLocker(lReservation, aLock))
                {
                    throw new AbortProcessingException(RpcStatusCodes.NoLockPresent, "No reservation for lock '{0}'", aLock.Guid);
                }
                lReservations.Remove(aLock.Partition);
                Get(mLocks, aProject)[aLock.Partition] = lReservation;
            }
        }

        public void UnlockPartition(Project aProject, Lock aLock)
        {
            UnlockPartition(aProject.Guid, aLock);
        }

        /// <summary>
        /// Removes the lock or reservation with the lock's guid from its partition; with an empty
        /// lock guid whatever the partition holds is removed.
        /// </summary>
        public void UnlockPartition(Guid aProject, Lock aLock)
        {
            lock (mThisLock)
            {
                foreach (Dictionary<Guid, Lock> lMap in new[] { Get(mLocks, aProject), Get(mReservations, aProject) })
                {
                    Lock lExisting;
                    if (lMap.TryGetValue(aLock.Partition, out lExisting) &&
                        (aLock.Guid == Guid.Empty || lExisting.Guid == aLock.Guid))
                    {
                        lMap.Remove(aLock.Partition);
                    }
                }
            }
        }

        /// <summary>
        /// A copy of the project's committed locks.
        /// </summary>
        public List<Lock> GetLocks(Guid aProject)
        {
            lock (mThisLock)
            {
                return new List<Lock>(Get(mLocks, aProject).Values);
            }
        }

        /// <summary>
        /// Releases the locks and reservations of the listed partitions (Guids separated by ';').
        /// </summary>
        public void RemoveLocks(Guid aProject, string aPartitionList)
        {
            if (string.IsNullOrEmpty(aPartitionList))
            {
                return;
            }
            lock (mThisLock)
            {
                foreach (string lPartition in aPartitionList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Guid lPartitionGuid = new Guid(lPartition.Trim());
                    Get(mLocks, aProject).Remove(lPartitionGuid);
                    Get(mReservations, aProject).Remove(lPartitionGuid);
                }
            }
        }

        /// <summary>
        /// Releases every lock and reservation of the project.
        /// </summary>
        public void DeleteAllLocks(Guid aProject)
        {
            lock (mThisLock)
            {
                mLocks.Remove(aProject);
                mReservations.Remove(aProject);
            }
        }

        /// <summary>
        /// Drops the reservations the session's user made from the session's machine.
        /// </summary>
        public void ReleaseLockReservations(AwsServerSession aSession)
        {
            lock (mThisLock)
            {
                foreach (Dictionary<Guid, Lock> lReservations in mReservations.Values)
                {
                    foreach (Lock lReservation in new List<Lock>(lReservations.Values))
                    {
                        if (lReservation.IdLocker == aSession.User.Guid &&
                            string.Equals(lReservation.MachineName, aSession.MachineName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            lReservations.Remove(lReservation.Partition);
                        }
                    }
                }
            }
        }

        #endregion

        #region Helpers

        private static Dictionary<Guid, Lock> Get(Dictionary<Guid, Dictionary<Guid, Lock>> aMap, Guid aProject)
        {
            Dictionary<Guid, Lock> lResult;
            if (!aMap.TryGetValue(aProject, out lResult))
            {
                lResult = new Dictionary<Guid, Lock>();
                aMap[aProject] = lResult;
            }
            return lResult;
        }

        private static bool IsSameLocker(Lock aFirst, Lock aSecond)
        {
            return aFirst.IdLocker == aSecond.IdLocker &&
                string.Equals(aFirst.MachineName, aSecond.MachineName, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }
}
