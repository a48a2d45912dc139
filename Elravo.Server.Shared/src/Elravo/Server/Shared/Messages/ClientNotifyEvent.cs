using System;
using AlteTec;
using AlteTec.Message;
using AlteTec.Processors;

namespace Elravo.Server.Shared.Messages
{
  /// <summary>
  /// This is an event message that gets sent by the server when a client wants to send a 
  /// notification message to all other clients.
  /// </summary>
  [MessageId( "{D5A75038-86AF-42cf-B000-57954FF838A4}" )]
  public class ClientNotifyEventMessage : GuidReferenceMessage
  {
    public const string CommandName = "ClNotify";

    #region properties

    private const string cType = "Type";
    private const string cUserName = "User";

    public ClientNotificationEventType EventType
    {
      // An absent type reads as 0 cast to the enum. The value is stored as its integer text, for
      // example "3".
      get { return (ClientNotificationEventType)Properties[cType, 0]; }
      set { Properties[cType] = (int)value + ""; }
    }

    public String UserName
    {
      get { return Properties[cUserName, null]; }
      set { Properties[cUserName] = value; }
    }
    #endregion

    public ClientNotifyEventMessage( ProcessorBase aProcessor )
      : base( aProcessor, CommandName )
    {
      // Raised priority for notifications fanned out to other clients.
      Priority = MessagePriority.Urgent;
    }
  }

  /// <summary>
  /// This is an event message that gets sent by the server when a client wants to send a 
  /// notification message to all other clients.
  /// </summary>
  [MessageId( "{BF089EA6-3651-452A-94A7-47A0391C710F}" )]
  public class WorkflowNotificationMessage : ClientNotifyEventMessage
  {
    #region properties

    /// <summary>
    /// Uses the same "Guid" key as GuidRef, so ProjectGuid and GuidRef read and write one value.
    /// </summary>
    private const string cProjectGuid = "Guid";

    public Guid ProjectGuid
    {
      get { return new Guid( Properties[cProjectGuid, Guid.Empty.ToString()] ); }
      set { Properties[cProjectGuid] = value.ToString(); }
    }
    #endregion

    public WorkflowNotificationMessage( ProcessorBase aProcessor )
      : base( aProcessor )
    {
    }
  }
}
