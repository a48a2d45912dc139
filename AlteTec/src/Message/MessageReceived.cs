/*
 * Signature of message-arrival events; the sender is the receiving connection or its
 * ConnectionInfo.
 */
namespace AlteTec.Message
{
  public delegate void MessageReceived(object aSender, MessageReceivedEventArgs aArgs);
}
