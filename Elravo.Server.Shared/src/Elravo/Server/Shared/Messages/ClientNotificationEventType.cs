/*
 * Kinds of event a client can be notified of, numbered in declaration order.
 */
namespace Elravo.Server.Shared.Messages
{
    /// <summary>
    /// Unknown is the default, first value.
    /// </summary>
    public enum ClientNotificationEventType
    {
        Unknown,
        /// <summary>
        /// Members take implicit consecutive values, so inserting one shifts every later value.
        /// </summary>
        UserLogin,
        UserLogoff,
        ProjectsChanged,
        ServerGoingDown,
        GoOffline,
        GoOnline,
        ForceOffline,
        ClientDisconnect,
        UserDeactivated,
        ProjectDeactivated,
        ClaimKick,
    }
}
