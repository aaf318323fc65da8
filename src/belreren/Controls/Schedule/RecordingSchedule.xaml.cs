/*
 * A form for picking a recording's start and end date, hour and minute, and whether each is
 * enabled. The constructor and SetNewSchedule fill every field from one reading of the current
 * time. While the user edits, StartDate and EndDate follow the date pickers. The OK handler copies
 * the remaining control values into the public properties and then raises OkRecClick. The cancel
 * controls raise CancelRecClick. Both events bubble, so a containing element handles them and
 * reads the properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using libthemes.Controls;

namespace belreren.Controls.Schedule
{
    /// <summary>
    /// RecordingSchedule.xaml 的交互逻辑
    /// </summary>
    public partial class RecordingSchedule : UserControl
    {
        public RecordingSchedule()
        {
            InitializeComponent();
            // The time is read once so the date and the spinners all agree; at 14:05, for example,
            // both hour spinners show 14 and both minute spinners show 5.
            DateTime dateTime = DateTime.Now;
            // The constructor leaves BoxIsEnd at its XAML default, while SetNewSchedule explicitly
            // unchecks it.
            BoxIsStart.IsChecked = true;
            StartDatePicker.SelectedDate = dateTime;
            EndDatePicker.SelectedDate = dateTime;
            StartDate = dateTime;
            EndDate = dateTime;
            NumUpDownStartHour.Value = dateTime.Hour;
            NumUpDownStartMin.Value = dateTime.Minute;
            NumUpDownEndHour.Value = dateTime.Hour;
            NumUpDownEndMin.Value = dateTime.Minute;
        }
        /// <summary>
        /// Bubble routing lets any ancestor element handle the cancel without holding a reference
        /// to this control.
        /// </summary>
        public static readonly RoutedEvent CancelRecClickEvent = EventManager.RegisterRoutedEvent("CancelRecClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));
        public event RoutedEventHandler CancelRecClick
        {
            add => AddHandler(CancelRecClickEvent, value);
            remove => RemoveHandler(CancelRecClickEvent, value);
        }
        public static readonly RoutedEvent OkRecClickEvent = EventManager.RegisterRoutedEvent("OkRecClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RecordingSchedule));
        public event RoutedEventHandler OkRecClick
        {
            add => AddHandler(OkRecClickEvent, value);
            remove => RemoveHandler(OkRecClickEvent, value);
        }
        /// <summary>
        /// Resets the form to the current time so the same control can be reused for another
        /// schedule, and drops any earlier end choice.
        /// </summary>
        public void SetNewSchedule()
        {
            DateTime dateTime = DateTime.Now;
            BoxIsStart.IsChecked = true;
            BoxIsEnd.IsChecked = false;
            StartDatePicker.SelectedDate = dateTime;
            EndDatePicker.SelectedDate = dateTime;
            StartDate = dateTime;
            EndDate = dateTime;
            NumUpDownStartHour.Value = dateTime.Hour;
            NumUpDownStartMin.Value = dateTime.Minute;
            NumUpDownEndHour.Value = dateTime.Hour;
            NumUpDownEndMin.Value = dateTime.Minute;
        }
        /// <summary>
        /// Only the two dates are updated as the user edits. The hour, minute and flag properties
        /// are filled only on OK, so before the first OK they hold 0 and false, not the values
        /// shown in the controls.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int StartHour { get; set; }
        public int StartMinute { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public bool IsEnd { get; set; }
        public bool IsStart { get; set; }
        private void RecOkButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Each value is copied only when its control has one; a null leaves the property at
            // its earlier value. The dates and the hours and minutes stay in separate properties
            // and are not merged here.
            if (NumUpDownStartHour.Value != null)
            {
                StartHour = (int)NumUpDownStartHour.Value;
            }
            if (NumUpDownStartMin.Value != null)
            {
                StartMinute = (int)NumUpDownStartMin.Value;
            }
            if (NumUpDownEndHour.Value != null)
            {
                EndHour = (int)NumUpDownEndHour.Value;
            }
            if (NumUpDownEndMin.Value != null)
            {
                EndMinute = (int)NumUpDownEndMin.Value;
            }
            if (BoxIsStart.IsChecked != null)
            {
                IsStart = (bool)BoxIsStart.IsChecked;
            }
            if (BoxIsEnd.IsChecked != null)
            {
                IsEnd = (bool)BoxIsEnd.IsChecked;
            }
            if (StartDatePicker.SelectedDate != null)
            {
                StartDate = (DateTime)StartDatePicker.SelectedDate;
            }
            if (EndDatePicker.SelectedDate != null)
            {
                EndDate = (DateTime)EndDatePicker.SelectedDate;
            }
            // The event is raised last, so OK handlers read the values just copied.
            RaiseEvent(new RoutedEventArgs(OkRecClickEvent, this));
        }
        private void RecCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
        }
        private void StartDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (StartDatePicker.SelectedDate != null)
            {
                StartDate = (DateTime)StartDatePicker.SelectedDate;
            }
        }
        private void EndDatePicker_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EndDatePicker.SelectedDate != null)
            {
                EndDate = (DateTime)EndDatePicker.SelectedDate;
            }
        }

        /// <summary>
        /// Mouse-button counterpart of the cancel button handler; it raises the same CancelRecClick
        /// event.
        /// </summary>
        private void RecordingCancelButtonOnClick(object sender, MouseButtonEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelRecClickEvent, this));
        }
    }
}
