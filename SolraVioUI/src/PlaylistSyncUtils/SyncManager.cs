/*
 * Builds the playlist synchronization pieces for a local playlist storage: one connection provider
 * feeds an account manager, a remote playlist service and a sync controller, all exposed as
 * read-only properties. The controller's action log is bound to an XML file under the user's
 * personal folder, with a factory that recreates four action types by name. With IsAutoStart on,
 * every account state change starts or stops the controller to match the logged-in state. The
 * controller is also stopped on the application-closing message, and its LastSyncTime is copied
 * into user settings whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Common.Mediator;
using SolraVio.Playback.Playlists;
using SolraVio.PlaylistSync.AccountManagement;
using SolraVio.PlaylistSync.PlaylistsSyncService;
using SolraVio.PlaylistSync.RemotePlaylists;
using SolraVio.PlaylistSync.ServiceClient;
using SolraVio.PlaylistSync.SyncLogic;
using SolraVio.PlaylistSync.SyncLogic.Actions;
using SolraVio.PlaylistSync.SyncLogic.PlaylistActions;
using SolraVio.UI.Settings;
using SolraVio.UI.ViewModels;

namespace SolraVio.UI.PlaylistSyncUtils
{
    public class SyncManager
    {
        private IConnectionProvider _connectionProvider;
        private Manager _accountManager;
        private PlaylistStorage _localStorage;
        private IRemotePlaylistsService _remotePlaylistsService;
        private SyncController _syncController;

        /// <summary>
        /// When connectionProvider is null a new ConnectionProvider is created; the same instance
        /// is shared by the account manager and the remote service.
        /// </summary>
        public SyncManager(PlaylistStorage localStorage, IConnectionProvider connectionProvider = null)
        {
            if (localStorage == null)
                throw new ArgumentNullException("localStorage");

            _connectionProvider = connectionProvider ?? new ConnectionProvider();
            _localStorage = localStorage;
            _accountManager = new Manager(_connectionProvider);
            _remotePlaylistsService = new PlaylistSyncService(_connectionProvider, _accountManager);
            _syncController = new SyncController(localStorage, _remotePlaylistsService);
            _syncController.PropertyChanged += OnSyncControllerPropertyChanged;

            // _creatorsDictionary is a field initializer, so it is already filled when the
            // constructor body reaches this line.
            var factory = new ActionFactory(_creatorsDictionary);
            _syncController.ActionLog.Bind(Path.Combine(GetDefaultActionLogPath(), "ActionLog.xml"), factory);

            // This registration stops the controller on shutdown whether or not IsAutoStart is on.
            Mediator<ViewModelMessage>.Instance.Register(OnApplicationShutdown, ViewModelMessage.ApplicationClosing);
        }

        public IConnectionProvider ConnectionProvider
        {
            get { return _connectionProvider; }
        }

        public Manager AccountManager
        {
            get { return _accountManager; }
        }

        public PlaylistStorage LocalStorage
        {
            get { return _localStorage; }
        }

        public IRemotePlaylistsService RemotePlaylistsService
        {
            get { return _remotePlaylistsService; }
        }

        public SyncController SyncController
        {
            get { return _syncController; }
        }

        private bool _isAutoStart;

        /// <summary>
        /// Assigning the current value returns early, so the handler is never subscribed twice.
        /// Turning it on immediately aligns the controller with the current login state; turning it
        /// off only unsubscribes and leaves the controller in whatever state it is.
        /// </summary>
        public bool IsAutoStart
        {
            get { return _isAutoStart; }
            set
            {
                if (_isAutoStart == value)
                    return;

                _isAutoStart = value;
                if (_isAutoStart)
                {
                    _accountManager.StateChanged += AccountManagerOnStateChanged;
                    ValidateSyncControllerRunningState();
                }
                else
                    _accountManager.StateChanged -= AccountManagerOnStateChanged;
            }
        }

        private void AccountManagerOnStateChanged(object sender, EventArgs eventArgs)
        {
            ValidateSyncControllerRunningState();
        }

        /// <summary>
        /// Logged in starts the controller, anything else stops it.
        /// </summary>
        private void ValidateSyncControllerRunningState()
        {
            if (_accountManager.IsLoggedIn)
                _syncController.Start();
            else
                _syncController.Stop();
        }

        private void OnApplicationShutdown(object obj)
        {
            _syncController.Stop();
        }

        private void OnSyncControllerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only LastSyncTime changes are persisted; other property notifications are ignored.
            if (e.PropertyName == "LastSyncTime")
            {
                UserSettings.Instance.LastSyncTime = _syncController.LastSyncTime;
            }
        }

        private string GetDefaultActionLogPath()
        {
            // Three nested folders under the user's personal folder; the constructor places
            // ActionLog.xml inside the innermost one.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Dravoto", "AlsaTix", "Playlists");
        }

        /// <summary>
        /// Keys are simple class names, so the entry "AddAction" maps to a creator returning a new
        /// AddAction; this map is what the ActionFactory receives.
        /// </summary>
        private Dictionary<string, Func<IAction>> _creatorsDictionary = new Dictionary<string, Func<IAction>>()
                                                                            {
                                                                                { typeof (AddAction).Name, () => new AddAction() },
                                                                                { typeof (DeleteAction).Name, () => new DeleteAction() },
                                                                                { typeof (MoveAction).Name, () => new MoveAction() },
                                                                                { typeof (RenamePlaylistAction).Name, () => new RenamePlaylistAction() }
                                                                            };
    }
}
