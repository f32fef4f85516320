// Stand-in for the NuGet package MahApps.Metro, which the package registry here does not serve.
// It holds only the members that Easy Backup Builder calls, as plain WPF controls and small
// dialog windows. On a machine that has the real package, reference it instead of this project.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// The windows of the program derive from it; here it is a plain Window.
    /// </summary>
    public class MetroWindow : Window
    {
    }

    /// <summary>
    /// A button that shows its Title below its content.
    /// </summary>
    public class Tile : Button
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Tile));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Tile()
        {
            var titel = new FrameworkElementFactory(typeof(TextBlock));
            titel.SetValue(DockPanel.DockProperty, Dock.Bottom);
            titel.SetValue(TextBlock.MarginProperty, new Thickness(5));
            titel.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { RelativeSource = RelativeSource.TemplatedParent });
            var inhalt = new FrameworkElementFactory(typeof(ContentPresenter));
            inhalt.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            inhalt.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(titel);
            panel.AppendChild(inhalt);
            var rahmen = new FrameworkElementFactory(typeof(Border));
            rahmen.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            rahmen.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            rahmen.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            rahmen.AppendChild(panel);

            var vorlage = new ControlTemplate(typeof(Tile)) { VisualTree = rahmen };
            var gesperrt = new Trigger { Property = IsEnabledProperty, Value = false };
            gesperrt.Setters.Add(new Setter(OpacityProperty, 0.5));
            vorlage.Triggers.Add(gesperrt);
            Template = vorlage;
        }
    }

    /// <summary>
    /// An on/off switch; IsOn is the check state.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public bool IsOn
        {
            get { return IsChecked == true; }
            set { IsChecked = value; }
        }
    }

    /// <summary>
    /// A number field; Value is null while the text is no number.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public double? Value
        {
            get
            {
                double zahl;
                if (double.TryParse(Text, out zahl)) return zahl;
                return null;
            }
            set { Text = value.HasValue ? value.Value.ToString() : ""; }
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative
    }

    public enum MessageDialogResult
    {
        Affirmative
    }

    public class MetroDialogSettings
    {
        public bool AnimateShow { get; set; }
        public bool AnimateHide { get; set; }
        public string AffirmativeButtonText { get; set; }
    }

    /// <summary>
    /// Drives a progress window shown by ShowProgressAsync. SetProgress and IsCanceled may be
    /// used from any thread.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly Window fenster;
        private readonly MetroWindow besitzer;
        private readonly ProgressBar balken = new ProgressBar { Height = 16, Margin = new Thickness(0, 10, 0, 10) };
        private readonly Button abbrechen = DialogManager.Knopf("Abbrechen");
        private volatile bool abgebrochen;
        private bool geschlossen;

        internal ProgressDialogController(MetroWindow window, string title, string message)
        {
            besitzer = window;
            abbrechen.Visibility = Visibility.Collapsed;
            abbrechen.Click += (s, e) => Abbrechen();
            fenster = DialogManager.Fenster(window, title, message, balken, abbrechen);
            // Closing the window by its title bar counts as the cancel button, where cancelling is allowed.
            fenster.Closing += (s, e) =>
            {
                if (geschlossen) return;
                e.Cancel = true;
                if (abbrechen.Visibility == Visibility.Visible) Abbrechen();
            };
            besitzer.IsEnabled = false;
            fenster.Show();
        }

        public double Minimum
        {
            get { return fenster.Dispatcher.Invoke(() => balken.Minimum); }
            set { fenster.Dispatcher.Invoke(() => balken.Minimum = value); }
        }

        public double Maximum
        {
            get { return fenster.Dispatcher.Invoke(() => balken.Maximum); }
            set { fenster.Dispatcher.Invoke(() => balken.Maximum = value); }
        }

        public bool IsCanceled
        {
            get { return abgebrochen; }
        }

        public void SetCancelable(bool value)
        {
            fenster.Dispatcher.Invoke(() => abbrechen.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
        }

        public void SetProgress(double value)
        {
            fenster.Dispatcher.Invoke(() => balken.Value = value);
        }

        public Task CloseAsync()
        {
            return fenster.Dispatcher.InvokeAsync(() =>
            {
                geschlossen = true;
                fenster.Close();
                besitzer.IsEnabled = true;
            }).Task;
        }

        private void Abbrechen()
        {
            abgebrochen = true;
            abbrechen.IsEnabled = false;
        }
    }

    /// <summary>
    /// The dialogs as small windows in front of the calling window.
    /// </summary>
    public static class DialogManager
    {
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message)
        {
            return Task.FromResult(new ProgressDialogController(window, title, message));
        }

        /// <summary>
        /// Returns the text entered, or null when the dialog is cancelled or closed.
        /// </summary>
        public static Task<string> ShowInputAsync(this MetroWindow window, string title, string message)
        {
            var eingabe = new TextBox { Margin = new Thickness(0, 10, 0, 10) };
            var ok = Knopf("OK");
            ok.IsDefault = true;
            var abbrechen = Knopf("Abbrechen");
            abbrechen.IsCancel = true;
            var fenster = Fenster(window, title, message, eingabe, ok, abbrechen);
            ok.Click += (s, e) => fenster.DialogResult = true;
            fenster.Loaded += (s, e) => eingabe.Focus();
            return Task.FromResult(fenster.ShowDialog() == true ? eingabe.Text : null);
        }

        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style, MetroDialogSettings settings)
        {
            var ok = Knopf(settings?.AffirmativeButtonText ?? "OK");
            ok.IsDefault = true;
            ok.IsCancel = true;
            Fenster(window, title, message, ok).ShowDialog();
            return Task.FromResult(MessageDialogResult.Affirmative);
        }

        internal static Button Knopf(string text)
        {
            return new Button { Content = text, MinWidth = 80, Margin = new Thickness(0, 5, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
        }

        /// <summary>
        /// A window with the message above the given controls. A window that has not been shown
        /// yet cannot be an owner, so the dialog is then centred on the screen.
        /// </summary>
        internal static Window Fenster(MetroWindow window, string title, string message, params UIElement[] elemente)
        {
            var panel = new StackPanel { Margin = new Thickness(15), Width = 380 };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            foreach (var element in elemente) panel.Children.Add(element);
            var fenster = new Window
            {
                Title = title,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            if (window.IsVisible)
            {
                fenster.Owner = window;
                fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            return fenster;
        }
    }
}
