using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Easy_Backup_Builder
{
    /// <summary>
    /// A backup job. The jobs are stored with the XmlSerializer in aufgaben.xml. Name, Status and
    /// Fortschritt are shown in the job list and raise PropertyChanged.
    /// </summary>
    public class Aufgabe : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private string status;
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }

        private int fortschritt;

        /// <summary>
        /// Progress of the running backup, 0 to 100.
        /// </summary>
        public int Fortschritt
        {
            get
            {
                return fortschritt;
            }
            set
            {
                fortschritt = value;
                NotifyPropertyChanged("Fortschritt");
            }
        }

        public string Ausgangsordner { get; set; }
        public string Zielordner { get; set; }
        public string USB_Id { get; set; }

        /// <summary>
        /// The zip password, encrypted with Encryption.
        /// </summary>
        public string ZipPass { get; set; }

        /// <summary>
        /// The pause between planned backups in units of Timer_Art (0 minutes, 1 hours, 2 days,
        /// 3 months); 0 plans none.
        /// </summary>
        public int Timer { get; set; }
        public int Timer_Art { get; set; }
        public int Menge_AlteBackups { get; set; }
        public int ID { get; set; }

        public bool USB_Autobackup { get; set; }
        public bool Option_Unterordner { get; set; }
        public bool Encrypt { get; set; }

        /// <summary>
        /// Ticks 0 means the job has never been backed up.
        /// </summary>
        public DateTime letzteSicherung { get; set; }

        public List<string> Liste_Ordner { get; set; }
        public List<string> Liste_Include { get; set; }
        public List<string> Liste_Exclude { get; set; }
        public List<string> Liste_AlteBackups { get; set; }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
