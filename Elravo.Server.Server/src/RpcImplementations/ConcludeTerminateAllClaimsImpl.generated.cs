/*
 * Handles the request that concludes a claim-termination transaction on one project. DoWork checks
 * the message type and that a transaction token is present. It then calls TerminateAllClaims,
 * which verifies that the project exists and that the caller holds Admin rights on it before any
 * lock changes. Locks change only when the temporary project lock held under the caller's token is
 * removed. Committing clears every lock on the project; not committing releases only the locks of
 * the listed partitions.
 */
namespace Elravo.Server.Server.RpcImplementations
{
  public class ConcludeTerminateAllClaimsImpl : Elravo.Server.Server.ServerRpcImplementation
  {
    /// <summary>
    /// The constructor.
    /// </summary>
    public ConcludeTerminateAllClaimsImpl(AlteTec.Rpc.RpcImplementation aOther) : base(aOther)  { }
    /// <summary>
    /// The constructor.
    /// </summary>
    public ConcludeTerminateAllClaimsImpl(AlteTec.Rpc.RequestContext aContext) : base(aContext)  { }
    /// <summary>
    /// Throws ProjectNotFound or AccessDenied before any state changes; any right level other than
    /// exactly Admin is rejected.
    /// </summary>
    private void TerminateAllClaims (Elravo.Server.Shared.Messages.ConcludeTerminateAllClaimsMessage aMessage)
    {
        Elravo.Server.Shared.Rows.Project prj = Aws.Database.FindRowByPrimaryKey<Elravo.Server.Shared.Rows.Project>(aMessage.ProjectGuid);
        if (prj == null)
        {
            throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.ProjectNotFound);
        }
        Elravo.Server.Shared.Rows.PrimaryRight pr = Aws.Database.FindPrimaryRight(Session.User, prj);
        if (pr.RightLevel != Elravo.Server.Shared.Rows.RightLevel.Admin)
        {
            throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.AccessDenied);
        }
      
        // When this returns false, nothing below runs and no error is raised, but DoWork still
        // calls ProjectsChanged afterwards.
        if (Aws.RemoveTemporaryProjectLock(prj.Guid, Session.User.Guid, aMessage.TransactionToken))
        {
            if (aMessage.CommitTransaction)
            {
                Aws.LockManager.DeleteAllLocks(prj.Guid);
                // most likely not needed, but just in case ...
                try
                {
                    // Any exception from leaving exclusive mode or from updating the last change
                    // time is swallowed, so the event below is still logged.
                    Aws.LeaveExclusiveMode(Context, prj.Guid, prj.PartitionHash, prj.SaveFileVersion);
                    Aws.UpdateLastChange(prj.Guid);
                }
                catch {}       
                
                Aws.Database.LogEvent(Elravo.Server.Shared.Rows.ServerEventType.TerminateClaim, Session.User, prj, string.Format("ServerAdmin just terminated all partitions locks in project '{0}'", prj.ToString()), null);
            }
            else
            {
                // Without commit, only the locks of the partitions in PartitionList are released
                // and all others stay held.
                Aws.LockManager.RemoveLocks(prj.Guid, aMessage.PartitionList);
            }
            // An empty int list is passed here; DoWork afterwards calls the overload that takes
            // only the project Guid.
            Aws.ProjectsChanged(Context, prj.Guid, new System.Collections.Generic.List<int>());
        }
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
      Elravo.Server.Shared.Messages.ConcludeTerminateAllClaimsMessage message;
      message = Context.CommandMessage as Elravo.Server.Shared.Messages.ConcludeTerminateAllClaimsMessage;
      if (message == null) 
      {
        throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.DataInconsistent);
      }
      // A null or empty token is rejected here, so TerminateAllClaims always receives a non-empty
      // token.
      if (string.IsNullOrEmpty(message.TransactionToken))
      {
          throw new AlteTec.Rpc.AbortProcessingException(AlteTec.Rpc.RpcStatusCodes.MandatoryParameterMissing);
      }
      TerminateAllClaims(message);
      Aws.ProjectsChanged(Context, message.ProjectGuid);     
      return null;
    }    
  }
}
