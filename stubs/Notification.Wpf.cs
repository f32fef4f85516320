// Stand-in for the NuGet package Notification.Wpf, which the package registry here does not
// serve: a small toast window at the bottom right of the screen. On a machine that has the real
// package, reference it instead of this project.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notification.Wpf
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning
    }

    public class NotificationManager
    {
        /// <summary>
        /// Shows the message for autoHideTime seconds. A click on it calls onClick and closes it.
        /// </summary>
        public void Show(string title, string message, NotificationType type = NotificationType.Information, double autoHideTime = 5, Action onClick = null)
        {
            var fenster = new Window
            {
                Title = title,
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) },
                Width = 320,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowActivated = false,
                ShowInTaskbar = false,
                Background = type == NotificationType.Success ? Brushes.Honeydew : type == NotificationType.Warning ? Brushes.LemonChiffon : Brushes.AliceBlue,
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(autoHideTime) };
            timer.Tick += (s, e) => fenster.Close();
            fenster.Closed += (s, e) => timer.Stop();
            fenster.MouseLeftButtonUp += (s, e) =>
            {
                fenster.Close();
                onClick?.Invoke();
            };
            fenster.Loaded += (s, e) =>
            {
                fenster.Left = SystemParameters.WorkArea.Right - fenster.ActualWidth - 10;
                fenster.Top = SystemParameters.WorkArea.Bottom - fenster.ActualHeight - 10;
            };
            fenster.Show();
            timer.Start();
        }
    }
}
