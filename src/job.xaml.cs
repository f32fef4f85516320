using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Usb.Events;

namespace Easy_Backup_Builder
{
    /// <summary>
    /// Interaktionslogik für job.xaml: a new backup job or the job being edited. The window fills
    /// its controls from the job and takes the serial number of a USB device plugged in while it
    /// is open; the callers read the controls back after OK.
    /// </summary>
    public partial class job : MahApps.Metro.Controls.MetroWindow
    {
        private readonly UsbEventWatcher usbEventWatcher = new UsbEventWatcher(true, false);

        public job(Aufgabe tx)
        {
            InitializeComponent();

            usbEventWatcher.UsbDeviceAdded += (_, device) =>
            {
                this.Dispatcher.Invoke(() => lb_USB.Content = device.SerialNumber);
            };
            Closed += (_, __) => usbEventWatcher.Dispose();

            tb_Bezeichung.Text = tx.Name;
            foreach (string ordner in tx.Liste_Ordner) lb_Auswahl.Items.Add(ordner);
            tb_Zielordner.Text = tx.Zielordner;
            UD_PauseBackup.Value = tx.Timer;
            SB_ArtPauseBackup.SelectedIndex = tx.Timer_Art;
            ts_USBAutobackup.IsOn = tx.USB_Autobackup;
            lb_USB.Content = tx.USB_Id;
            ts_Unterordner.IsOn = tx.Option_Unterordner;
            ts_AES.IsOn = tx.Encrypt;
            UD_DeleteBackup.Value = tx.Menge_AlteBackups;
            foreach (string include in tx.Liste_Include) lb_Include.Items.Add(include);
            foreach (string exclude in tx.Liste_Exclude) lb_Exclude.Items.Add(exclude);
        }

        // The lists as they stand in the window.
        public List<string> Liste_Ordner => lb_Auswahl.Items.Cast<string>().ToList();
        public List<string> Liste_Include => lb_Include.Items.Cast<string>().ToList();
        public List<string> Liste_Exclude => lb_Exclude.Items.Cast<string>().ToList();

        /// <summary>
        /// The callers read the first source folder and the backup writes into the target
        /// folder, so the window only closes with both.
        /// </summary>
        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (lb_Auswahl.Items.Count == 0 || tb_Zielordner.Text.Trim() == "")
            {
                MessageBox.Show("Bitte mindestens einen zu sichernden Ordner und den Zielordner angeben.", Title);
                return;
            }
            DialogResult = true;
        }

        private void Btn_Ordner_Click(object sender, RoutedEventArgs e)
        {
            string ordner = Ordnerwahl("Welcher Ordner soll gesichert werden?");
            if (ordner != null) lb_Auswahl.Items.Add(ordner);
        }

        private void Btn_Zielordner_Click(object sender, RoutedEventArgs e)
        {
            string ordner = Ordnerwahl("In welchem Ordner sollen die Sicherungen gespeichert werden?");
            if (ordner != null) tb_Zielordner.Text = ordner;
        }

        private void Btn_Include_Click(object sender, RoutedEventArgs e)
        {
            Hinzufuegen(tb_Include, lb_Include);
        }

        private void Btn_Exclude_Click(object sender, RoutedEventArgs e)
        {
            Hinzufuegen(tb_Exclude, lb_Exclude);
        }

        /// <summary>
        /// Tag is bound to the ListBox whose selected entry is removed.
        /// </summary>
        private void Btn_Entfernen_Click(object sender, RoutedEventArgs e)
        {
            ListBox liste = (ListBox)((Button)sender).Tag;
            if (liste.SelectedIndex >= 0) liste.Items.RemoveAt(liste.SelectedIndex);
        }

        private void Hinzufuegen(TextBox eingabe, ListBox liste)
        {
            if (eingabe.Text.Trim() == "") return;
            liste.Items.Add(eingabe.Text.Trim());
            eingabe.Text = "";
        }

        /// <summary>
        /// Returns the chosen folder, or null when the dialog is cancelled.
        /// </summary>
        private string Ordnerwahl(string beschreibung)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.Description = beschreibung;
                fbd.ShowNewFolderButton = true;
                if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return null;
                return fbd.SelectedPath;
            }
        }
    }
}
