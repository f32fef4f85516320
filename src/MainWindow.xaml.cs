/*
 * Runs the main window of a backup tool that keeps a list of jobs, each of which zips one or more
 * source folders into a timestamped archive in a target folder. Backups are requested by the
 * 10-second timer when a job's interval has passed, by a USB device arriving, or by the user, and
 * each request adds a job index to a queue. Backup drains that queue one job at a time through a
 * BackgroundWorker. Bw_DoWork builds the archive with AddDir and the zip progress handlers, and
 * Bw_RunWorkerCompleted reports the outcome, records the backup time and starts the next queued
 * job. Jobs and settings persist as XML files in the user's local application data folder, with
 * passwords and registration fields passed through Encryption.
 */
namespace Easy_Backup_Builder
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using MahApps.Metro.IconPacks;

    using Microsoft.Win32;

    using Notification.Wpf;

    using Usb.Events;


    #endregion

    /// <summary>
    ///     The Main Window.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The job list the window binds to, since the constructor sets DataContext to the window
        /// itself; a job's position in it is the index that the backup queue, the timer and the
        /// worker all use.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Aufgabe> AufgabenCollection { get; set; }

        /// <summary>
        /// Key handed to Encryption for every stored zip password, registration field and counter,
        /// so changing it makes existing config.xml and aufgaben.xml values unreadable.
        /// </summary>
        private const string Secure_String = "CHANGE_ME_ENCRYPTION_KEY";

        /// <summary>
        /// Part of the registration check: it is placed third in the expected key string before
        /// that string is compared with the entered fields.
        /// </summary>
        private int PrgID = 3492;

        /// <summary>
        /// True while no valid registration has been accepted; the settings dialog locks the
        /// registration text boxes when this is false or a name is already stored.
        /// </summary>
        private bool SHARE = true;
        /// <summary>
        /// Set while a modal dialog is open so that Backup returns at once and no worker starts or
        /// changes the job list during editing.
        /// </summary>
        private bool PAUSE_DIALOG = false;
        /// <summary>
        /// Chooses German or English for every log line, notification and dialog; it is cleared in
        /// the constructor when the current culture's language is not "de".
        /// </summary>
        private bool LANG_DE = true;

        /// <summary>
        /// Error state of the running backup: Bw_DoWork resets both fields at its start, and
        /// Bw_RunWorkerCompleted treats FEHLER above zero as a failed backup and shows the message.
        /// </summary>
        private string FEHLER_Meldung = "";
        private int FEHLER;

        /// <summary>
        /// Counters that SaveKonfig writes encrypted and LadeKonfiguration reads back as integers.
        /// </summary>
        private int ca;
        private int cb = 50;
        /// <summary>
        /// Age in days of the oldest of the two data files, set by LadeKonfiguration; once it
        /// exceeds 14, Backup stops the timer and starts no more backups.
        /// </summary>
        private double dov = 0;

        /// <summary>
        /// Entry counts from the last Saving_AfterWriteEntry event, kept so that the byte-progress
        /// events that follow can show "saved/total" in the status text.
        /// </summary>
        private int last_EntriesSaved;
        private int last_EntriesTotal;

        /// <summary>
        /// The data folder and the three files inside it: settings, jobs and the log written when
        /// the window closes.
        /// </summary>
        private string MyLocalAppData;
        private string Konfigurationsdatei;
        private string Logdatei;
        private string Aufgabendatei;

        /// <summary>
        /// One watcher for the whole process; its events are attached in the constructor.
        /// </summary>
        private static readonly IUsbEventWatcher usbEventWatcher = new UsbEventWatcher(true, false);

        /// <summary>
        /// Replaced by a new instance on every run in Backup, so IsBusy and CancellationPending
        /// always refer to the job now in progress.
        /// </summary>
        private BackgroundWorker myBackgroundWorker = new BackgroundWorker();
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// In-memory log of at most 500 lines, locked on every access because the worker thread
        /// logs as well; it is written to Logdatei on close.
        /// </summary>
        private System.Collections.Generic.List<string> logdatei = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Settings object filled by LadeKonfiguration; its registration fields hold plain text in
        /// memory and ciphertext only while SaveKonfig writes them.
        /// </summary>
        private Config_Data Konfigurationsdaten;

        /// <summary>
        /// Tray icon and its menu, shown instead of the taskbar button while the window is
        /// minimized.
        /// </summary>
        private System.Windows.Forms.NotifyIcon nIcon = new System.Windows.Forms.NotifyIcon();
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;

        /// <summary>
        /// Queue of job indexes waiting to be backed up, in first-in-first-out order; the callers
        /// add an index only if it is not already present, so a job is queued at most once.
        /// </summary>
        private System.Collections.Generic.List<int> offeneAufgaben = new System.Collections.Generic.List<int>();
        

        // Main Start 
        public MainWindow()
        {
            // programm wird beendet wenn das Hauptfenster geschlossen wird
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            // The data folder lies in the user's local application data folder; the three file
            // paths are built on it before anything is loaded or logged.
            MyLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\CK Software\Easy Backup Builder";
            Konfigurationsdatei = MyLocalAppData + @"\config.xml";
            Aufgabendatei = MyLocalAppData + @"\aufgaben.xml";
            Logdatei = MyLocalAppData + @"\log.txt";

            // Attached early so that failures during the rest of start-up are logged and written
            // to Exception.txt.
            AppDomain.CurrentDomain.UnhandledException += GlobalExceptionHandler;

            // The folder is created before any file in it is read or written; a failure is only
            // logged, and later loads and saves then fail in their own catch blocks.
            if (!Directory.Exists(MyLocalAppData))
            {
                try
                {
                    Directory.CreateDirectory(MyLocalAppData);
                }
                catch (Exception e)
                {
                    Log("Error CreateDirectory LocalApplicationData: " + e.Message, wichtig: false);
                    Log(MyLocalAppData, wichtig: false);
                }
            }

            // The collection and settings object must exist before InitializeComponent, because
            // the bindings and LadeAufgaben and LadeKonfiguration fill them.
            AufgabenCollection = new System.Collections.ObjectModel.ObservableCollection<Aufgabe>();
            Konfigurationsdaten = new Config_Data();
            
            // InitializeComponent creates LogBox, so Log calls with wichtig set to true only work
            // from this point on.
            this.InitializeComponent();
            this.DataContext = this;
            // Any culture whose two-letter language is not "de" switches the interface to English.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName != "de")
            {
                LANG_DE = false;
            }
            Hauptfenster.Title += ".d";     
            
            // Jobs are loaded before the configuration, so that LadeKonfiguration can read the
            // creation time of the jobs file when it works out the trial age.
            Log("loading jobs");
            LadeAufgaben();
            Log("loading configuration");
            LadeKonfiguration();

            //first run message
            if (AufgabenCollection.Count < 1)
            {
                // Shown only when no jobs were loaded, which includes a first start with no jobs
                // file.
                if (LANG_DE)
                {
                    Log("Wir freuen uns, dass Sie Easy Backup Builder nutzen. Sie haben bisher keine Sicherung eingerichtet.", wichtig: true);
                    Log("Konfigurieren Sie unter 'Neue Datensicherung' ein Backup. Schützen Sie Ihre wichtigen Daten vor dem Verlust", wichtig: true);
                    Log("durch technische Fehler, Viren, Ransomware oder Bedienungsfehler", wichtig: true);
                }
                else
                {
                    Log("We are glad that you are using Easy Backup Builder. You have not set up a backup yet.", wichtig: true);
                    Log("Configure a backup under 'New backup'. Protect your important data from being lost", wichtig: true);
                    Log("due to technical errors, viruses, ransomware or operator errors", wichtig: true);
                }
            }
            
            // Builds the tray menu: "Open" gets index 0 and "Close" index 1, so Open is listed
            // first although it is added second.
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.menuItem1 });
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.menuItem2 });
            // menu1 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = (LANG_DE ? "B&eenden" : "Close");
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // menu2
            this.menuItem2.Index = 0;
            this.menuItem2.Text = (LANG_DE ? "Öffnen" : "Open");
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            
            //notification icon
            nIcon.Icon = System.Drawing.Icon.FromHandle(Easy_Backup_Builder.Properties.Resources.blue_backup_folder.Handle);
            nIcon.Text = "Easy Backup Builder";
            // The tray icon starts hidden; the switch below and the window state handlers decide
            // when it is shown.
            nIcon.Visible = false;
            nIcon.Click += new EventHandler(NotifyIcon1_Click);
            nIcon.ContextMenu = this.contextMenu1;

            //license
            if ((!string.IsNullOrEmpty(Konfigurationsdaten.RegName)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR1)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR2)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR3)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR4)))
            {
                // Checks the stored registration: the expected key is computed from RegNR3, RegNR4
                // and the characters of the name, and then compared as a string with the four
                // entered numbers joined by hyphens. Non-numeric parts make the conversion throw,
                // which leaves all three values at zero.
                int rd1 = 0;
                int rd2 = 0;
                int rd3 = 0;
                try
                {
                    rd1 = Convert.ToInt32(Konfigurationsdaten.RegNR3) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR4) * 2;
                    rd2 = Convert.ToInt32(Konfigurationsdaten.RegNR4) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR3) * 2;
                    rd3 = Convert.ToInt32(Konfigurationsdaten.RegNR4);
                }
                catch { }
                // Each character of the name adds to both running values, so the same numbers only
                // match for the exact same name, with case and spaces counted.
                for (int i = 0; i < Konfigurationsdaten.RegName.Length; i++)
                {
                    System.String rt = Konfigurationsdaten.RegName;
                    int rtd = rt[i];
                    rd1 = rd1 + 4 + ((rtd * 10) / 3) + (rd3 * 2);
                    rd2 = rd2 + 5 + ((rtd * 5) / 2) + (rd3 * 3);                   
                }
                // Brings both values into the four-digit range 1000 to 9999: for example 23456
                // loses 10000 twice and becomes 3456, while 412 gains 1000 once and becomes 1412.
                for(;rd1 > 9999;rd1 = (rd1 - 10000)){}
                for (; rd2 > 9999; rd2 = (rd2 - 10000)) { }
                for (; rd1 < 1000; rd1 = (rd1 + 1000)) { }
                for (; rd2 < 1000; rd2 = (rd2 + 1000)) { }
                string rr1 = rd1.ToString() + "-" + rd2.ToString() + "-" + PrgID.ToString() + "-" + rd3.ToString();
                string rr2 = Konfigurationsdaten.RegNR1 + "-" + Konfigurationsdaten.RegNR2 + "-" + Konfigurationsdaten.RegNR3 + "-" + Konfigurationsdaten.RegNR4;
                // A match clears SHARE; a mismatch empties all five fields so that they are not
                // saved again as if valid.
                if (rr1 == rr2)
                {
                    SHARE = false;
                }
                else
                {
                    Konfigurationsdaten.RegName = "";
                    Konfigurationsdaten.RegNR1 = "";
                    Konfigurationsdaten.RegNR2 = "";
                    Konfigurationsdaten.RegNR3 = "";
                    Konfigurationsdaten.RegNR4 = "";
                    SHARE = true;
                }
            }
            else
            {
                // Any missing field counts as unregistered and clears the rest.
                Konfigurationsdaten.RegName = "";
                Konfigurationsdaten.RegNR1 = "";
                Konfigurationsdaten.RegNR2 = "";
                Konfigurationsdaten.RegNR3 = "";
                Konfigurationsdaten.RegNR4 = "";
                SHARE = true;
            }
            
            // Picks tray icon or taskbar button from the state the window starts in; a minimized
            // start shows only the tray icon.
            switch (this.WindowState)
            {
                case WindowState.Normal:
                    nIcon.Visible = false;
                    this.ShowInTaskbar = true;
                    break;
                case WindowState.Minimized:
                    nIcon.Visible = true;
                    this.ShowInTaskbar = false;
                    break;
                case WindowState.Maximized:
                    nIcon.Visible = false;
                    this.ShowInTaskbar = true;
                    break;
            }
            this.Activate();
            
            SHARE = true;

            //autostart
            if (Konfigurationsdaten.Autostart)
            {
                try
                {
                    // The Run key under the current user starts the program at logon with the
                    // argument "autostart"; the value is named after the assembly so that the else
                    // branch can delete exactly that value. Failures are ignored.
                    RegistryKey sk1 = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    Assembly curAssembly = Assembly.GetExecutingAssembly();
                    sk1.SetValue(curAssembly.GetName().Name, curAssembly.Location + " autostart");
                    curAssembly = null;
                }
                catch { }
            }
            else
            {
                try
                {
                    RegistryKey sk1 = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    Assembly curAssembly = Assembly.GetExecutingAssembly();
                    sk1.DeleteValue(curAssembly.GetName().Name);
                    curAssembly = null;
                }
                catch { }
            }
            
            // Create the DispatcherTimer
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

            // Set the Interval to 10 seconds.
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // Every 10 seconds the timer refreshes job status texts and queues jobs whose interval
            // has run out.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 10);
            dispatcherTimer.Start();
                       
            // USB-Event .... 

            usbEventWatcher.UsbDeviceAdded += (_, device) =>
            {
                // Logs each connected device and then starts a backup for every job bound to that
                // serial number, and also for each job with USB auto backup whose USB_Id is empty,
                // "alle" or "all".
                if (LANG_DE)
                {
                    Log("USB Gerät hinzugefügt: " + device.SerialNumber, wichtig: true);
                }
                else
                {
                    Log("Added USB: " + device.SerialNumber, wichtig: true);
                }
                // Dispatcher.Invoke runs AutoBackup on the UI thread, which owns the queue, the
                // worker and the controls, and waits for it to finish, so the captured i still has
                // the value of this pass.
                for (int i = 0; i < AufgabenCollection.Count; i++)
                {
                    // A serial-number match starts the job without checking USB_Autobackup; a job
                    // that matches both tests is still queued once, because AutoBackup skips an
                    // index already in the queue.
                    if (device.SerialNumber == AufgabenCollection[i].USB_Id)
                    {
                        this.Dispatcher.Invoke(() => AutoBackup(i));
                    }
                    if (AufgabenCollection[i].USB_Autobackup)
                    {
                        if (AufgabenCollection[i].USB_Id == "" || AufgabenCollection[i].USB_Id == "alle" || AufgabenCollection[i].USB_Id == "all")
                        {
                            this.Dispatcher.Invoke(() => AutoBackup(i));
                        }
                    }
                }
            };
            // Removal, ejection and mounting are only reported and queue no backup.
            usbEventWatcher.UsbDeviceRemoved += (_, device) =>
            {
                if (LANG_DE)
                {
                    Log("USB Gerät entfernt: " + device.SerialNumber, wichtig: true);
                }
                else
                {
                    Log("Removed USB: " + device.SerialNumber, wichtig: true);
                }
            };
            usbEventWatcher.UsbDriveEjected += (_, path) =>
            {
                Console.WriteLine("Ejected:" + Environment.NewLine + path + Environment.NewLine);
            };
            usbEventWatcher.UsbDriveMounted += (_, path) =>
            {
                if (LANG_DE)
                {
                    Log("USB Gerät angeschlossen: " + path, wichtig: true);
                }
                else
                {
                    Log("Mounted on: " + path, wichtig: true);
                }
            };            
                    
        }

        /// <summary>
        /// Replaces the bracketed folder tokens that a job's source paths may contain with the
        /// current user's special folders; for example "[DOKUMENTE]\Projekte" becomes the Documents
        /// folder followed by "\Projekte". Text without tokens is returned unchanged.
        /// </summary>
        private string Ersetzen(string input)
        {
            input = input.Replace(@"[DESKTOP]", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            input = input.Replace(@"[FAVORITEN]", Environment.GetFolderPath(Environment.SpecialFolder.Favorites));
            input = input.Replace(@"[ANWENDUNGSDATEN]", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            input = input.Replace(@"[DOKUMENTE]", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            input = input.Replace(@"[MUSIK]", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
            input = input.Replace(@"[BILDER]", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            input = input.Replace(@"[VIDEOS]", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
            return input;
        }

        /// <summary>
        /// Last-chance handler for exceptions that no code caught: it logs the message, writes the
        /// full exception text to Exception.txt in the data folder, and if the process is
        /// terminating, copies that text to the clipboard and tells the user before the program
        /// ends.
        /// </summary>
        private void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Log(e.Message, wichtig: true);
            Console.WriteLine("GlobalException : " + e.Message);
            System.IO.File.WriteAllText(MyLocalAppData + @"\Exception.txt", e.ToString());
            if (args.IsTerminating)
            {
                Clipboard.SetText(e.ToString());
                System.Windows.MessageBox.Show("Das Programm muss nach einem Fehler leider beendet werden. Bitte wenden Sie sich mit folgender Fehlermeldung gerne an info@backup-vendor.example: \n\nEine erweiterte Fehlermeldung wurde bereits in die Zwischenablage kopiert und kann über 'Einfügen' in Ihrem E-Mail-Programm eingefügt werden.\n\n" + e.Message, "Fehler :-(");
            }
        }

        /// <summary>
        /// Called for USB events: logs and announces the job, queues its index if it is not queued
        /// yet, and asks Backup to start. Backup does nothing while a worker is busy, and the job
        /// then waits until Bw_RunWorkerCompleted calls Backup again.
        /// </summary>
        private void AutoBackup(int JobIndex)
        {
            if (LANG_DE)
            {
                Log("Automatische Datensicherung: " + AufgabenCollection[JobIndex].Name, wichtig: true);
            }
            else
            {
                Log("Auto backup: " + AufgabenCollection[JobIndex].Name, wichtig: true);
            }
            var notificationManager = new NotificationManager();
            notificationManager.Show("Easy Backup Builder", "Automatische Datensicherung: " + AufgabenCollection[JobIndex].Name, autoHideTime: 2, onClick: () => FensterWiederherstellen());
            if (!offeneAufgaben.Contains(JobIndex))
            {
                offeneAufgaben.Add(JobIndex);
            }
            Backup();
        }
        /// <summary>
        /// Runs on the UI thread every 10 seconds, and every job's status text is rebuilt here.
        /// Nothing is done while a backup runs, so the worker's progress text is not overwritten.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Makes WPF query the commands' CanExecute again, so that command-bound controls
            // follow the current state.
            CommandManager.InvalidateRequerySuggested();
            // für alle Aufgaben
            if (myBackgroundWorker.IsBusy) return;
            // Builds each job's status from its last backup time, its USB mode or its next planned
            // time, and queues jobs that are due.
            for (int i = 0; i < AufgabenCollection.Count; i++)
            {
                string txt = "";
                // A job that was never backed up has a letzteSicherung with zero ticks and gets no
                // "last backup" text.
                if (AufgabenCollection[i].letzteSicherung.Ticks != 0)
                {
                    if (LANG_DE)
                    {
                        txt += "Letzte Sicherung: " + AufgabenCollection[i].letzteSicherung.ToLongDateString() + " " + AufgabenCollection[i].letzteSicherung.ToLongTimeString();
                    }
                    else
                    {
                        txt += "Last backup: " + AufgabenCollection[i].letzteSicherung.ToLongDateString() + " " + AufgabenCollection[i].letzteSicherung.ToLongTimeString();
                    }
                }

                // USB jobs are not scheduled by time; only the USB handler starts them.
                if (AufgabenCollection[i].USB_Autobackup)
                {
                    if (LANG_DE)
                    {
                        txt += " - automatische Sicherung bei USB-Laufwerk";
                    }
                    else
                    {
                        txt += " - automatic backup on connected USB-Device";
                    }
                }
                else
                {
                    if (AufgabenCollection[i].Timer > 0)
                    {
                        //prüfen ob zeit für backup abgelaufen
                        int menge = AufgabenCollection[i].Timer;
                        // The next backup is letzteSicherung plus Timer units of the kind given by
                        // Timer_Art; for example Timer 2 with Timer_Art 1 and a last backup at
                        // 10:00 gives 12:00. A value outside 0 to 3 adds nothing, and a job never
                        // backed up counts from zero ticks, so in both cases the job is due at
                        // once.
                        int art = AufgabenCollection[i].Timer_Art;
                        DateTime nextBU = AufgabenCollection[i].letzteSicherung;
                        // 0 = Minute / 1 = Stunde / 2 = Tag / 3 = Monat
                        if (art == 0) nextBU = nextBU.AddMinutes(menge);
                        if (art == 1) nextBU = nextBU.AddHours(menge);
                        if (art == 2) nextBU = nextBU.AddDays(menge);
                        if (art == 3) nextBU = nextBU.AddMonths(menge);
                        if (LANG_DE)
                        {
                            txt += " - geplante Sicherung: " + nextBU.ToLongDateString() + " " + nextBU.ToLongTimeString();
                        }
                        else
                        {
                            txt += " - planned backup: " + nextBU.ToLongDateString() + " " + nextBU.ToLongTimeString();
                        }
                        // A due job is announced only when it is newly queued; Backup is called
                        // either way, but it returns while the worker is busy.
                        if (nextBU < DateTime.Now)
                        {
                            if (!offeneAufgaben.Contains(i))
                            {
                                Log("planned backup", false);
                                var notificationManager = new NotificationManager();
                                if (LANG_DE)
                                {
                                    notificationManager.Show("Easy Backup Builder", "Automatische Datensicherung: " + AufgabenCollection[i].Name, autoHideTime: 2, onClick: () => FensterWiederherstellen());
                                }
                                else
                                {
                                    notificationManager.Show("Easy Backup Builder", "Automatic backup: " + AufgabenCollection[i].Name, autoHideTime: 2, onClick: () => FensterWiederherstellen());
                                }
                                offeneAufgaben.Add(i);
                            }
                            Backup();
                        }
                    }
                    else
                    {
                        if (LANG_DE)
                        {
                            txt += " - keine automatische Sicherung geplant";
                        }
                        else
                        {
                            txt += " - no automatic backups planned";
                        }
                    }
                }
                // Assigning Status on the bound job is how the list view shows the new text.
                AufgabenCollection[i].Status = txt;
            }
        }
        
        /// <summary>
        /// Adds a timestamp in the form dd.MM.yyyy HH:mm:ss, keeps the line in the 500-line buffer
        /// and writes it to the console. Lines marked wichtig also go to the on-screen LogBox.
        /// </summary>
        private void Log(string text, bool wichtig = false)
        {
            text = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + text;
            // The lock is needed because Log is called from both the UI thread and the worker
            // thread; once the buffer holds more than 500 lines, the oldest one is dropped.
            lock (logdatei)
            {
                logdatei.Add(text);
                if (logdatei.Count > 500) logdatei.RemoveAt(0);
            }
            Console.WriteLine(text);
            if (wichtig)
            {
                // Dispatcher.Invoke lets the worker thread write to LogBox; the box is cleared
                // once it has more than 300 lines, so it only ever shows recent entries.
                this.Dispatcher.Invoke(() =>
                {
                    if (LogBox.LineCount > 300)
                    {
                        LogBox.Clear();
                    }
                    LogBox.Text += text + "\n";
                    LogBox.ScrollToEnd();
                });
            }
        }
        /// <summary>
        /// Disables settings, new-job and the job list while a backup runs, and enables them again
        /// when it ends.
        /// </summary>
        private void UpdateButtons(bool enable)
        {
            btn_Settings.IsEnabled = enable;
            btn_NewBackup.IsEnabled = enable;
            Aufgabenlistview.IsEnabled = enable;
        }
        /// <summary>
        /// Starts the first queued job on a fresh BackgroundWorker if nothing blocks it: an open
        /// dialog, an empty queue, a busy worker or a trial age over 14 days. The sync button
        /// becomes a cancel button for the run.
        /// </summary>
        private void Backup()
        {
            if (PAUSE_DIALOG) return;
            if (offeneAufgaben.Count <= 0) return;
            if (myBackgroundWorker.IsBusy) return;
            // In trial mode the timer is stopped, so no scheduled backup is queued again until the
            // program restarts.
            if (dov > 14)
            {
                dispatcherTimer.Stop();
                Log((LANG_DE ? "Testphase beendet! Wenn Ihnen das Programm gefällt, können Sie es gerne unter https://www.backup-vendor.example/ erwerben." : "Test phase finished! If you like Easy Backup Builder, you can buy it on https://www.backup-vendor-intl.example/ ."), wichtig: true);
                if (LANG_DE)
                {
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Testphase beendet!  Wenn Ihnen das Programm gefällt, können Sie es gerne unter https://www.backup-vendor.example/ erwerben.", autoHideTime: 2, onClick: () => FensterWiederherstellen());
                }
                else
                {
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Test phase finished! If you like Backup Builder, you can buy it on https://www.backup-vendor-intl.example/ .", autoHideTime: 2, onClick: () => FensterWiederherstellen());
                }
                return;
            }
            // A new worker for each run keeps the handlers from being attached twice to the same
            // instance.
            myBackgroundWorker.Dispose();
            myBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            UpdateButtons(false);
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            PackIconFontAwesome tasten_icons = new PackIconFontAwesome()
            {
                Kind = PackIconFontAwesomeKind.TimesCircleSolid,
                Margin = new Thickness(0, -10, 0, 0),
                Width = 40,
                Height = 40,
                VerticalAlignment = VerticalAlignment.Center
            };
            sp.Children.Add(tasten_icons);
            btn_sync_all.Title = (LANG_DE ? "Abbruch" : "Cancel");
            btn_sync_all.Content = sp;
            myBackgroundWorker.WorkerSupportsCancellation = true;
            myBackgroundWorker.DoWork += Bw_DoWork;
            myBackgroundWorker.RunWorkerCompleted += Bw_RunWorkerCompleted;
            // Takes the oldest queued index, which Bw_DoWork receives as e.Argument.
            int selected = offeneAufgaben[0];
            offeneAufgaben.RemoveAt(0);
            myBackgroundWorker.RunWorkerAsync(selected);
        }
        /// <summary>
        /// Runs on the UI thread after Bw_DoWork ends, because the worker was created there. It
        /// restores the buttons and the job's status, reports error, cancellation or success in
        /// that order of precedence, and then starts the next queued job, if any.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UpdateButtons(true);
            Log("worker ready");
            AufgabenCollection[aktuellerJob].Status = (LANG_DE ? "Pause" : "idle");
            AufgabenCollection[aktuellerJob].Fortschritt = 0;
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            PackIconFontAwesome tasten_icons = new PackIconFontAwesome()
            {
                Kind = PackIconFontAwesomeKind.SyncSolid,
                Margin = new Thickness(0, -10, 0, 0),
                Width = 40,
                Height = 40,
                VerticalAlignment = VerticalAlignment.Center
            };
            sp.Children.Add(tasten_icons);
            btn_sync_all.Title = Easy_Backup_Builder.Properties.Resources.Synchronisieren_Button;
            btn_sync_all.Content = sp;
            // A failure that Bw_DoWork did not catch, such as a missing target folder.
            if (e.Error != null)
            {
                FEHLER = 1;
                FEHLER_Meldung = e.Error.Message;
            }
            // FEHLER wins over e.Cancelled, so a failed save, which also sets e.Cancel, is shown
            // as an error; the job's last backup time stays unchanged, so a scheduled job comes
            // due again on the next tick.
            if (FEHLER > 0)
            {
                if (LANG_DE)
                {
                    Log("Fehler Backup " + AufgabenCollection[aktuellerJob].Name + ": " + FEHLER_Meldung, wichtig: true);
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Datensicherung: " + AufgabenCollection[aktuellerJob].Name + "\n\nBackup fehlerhaft\n\n" + FEHLER_Meldung, autoHideTime: 2, type: NotificationType.Warning, onClick: () => FensterWiederherstellen());
                }
                else
                {
                    Log("Error backup " + AufgabenCollection[aktuellerJob].Name + ": " + FEHLER_Meldung, wichtig: true);
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Backup: " + AufgabenCollection[aktuellerJob].Name + "\n\nBackup erroneous\n\n" + FEHLER_Meldung, autoHideTime: 2, type: NotificationType.Warning, onClick: () => FensterWiederherstellen());
                }
            }
            else if (e.Cancelled)
            {
                // Cancelling also empties the queue, so one click on the cancel button stops all
                // pending jobs, not just the current one.
                offeneAufgaben.Clear();
                if (LANG_DE)
                {
                    Log("Backup " + AufgabenCollection[aktuellerJob].Name + ": abgebrochen durch Benutzer", wichtig: true);
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Datensicherung: " + AufgabenCollection[aktuellerJob].Name + "\n\nBackup unterbrochen", autoHideTime: 2, type: NotificationType.Information, onClick: () => FensterWiederherstellen());
                }
                else
                {
                    Log("Backup " + AufgabenCollection[aktuellerJob].Name + ": canceled by user", wichtig: true);
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Backup: " + AufgabenCollection[aktuellerJob].Name + "\n\nBackup canceled by user", autoHideTime: 2, type: NotificationType.Information, onClick: () => FensterWiederherstellen());
                }
            }
            else
            {
                // Only a complete backup moves letzteSicherung, which restarts the job's interval
                // in dispatcherTimer_Tick.
                AufgabenCollection[aktuellerJob].letzteSicherung = System.DateTime.Now;
                SaveJob();
                if (LANG_DE)
                {
                    Log("Backup " + AufgabenCollection[aktuellerJob].Name + " vollständig", wichtig: true);
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Datensicherung: " + AufgabenCollection[aktuellerJob].Name + "\n\nfertiggestellt", autoHideTime: 2, type: NotificationType.Success, onClick: () => FensterWiederherstellen());
                }
                else
                {
                    Log("Backup " + AufgabenCollection[aktuellerJob].Name + " complete", wichtig: true);
                    var notificationManager = new NotificationManager();
                    notificationManager.Show("Easy Backup Builder", "Datensicherung: " + AufgabenCollection[aktuellerJob].Name + "\n\ncomplete", autoHideTime: 2, type: NotificationType.Success, onClick: () => FensterWiederherstellen());
                }
            }
            // Chains the queue: each finished job starts the next, until the queue is empty or
            // Backup is blocked.
            if (offeneAufgaben.Count > 0)
            {
                Backup();
            }
        }

        /// <summary>
        /// Index of the job being backed up, set on the worker thread by Bw_DoWork and read by the
        /// zip event handlers, AddDir and Bw_RunWorkerCompleted.
        /// </summary>
        int aktuellerJob;
        /// <summary>
        /// Runs on the worker thread: it builds one zip archive from all of the job's source
        /// folders, saves it if anything was added and nothing was cancelled, then trims the list
        /// of old backups. Exceptions not caught here reach Bw_RunWorkerCompleted as e.Error.
        /// </summary>
        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The error state is reset at the start of every run, so a failure of the previous job
            // does not carry over.
            FEHLER = 0;
            FEHLER_Meldung = "";
            aktuellerJob = (int)e.Argument;
            // An index that no longer exists, which can happen after a job was removed, ends the
            // run at once.
            if (aktuellerJob >= AufgabenCollection.Count) return;
            Log((LANG_DE ? "Backup wird ausgeführt: " : "Starting Backup: ") + AufgabenCollection[aktuellerJob].Name, wichtig: true);
            AufgabenCollection[aktuellerJob].Status = "Backup...";
            using (Ionic.Zip.ZipFile zip0 = new Ionic.Zip.ZipFile())
            {
                // The archive name is the target folder, a backslash if missing, then
                // "Easy-Backup-Builder", the job name and a time stamp with dots instead of
                // colons, because Windows file names cannot contain colons.
                string BackupName = AufgabenCollection[aktuellerJob].Zielordner;
                if (!(BackupName.EndsWith(@"\"))) BackupName += @"\";
                BackupName += "Easy-Backup-Builder " + AufgabenCollection[aktuellerJob].Name + " " + System.DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") + ".zip";
                Log("Create backup: " + BackupName);
                // DotNetZip writes its temporary files with names that match DotNetZip-*.tmp;
                // files left by an earlier interrupted save are deleted first. A missing target
                // folder makes GetFiles throw, which ends the run with e.Error.
                foreach (string delFiles in Directory.GetFiles(AufgabenCollection[aktuellerJob].Zielordner, "DotNetZip-*.tmp"))
                {
                    Log((LANG_DE ? "Abgebrochene Datensicherung wird gelöscht: " : "Delete aborted backup file: ") + delFiles, wichtig: true);
                    File.Delete(delFiles);
                }

                // The progress handlers show status and check for cancellation; with
                // InvokeErrorEvent, Zip_ZipError decides per entry how a read error is handled.
                zip0.AddProgress += Zip_AddProgress;
                zip0.ReadProgress += Zip_ReadProgress;
                zip0.SaveProgress += Zip_SaveProgress;
                zip0.ZipErrorAction = Ionic.Zip.ZipErrorAction.InvokeErrorEvent;
                zip0.ZipError += Zip_ZipError;

                // The stored password is decrypted and trimmed; a blank result means no
                // encryption, otherwise the Encrypt flag chooses WinZip AES-256 over the older
                // PKZip encryption.
                var pw = "";
                if (!string.IsNullOrEmpty(AufgabenCollection[aktuellerJob].ZipPass))
                {
                    pw = Encryption.DecryptString(AufgabenCollection[aktuellerJob].ZipPass, Secure_String);
                }
                pw = pw.Trim();
                zip0.Password = pw;
                if (AufgabenCollection[aktuellerJob].Encrypt && pw != "")
                {
                    zip0.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                }
                else if (pw != "")
                {
                    zip0.Encryption = Ionic.Zip.EncryptionAlgorithm.PkzipWeak;
                }
                else
                {
                    zip0.Encryption = Ionic.Zip.EncryptionAlgorithm.None;
                }
                zip0.Comment = "This zip was created by Easy-Backup-Builder at " + System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                // Zip64 is used only when the archive needs it, such as for very large files or
                // many entries.
                zip0.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;

                bool BackupAbgebrochen = false;

                // Each source folder is added with its tokens replaced; the cancellation check
                // skips the folders that remain once the user cancels.
                foreach (string ordner in AufgabenCollection[aktuellerJob].Liste_Ordner)
                {
                    string ordner2 = Ersetzen(ordner);
                    if (!myBackgroundWorker.CancellationPending)
                    {
                        var path = ordner2;
                        // The \\?\ prefix lifts the usual path-length limit on local paths; paths
                        // that start with a backslash, such as network shares, are left as they
                        // are.
                        if (!ordner.StartsWith(@"\")) path = @"\\?\" + ordner2;
                        DirectoryInfo dir = new System.IO.DirectoryInfo(path);
                        // Entry paths are made relative to the folder's parent so that the archive
                        // keeps the folder's own name at the top: for \\?\C:\Daten\Docs, a file in
                        // Docs\Sub is stored under "\Docs\Sub".
                        var basedir = path;
                        try
                        {
                            // GetParent returns null for a drive root and then FullName throws;
                            // the catch keeps the folder itself as the base.
                            basedir = Directory.GetParent(path).FullName;
                        }
                        catch (Exception ex)
                        {
                        }
                        AddDir(dir, basedir, AufgabenCollection[aktuellerJob], zip0);
                    }
                }

                try
                {
                    // An empty archive or a cancelled run is never saved; save errors, including a
                    // cancel raised by the progress handlers during saving, are caught below.
                    if (!BackupAbgebrochen && !myBackgroundWorker.CancellationPending && zip0.Entries.Count > 0) zip0.Save(BackupName);
                }
                catch (Exception ex)
                {
                    if (LANG_DE)
                    {
                        Log("Fehler speichern Backup " + AufgabenCollection[aktuellerJob].Name + ": " + ex.Message, wichtig: true);
                    }
                    else
                    {
                        Log("Exception backup " + AufgabenCollection[aktuellerJob].Name + " save zip: " + ex.Message, wichtig: true);
                    }
                    // The failed save is recorded both as an error and as a cancel;
                    // Bw_RunWorkerCompleted shows it as an error.
                    FEHLER = 1;
                    FEHLER_Meldung = ex.Message;
                    e.Cancel = true;
                }
                // Only an archive that was written counts toward the old backups kept.
                if (File.Exists(BackupName))
                {
                    // The new archive is tracked only while a retention count above zero is set.
                    // The loop then deletes the oldest archives until at most that many remain:
                    // with a count of 3 and 3 tracked, the fourth archive deletes the first.
                    if (AufgabenCollection[aktuellerJob].Menge_AlteBackups > 0) AufgabenCollection[aktuellerJob].Liste_AlteBackups.Add(BackupName);
                    // With a count of 0 nothing new is tracked, but any archives still listed from
                    // an earlier setting are all deleted.
                    if (AufgabenCollection[aktuellerJob].Liste_AlteBackups.Count > AufgabenCollection[aktuellerJob].Menge_AlteBackups)
                    {
                        while (AufgabenCollection[aktuellerJob].Liste_AlteBackups.Count > AufgabenCollection[aktuellerJob].Menge_AlteBackups)
                        {
                            try
                            {
                                Log((LANG_DE ? "Alte Datensicherung wird gelöscht: " : "Delete old backup file: ") + AufgabenCollection[aktuellerJob].Liste_AlteBackups[0], wichtig: true);
                                File.Delete(AufgabenCollection[aktuellerJob].Liste_AlteBackups[0]);
                            }
                            catch (Exception ex)
                            {
                                // A file that cannot be deleted is only logged and still removed
                                // from the list, so it is not retried.
                                Log("Error delete backup: " + ex.Message);
                            }
                            AufgabenCollection[aktuellerJob].Liste_AlteBackups.RemoveAt(0);
                        }
                    }

                    // Saves the changed retention list right away, from the worker thread.
                    SaveJob();
                }
                // A run that found no files at all counts as failed, with a message saying that no
                // files were found.
                if (zip0.Entries.Count < 1)
                {
                    FEHLER = 1;
                    FEHLER_Meldung = (LANG_DE ? "Es wurden keine Dateien für die Sicherung gefunden" : "No files were found for the backup");
                }
            }
            // Marks the run as cancelled if the user cancelled at any point, so
            // Bw_RunWorkerCompleted does not record it as a complete backup.
            if (myBackgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Adds the files of one folder, and if the job includes subfolders, of every subfolder
        /// depth first, to the archive, with entry paths relative to basis. Missing or unreadable
        /// folders are logged and skipped; an error while listing the files themselves is not
        /// caught and ends the backup.
        /// </summary>
        private void AddDir(DirectoryInfo diSrc, string basis, Aufgabe job, Ionic.Zip.ZipFile zip)
        {
            // Checking on every call lets a cancel stop the recursion at the next folder.
            if (myBackgroundWorker.CancellationPending)
            {
                return;
            }
            if (!diSrc.Exists)
            {
                if (LANG_DE)
                {
                    Log("Der Sicherungsordner: " + diSrc.FullName + " wurde nicht gefunden", wichtig: true);
                }
                else
                {
                    Log("Source folder " + diSrc.FullName + " not found", wichtig: true);
                }
                return;
            }

            DirectoryInfo[] subDirs;
            try
            {
                subDirs = diSrc.GetDirectories();
            }
            catch (Exception ex)
            {
                Log("No access to source folder: " + diSrc.FullName + " -> " + ex.Message);
                return;
            }

            // Hidden and system subfolders, with all their contents, are skipped.
            if (job.Option_Unterordner)
            {
                foreach (DirectoryInfo dir in subDirs)
                {
                    var exc = false;
                    // Filters the files of this folder: hidden and system files are always
                    // skipped.
                    if ((dir.Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden) exc = true;
                    if ((dir.Attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System) exc = true;
                    if (!exc) AddDir(dir, basis, job, zip);
                }
            }
            foreach (FileInfo file in diSrc.GetFiles())
            {
                bool exclude = false;
                if ((file.Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden) exclude = true;
                if ((file.Attributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System) exclude = true;
                // Include and exclude rules are case-insensitive substring tests on the file name
                // only. With include entries, a file must contain at least one of them; any
                // exclude match drops it. For example, with include ".docx" and exclude "~$",
                // "Report.DOCX" is added and "~$report.docx" is not.
                if (job.Liste_Include.Count > 0)
                {
                    string dateiname = file.Name.ToLower();
                    bool ok = false;
                    foreach (string include in job.Liste_Include)
                    {
                        if (dateiname.Contains(include.ToLower())) ok = true;
                    }
                    if (!ok) exclude = true;
                }
                if (job.Liste_Exclude.Count > 0)
                {
                    string dateiname = file.Name.ToLower();
                    bool exc = false;
                    foreach (string exclude1 in job.Liste_Exclude)
                    {
                        if (dateiname.Contains(exclude1.ToLower())) exc = true;
                    }
                    if (exc) exclude = true;
                }
                // The archive folder is the file's directory with the basis prefix cut off, which
                // works because every file found here lies under basis.
                var target = file.DirectoryName;
                target = target.Substring(basis.Length);
                // Password and encryption are set again before each file, and each entry takes the
                // settings in effect when it is added; they are worked out the same way as in
                // Bw_DoWork.
                var pw = "";
                if (!string.IsNullOrEmpty(AufgabenCollection[aktuellerJob].ZipPass))
                {
                    pw = Encryption.DecryptString(AufgabenCollection[aktuellerJob].ZipPass, Secure_String);
                }
                pw = pw.Trim();
                zip.Password = pw;
                if (AufgabenCollection[aktuellerJob].Encrypt && pw != "")
                {
                    zip.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                }
                else if (pw != "")
                {
                    zip.Encryption = Ionic.Zip.EncryptionAlgorithm.PkzipWeak;
                }
                else
                {
                    zip.Encryption = Ionic.Zip.EncryptionAlgorithm.None;
                }
                if (!exclude) zip.AddFile(file.FullName, target);
            }
        }

        /// <summary>
        /// Raised while an archive is read: it passes a pending cancel on to DotNetZip and shows
        /// the entry count and the current name.
        /// </summary>
        private void Zip_ReadProgress(object sender, Ionic.Zip.ReadProgressEventArgs e)
        {
            if (myBackgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
            if (e.CurrentEntry != null)
            {
                AufgabenCollection[aktuellerJob].Status = ((LANG_DE ? "Lese: " : "Reading: ") + e.EntriesTotal.ToString() + " " + e.CurrentEntry.FileName);
            }
        }
        /// <summary>
        /// With ZipErrorAction set to InvokeErrorEvent, each entry that fails is logged and then
        /// set to Skip, so the save goes on without that file instead of aborting.
        /// </summary>
        private void Zip_ZipError(object sender, Ionic.Zip.ZipErrorEventArgs e)
        {
            Log("ZipError Backup " + AufgabenCollection[aktuellerJob].Name + " (" + e.CurrentEntry + ") : " + e.Exception.Message, wichtig: true);
            e.CurrentEntry.ZipErrorAction = Ionic.Zip.ZipErrorAction.Skip;
        }
        /// <summary>
        /// Raised during the save: it passes a pending cancel on and shows progress. The percentage
        /// applies to the current entry and restarts at zero for each file.
        /// </summary>
        private void Zip_SaveProgress(object sender, Ionic.Zip.SaveProgressEventArgs e)
        {
            if (myBackgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
            // After each written entry only the counts are stored; the status text is updated by
            // the byte events that follow.
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_AfterWriteEntry)
            {
                last_EntriesSaved = e.EntriesSaved;
                last_EntriesTotal = e.EntriesTotal;
                return;
            }
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_EntryBytesRead)
            {
                if (e.TotalBytesToTransfer != 0)
                {
                    // Whole-number percentage of the current entry from integer division, for
                    // example 2,500,000 of 10,000,000 bytes gives 25; a total of zero is skipped
                    // to avoid dividing by zero.
                    AufgabenCollection[aktuellerJob].Fortschritt = (int)Math.Round((double)(e.BytesTransferred * 100 / e.TotalBytesToTransfer));
                }
                AufgabenCollection[aktuellerJob].Status = ((LANG_DE ? "Speichere: " : "Saving: ") + last_EntriesSaved.ToString() + "/" + last_EntriesTotal.ToString() + " - " + e.CurrentEntry.FileName);
            }
        }
        /// <summary>
        /// Raised while files are added: it passes a pending cancel on and shows the running entry
        /// count, with the file name when one is given.
        /// </summary>
        private void Zip_AddProgress(object sender, Ionic.Zip.AddProgressEventArgs e)
        {
            if (myBackgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
            if (e.CurrentEntry != null)
            {
                AufgabenCollection[aktuellerJob].Status = ((LANG_DE ? "Hinzugefügt: " : "Adding: ") + e.EntriesTotal.ToString() + " " + e.CurrentEntry.FileName);
            }
            else AufgabenCollection[aktuellerJob].Status = ((LANG_DE ? "Hinzugefügt: " : "Adding: ") + e.EntriesTotal.ToString());
        }

        /// <summary>
        /// Used as the click action of the notifications, bringing the window back from minimized
        /// or maximized.
        /// </summary>
        private void FensterWiederherstellen()
        {
            this.WindowState = System.Windows.WindowState.Normal;
        }
        /// <summary>
        /// Creates a job with default values, lets the user edit it in the job dialog and, on OK,
        /// copies the dialog's values into it, appends it and saves. Backups stay blocked while the
        /// dialog is open and are started afterwards if any were queued in the meantime.
        /// </summary>
        private void Btn_NewBackup_Click(object sender, RoutedEventArgs e)
        {
            PAUSE_DIALOG = true;
            Aufgabe tx = new Aufgabe();
            tx.Name = "";
            tx.Ausgangsordner = "";
            tx.Zielordner = "";
            tx.Timer = 0;
            tx.Timer_Art = 1;
            tx.USB_Autobackup = false;
            tx.USB_Id = (LANG_DE ? "alle" : "all");
            tx.Option_Unterordner = true;
            tx.Status = "Pause";
            tx.Fortschritt = 0;
            tx.ZipPass = "";
            tx.Encrypt = false;
            tx.Menge_AlteBackups = 0;
            // The new ID equals the index the job will get when it is appended, matching how
            // LadeAufgaben and RemoveContextMenu_Click number the jobs.
            tx.ID = AufgabenCollection.Count;
            tx.Liste_AlteBackups = new System.Collections.Generic.List<string>();
            tx.Liste_Exclude = new System.Collections.Generic.List<string>();
            tx.Liste_Include = new System.Collections.Generic.List<string>();
            tx.Liste_Ordner = new System.Collections.Generic.List<string>();
            job myJob = new job(tx);
            // ShowDialog returns a nullable bool; only true saves the job, and cancel or close
            // discards it.
            if ((bool)myJob.ShowDialog())
            {
                tx.Name = myJob.tb_Bezeichung.Text;
                tx.Ausgangsordner = myJob.lb_Auswahl.Items[0].ToString();
                tx.Zielordner = myJob.tb_Zielordner.Text;
                tx.Timer = (int)myJob.UD_PauseBackup.Value.GetValueOrDefault();
                tx.Timer_Art = myJob.SB_ArtPauseBackup.SelectedIndex;
                tx.USB_Autobackup = myJob.ts_USBAutobackup.IsOn;
                tx.Option_Unterordner = myJob.ts_Unterordner.IsOn;
                // The password is stored encrypted with Secure_String; Bw_DoWork and AddDir
                // decrypt it when zipping.
                tx.ZipPass = Encryption.EncryptString(myJob.tb_PasswortB.Password, Secure_String);
                tx.Encrypt = myJob.ts_AES.IsOn;
                tx.Menge_AlteBackups = (int)myJob.UD_DeleteBackup.Value.GetValueOrDefault();

                tx.USB_Autobackup = myJob.ts_USBAutobackup.IsOn;

                // USB_Id stays empty when USB auto backup is off; otherwise the text of lb_USB is
                // stored.
                if (!myJob.ts_USBAutobackup.IsOn || myJob.lb_USB.ToString() == "" || myJob.lb_USB.ToString() == "alle" || myJob.lb_USB.ToString() == "all")
                {
                    tx.USB_Id = "";
                }
                else tx.USB_Id = myJob.lb_USB.Content.ToString();
                // The source folders, include list and exclude list are copied into new lists, so
                // later changes to the dialog's list boxes do not reach the job.
                System.Collections.Generic.List<string> Ausgangsordner = new System.Collections.Generic.List<string>();
                foreach (string item in myJob.lb_Auswahl.Items)
                {
                    Ausgangsordner.Add(item);
                }
                tx.Liste_Ordner = Ausgangsordner;
                System.Collections.Generic.List<string> Liste_Include = new System.Collections.Generic.List<string>();
                foreach (string item in myJob.lb_Include.Items)
                {
                    Liste_Include.Add(item);
                }
                tx.Liste_Include = Liste_Include;
                System.Collections.Generic.List<string> Liste_Exclude = new System.Collections.Generic.List<string>();
                foreach (string item in myJob.lb_Exclude.Items)
                {
                    Liste_Exclude.Add(item);
                }
                tx.Liste_Exclude = Liste_Exclude;
                // Adding to the bound collection shows the job at once; SaveJob then writes the
                // whole list to the jobs file.
                AufgabenCollection.Add(tx);
                SaveJob();
                Log("New Backup: " + tx.Name);
            }
            // Clears the dialog block and starts any jobs that were queued while the dialog was
            // open.
            PAUSE_DIALOG = false;
            Backup();
        }

        /// <summary>
        /// Edits an existing job in place; the job comes from the CommandParameter of the button or
        /// menu item that was clicked. The stored password is decrypted into the dialog, and on OK
        /// every field is overwritten and the list is saved.
        /// </summary>
        private void EditContextMenu_Click(object sender, RoutedEventArgs e)
        {
            PAUSE_DIALOG = true;
            Aufgabe tx = null;
            if (sender is System.Windows.Controls.Button)
            {
                tx = ((System.Windows.Controls.Button)sender).CommandParameter as Aufgabe;
            }
            else
            {
                tx = ((System.Windows.Controls.MenuItem)sender).CommandParameter as Aufgabe;
            }
            job myJob = new job(tx);
            // An empty stored password shows as empty instead of being passed to DecryptString.
            if (tx.ZipPass != "")
            {
                myJob.tb_PasswortB.Password = Encryption.DecryptString(tx.ZipPass, Secure_String);
            }
            else
            {
                myJob.tb_PasswortB.Password = "";
            }
            // On cancel nothing is changed, not even USB_Id, which is cleared only inside this
            // branch.
            if ((bool)myJob.ShowDialog())
            {
                tx.Name = myJob.tb_Bezeichung.Text;
                tx.Ausgangsordner = myJob.lb_Auswahl.Items[0].ToString();
                tx.Zielordner = myJob.tb_Zielordner.Text;
                tx.Timer = (int)myJob.UD_PauseBackup.Value.GetValueOrDefault();
                tx.Timer_Art = myJob.SB_ArtPauseBackup.SelectedIndex;
                tx.USB_Autobackup = myJob.ts_USBAutobackup.IsOn;
                tx.USB_Id = "";
                tx.Option_Unterordner = myJob.ts_Unterordner.IsOn;
                tx.ZipPass = Encryption.EncryptString(myJob.tb_PasswortB.Password, Secure_String);
                tx.Encrypt = myJob.ts_AES.IsOn;
                tx.Menge_AlteBackups = (int)myJob.UD_DeleteBackup.Value.GetValueOrDefault();

                tx.USB_Autobackup = myJob.ts_USBAutobackup.IsOn;

                if (!myJob.ts_USBAutobackup.IsOn || myJob.lb_USB.ToString() == "alle" || myJob.lb_USB.ToString() == "all")
                {
                    tx.USB_Id = "";
                }
                else tx.USB_Id = myJob.lb_USB.Content.ToString();
                // The lists are taken from the dialog's own properties instead of being copied
                // from its list boxes as for a new job.
                tx.Liste_Ordner = myJob.Liste_Ordner;
                tx.Liste_Include = myJob.Liste_Include;
                tx.Liste_Exclude = myJob.Liste_Exclude;

                SaveJob();
            }
            // As with a new job, the dialog block is lifted and any waiting jobs are started.
            PAUSE_DIALOG = false;
            Backup();
        }
        /// <summary>
        /// Removes the clicked job, moves the queued backups to the new positions and renumbers the
        /// IDs so they again match the list positions.
        /// </summary>
        private void RemoveContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                AufgabenCollection.Remove(((System.Windows.Controls.Button)sender).CommandParameter as Aufgabe);
            }
            else
            {
                AufgabenCollection.Remove(((System.Windows.Controls.MenuItem)sender).CommandParameter as Aufgabe);
            }
            // Queued backups keep their jobs: the removed job's index is dropped, the others move
            // with the renumbering below, so no queued index points past the list.
            List<int> offen = new List<int>();
            // For example, with jobs 0, 1 and 2 and job 2 queued, removing job 1 leaves IDs 0 and
            // 2 at positions 0 and 1; the queued 2 turns into 1, and the renumbering below sets
            // the IDs to 0 and 1.
            foreach (int alt in offeneAufgaben)
            {
                for (int i = 0; i < AufgabenCollection.Count; i++) if (AufgabenCollection[i].ID == alt) offen.Add(i);
            }
            offeneAufgaben = offen;
            // The IDs are the indexes that the backup queue uses, as LadeAufgaben numbers them.
            for (int i = 0; i < AufgabenCollection.Count; i++) AufgabenCollection[i].ID = i;
            SaveJob();
        }
        /// <summary>
        /// Queues the clicked job by its ID, which equals its list position, and starts it unless a
        /// backup is already running.
        /// </summary>
        private void SyncContextMenu_Click(object sender, RoutedEventArgs e)
        {
            Aufgabe tx = null;
            if (sender is System.Windows.Controls.Button)
            {
                tx = ((System.Windows.Controls.Button)sender).CommandParameter as Aufgabe;
            }
            else
            {
                tx = ((System.Windows.Controls.MenuItem)sender).CommandParameter as Aufgabe;
            }
            if (!offeneAufgaben.Contains(tx.ID))
            {
                offeneAufgaben.Add(tx.ID);
            }
            Backup();
        }
        /// <summary>
        /// Opens the restore dialog for the job on the clicked button; a click from any other
        /// sender does nothing.
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button)
            {
                var m = new Restore(((System.Windows.Controls.Button)sender).CommandParameter as Aufgabe);
                m.ShowDialog();
            }
        }
        /// <summary>
        /// Writes the settings to config.xml, with the registration fields and counters encrypted.
        /// The fields are encrypted in place, so after this call Konfigurationsdaten holds
        /// ciphertext until LadeKonfiguration reads the file again.
        /// </summary>
        private void SaveKonfig()
        {
            // Empty fields are stored as they are, which LadeKonfiguration relies on when it skips
            // empty values.
            if (!string.IsNullOrEmpty(Konfigurationsdaten.RegName))
            {
                Konfigurationsdaten.RegName = Encryption.EncryptString(Konfigurationsdaten.RegName, Secure_String);
            }
            if (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR1))
            {
                Konfigurationsdaten.RegNR1 = Encryption.EncryptString(Konfigurationsdaten.RegNR1, Secure_String);
            }
            if (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR2))
            {
                Konfigurationsdaten.RegNR2 = Encryption.EncryptString(Konfigurationsdaten.RegNR2, Secure_String);
            }
            if (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR3))
            {
                Konfigurationsdaten.RegNR3 = Encryption.EncryptString(Konfigurationsdaten.RegNR3, Secure_String);
            }
            if (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR4))
            {
                Konfigurationsdaten.RegNR4 = Encryption.EncryptString(Konfigurationsdaten.RegNR4, Secure_String);
            }
            // The counters are always encrypted, even at zero, because LadeKonfiguration decrypts
            // them unconditionally.
            Konfigurationsdaten.CA = Encryption.EncryptString(ca.ToString(), Secure_String);
            Konfigurationsdaten.CB = Encryption.EncryptString(cb.ToString(), Secure_String);
            try
            {
                // StreamWriter overwrites the whole file; a failure is only logged, so the old
                // file may remain or a partial one may be left.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(Konfigurationsdatei))
                {
                    new System.Xml.Serialization.XmlSerializer(typeof(Config_Data)).Serialize(writer, Konfigurationsdaten);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                Log("Fehler Save Konfig: " + e.Message);
            }
        }

        /// <summary>
        /// Reads config.xml and decrypts its fields into Konfigurationsdaten; any failure,
        /// including a missing file on first start, resets registration and options to empty and
        /// off. It then sets dov from the ages of the data files.
        /// </summary>
        private void LadeKonfiguration()
        {
            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Config_Data));
                Config_Data newData = new Config_Data();
                using (System.IO.StreamReader reader = new System.IO.StreamReader(Konfigurationsdatei))
                {
                    var data = serializer.Deserialize(reader);
                    Config_Data data2 = (Config_Data)data;
                    // Registration fields are decrypted only when present; an empty stored field
                    // leaves the value already in memory unchanged.
                    if (!string.IsNullOrEmpty(data2.RegName))
                    {
                        Konfigurationsdaten.RegName = Encryption.DecryptString(data2.RegName, Secure_String);
                    }

                    if (!string.IsNullOrEmpty(data2.RegNR1))
                    {
                        Konfigurationsdaten.RegNR1 = Encryption.DecryptString(data2.RegNR1, Secure_String);
                    }
                    if (!string.IsNullOrEmpty(data2.RegNR2))
                    {
                        Konfigurationsdaten.RegNR2 = Encryption.DecryptString(data2.RegNR2, Secure_String);
                    }
                    if (!string.IsNullOrEmpty(data2.RegNR3))
                    {
                        Konfigurationsdaten.RegNR3 = Encryption.DecryptString(data2.RegNR3, Secure_String);
                    }
                    if (!string.IsNullOrEmpty(data2.RegNR4))
                    {
                        Konfigurationsdaten.RegNR4 = Encryption.DecryptString(data2.RegNR4, Secure_String);
                    }
                    // CA and CB are decrypted and converted without a check; an invalid value
                    // throws into the catch block, which resets the registration fields as well.
                    Konfigurationsdaten.CA = Encryption.DecryptString(data2.CA, Secure_String);
                    Konfigurationsdaten.CB = Encryption.DecryptString(data2.CB, Secure_String);
                    ca = Convert.ToInt32(Konfigurationsdaten.CA);
                    cb = Convert.ToInt32(Konfigurationsdaten.CB);
                    Konfigurationsdaten.Autostart = data2.Autostart;
                    Konfigurationsdaten.Info = data2.Info;
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                Log("Fehler lade Konfiguration: " + e.Message);
                Konfigurationsdaten.RegName = "";
                Konfigurationsdaten.RegNR1 = "";
                Konfigurationsdaten.RegNR2 = "";
                Konfigurationsdaten.RegNR3 = "";
                Konfigurationsdaten.RegNR4 = "";
                Konfigurationsdaten.Autostart = false;
                Konfigurationsdaten.Info = false;
            }
            // dov is the age in days of the older of the two files, measured from its creation
            // time: for example, a config file from 20 days ago and a jobs file from 5 days ago
            // give 20, which is over the 14-day limit in Backup. With neither file present it
            // stays at its last value.
            if (System.IO.File.Exists(Konfigurationsdatei))
            {
                DateTime now;
                now = System.DateTime.Now;
                TimeSpan ts = new TimeSpan(now.Ticks - System.IO.File.GetCreationTime(Konfigurationsdatei).Ticks);
                dov = ts.TotalDays;
            }
            if (System.IO.File.Exists(Aufgabendatei))
            {
                DateTime now;
                now = System.DateTime.Now;
                TimeSpan ts = new TimeSpan(now.Ticks - System.IO.File.GetCreationTime(Aufgabendatei).Ticks);
                if (dov < ts.TotalDays) dov = ts.TotalDays;
            }
        }

        /// <summary>
        /// Writes the whole job list to aufgaben.xml, after first limiting each job's list of old
        /// backups. Called from both the UI and the worker thread; a failure is logged on screen
        /// and leaves the file as it was or partly written.
        /// </summary>
        private void SaveJob()
        {
            foreach (Aufgabe item in AufgabenCollection)
            {
                // Only the 100 newest entries are kept; older ones are dropped from the list, and
                // their files are no longer deleted by the retention loop.
                while (item.Liste_AlteBackups.Count > 100)
                {
                    item.Liste_AlteBackups.RemoveAt(0);
                }
            }
            Log("saving jobs");
            try
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(Aufgabendatei))
                {
                    new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ObjectModel.ObservableCollection<Aufgabe>)).Serialize(writer, AufgabenCollection);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                Log("error saving jobs: " + e.Message, wichtig: true);
            }
        }

        /// <summary>
        /// Reads aufgaben.xml and appends every job to AufgabenCollection. A missing or unreadable
        /// file is only logged and leaves the list empty, which then triggers the first-run
        /// message.
        /// </summary>
        private void LadeAufgaben()
        {
            try
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.ObjectModel.ObservableCollection<Aufgabe>));
                using (System.IO.StreamReader reader = new System.IO.StreamReader(Aufgabendatei))
                {
                    var data = serializer.Deserialize(reader);
                    foreach (Aufgabe Neu in (data as System.Collections.ObjectModel.ObservableCollection<Aufgabe>))
                    {
                        // Progress and status are not kept between runs, so every loaded job
                        // starts at idle.
                        Neu.Fortschritt = 0;
                        Neu.Status = "Pause";
                        // IDs are given by load order, so each equals the job's index, whatever ID
                        // was stored in the file.
                        Neu.ID = AufgabenCollection.Count;
                        // Ausgangsordner is always set to the first entry of the folder list.
                        Neu.Ausgangsordner = Neu.Liste_Ordner[0];
                        AufgabenCollection.Add(Neu);
                    }
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                Log("error loading jobs: " + e.Message);
            }
        }

        /// <summary>
        /// Opens the settings dialog and on OK applies registration, autostart and info options,
        /// then saves and reloads the configuration. The method is async because the result
        /// messages are awaited, and backups stay blocked until all of them are closed.
        /// </summary>
        private async void Btn_Settings_Click(object sender, RoutedEventArgs e)
        {
            PAUSE_DIALOG = true;
            Konfiguration konf = new Konfiguration(Konfigurationsdaten);
            // Once a name is stored or the program is registered, the registration fields are
            // shown read-only.
            if (!string.IsNullOrEmpty(Konfigurationsdaten.RegName) || !SHARE)
            {
                konf.tb_RegName.IsEnabled = false;
                konf.tb_RegNr1.IsEnabled = false;
                konf.tb_RegNr2.IsEnabled = false;
                konf.tb_RegNr3.IsEnabled = false;
                konf.tb_RegNr4.IsEnabled = false;
            }

            konf.Option_Info.IsOn = Konfigurationsdaten.Info;
            konf.Option_Autostart.IsOn = Konfigurationsdaten.Autostart;
            konf.tb_RegName.Text = Konfigurationsdaten.RegName;
            konf.tb_RegNr1.Text = Konfigurationsdaten.RegNR1;
            konf.tb_RegNr2.Text = Konfigurationsdaten.RegNR2;
            konf.tb_RegNr3.Text = Konfigurationsdaten.RegNR3;
            konf.tb_RegNr4.Text = Konfigurationsdaten.RegNR4;
            // On cancel no setting changes, but any queued backups are still started below.
            if ((bool)konf.ShowDialog())
            {
                Konfigurationsdaten.RegName = konf.tb_RegName.Text.Trim();
                Konfigurationsdaten.RegNR1 = konf.tb_RegNr1.Text.Trim();
                Konfigurationsdaten.RegNR2 = konf.tb_RegNr2.Text.Trim();
                Konfigurationsdaten.RegNR3 = konf.tb_RegNr3.Text.Trim();
                Konfigurationsdaten.RegNR4 = konf.tb_RegNr4.Text.Trim();
                Konfigurationsdaten.Autostart = konf.Option_Autostart.IsOn;
                Konfigurationsdaten.Info = konf.Option_Info.IsOn;

                // With all five fields filled, the same key check runs as in the constructor; bad
                // numbers reset all three values to zero here.
                if ((!string.IsNullOrEmpty(Konfigurationsdaten.RegName)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR1)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR2)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR3)) && (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR4)))
                {
                    int rd1 = 0;
                    int rd2 = 0;
                    int rd3 = 0;
                    try
                    {
                        rd1 = Convert.ToInt32(Konfigurationsdaten.RegNR3) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR4) * 2;
                        rd2 = Convert.ToInt32(Konfigurationsdaten.RegNR4) * 3 + Convert.ToInt32(Konfigurationsdaten.RegNR3) * 2;
                        rd3 = Convert.ToInt32(Konfigurationsdaten.RegNR4);
                    }
                    catch
                    {
                        rd1 = 0;
                        rd2 = 0;
                        rd3 = 0;
                    }
                    for (int i = 0; i < Konfigurationsdaten.RegName.Length; i++)
                    {
                        System.String rt = Konfigurationsdaten.RegName;
                        int rtd = rt[i];
                        rd1 = rd1 + 4 + ((rtd * 10) / 3) + (rd3 * 2);
                        rd2 = rd2 + 5 + ((rtd * 5) / 2) + (rd3 * 3);
                    }
                    for (; rd1 > 9999; rd1 = (rd1 - 10000)) { }
                    for (; rd2 > 9999; rd2 = (rd2 - 10000)) { }
                    for (; rd1 < 1000; rd1 = (rd1 + 1000)) { }
                    for (; rd2 < 1000; rd2 = (rd2 + 1000)) { }
                    string rr1 = rd1.ToString() + "-" + rd2.ToString() + "-" + PrgID.ToString() + "-" + rd3.ToString();
                    string rr2 = Konfigurationsdaten.RegNR1 + "-" + Konfigurationsdaten.RegNR2 + "-" + Konfigurationsdaten.RegNR3 + "-" + Konfigurationsdaten.RegNR4;
                    if (rr1 == rr2)
                    {
                        // The thank-you message appears only when the fields could be edited, that
                        // is, for a new registration, and not for one loaded earlier.
                        if (konf.tb_RegName.IsEnabled)
                        {
                            var metroWindow = this;
                            var mds = new MetroDialogSettings()
                            {
                                AnimateShow = true,
                                AnimateHide = true,
                                AffirmativeButtonText = "OK"
                            };
                            if (LANG_DE)
                            {
                                await metroWindow.ShowMessageAsync("Danke für Ihre Registrierung!", "Das Programm wurde für sie unter dem Namen " + Konfigurationsdaten.RegName + " registriert.", MessageDialogStyle.Affirmative, mds);
                            }
                            else
                            {
                                await metroWindow.ShowMessageAsync("Thank you for your registration!", "Easy Backup Builder is registered under the name " + Konfigurationsdaten.RegName + ".", MessageDialogStyle.Affirmative, mds);
                            }
                        }
                        SHARE = false;
                    }
                    else
                    {
                        // A wrong key clears all fields, marks the program unregistered and tells
                        // the user.
                        Konfigurationsdaten.RegName = "";
                        Konfigurationsdaten.RegNR1 = "";
                        Konfigurationsdaten.RegNR2 = "";
                        Konfigurationsdaten.RegNR3 = "";
                        Konfigurationsdaten.RegNR4 = "";
                        SHARE = true;
                        var metroWindow = this;
                        var mds = new MetroDialogSettings()
                        {
                            AnimateShow = true,
                            AnimateHide = true,
                            AffirmativeButtonText = "OK"
                        };
                        if (LANG_DE)
                        {
                            await metroWindow.ShowMessageAsync("Fehler!", "Die angegebenen Registrierungsdaten sind nicht korrekt.", MessageDialogStyle.Affirmative, mds);
                        }
                        else
                        {
                            await metroWindow.ShowMessageAsync("Error!", "The specified registration datas are incorrect.", MessageDialogStyle.Affirmative, mds);
                        }
                    }
                }
                else if ((!string.IsNullOrEmpty(Konfigurationsdaten.RegName)) || (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR1)) || (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR2)) || (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR3)) || (!string.IsNullOrEmpty(Konfigurationsdaten.RegNR4)))
                {
                    // Some fields filled but not all counts as incomplete: everything is cleared
                    // and an error is shown.
                    Konfigurationsdaten.RegName = "";
                    Konfigurationsdaten.RegNR1 = "";
                    Konfigurationsdaten.RegNR2 = "";
                    Konfigurationsdaten.RegNR3 = "";
                    Konfigurationsdaten.RegNR4 = "";
                    SHARE = true;
                    var metroWindow = this;
                    var mds = new MetroDialogSettings()
                    {
                        AnimateShow = true,
                        AnimateHide = true,
                        AffirmativeButtonText = "OK"
                    };
                    if (LANG_DE)
                    {
                        await metroWindow.ShowMessageAsync("Fehler!", "Die angegebenen Registrierungsdaten sind nicht vollständig.", MessageDialogStyle.Affirmative, mds);
                    }
                    else
                    {
                        await metroWindow.ShowMessageAsync("Error!", "The specified registration datas are incomplete.", MessageDialogStyle.Affirmative, mds);
                    }
                }
                // Writes or deletes the Run key entry in the same way as at start-up, so the
                // change applies from the next logon.
                if (Konfigurationsdaten.Autostart)
                {
                    try
                    {
                        RegistryKey sk1 = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                        Assembly curAssembly = Assembly.GetExecutingAssembly();
                        sk1.SetValue(curAssembly.GetName().Name, curAssembly.Location + " autostart");
                        curAssembly = null;
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        RegistryKey sk1 = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                        Assembly curAssembly = Assembly.GetExecutingAssembly();
                        sk1.DeleteValue(curAssembly.GetName().Name);
                        curAssembly = null;
                    }
                    catch { }
                }
                // SaveKonfig leaves the registration fields encrypted in memory; reading the file
                // back restores their plain text and refreshes dov.
                SaveKonfig();
                LadeKonfiguration();
            }
            // Clears the dialog block and resumes any queued backups.
            PAUSE_DIALOG = false;
            Backup();
        }

        /// <summary>
        /// Toggles by state: while a backup runs it asks the worker to cancel, which
        /// Bw_RunWorkerCompleted turns into an empty queue; otherwise every job index not already
        /// queued is added in list order and the first one starts.
        /// </summary>
        private void Btn_sync_all_Click(object sender, RoutedEventArgs e)
        {
            if (myBackgroundWorker.IsBusy)
            {
                myBackgroundWorker.CancelAsync();
            }
            else
            {
                // The index range comes from the list view's item count, which matches
                // AufgabenCollection because the view is bound to it.
                for (int i = 0; i < Aufgabenlistview.Items.Count; i++)
                {
                    if (!offeneAufgaben.Contains(i))
                    {
                        offeneAufgaben.Add(i);
                    }
                }
                Backup();
            }
        }
        /// <summary>
        /// Shows the in-memory log in the info dialog, with backups blocked while it is open.
        /// </summary>
        private void Btn_info_Click(object sender, RoutedEventArgs e)
        {
            PAUSE_DIALOG = true;
            Info info = new Info();
            // A copy of the current lines is taken under the lock, so the worker can keep logging
            // while the dialog is open.
            lock (logdatei) info.logbox.Text = String.Join(Environment.NewLine, logdatei);
            info.ShowDialog();
            PAUSE_DIALOG = false;
        }

        /// <summary>
        /// When the info option is on, the tray icon replaces the taskbar button while the window
        /// is minimized; with it off, this and the state handler do nothing.
        /// </summary>
        private void Hauptfenster_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Konfigurationsdaten.Info) return;
            switch (this.WindowState)
            {
                case WindowState.Normal:
                    nIcon.Visible = false;
                    this.ShowInTaskbar = true;
                    break;
                case WindowState.Minimized:
                    nIcon.Visible = true;
                    this.ShowInTaskbar = false;
                    break;
                case WindowState.Maximized:
                    nIcon.Visible = false;
                    this.ShowInTaskbar = true;
                    break;
            }
        }

        /// <summary>
        /// Same mapping as on load, applied on every change of window state.
        /// </summary>
        private void Hauptfenster_StateChanged(object sender, EventArgs e)
        {
            if (!Konfigurationsdaten.Info) return;
            switch (this.WindowState)
            {
                case WindowState.Normal:
                    nIcon.Visible = false;
                    this.ShowInTaskbar = true;
                    break;
                case WindowState.Minimized:
                    nIcon.Visible = true;
                    this.ShowInTaskbar = false;
                    break;
                case WindowState.Maximized:
                    nIcon.Visible = false;
                    this.ShowInTaskbar = true;
                    break;
            }
        }
        /// <summary>
        /// Hides the tray icon so that it does not stay in the notification area after exit, then
        /// writes the last 500 log lines to log.txt, replacing the old file. Write errors are
        /// ignored.
        /// </summary>
        private void Hauptfenster_Closed(object sender, EventArgs e)
        {
            nIcon.Visible = false;
            try
            {
                StreamWriter writer = new StreamWriter(Logdatei);
                lock (logdatei) logdatei.ForEach(writer.WriteLine);
                writer.Close();
            }
            catch (Exception ex2)
            {
            }
        }
        /// <summary>
        /// The tray menu's Close entry; closing the main window ends the program because of the
        /// shutdown mode set in the constructor.
        /// </summary>
        private void menuItem1_Click(object Sender, EventArgs e)
        {
            // Close the form, which closes the application.
            this.Close();
        }
        /// <summary>
        /// The tray menu's Open entry and a click on the tray icon both restore the window, which
        /// also raises StateChanged and updates the tray icon and taskbar button.
        /// </summary>
        private void menuItem2_Click(object Sender, EventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
        }
        private void NotifyIcon1_Click(object sender, EventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
        }
        
    }
}
