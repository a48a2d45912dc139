/*
 * Sending interface that AclServer implements; peers are addressed by integer connection id, and
 * the Request overloads return the reply, one with an explicit timeout.
 */
using System.Collections.Generic;

namespace AlteTec
{
  public interface IMessageSender
  {
    void BroadcastMessage(Message.MessageBase aMessage, IEnumerable<int> aTargetIds);
    void PostMessage(Message.MessageBase aMessage, int aTargetId);
    Message.MessageBase Request(Message.MessageBase aMessage, int aTargetId);
    Message.MessageBase Request(Message.MessageBase aMessage, int aTargetId, int aRequestTimeOut);
    void CloseConnection(int aTargetId);
  }
}
