using System.Windows;

namespace Easy_Backup_Builder
{
    /// <summary>
    /// Interaktionslogik für Konfiguration.xaml. The caller fills the controls from the settings,
    /// reads them back after OK and checks the registration itself.
    /// </summary>
    public partial class Konfiguration : MahApps.Metro.Controls.MetroWindow
    {
        public Konfiguration(Config_Data konfigurationsdaten)
        {
            InitializeComponent();
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
