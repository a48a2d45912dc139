/*
 * A scheduler job built to run essentially forever, with RunCount set to int.MaxValue. Its DoWork
 * only moves the next run time 60 minutes past the current UTC time.
 */
using System;
using Elravo.ServiceApi;
using Elravo.Server.Server;

namespace Elravo.Server.Server
{
  public class LicenseUpdaterJob : SchedulerJob
  {
    public ServerAwsProcessor Aws { get; private set; }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public LicenseUpdaterJob(ServerAwsProcessor aAws)
      : base()
    {
      Aws = aAws;
      Name = "LicenseUpdater";
      Mode = SchedulingMode.UntilNextTime;
      RunCount = int.MaxValue;
    }

    protected override void DoWork()
    {
      NextRunTime = DateTime.UtcNow.AddMinutes(60);
    }
  }
}
