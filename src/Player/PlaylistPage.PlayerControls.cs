using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using libmpv.Extensions;
using belreren;
using belreren.Controls.Subtitles;
using belreren.Scheduling;

namespace Player
{
	public sealed partial class PlaylistPage : global::System.Windows.Controls.Page, global::System.ComponentModel.INotifyPropertyChanged, global::System.Windows.Markup.IComponentConnector
	{
		public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				this.propertyChangedHandler = (global::System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Combine(this.propertyChangedHandler, value);
			}
			remove
			{
				this.propertyChangedHandler = (global::System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Remove(this.propertyChangedHandler, value);
			}
		}

		private void ToggleRepeatMode(object sender, RoutedEventArgs e)
		{
			try
			{
				switch (MainWindow.ConfigMng.Instance.RepeatMode)
				{
				case 0:
					this.SetRepeatMode(RepeatMode.One);
					MainWindow.ConfigMng.Instance.RepeatMode = 1;
					this.repeatIcon.Data = (Geometry)base.FindResource(StringDecoder.DecodeString(-1409463664));
					this.NotificationMessage = StringDecoder.DecodeString(-1409469563);
					MainWindow.Log.Debug(StringDecoder.DecodeString(-1409469516));
					break;
				case 1:
					this.SetRepeatMode(RepeatMode.All);
					MainWindow.ConfigMng.Instance.RepeatMode = 2;
					this.repeatIcon.Data = (Geometry)base.FindResource(StringDecoder.DecodeString(-1409463671));
					this.NotificationMessage = StringDecoder.DecodeString(-1409469499);
					MainWindow.Log.Debug(StringDecoder.DecodeString(-1409469452));
					break;
				default:
					this.SetRepeatMode(RepeatMode.None);
					MainWindow.ConfigMng.Instance.RepeatMode = 0;
					this.repeatIcon.Data = (Geometry)base.FindResource(StringDecoder.DecodeString(-1409463681));
					this.NotificationMessage = StringDecoder.DecodeString(-1409469947);
					MainWindow.Log.Debug(StringDecoder.DecodeString(-1409469900));
					break;
				}
			}
			catch
			{
			}
		}

		private void ToggleRecording(object sender, RoutedEventArgs e)
		{
			if (this.mediaPlayer.IsPlaying && !this.mediaPlayer.IsRecording)
			{
				this.StartRecording(null, new RoutedEventArgs());
				return;
			}
			if (this.mediaPlayer.IsPlaying && this.mediaPlayer.IsRecording)
			{
				this.StopRecording(null, new RoutedEventArgs());
			}
		}

		private void OnScheduleStopRequested(object sender, RoutedEventArgs e)
		{
			((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409464179))).Clone().Begin(this.recordingSchedule);
			if (!this.recordingSchedule.IsStart)
			{
				this.scheduleTimer.Stop();
				this.scheduleText.Visibility = Visibility.Hidden;
				SchedulerService.ClearSchedules();
			}
			if (!this.recordingSchedule.IsEnd)
			{
				SchedulerService.RemoveAction(ScheduledAction.StopRecording);
			}
		}

