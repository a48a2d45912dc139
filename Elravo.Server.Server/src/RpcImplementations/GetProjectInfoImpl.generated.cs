/*
 * Returns one project's record to an authenticated caller. Ordinary users may only ask about the
 * project their session currently has open, and they get a clone of it with calculated properties
 * filled in. Server admins may ask about any project, and that record is read from the database
 * instead.
 */
namespace Elravo.Server.Server.RpcImplementations
{
  public class GetProjectInfoImpl : Elravo.Server.Server.ServerRpcImplementation
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetProjectInfoImpl(AlteTec.Rpc.RequestContext aContext) : base(aContext)  { }
    /// <summary>
    /// The constructor.
    /// </summary>
    public GetProjectInfoImpl(AlteTec.Rpc.RpcImplementation aOther) : base(aOther)  { }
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
      Elravo.Server.Shared.Messages.GetProjectInfoMessage request = Context.Message as Elravo.Server.Shared.Messages.GetProjectInfoMessage;
      // Authentication is checked before the request type, so an unauthenticated session gets
      // InvalidState even when the request is malformed.
      if (!session.IsAuthenticated)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.InvalidState);
      }
      if (request == null)
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.MandatoryParameterMissing);
      }
      if (!Session.User.IsServerAdmin())
      {
        if (session.CurrentProject == null)
        {
          throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.InvalidState);
        }
        if (session.CurrentProject.Guid != request.GuidRef)
        {
          throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.AccessDenied);
        }
        // The calculated properties are set on the clone, so the session's CurrentProject object
        // stays unchanged.
        Elravo.Server.Shared.Rows.Project prj = session.CurrentProject.Clone() as Elravo.Server.Shared.Rows.Project;
        Aws.SetCalculatedProjectProperties(Session, prj);
        mPayload.ContentFrags.Add(prj);
      }
      else
      {
          // if SrvAdm -> from DB
          System.Collections.Generic.List<Elravo.Server.Shared.Rows.Project> lProject = Aws.Database.GetProjects(false, request.GuidRef);
          // Exactly one row must match GuidRef: no rows give ProjectNotFound, and two or more give
          // DataInconsistent. Rows returned on this path are added without
          // SetCalculatedProjectProperties.
          if (lProject.Count == 0)
          {
            throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.ProjectNotFound);
          }
          if (lProject.Count != 1)
          {
            throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.DataInconsistent);
          }
          mPayload.ContentFrags.Add(lProject[0]);
      }
      return null;
    }    
  }
}
