/*
 * Actions a schedule entry can hold: none, start recording or stop recording.
 */
namespace belreren.Scheduling
{
    public enum ScheduledAction { None, StartRecording, StopRecording }
}
