namespace Elravo.Server.Server.RpcImplementations
{
  public class LogoutImpl : Elravo.Server.Server.ServerRpcImplementation
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public LogoutImpl(AlteTec.Rpc.RequestContext aContext) : base(aContext)  { }
    /// <summary>
    /// Here is the only spot where the real implementation takes place.
    /// Do all the work here.
    /// </summary>
    /// <returns>
    /// An additional answer message or null.
    /// </returns>
    protected override AlteTec.Message.MessageBase DoWork()
    {            
      // The project is closed first, even when the session has no user.
      new CloseProjectImpl(this).IncludePayload();
      if (Session.User != null)
      {
          // With a user, the session is only marked for invalidation here. The logout is logged
          // and broadcast to all other sessions.
          Session.State = AlteTec.Rpc.SessionState.ToBeInvalidated;
          Aws.Database.LogEvent(Elravo.Server.Shared.Rows.ServerEventType.UserLogout, Session.User, null, string.Format("User '{0}' logged out", Session.User.ToString()), null);
          Elravo.Server.Shared.Messages.ClientNotifyEventMessage lMessage = new Elravo.Server.Shared.Messages.ClientNotifyEventMessage(Aws);
          lMessage.EventType = Elravo.Server.Shared.Messages.ClientNotificationEventType.UserLogoff;
          lMessage.UserName = Session.User.DisplayName;
          lMessage.GuidRef = Session.User.Guid;
          this.Aws.BroadcastToAllButMe(Context, lMessage);
      }
      return null;
    }
  }
}
