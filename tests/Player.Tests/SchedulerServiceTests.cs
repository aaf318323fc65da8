/*
 * Exercises a scheduler held in static state, so each test clears it first; tests in the Scheduler
 * collection run one after another, not in parallel.
 */
using System;
using belreren.Scheduling;
using Xunit;

namespace Player.Tests
{
    [Collection("Scheduler")]
    public class SchedulerServiceTests
    {
        [Fact]
        public void DueEntryRunsAndLaterOneWaits()
        {
            SchedulerService.ClearSchedules();
            SchedulerService.ScheduleRecording(DateTime.Now.AddMinutes(-1), DateTime.Now.AddHours(1));

            // The start is a minute past, so the first check fires it; the stop is an hour away,
            // so the second check returns None while the stop stays pending.
            Assert.Equal(ScheduledAction.StartRecording, SchedulerService.CheckSchedules());
            Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
            Assert.True(SchedulerService.HasScheduledTasks());
        }

        [Fact]
        public void RemovedOperationNeverRuns()
        {
            SchedulerService.ClearSchedules();
            SchedulerService.ScheduleRecording(DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(-1));
            var id = SchedulerService.GetNextEntry().OperationId;

            // One recording is expected to give two entries that share this operation id.
            Assert.Equal(2, SchedulerService.RemoveOperation(id));
            Assert.Equal(ScheduledAction.None, SchedulerService.CheckSchedules());
            // An empty scheduler is expected to report null rather than an empty list.
            Assert.Null(SchedulerService.GetAllSchedules());
        }
    }
}
