/*
 * Lets the user pick a backup zip, shows its entries as a checkable tree and extracts the checked
 * files into a chosen folder. Build_Tree reads the entry names on a worker thread and passes them
 * to ItemProvider.GetItems, which nests them by '/' under one root item; the result is stored in
 * items and bound as DataContext. Checkbox clicks and the all/none buttons push a state down
 * through Checked_Helper. Btn_save_Click gathers checked file paths into Entpacken and extracts
 * them one by one with the entered password.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Easy_Backup_Builder
{
    /// <summary>
    /// Interaktionslogik für Restore.xaml
    /// </summary>
    public partial class Restore : MahApps.Metro.Controls.MetroWindow
    {

        /// <summary>
        /// Paths of checked file entries, cleared and refilled by Save_Helper at the start of each
        /// save, so it holds only the current selection.
        /// </summary>
        List<string> Entpacken = new List<string>();
        /// <summary>
        /// Path of the archive last chosen; tree loading and extraction both reopen the file from
        /// this name.
        /// </summary>
        string ZIP_Dateiname = "";
        string Password = "";
        /// <summary>
        /// Last error of an extraction run; empty means success, and a later error overwrites an
        /// earlier one.
        /// </summary>
        string ErrorMSG = "";
        /// <summary>
        /// Dialog texts are German when the current culture's language is "de", English otherwise.
        /// </summary>
        bool LANG_DE = true;

        private Aufgabe aktuellerJob;
        /// <summary>
        /// Result of GetItems, a list with exactly one root; null until a backup loads or after a
        /// load fails.
        /// </summary>
        List<Item> items;
        public Restore(Aufgabe job)
        {
            this.aktuellerJob = job;
            InitializeComponent();

            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName != "de")
            {
                LANG_DE = false;
            }

            // The file picker opens at once in the job's target folder; if it is cancelled the
            // window stays empty until Auswahl_Click picks a file.
            var ofd = new System.Windows.Forms.OpenFileDialog
            {
                Title = (LANG_DE) ? "Bitte die Sicherung wählen" : "Please select backup",
                CheckFileExists = true,
                DefaultExt = ".zip",
                InitialDirectory = job.Zielordner,
            };

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ZIP_Dateiname = ofd.FileName;
                Build_Tree(job, ZIP_Dateiname);
            }

        }

        /// <summary>
        /// Opens the archive on a worker thread and collects every entry's name and directory flag
        /// first, so the zip is closed again before ItemProvider builds the tree.
        /// </summary>
        private async void Build_Tree(Aufgabe job, string ZIP_Dateiname)
        {

            var controller = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowProgressAsync(this, ((LANG_DE) ? "Lade Backup" : "loading backup"), ((LANG_DE) ? "Bitte warten..." : "please wait"));
            controller.Maximum = 100;
            controller.Minimum = 0;
            controller.SetCancelable(true);

            string Fehler = "";
            Task laden = Task.Run(() =>
           {


               List<Dateiliste> DateiListe = new List<Dateiliste>();

               using (ZipFile zip = ZipFile.Read(ZIP_Dateiname))
               {

                   foreach (ZipEntry e in zip)
                   {
                       Dateiliste DL = new Dateiliste();
                       DL.Datei = e.FileName;
                       DL.IsDir = e.IsDirectory;
                       DateiListe.Add(DL);
                   }

               }
               ItemProvider provider = new ItemProvider();
               items = provider.GetItems(DateiListe, job, ZIP_Dateiname);
               // DataContext belongs to the window, so it is set through the dispatcher on the UI
               // thread.
               Dispatcher.Invoke(() =>
              {
                  DataContext = items;
              });
           });
            try
            {
                // An exception inside the task, for example from ZipFile.Read, is rethrown here
                // and handled below.
                await laden;
            }
            catch (Exception ex)
            {
                // No readable zip archive: without a tree every button returns early.
                items = null;
                DataContext = null;
                Fehler = ex.Message;
            }

            await controller.CloseAsync();

            // An empty Fehler means the load succeeded and no dialog follows.
            if (Fehler != "")
            {
                _ = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (LANG_DE) ? "Fehler" : "Error", Fehler, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
            }

        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox's Tag must hold its Item; its new state is copied to every descendant,
            // while ancestors are left unchanged.
            Item d = (sender as CheckBox).Tag as Item;
            Checked_Helper(d, d.isChecked);
        }

        /// <summary>
        /// Depth-first over all descendants; the recursion depth equals the tree depth.
        /// </summary>
        private void Checked_Helper(Item RootItem, Boolean ischecked)
        {
            foreach (Item subitem in RootItem.Items)
            {
                subitem.isChecked = ischecked;
                Checked_Helper(subitem, ischecked);
            }
        }

        private void Btn_alle_Click(object sender, RoutedEventArgs e)
        {

            if (items == null) return;
            if (items.Count <= 0) return;
            // items[0] is the single root, so this checks every node of the archive.
            items[0].isChecked = true;
            Checked_Helper(items[0], true);

        }

        private void Keine_Click(object sender, RoutedEventArgs e)
        {

            if (items == null) return;
            if (items.Count <= 0) return;
            items[0].isChecked = false;
            Checked_Helper(items[0], false);
        }

        private async void Btn_save_Click(object sender, RoutedEventArgs e)
        {
            // Reset first, so an aborted save does not keep the password of an earlier run.
            Password = "";
            if (items == null) return;
            if (items.Count <= 0) return;
            string Zielordner = "";

            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.Description = (LANG_DE) ? "In welchem Ordner sollen die Dateien gespeichert werden?" : "Please select folder for restoring files";
                fbd.ShowNewFolderButton = true;
                if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                Zielordner = fbd.SelectedPath;
            }

            if (Zielordner == "") return;

            string result = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowInputAsync(this, ZIP_Dateiname, (LANG_DE) ? "Passwort für dieses Backup:" : "Password for this backup:");

            // ShowInputAsync returns null when the dialog is cancelled; extraction then runs with
            // an empty password.
            if (result == null)
            {
                Password = "";
            }
            else
            {
                Password = result;
            }
            ErrorMSG = "";

            var controller = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowProgressAsync(this, ((LANG_DE) ? "Speichere Dateien" : "saving files"), ((LANG_DE) ? "Bitte warten..." : "please wait"));
            controller.Maximum = 100;
            controller.Minimum = 0;
            controller.SetCancelable(true);


            await Task.Run(() =>
           {

               Entpacken.Clear();

               // The root itself is never added, because Save_Helper only visits children of the
               // node it gets.
               Save_Helper(items[0]);

               using (ZipFile zip = ZipFile.Read(ZIP_Dateiname))
               {
                   zip.Password = Password;
                   zip.ExtractProgress += Zip_ExtractProgress;
                   Boolean Stop = false;
                   int i = 0;
                   // Progress is the share of entries handled so far, e.g. with 4 entries it
                   // reports 25, 50, 75, 100; with no entries the loop never runs, so no division
                   // by zero happens.
                   int anzahl = Entpacken.Count();
                   foreach (string Datei in Entpacken)
                   {
                       i++;
                       double p = (double)(i * 100) / anzahl;
                       if (p > 0 && p <= 100)
                       {

                           controller.SetProgress(p);
                       }

                       // Once cancelled, Stop stays true: the loop still counts and reports
                       // progress for the remaining entries but extracts none of them.
                       if (controller.IsCanceled)
                       {
                           Stop = true;
                           ErrorMSG = (LANG_DE) ? "Abbruch durch Benutzer" : "canceled by user";
                       }

                       if (Stop == false)
                       {
                           try
                           {
                               // Each entry is chosen by a selection string holding its quoted
                               // full name; DoNotOverwrite keeps files that already exist in the
                               // target folder.
                               zip.ExtractSelectedEntries("'" + Datei + "'", null, Zielordner, ExtractExistingFileAction.DoNotOverwrite);
                           }
                           catch (Exception ex)
                           {
                               // Other errors are shown at the end and the next file is tried. A
                               // wrong password stops all remaining files.
                               System.Console.WriteLine(ex.Message);
                               ErrorMSG = ex.Message;

                               if (ex is BadPasswordException)
                               {
                                   System.Console.WriteLine(ex.Message);
                                   ErrorMSG = (LANG_DE) ? "Das angegebene Passwort ist falsch" : "wrong passord";
                                   Stop = true;
                               }

                           }
                       }
                   }
               }
           });

            await controller.CloseAsync();

            // Only the last recorded message is shown, whether it came from cancelling, a bad
            // password or another extraction error.
            if (ErrorMSG != "")
            {
                MahApps.Metro.Controls.Dialogs.MetroDialogSettings dialog = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
                {
                    AnimateShow = true,
                    AnimateHide = true,
                    AffirmativeButtonText = "OK",

                };

                _ = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, (LANG_DE) ? "Fehler" : "Error", ErrorMSG, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, dialog);

            }

        }

        /// <summary>
        /// Collects, depth first, the Path of every checked node that is not a directory; files
        /// inside a checked folder count only if they are checked themselves, which Checked_Helper
        /// does on a click.
        /// </summary>
        private void Save_Helper(Item RootItem)
        {
            foreach (Item subitem in RootItem.Items)
            {
                if (subitem.isChecked == true && subitem.isDir == false)
                {
                    Entpacken.Add(subitem.Path);
                }
                Save_Helper(subitem);
            }
        }

        private void Zip_ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            var eventtype = e.EventType;
        }

        /// <summary>
        /// Loads another backup; Build_Tree builds the tree anew from the chosen file.
        /// </summary>
        private void Auswahl_Click(object sender, RoutedEventArgs e)
        {

            var ofd = new System.Windows.Forms.OpenFileDialog
            {
                Title = (LANG_DE) ? "Bitte die Sicherung wählen" : "Please select backup",
                CheckFileExists = true,
                DefaultExt = ".zip",
                InitialDirectory = this.aktuellerJob.Zielordner,
            };

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ZIP_Dateiname = ofd.FileName;
                Build_Tree(this.aktuellerJob, ZIP_Dateiname);
            }
        }
    }

    /// <summary>
    /// Turns the flat list of zip entry names into a tree of Item nodes.
    /// </summary>
    public class ItemProvider
    {
        /// <summary>
        /// Returns a list with one root named after the archive file without its extension. Each
        /// entry name is split at '/' and walked from the root: a child with the same Name is
        /// reused, otherwise a new one is added and becomes the current node. Example: "docs/a.txt"
        /// then "docs/b.txt" gives root &gt; docs &gt; {a.txt, b.txt}, with docs created only once.
        /// </summary>
        public List<Item> GetItems(List<Dateiliste> DateiListe, Aufgabe job, string ZIP_Dateiname)
        {
            List<Item> Items = new List<Item>();

            Item rootItem = new Item
            {
                Name = System.IO.Path.GetFileNameWithoutExtension(ZIP_Dateiname),
                Path = "",
                isDir = true,
                isChecked = false,
                IsNodeExpanded = true,
                Items = new List<Item>() { }
            };
            Items.Add(rootItem);

            Item treeViewItem;

            foreach (Dateiliste Eintrag in DateiListe)
            {
                treeViewItem = rootItem;

                string[] pfadTeile = Eintrag.Datei.Split('/');

                for (int teil = 0; teil < pfadTeile.Length; teil++)
                {
                    string name = pfadTeile[teil];
                    int pos = -1;
                    int i = 0;
                    foreach (Item ti in treeViewItem.Items)
                    {
                        if (ti.Name == name)
                        { pos = i; }
                        i++;
                    }

                    if (pos == -1)
                    {
                        // Every node created here gets the full entry name as Path. If
                        // "docs/a.txt" comes first, the node "docs" also gets Path "docs/a.txt". Every
                        // part but the last is a directory, and so is the last one of a directory
                        // entry; Save_Helper skips such nodes.
                        Item NeuerEintrag = new Item
                        {
                            Name = name,
                            Path = Eintrag.Datei,
                            isDir = (teil < pfadTeile.Length - 1 || Eintrag.IsDir),
                            isChecked = false,
                            IsNodeExpanded = false,
                            Items = new List<Item>() 
                        };

                        treeViewItem.Items.Add(NeuerEintrag);

                            treeViewItem = NeuerEintrag;

                    }
                    else
                    {
                        treeViewItem = treeViewItem.Items[pos];
                    }
                }
            }
            return Items;
        }

    }
}
