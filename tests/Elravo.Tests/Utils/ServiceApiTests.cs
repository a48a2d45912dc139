/*
 * Tests JobScheduler with a job that counts its runs. Repeat jobs stop after RunCount runs, and
 * UntilNextTime jobs run again only when their work moves NextRunTime later. A throwing job is
 * logged while the others still run, and the logger formats text only when arguments are given.
 * RunDueJobs is called with explicit times, and its result is the next time anything is due.
 */
using System;
using System.Collections.Generic;
using Elravo.ServiceApi;
using Elravo.Utils;
using Xunit;

namespace Elravo.Tests.Utils
{
	public class ServiceApiTests
	{
		/// <summary>
		/// A fixed now makes every due time in the tests exact.
		/// </summary>
		private static readonly DateTime sNow = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);

		private class Job : SchedulerJob
		{
			public int Runs;
			/// <summary>
			/// Tests replace Work to throw or to set the next run time.
			/// </summary>
			public Action<Job> Work = j => { };

			protected override void DoWork()
			{
				Runs++;
				Work(this);
			}
		}

		[Fact]
		public void RepeatRunsUntilRunCountIsUsedUp()
		{
			var lScheduler = new JobScheduler();
			var lJob = new Job { Mode = SchedulingMode.Repeat, RunCount = 2 };
			lScheduler.AddJob(lJob);
			// The job is added twice, yet the three calls below run it only twice in all.
			lScheduler.AddJob(lJob);

			// The first call returns MinValue and the second MaxValue.
			Assert.Equal(DateTime.MinValue, lScheduler.RunDueJobs(sNow));
			Assert.Equal(DateTime.MaxValue, lScheduler.RunDueJobs(sNow));
			lScheduler.RunDueJobs(sNow);
			Assert.Equal(2, lJob.Runs);
		}

		[Fact]
		public void UntilNextTimeRunsAgainOnlyWhenTheWorkSetsALaterTime()
		{
			var lScheduler = new JobScheduler();
			var lHourly = new Job { Mode = SchedulingMode.UntilNextTime, RunCount = int.MaxValue };
			lHourly.Work = j => j.NextRunTime = sNow.AddMinutes(60);
			var lOnce = new Job { Mode = SchedulingMode.UntilNextTime, RunCount = int.MaxValue };
			lScheduler.AddJob(lHourly);
			lScheduler.AddJob(lOnce);

			// The earliest next time is the hourly job's, one hour ahead; the other job sets none.
			Assert.Equal(sNow.AddMinutes(60), lScheduler.RunDueJobs(sNow));
			lScheduler.RunDueJobs(sNow.AddMinutes(59));
			Assert.Equal(1, lHourly.Runs);
			lScheduler.RunDueJobs(sNow.AddMinutes(60));
			Assert.Equal(2, lHourly.Runs);
			Assert.Equal(1, lOnce.Runs);
		}

		[Fact]
		public void AFailingJobIsLoggedAndCountedWhileTheOthersRun()
		{
			var lLog = new ListLogger();
			var lScheduler = new JobScheduler { Logger = lLog };
			var lFailing = new Job { Name = "bad", Work = j => { throw new InvalidOperationException("boom {0}"); } };
			var lGood = new Job();
			lScheduler.AddJob(lFailing);
			lScheduler.AddJob(lGood);

			Assert.Equal(DateTime.MaxValue, lScheduler.RunDueJobs(sNow));
			Assert.Equal(1, lGood.Runs);
			// The braces in the exception text come through unchanged.
			Assert.Contains(lLog.Lines, l => l.StartsWith("Scheduled job bad failed") && l.Contains("boom {0}"));
		}

		[Fact]
		public void LoggerFormatsOnlyWithArgumentsAndNeverThrows()
		{
			var lLog = new ListLogger();
			lLog.Warning("value {x}");
			lLog.Info("{0:N0} of {1}", 1000, "x");
			lLog.Error("broken {1}", "a");
			// Without arguments, the text is left alone. With a bad format, it is kept raw, with
			// the arguments after a bar. N0 depends on the culture, so the expected text is
			// formatted the same way.
			Assert.Equal(new[] { "value {x}", string.Format("{0:N0} of x", 1000), "broken {1} | a" }, lLog.Lines);
		}

		private class ListLogger : Elravo.Utils.Logger.Logger
		{
			public readonly List<string> Lines = new List<string>();

			protected override void WriteEntry(DateTime aTime, LogEntryType aType, string aSource, string aText)
			{
				Lines.Add(aText);
			}
		}
	}
}
