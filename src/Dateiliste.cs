/*
 * Data types for the restore tree. Dateiliste carries one zip entry's name and directory flag, and
 * Item is a tree node whose Name, isChecked and Items setters raise PropertyChanged so bound views
 * refresh. A node's children live in Items, which starts as an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Easy_Backup_Builder
{
    /// <summary>
    /// Plain record with public fields; Restore fills one per zip entry before any tree is built.
    /// </summary>
    public class Dateiliste
    {
        public string Datei;
        public Boolean IsDir;
    }


    // Falls die Objekte INotifyPropertyChanged verwenden, wird die Binding-Engine durch ein Ereignis über jede Änderung 
    // in Kenntnis gesetzt, und nur die Änderungen werden aktualisiert.
    public class Item : INotifyPropertyChanged
    {
      
        public Item()
        {
            Items = new List<Item>();
        }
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
        public string Path { get; set; }
        /// <summary>
        /// Path and isDir raise no PropertyChanged and are only set when a node is created.
        /// </summary>
        public bool isDir { get; set; }

        private bool ischecked;

        public bool isChecked
        {
            get
            {
                return ischecked;
            }
            set
            {
                ischecked = value;
                NotifyPropertyChanged("isChecked");
            }
        }

        /// <summary>
        /// Returns the node itself, so a binding can hand the whole Item to a control.
        /// </summary>
        public object Me => this;


       
        /// <summary>
        /// A plain field without notification, so changing it later does not refresh a bound view.
        /// </summary>
        public bool IsNodeExpanded;

        private List<Item> items;

        public List<Item> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                NotifyPropertyChanged("Items");
            }

        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    public class FileItem : Item
    {
       
    }

    public class DirectoryItem : Item
    {
        
    }
}
