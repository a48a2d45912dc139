/*
 * Builds the list of projects for an authenticated session and adds it to the reply as an ItemList
 * named Projects. DoWork validates the request. It then passes the session's user, the image flag
 * and the project restriction Guid to AddList. AddList reads and adjusts the projects while
 * holding Aws.ExclusiveLock.
 */
namespace Elravo.Server.Server.RpcImplementations
{
  public class GetProjectListImpl : Elravo.Server.Server.ServerRpcImplementation
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetProjectListImpl(AlteTec.Rpc.RequestContext aContext) : base(aContext)  { }
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetProjectListImpl(AlteTec.Rpc.RpcImplementation aOther) : base(aOther)  { }
    /// <summary>
    /// Session.User, not aUser, decides whether the user-filtered query or the all-projects query
    /// runs; DoWork passes the same user for both.
    /// </summary>
    public void AddList(Elravo.Server.Shared.Rows.User aUser, bool aIncludeImages, System.Guid aRestrictGuid)
    {
        System.Collections.Generic.List<Elravo.Server.Shared.Rows.Project> lProjects;
        lock (Aws.ExclusiveLock)
        {
            if (!Session.User.IsServerAdmin())
            {
                lProjects = Aws.Database.GetProjects(aUser, aIncludeImages, aRestrictGuid);
                for (int i = lProjects.Count - 1; i >= 0; i--)
                {
                    var prj = lProjects[i];

                    Aws.SetCalculatedProjectProperties(Session, prj);

                    // A project that is available and that IsProjectAlreadyOpen reports as open
                    // for this user and session is marked unavailable with reason AlreadyOpened. A
                    // project that is already unavailable keeps its existing reason code.
                    if (Aws.IsProjectAlreadyOpen(aUser, prj, Session) && prj.IsAvailable)
                    {
                        prj.IsAvailable = false;
                        prj.ReasonCode = Elravo.Server.Shared.Rows.Project.ReasonCodes.AlreadyOpened;
                    }
                }
            }
            else //server admin
            {
                // Server admins get every project with calculated properties and skip the
                // already-open check.
                lProjects = Aws.Database.GetProjects(aIncludeImages, aRestrictGuid);
                for (int i = lProjects.Count - 1; i >= 0; i--)
                {
                    var prj = lProjects[i];

                    Aws.SetCalculatedProjectProperties(Session, prj);
                }
            } //server admin
        }
        // The list is added to the payload only after the lock has been released.
        mPayload.ContentFrags.Add(new Elravo.Server.Shared.ItemList<Elravo.Server.Shared.Rows.Project>(lProjects, "Projects"));
    }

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
      Elravo.Server.Shared.Messages.GetProjectListMessage request = Context.CommandMessage as Elravo.Server.Shared.Messages.GetProjectListMessage;
      if (request == null)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.DataInconsistent);
      }
      bool lIncludeImages = request.IncludeImages;
      System.Guid lProjectId = request.ProjectId;
      AddList(session.User, lIncludeImages, lProjectId);
      
      return null;
    }    
  }
}
