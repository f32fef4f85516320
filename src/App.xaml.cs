/*
 * Creates and shows the main window at startup, minimized when any command-line argument equals
 * "autostart".
 */
using System.Windows;

namespace Easy_Backup_Builder
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool autostart = false;
            // The comparison is exact and case-sensitive, and all other arguments are ignored.
            for (int i = 0; i != e.Args.Length; i++)
            {
                if (e.Args[i] == "autostart") { autostart = true; }
            }

            var wnd = new MainWindow();
            if (autostart) { wnd.WindowState = WindowState.Minimized; }
            wnd.Show();
        }

    }
}
