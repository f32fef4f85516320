using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Ionic.Zip;
using Xunit;

namespace Easy_Backup_Builder.Tests
{
    public class ProgramTests
    {
        private const string Schluessel = "CHANGE_ME_ENCRYPTION_KEY";

        private static string NeuerOrdner()
        {
            string ordner = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(ordner);
            return ordner;
        }

        /// <summary>
        /// Restore: the archive as the backup writes it (AddFile with the folder in the archive)
        /// becomes a tree whose file nodes, with or without a dot, carry the entry name.
        /// </summary>
        [Fact]
        public void Restore_tree_holds_folders_and_files_of_the_archive()
        {
            string ordner = NeuerOrdner();
            string zipDatei = Path.Combine(ordner, "Sicherung 01.zip");
            var dateien = new[]
            {
                new { Ordner = "docs", Name = "a b.txt" },
                new { Ordner = "docs", Name = "README" },
                new { Ordner = "docs/sub", Name = "c.txt" },
                new { Ordner = "v1.2", Name = "notes.txt" },
            };
            using (ZipFile zip = new ZipFile())
            {
                foreach (var datei in dateien)
                {
                    string pfad = Path.Combine(ordner, datei.Ordner, datei.Name);
                    Directory.CreateDirectory(Path.GetDirectoryName(pfad));
                    File.WriteAllText(pfad, datei.Name);
                    zip.AddFile(pfad, datei.Ordner);
                }
                zip.Save(zipDatei);
            }
            var liste = new List<Dateiliste>();
            using (ZipFile zip = ZipFile.Read(zipDatei))
            {
                foreach (ZipEntry e in zip)
                {
                    liste.Add(new Dateiliste { Datei = e.FileName, IsDir = e.IsDirectory });
                }
            }

            List<Item> baum = new ItemProvider().GetItems(liste, new Aufgabe(), zipDatei);

            Item wurzel = Assert.Single(baum);
            Assert.Equal("Sicherung 01", wurzel.Name);
            foreach (var datei in dateien)
            {
                Item knoten = wurzel;
                foreach (string teil in datei.Ordner.Split('/'))
                {
                    knoten = Assert.Single(knoten.Items, i => i.Name == teil);
                    Assert.True(knoten.isDir, teil);
                }
                Item blatt = Assert.Single(knoten.Items, i => i.Name == datei.Name);
                Assert.False(blatt.isDir, datei.Name);
                Assert.Equal(datei.Ordner + "/" + datei.Name, blatt.Path);
                Assert.Empty(blatt.Items);
            }
        }

        /// <summary>
        /// New, edit and remove keep the jobs in aufgaben.xml: written as SaveJob writes them and
        /// read as LadeAufgaben reads them.
        /// </summary>
        [Fact]
        public void Stored_jobs_come_back_from_the_job_file()
        {
            string aufgabendatei = Path.Combine(NeuerOrdner(), "aufgaben.xml");
            var gespeichert = new ObservableCollection<Aufgabe>
            {
                new Aufgabe
                {
                    Name = "Dokumente", Zielordner = @"E:\Sicherung", USB_Id = "", Status = "Pause",
                    Timer = 3, Timer_Art = 2, Menge_AlteBackups = 5, USB_Autobackup = false, Option_Unterordner = true, Encrypt = true,
                    ZipPass = Encryption.EncryptString("geheim", Schluessel),
                    letzteSicherung = new DateTime(2026, 12, 1, 18, 30, 5),
                    Liste_Ordner = new List<string> { @"C:\Daten", "[DOKUMENTE]" },
                    Liste_Include = new List<string> { ".docx" },
                    Liste_Exclude = new List<string> { "~$", ".tmp" },
                    Liste_AlteBackups = new List<string> { @"E:\Sicherung\alt.zip" },
                },
                new Aufgabe
                {
                    Name = "Bilder", Zielordner = @"F:\", USB_Id = "1234ABCD", Status = "Pause",
                    Timer = 0, Timer_Art = 1, USB_Autobackup = true,
                    ZipPass = Encryption.EncryptString("", Schluessel),
                    Liste_Ordner = new List<string> { "[BILDER]" },
                    Liste_Include = new List<string>(), Liste_Exclude = new List<string>(), Liste_AlteBackups = new List<string>(),
                },
            };
            var serializer = new XmlSerializer(typeof(ObservableCollection<Aufgabe>));
            using (var writer = new StreamWriter(aufgabendatei))
            {
                serializer.Serialize(writer, gespeichert);
            }

            ObservableCollection<Aufgabe> geladen;
            using (var reader = new StreamReader(aufgabendatei))
            {
                geladen = (ObservableCollection<Aufgabe>)serializer.Deserialize(reader);
            }

            Assert.Equal(2, geladen.Count);
            Aufgabe a = geladen[0], b = geladen[1];
            Assert.Equal(new[] { "Dokumente", @"E:\Sicherung", "" }, new[] { a.Name, a.Zielordner, a.USB_Id });
            Assert.Equal(new[] { 3, 2, 5 }, new[] { a.Timer, a.Timer_Art, a.Menge_AlteBackups });
            Assert.True(a.Option_Unterordner && a.Encrypt && !a.USB_Autobackup);
            Assert.Equal("geheim", Encryption.DecryptString(a.ZipPass, Schluessel));
            Assert.Equal(new DateTime(2026, 12, 1, 18, 30, 5), a.letzteSicherung);
            Assert.Equal(new[] { @"C:\Daten", "[DOKUMENTE]" }, a.Liste_Ordner);
            Assert.Equal(new[] { ".docx" }, a.Liste_Include);
            Assert.Equal(new[] { "~$", ".tmp" }, a.Liste_Exclude);
            Assert.Equal(new[] { @"E:\Sicherung\alt.zip" }, a.Liste_AlteBackups);
            Assert.Equal(new[] { "Bilder", @"F:\", "1234ABCD" }, new[] { b.Name, b.Zielordner, b.USB_Id });
            Assert.True(b.USB_Autobackup && !b.Encrypt);
            Assert.Equal(0, b.letzteSicherung.Ticks);
            Assert.Equal("", Encryption.DecryptString(b.ZipPass, Schluessel));
            Assert.Equal(new[] { "[BILDER]" }, b.Liste_Ordner);
            Assert.Empty(b.Liste_Include);
        }

        /// <summary>
        /// Stored passwords: the same key gives the text back, also an empty one; another key is
        /// refused, which LadeKonfiguration catches.
        /// </summary>
        [Fact]
        public void Stored_passwords_decrypt_only_with_their_key()
        {
            foreach (string text in new[] { "Pa$$wört 123", "" })
            {
                string verschluesselt = Encryption.EncryptString(text, Schluessel);
                Assert.NotEqual(text, verschluesselt);
                Assert.Equal(text, Encryption.DecryptString(verschluesselt, Schluessel));
                Assert.ThrowsAny<CryptographicException>(() => Encryption.DecryptString(verschluesselt, "ein anderer Schlüssel"));
            }
        }
    }
}
