/*
 * Lists user accounts, excluding server admins, and flags the users that have a live session as
 * online. Callers must be authenticated. With a project open they need at least Admin rights on
 * it; without one they must be a server admin. GenerateUserList then adds the user list to the
 * reply, followed by license CAL info and component info.
 */
namespace Elravo.Server.Server.RpcImplementations
{
  public class GetUserListImpl : Elravo.Server.Server.ServerRpcImplementation
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetUserListImpl(AlteTec.Rpc.RequestContext aContext) : base(aContext)  { }
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetUserListImpl(AlteTec.Rpc.RpcImplementation aOther) : base(aOther)  { }
    /// <summary>
    /// Here is the only spot where the real implementation takes place.
    /// Do all the work here.
    /// </summary>
    /// <returns>
    /// An additional answer message or null.
    /// </returns>
    protected override AlteTec.Message.MessageBase DoWork()
    {            
      AwsServerSession session = Context.Session as AwsServerSession;
      if (!session.IsAuthenticated)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.InvalidState);
      }
      // An open project changes the rule: its right level decides, and server-admin status is not
      // consulted.
      if (session.CurrentProject != null)
      {
        if (session.RightLevel < Elravo.Server.Shared.Rows.RightLevel.Admin)
        {
          throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.AccessDenied);
        }
      }
      else if (!Session.User.IsServerAdmin())
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.AccessDenied);
      }
      GenerateUserList(session);
      return null;
    }
    /// <summary>
    /// A static predicate shared by all instances; it matches server admins, so RemoveAll drops
    /// them from the list.
    /// </summary>
    private static System.Predicate<Elravo.Server.Shared.Rows.User> FilterLocalUsersPred = (Elravo.Server.Shared.Rows.User u) => u.IsServerAdmin();
    private void GenerateUserList(Elravo.Server.Server.AwsServerSession aSession)
    {
        System.Collections.Generic.List<Elravo.Server.Shared.Rows.User> userList = Aws.Database.GetUserList();
        userList.RemoveAll(FilterLocalUsersPred);
        System.Collections.Generic.Dictionary<System.Guid, Elravo.Server.Shared.Rows.User> userdict = Aws.Database.ListToMap<Elravo.Server.Shared.Rows.User>(userList); ;
        System.Collections.Generic.List<AwsServerSession> lSessions = Aws.GetSessions(true);
        Elravo.Server.Shared.Rows.User lUser;
        // A session whose user Guid is a key of the map sets IsOnline on that map entry. Sessions
        // without a user, or whose user was removed as a server admin, are skipped.
        foreach (AwsServerSession sess in lSessions)
        {
            lUser = null;
            if ((sess.User != null) && userdict.TryGetValue(sess.User.Guid, out lUser))
            {
                lUser.IsOnline = true;
            }
        }        
        mPayload.ContentFrags.Add(new Elravo.Server.Shared.ItemList<Elravo.Server.Shared.Rows.User>(userList, "Users"));
        {
            LicenseOverview overview = new LicenseOverview(Context);
            mPayload.ContentFrags.Add(overview.CreateCalInfo());
            mPayload.ContentFrags.Add(overview.CreateCompInfo());
        }
    }
  }
}
