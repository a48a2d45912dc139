/*
 * Lists the states in which a partition can be reported.
 */
namespace Elravo.Server.Shared.Messages
{
    public enum PartitionStateType
    {
        Claimed,
        Unclaimed,
        Published,
        Refreshed,
        Terminated,
        Created,
        Retired
    }
}
