using Elravo.Server.Shared.Messages;

namespace Elravo.Server.Server
{
    /// <summary>
    /// The one partitioning workflow the server runs at a time: which connection started it, the
    /// step it has reached and the partition info waiting for the commit.
    /// </summary>
    public class PartitioningContext
    {
        #region Properties

        /// <summary>
        /// Set by StartPartitioning; while it is set, no other session can start partitioning.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// The connection of the session that started partitioning.
        /// </summary>
        public int ConnectionId { get; set; }

        public PartitioningMode CurrentMode { get; set; }

        /// <summary>
        /// The partitioning sent with EnterPublishingMode, written only by a commit.
        /// </summary>
        public AwsPartitionInfo PendingPartitionInfo { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Ends the workflow, so another session may start one.
        /// </summary>
        public void Clear()
        {
            Active = false;
            ConnectionId = 0;
            CurrentMode = PartitioningMode.InitiatePartitioningMode;
            PendingPartitionInfo = null;
        }

        #endregion
    }
}
