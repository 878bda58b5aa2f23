using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SolraVio.PlaylistSync.SyncLogic.Actions;

namespace SolraVio.PlaylistSync.SyncLogic
{
    /// <summary>
    /// The local changes not yet in the account, in the order they were made, and the account's
    /// playlists as of the last sync. Once bound to a file, every change is written there, so it
    /// outlasts a restart.
    /// </summary>
    public class ActionLog
    {
        private readonly object _lock = new object();
        private readonly List<IAction> _actions = new List<IAction>();

        private string _filePath;
        private string _syncedAccount;
        private HashSet<Guid> _syncedPlaylists = new HashSet<Guid>();

        /// <summary>
        /// Raised when an action has been added.
        /// </summary>
        public event EventHandler ActionAdded;

        /// <summary>
        /// Binds the log to its file and reads the actions kept there. The folder is created at
        /// the first write if it is missing.
        /// </summary>
        public void Bind(string filePath, ActionFactory factory)
        {
            lock (_lock)
            {
                _filePath = filePath;
                if (!File.Exists(filePath))
                    return;

                var root = XDocument.Load(filePath).Root;
                var synced = root.Element("Synced");
                if (synced != null)
                {
                    _syncedAccount = (string)synced.Attribute("Account");
                    _syncedPlaylists = new HashSet<Guid>(synced.Elements("Playlist").Select(e => (Guid)e.Attribute("Guid")));
                }
                _actions.InsertRange(0, root.Element("Actions").Elements().Select(factory.Create).Where(a => a != null));
            }
        }

        public void Add(IAction action)
        {
            lock (_lock)
            {
                _actions.Add(action);
                Save();
            }

            var handler = ActionAdded;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// A copy of the actions in the log.
        /// </summary>
        public List<IAction> GetActions()
        {
            lock (_lock)
                return _actions.ToList();
        }

        /// <summary>
        /// Removes the first actions, once they are in the account.
        /// </summary>
        public void RemoveFirst(int count)
        {
            lock (_lock)
            {
                _actions.RemoveRange(0, count);
                Save();
            }
        }

        /// <summary>
        /// Playlists the account held at the last sync; empty when that was another account.
        /// </summary>
        public HashSet<Guid> GetSyncedPlaylists(string account)
        {
            lock (_lock)
                return account == _syncedAccount ? new HashSet<Guid>(_syncedPlaylists) : new HashSet<Guid>();
        }

        public void SetSyncedPlaylists(string account, IEnumerable<Guid> playlists)
        {
            lock (_lock)
            {
                _syncedAccount = account;
                _syncedPlaylists = new HashSet<Guid>(playlists);
                Save();
            }
        }

        private void Save()
        {
            if (_filePath == null)
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            new XElement("ActionLog",
                         new XElement("Synced", new XAttribute("Account", _syncedAccount ?? string.Empty),
                                      _syncedPlaylists.Select(g => new XElement("Playlist", new XAttribute("Guid", g)))),
                         new XElement("Actions", _actions.Select(a => a.ToXml()))).Save(_filePath);
        }
    }
}
