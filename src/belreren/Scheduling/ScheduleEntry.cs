/*
 * One scheduled action and when it is due. A start and its stop share OperationId, and ToString
 * labels the entry with the invariant-culture time text held in StartAt or StopAt.
 */
using System;

namespace belreren.Scheduling
{
    public class ScheduleEntry
    {
        public ScheduleEntry()
        {
        }

        public Guid OperationId { get; set; }
        public ScheduledAction Action { get; set; }
        public DateTime ActionTime { get; set; }
        public string StartAt { get; set; }
        public string StopAt { get; set; }

        public override string ToString()
        {
            switch (Action)
            {
                case ScheduledAction.StartRecording:
                    return "Recording: " + StartAt;
                case ScheduledAction.StopRecording:
                    return "Stop Recording: " + StopAt;
            }
            return "Unknown Entry";
        }
    }
}
