// Part of the Outlook stand-in: a mail folder (Outlook's MAPIFolder/Folder) kept in memory and on disk,
// one XML file per item under {DataDir}/{account}/{folder name}/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public sealed class HostFolder : Folder
    {
        private readonly List<HostMailItem> items = new List<HostMailItem>();
        private readonly HostFolder parent;

        internal HostFolder(HostApplication application, HostAccount account, HostFolder parent, string name, OlDefaultFolders? kind)
        {
            Application = application;
            Account = account;
            this.parent = parent;
            Name = name;
            Kind = kind;
            // Outlook's folder EntryID is assigned by the store; this stub hashes the lower-cased
            // FolderPath, so two folders whose paths differ only in case get the same ID.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                EntryID = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(FolderPath.ToLowerInvariant()))).Replace("-", "");
            View = new HostView(this);
        }

        public HostApplication Application { get; }
        public HostAccount Account { get; }
        public OlDefaultFolders? Kind { get; }
        public HostView View { get; }
        public string Directory => parent == null
            ? Path.Combine(Application.DataDir, Account.SmtpAddress)
            : Path.Combine(parent.Directory, Name);

        /// <summary>Raised when an item enters or leaves the folder.</summary>
        public event EventHandler ItemsChanged;

        public string Name { get; }
        public string EntryID { get; }
        public Store Store => Account;
        public string FolderPath => parent == null ? @"\\" + Name : parent.FolderPath + @"\" + Name;

        /// <summary>The account's root folder for a default folder; the session for a root folder.</summary>
        public dynamic Parent => (object)parent ?? Application.Session;

        /// <summary>
        /// Returns a copy of the list at the time of the call, unlike Outlook's Items, which is a
        /// live, 1-based collection.
        /// </summary>
        public IReadOnlyList<HostMailItem> Items
        {
            get { lock (items) return items.ToList(); }
        }

        internal void Add(HostMailItem item)
        {
            lock (items)
                items.Add(item);
            item.StoreIn(this);
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Remove(HostMailItem item)
        {
            lock (items)
                items.Remove(item);
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Load()
        {
            System.IO.Directory.CreateDirectory(Directory);
            foreach (var file in System.IO.Directory.GetFiles(Directory, "*.xml"))
                items.Add(HostMailItem.Load(Application, this, file));
        }

        public override string ToString() => FolderPath;
    }
}
