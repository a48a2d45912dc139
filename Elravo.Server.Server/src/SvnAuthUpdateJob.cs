/*
 * Repeating scheduler job that, on each run, has the AWS processor given to its constructor update
 * the SVN auth files.
 */
namespace Elravo.Server.Server {
    using Elravo.ServiceApi;
    
    
    public class SvnAuthUpdateJob : SchedulerJob {
        
        /// <summary>
        /// The constructor assigns this to Name, so the job carries this string.
        /// </summary>
        public const string JobName = "SvnAuthUpdater";
        
        public ServerAwsProcessor Aws { get; private set; }
        
        public SvnAuthUpdateJob(ServerAwsProcessor aAws) {
            this.Aws = aAws;
            this.Name = JobName;
            this.Mode = Elravo.ServiceApi.SchedulingMode.Repeat;
            this.RunCount = 1;
        }
        
        protected override void DoWork() {
            this.Aws.UpdateSvnAuthFiles();
        }
    }
}