		private void ScheduleRecording(object sender, RoutedEventArgs e)
		{
			((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409464179))).Clone().Begin(this.recordingSchedule);
			DateTime startDate = this.recordingSchedule.StartDate;
			DateTime endDate = this.recordingSchedule.EndDate;
			if (this.scheduleTimer.IsEnabled)
			{
				this.scheduleTimer.Stop();
				this.scheduleText.Visibility = Visibility.Hidden;
				SchedulerService.ClearSchedules();
			}
			DateTime now = DateTime.Now;
			DateTime? stopTime = null;
			if (this.recordingSchedule.IsEnd)
			{
				DateTime endTime = new DateTime(endDate.Year, endDate.Month, endDate.Day, this.recordingSchedule.EndHour, this.recordingSchedule.EndMinute, 0);
				if (endTime > now)
				{
					stopTime = new DateTime?(endTime);
				}
			}
			if (this.recordingSchedule.IsStart)
			{
				DateTime startTime = new DateTime(startDate.Year, startDate.Month, startDate.Day, this.recordingSchedule.StartHour, this.recordingSchedule.StartMinute, 0);
				if (startTime.AddMinutes(1.0) > now)
				{
					SchedulerService.ScheduleRecording(startTime, stopTime);
					this.scheduleText.Text = StringDecoder.DecodeString(-1409469883) + startTime.ToString(CultureInfo.InvariantCulture);
					this.scheduleTimer.Start();
					this.scheduleText.Visibility = Visibility.Visible;
					return;
				}
			}
			// With no start time, or one already past, recording runs from now to the end time.
			if (stopTime != null)
			{
				SchedulerService.ScheduleRecording(now, stopTime);
				this.scheduleText.Visibility = Visibility.Visible;
				this.scheduleTimer.Start();
			}
		}

		private void StartRecording(object sender, RoutedEventArgs e)
		{
			if (this.mediaPlayer.IsPlaying && !this.mediaPlayer.IsRecording)
			{
				if (!this.scheduleTimer.IsEnabled)
				{
					this.recordingSchedule.SetNewSchedule();
					SchedulerService.ClearSchedules();
				}
				((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409470128))).Clone().Begin(this.recordingSchedule);
			}
		}

		private void ShowSubtitleSearch(object sender, RoutedEventArgs e)
		{
			if (this.mediaPlayer.IsMediaLoaded)
			{
				((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409470128))).Clone().Begin(this.subtitleSearchPanel);
			}
		}

		private void HideSubtitleSearch(object sender, RoutedEventArgs e)
		{
			((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409464179))).Clone().Begin(this.subtitleSearchPanel);
		}

		private void OnSubtitleDownloaded(object sender, DownloadedSubEventArgs e)
		{
			if (this.mediaPlayer.IsMediaLoaded && e.FilePath.Any())
			{
				this.mediaPlayer.RemoveSubtitle();
				this.mediaPlayer.AddSubtitle(e.FilePath);
				this.NotificationMessage = StringDecoder.DecodeString(-1409463436) + e.FilePath.SafeFileName();
			}
		}

		private void StopRecording(object sender, RoutedEventArgs e)
		{
			this.recordMenuItem.IsChecked = false;
			this.recordingIndicator.IsActive = false;
			this.scheduleText.Visibility = Visibility.Hidden;
			if (this.mediaPlayer.IsPlaying && this.mediaPlayer.IsRecording)
			{
				this.mediaPlayer.StopRecording();
				this.NotificationMessage = StringDecoder.DecodeString(-1409469833);
				try
				{
					this.recordIcon.Fill = (Brush)base.FindResource(StringDecoder.DecodeString(-1409451469));
				}
				catch
				{
				}
			}
			this.scheduleTimer.Stop();
			if (SchedulerService.HasScheduledTasks())
			{
				SchedulerService.ClearSchedules();
			}
		}

		private void ToggleSettingsPopup(object sender, RoutedEventArgs e)
		{
			this.settingsPopup.IsOpen = !this.settingsPopup.IsOpen;
		}

		private void OnContrastChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.mediaPlayer.Contrast = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Contrast = e.NewValue;
		}

		private void OnBrightnessChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.mediaPlayer.Brightness = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Brightness = e.NewValue;
		}

		private void OnSaturationChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.mediaPlayer.Saturation = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Saturation = e.NewValue;
		}

		private void OnHueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.mediaPlayer.Hue = (long)e.NewValue;
			MainWindow.ConfigMng.Instance.Hue = e.NewValue;
		}

		private void ResetContrast(object sender, RoutedEventArgs e)
		{
			this.mediaPlayer.Contrast = 0L;
			this.contrastSlider.Value = 0.0;
			MainWindow.ConfigMng.Instance.Contrast = 0.0;
		}

		private void ResetBrightness(object sender, RoutedEventArgs e)
		{
			this.mediaPlayer.Brightness = 0L;
			this.brightnessSlider.Value = 0.0;
			MainWindow.ConfigMng.Instance.Brightness = 0.0;
		}

		private void ResetSaturation(object sender, RoutedEventArgs e)
		{
			this.mediaPlayer.Saturation = 0L;
			this.saturationSlider.Value = 0.0;
			MainWindow.ConfigMng.Instance.Saturation = 0.0;
		}

		private void ResetHue(object sender, RoutedEventArgs e)
		{
			this.mediaPlayer.Hue = 0L;
			this.hueSlider.Value = 0.0;
			MainWindow.ConfigMng.Instance.Hue = 0.0;
		}

		private void OnPlaylistHandleClick(object sender, MouseButtonEventArgs e)
		{
			if (this.playlistGrid.Visibility != Visibility.Visible)
			{
				this.TogglePlaylistPanel();
			}
		}

		private void TogglePlaylistPanel()
		{
			if (this.playlistGrid.Visibility != Visibility.Visible)
			{
				Storyboard storyboard = this.fadeOutStoryboard.Clone();
				storyboard.Begin(this.playlistBorder);
				storyboard.Completed += this.HidePlaylistHandle;
				ThicknessAnimation borderAnimation = new ThicknessAnimation(new Thickness(0.0, 0.0, -40.0, 0.0), this.slideDuration);
				this.playlistBorder.BeginAnimation(FrameworkElement.MarginProperty, borderAnimation);
				this.playlistGrid.Visibility = Visibility.Visible;
				((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409469842))).Begin(this.playlistGrid);
				ThicknessAnimation gridAnimation = new ThicknessAnimation(new Thickness(0.0, 0.0, 0.0, 0.0), this.slideDuration);
				this.playlistGrid.BeginAnimation(FrameworkElement.MarginProperty, gridAnimation);
				base.Cursor = Cursors.Arrow;
				this.NotificationMessage = StringDecoder.DecodeString(-1409469818);
				this.TogglePlaylist = true;
				return;
			}
			this.HidePlaylist(null, new RoutedEventArgs());
		}

		private void OnPlaylistButtonClick(object sender, RoutedEventArgs e)
		{
			this.TogglePlaylistPanel();
		}

		private void ToggleDigitalClock(object sender, RoutedEventArgs e)
		{
			MainWindow.ConfigMng.Instance.IsDigitalClock = !MainWindow.ConfigMng.Instance.IsDigitalClock;
			if (MainWindow.ConfigMng.Instance.IsDigitalClock)
			{
				if (this.recordMenuItem.IsChecked)
				{
					this.recordingIndicator.Margin = new Thickness(0.0, 95.0, 30.0, 0.0);
					this.scheduleText.Margin = new Thickness(0.0, 160.0, 30.0, 0.0);
				}
				DateTime now = DateTime.Now;
				this.digitalClock.Hours = now.Hour;
				this.digitalClock.Minutes = now.Minute;
				this.digitalClock.Seconds = now.Second;
				this.clockTimer.Start();
				((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409470128))).Clone().Begin(this.digitalClock);
				return;
			}
			this.clockTimer.Stop();
			((Storyboard)base.FindResource(StringDecoder.DecodeString(-1409464179))).Clone().Begin(this.digitalClock);
			this.recordingIndicator.Margin = new Thickness(0.0, 55.0, 30.0, 0.0);
			this.scheduleText.Margin = new Thickness(0.0, 120.0, 30.0, 0.0);
		}

		private void HidePlaylist(object sender, RoutedEventArgs e)
		{
			try
			{
				Storyboard storyboard = this.fadeOutStoryboard.Clone();
				storyboard.Completed += this.ShowPlaylistHandle;
				storyboard.Begin(this.playlistGrid);
				double hiddenMargin = MainWindow.ConfigMng.Instance.PlaylistWidth - MainWindow.ConfigMng.Instance.PlaylistWidth * 2.0;
				ThicknessAnimation animation = new ThicknessAnimation(new Thickness(0.0, 0.0, hiddenMargin, 0.0), this.slideDuration);
				this.playlistGrid.BeginAnimation(FrameworkElement.MarginProperty, animation);
				this.NotificationMessage = StringDecoder.DecodeString(-1409469765);
				this.playlistPage.Focus();
			}
			catch
			{
			}
		}

		private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
		{
			double width = e.NewSize.Width;
			if (width < 770.0)
			{
				this.controlsPanel.Margin = new Thickness(0.0, 0.0, width / 10.0, 10.0);
			}
			else
			{
				this.controlsPanel.Margin = new Thickness(0.0, 0.0, 0.0, 10.0);
			}
			this.repeatButton.Visibility = ((width < 640.0) ? Visibility.Collapsed : Visibility.Visible);
			this.recordToggleButton.Visibility = ((width < 555.0) ? Visibility.Collapsed : Visibility.Visible);
			this.pictureButton.Visibility = ((width < 475.0) ? Visibility.Collapsed : Visibility.Visible);
			this.alwaysOnTopButton.Visibility = ((width < 395.0) ? Visibility.Collapsed : Visibility.Visible);
			this.reloadButton.Visibility = ((width < 305.0) ? Visibility.Collapsed : Visibility.Visible);
			this.volumeButton.Visibility = ((width < 590.0) ? Visibility.Collapsed : Visibility.Visible);
			this.volumeSlider.Visibility = ((width < 495.0) ? Visibility.Collapsed : Visibility.Visible);
		}

		~PlaylistPage()
		{
			if (!this.isDisposed)
			{
				this.ClosePlayerPage();
			}
		}

		private void BeginWindowDrag(object sender, MouseButtonEventArgs e)
		{
			Grid grid = sender as Grid;
			if (grid != null)
			{
				this.isDraggingWindow = true;
				grid.CaptureMouse();
			}
		}

		private void EndWindowDrag(object sender, MouseButtonEventArgs e)
		{
			Grid grid = sender as Grid;
			if (grid != null)
			{
				this.isDraggingWindow = false;
				grid.ReleaseMouseCapture();
			}
		}

		private void ResizeWindowOnDrag(object sender, MouseEventArgs e)
		{
			if (this.isDraggingWindow)
			{
				Grid grid = sender as Grid;
				if (grid != null)
				{
					Point position = e.GetPosition(MainWindow.Instance);
					double width = position.X;
					double height = position.Y;
					grid.CaptureMouse();
					width += 5.0;
					if (width > 5.0)
					{
						MainWindow.Instance.Width = width;
					}
					height += 5.0;
					if (height > 5.0)
					{
						MainWindow.Instance.Height = height;
					}
				}
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			if (this.propertyChangedHandler != null)
			{
				this.propertyChangedHandler(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringDecoder.DecodeString(-1409469777), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}
	}
}
