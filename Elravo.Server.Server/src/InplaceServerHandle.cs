/*
 * Starts an in-process worker manager running the AWS worker, but only when the process was
 * launched with the "server" switch, and stops it when the package deinitializes. If a worker
 * fails to start, the handler subscribes to the manager's Stopped event, so the application exits
 * fatally once the workers have stopped.
 */
using Elravo.Utils.Bootstrapping;
using Elravo.Utils.Logger;
using Elravo.ServiceApi;

namespace Elravo.Server.Server
{
  [PackageDependency(typeof(Utils.Database.DbManager))]
  public class InplaceServerHandle : IPackageHandle
  {
    //---------------------------------------------------

    private static WorkerManager sManager;

    //---------------------------------------------------

    public int InitializePackage()
    {
      if (Utils.CommandLineParams.HasSwitch("server"))
      {
        sManager = new WorkerManager();
        sManager.Logger = NitroLogger.GetLogger("Inplace Workflow Server");

        sManager.AddWorker(typeof(AwsWorker));
        sManager.StartFailed += WorkerStartFailed;
        sManager.StartAll(sManager.Logger);
      }
      return 0;
    }

    public int DeinitializePackage()
    {
      // sManager stays null when the server switch was absent, so there is nothing to stop.
      if (sManager != null)
      {
        sManager.StopAll();
      }
      return 0;
    }

    private void WorkerStartFailed(BaseWorkerThread aPworker)
    {
      // The Stopped handler is attached only after a start failure, so an ordinary shutdown
      // through DeinitializePackage does not end in FatalExit.
      sManager.Stopped += WorkerStopped;
    }

    private void WorkerStopped(BaseWorkerThread aWorker)
    {
      Utils.Manifests.ApplicationManifest.Instance.FatalExit(string.Empty, "Failed to start local AWS services.");
    }
  }
}
