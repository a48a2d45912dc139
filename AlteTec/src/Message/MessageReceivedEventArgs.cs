using System;

namespace AlteTec.Message
{
  /// <summary>
  /// MessageReceived Event Data
  /// </summary>
  public class MessageReceivedEventArgs : EventArgs
  {
    /// <summary>
    /// Null means no message was passed along.
    /// </summary>
    public MessageBase Message { get; set; }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="aMessage">message if there's one to give to the thread manager, otherwise NULL if there are no messages given</param>
    public MessageReceivedEventArgs(MessageBase aMessage)
    {
      this.Message = aMessage;
    }
  }
}
