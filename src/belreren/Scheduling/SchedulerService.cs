/*
 * An in-memory, process-wide queue of recording start and stop actions, kept in ActionTime order.
 * A caller polls CheckSchedules, which takes the earliest entry and, once it is due, removes it
 * and returns its action; only one action comes back per call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace belreren.Scheduling
{
	public static class SchedulerService
	{
		private static readonly List<ScheduleEntry> Schedules = new List<ScheduleEntry>();

		public static void ClearSchedules()
		{
			Schedules.Clear();
		}

		public static void ScheduleRecording(DateTime startRecording, DateTime? endRecording)
		{
			// The start and its optional stop share one Guid, so RemoveOperation drops both and
			// returns 2, or 1 when no end time was given.
			var operationId = Guid.NewGuid();
			Schedules.Add(new ScheduleEntry
                {
                    OperationId = operationId,
						Action = ScheduledAction.StartRecording,
						ActionTime = startRecording,
						StartAt = startRecording.ToString(CultureInfo.InvariantCulture)
				});
			if (endRecording != null)
			{
				Schedules.Add(new ScheduleEntry
                    {
                        OperationId = operationId,
                        Action = ScheduledAction.StopRecording,
                        ActionTime = endRecording.Value,
						StopAt = endRecording.Value.ToString(CultureInfo.InvariantCulture)
                    });
			}

		}
		public static int RemoveOperation(Guid operationId) => Schedules.RemoveAll(t => t.OperationId == operationId);

	    public static int RemoveAction(ScheduledAction scheduledAction) =>
	        Schedules.RemoveAll(t => t.Action == scheduledAction);

	    public static List<ScheduleEntry> GetAllSchedules()
		{
			if (Schedules.Count > 0)
			{
				var copyList = new List<ScheduleEntry>(Schedules.Count);
				copyList.AddRange(Schedules);
				copyList.Sort((x, y) => DateTime.Compare(x.ActionTime, y.ActionTime));
				return copyList;
			}
			// Returns null, not an empty list, when nothing is scheduled.
			return null;
		}

		public static bool HasScheduledTasks() => Schedules.Count > 0;

		public static ScheduledAction CheckSchedules()
		{
			var nextEvent = GetNextEntry();
			// Example: a start at 20:00 and a stop at 21:00. A call at 20:05 removes and returns
			// StartRecording, and the stop waits for a call at or after 21:00.
			if (nextEvent != null && nextEvent.ActionTime <= DateTime.Now)
			{
				Schedules.Remove(nextEvent);
				return nextEvent.Action;
			}
			return ScheduledAction.None;
		}

		public static ScheduleEntry GetNextEntry()
		{
			int count = Schedules.Count;
			if (count > 0)
			{
				if (count > 1)
				{
					// Sorts the live list in place. List.Sort is unstable, so entries with the
					// same time may come back in either order.
					Schedules.Sort((x, y) => DateTime.Compare(x.ActionTime, y.ActionTime));
				}

				return Schedules[0];
			}
			return null;
		}
	}
}
