/*
 * An about window whose hyperlinks open a web page picked by the current culture, German for "de"
 * and English otherwise, and whose log box copies its text to the clipboard on a double-click.
 */
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Easy_Backup_Builder
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : MahApps.Metro.Controls.MetroWindow
    {
        public Info()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;

            // The link's own target in e.Uri is not used; only the culture's language decides
            // which page opens.
            if (sender is Hyperlink)
            {
                if (ci.TwoLetterISOLanguageName == "de")
                {
                    Process.Start("https://vendor.example/");
                }
                else
                {
                    Process.Start("https://vendor-en.example/");
                }
            }
        }

        private void Logbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Clipboard.SetText(logbox.Text);
        }
    }
}
