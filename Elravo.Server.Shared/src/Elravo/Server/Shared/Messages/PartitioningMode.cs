namespace Elravo.Server.Shared.Messages
{
    /// <summary>
    /// The steps of the partitioning workflow a project admin drives through SetPartitioningModeMessage.
    /// Sent as integers, so append new modes at the end.
    /// </summary>
    public enum PartitioningMode
    {
        InitiatePartitioningMode,
        PreparePartitioningMode,
        EnterPublishingMode,
        CommitPartitioningAndKeepClaims,
        CommitPartitioningAndReleaseClaims,
        AbortPartitioningMode,
        NotifyAboutPartition,
        CheckRefreshAllowed
    }
}
