namespace Easy_Backup_Builder
{
    /// <summary>
    /// The settings, stored with the XmlSerializer in config.xml. The registration fields, CA and
    /// CB are stored encrypted.
    /// </summary>
    public class Config_Data
    {
        public string RegName { get; set; }
        public string RegNR1 { get; set; }
        public string RegNR2 { get; set; }
        public string RegNR3 { get; set; }
        public string RegNR4 { get; set; }
        public string CA { get; set; }
        public string CB { get; set; }

        public bool Autostart { get; set; }

        /// <summary>
        /// When on, minimising hides the main window to the tray icon.
        /// </summary>
        public bool Info { get; set; }
    }
}
