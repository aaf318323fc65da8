using System.Windows;
using System.Windows.Controls;

namespace belreren.Pages.Other
{
    /// <summary>
    /// The wait page shown over the content while something loads: a running indicator and a
    /// Cancel button that raises CancelClick.
    /// </summary>
    public class PleaseWait : Page
    {
        private readonly ProgressBar _indicator = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 6 };

        public PleaseWait()
        {
            CancelButton = new Button { Content = "Cancel", Margin = new Thickness(0, 16, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
            CancelButton.Click += (sender, e) => CancelClick?.Invoke(sender, e);
            var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(_indicator);
            panel.Children.Add(CancelButton);
            Content = panel;
        }

        public event RoutedEventHandler CancelClick;

        public Button CancelButton { get; }

        /// <summary>
        /// Whether the indicator runs; false stops and hides it.
        /// </summary>
        public bool IsArcsActive
        {
            get => _indicator.IsIndeterminate;
            set
            {
                _indicator.IsIndeterminate = value;
                _indicator.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
