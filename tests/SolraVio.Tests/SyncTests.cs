using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using SolraVio.Models;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback.Playlists;
using SolraVio.PlaylistSync.RemotePlaylists;
using SolraVio.UI.PlaylistSyncUtils;
using SolraVio.UI.Settings;
using SolraVio.UI.ViewModels;
using Xunit;

namespace SolraVio.Tests
{
    /// <summary>
    /// Account and playlist sync through SyncManager and AccountViewModel, against the stand-in.
    /// SyncManager keeps its action log, and the player its playlists, at the program's place; a
    /// folder found there is put aside for the test and put back after it.
    /// </summary>
    public class SyncTests : IDisposable
    {
        private const string Password = "secret";

        private static readonly string ProgramFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                                    "Dravoto", "AlsaTix", "Playlists");

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "SolraVioSyncTests", Guid.NewGuid().ToString("N"));
        // Capitals, as users type them, make a valid address.
        private readonly string _login = "Mia." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@Mail.example";
        private readonly List<SyncManager> _managers = new List<SyncManager>();

        public SyncTests()
        {
            TestServices.Start();
            if (Directory.Exists(ProgramFolder))
                Directory.Move(ProgramFolder, ProgramFolder + ".test-aside");
        }

        public void Dispose()
        {
            foreach (var manager in _managers)
                manager.SyncController.Stop();
            if (Directory.Exists(ProgramFolder))
                Directory.Delete(ProgramFolder, true);
            if (Directory.Exists(ProgramFolder + ".test-aside"))
                Directory.Move(ProgramFolder + ".test-aside", ProgramFolder);
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A SyncManager over a storage bound to a playlists folder of the test, as the player
        /// makes them.
        /// </summary>
        private SyncManager NewSyncManager(string playlistsFolder)
        {
            var storage = new PlaylistStorage(new CoverStorage(CoverStorage.CoverStorageMode.Memory));
            var manager = new SyncManager(storage);
            List<string> invalid;
            storage.BindToFolder(Path.Combine(_folder, playlistsFolder), out invalid);
            _managers.Add(manager);
            return manager;
        }

        private AccountViewModel NewAccountViewModel(SyncManager manager, string password = Password)
        {
            UserSettings.Instance.UserLogin = string.Empty;
            return new AccountViewModel(manager.AccountManager) { UserLogin = _login, UserPassword = password };
        }

        private static void Execute(AccountViewModel account, ICommand command)
        {
            command.Execute(null);
            for (int i = 0; i < 200 && account.IsBusy; i++)
                Thread.Sleep(50);
            Assert.False(account.IsBusy);
        }

        /// <summary>
        /// Runs the change and waits for the sync round it starts to end.
        /// </summary>
        private static void Synced(SyncManager manager, Action change)
        {
            var done = new ManualResetEvent(false);
            PropertyChangedEventHandler handler = (s, e) => done.Set();
            manager.SyncController.PropertyChanged += handler;
            change();
            Assert.True(done.WaitOne(10000));
            manager.SyncController.PropertyChanged -= handler;
        }

        private static PlaylistTrack NewTrack(string name)
        {
            var artist = new Artist("Harbor Lights");
            return new PlaylistTrack(new Track(name, artist, new Album("Low Tide", artist), TimeSpan.FromSeconds(200)));
        }

        /// <summary>
        /// A SyncManager over the folder that syncs on its own, with the playlist (if any) added,
        /// and the user logged in, after creating the account when asked; returns once the first
        /// round has ended.
        /// </summary>
        private SyncManager LoggedIn(SyncManager manager, Playlist playlist, bool createAccount, out AccountViewModel account)
        {
            if (playlist != null)
                manager.LocalStorage.Playlists.Add(playlist);
            manager.IsAutoStart = true;
            var viewModel = account = NewAccountViewModel(manager);
            if (createAccount)
                Execute(viewModel, viewModel.CreateAccountCommand);
            Synced(manager, () => Execute(viewModel, viewModel.LoginCommand));
            return manager;
        }

        /// <summary>
        /// The tracks the account holds in the playlist, read in a session of its own.
        /// </summary>
        private List<RemoteTrack> AccountTracks(Playlist playlist)
        {
            var probe = NewSyncManager("probe");
            var account = NewAccountViewModel(probe);
            Execute(account, account.LoginCommand);
            int revision;
            return probe.RemotePlaylistsService.GetPlaylists(out revision).Single(p => p.Guid == playlist.Guid).Tracks;
        }

        [Fact]
        public void CreatingAnAccountAndLoggingInThroughTheCommandsLogsTheUserIn()
        {
            var account = NewAccountViewModel(NewSyncManager("first"));

            Execute(account, account.CreateAccountCommand);
            Execute(account, account.LoginCommand);

            Assert.True(account.IsLoggedIn);
            Assert.Equal(_login, account.UserLoggedIn);
        }

        [Fact]
        public void AWrongPasswordLeavesTheUserLoggedOutWithTheServiceAnswer()
        {
            var manager = NewSyncManager("first");
            var account = NewAccountViewModel(manager);
            Execute(account, account.CreateAccountCommand);

            account.UserPassword = "wrong";
            Execute(account, account.LoginCommand);

            Assert.False(account.IsLoggedIn);
            Assert.Equal("Error: Unauthorized", account.LastOperationMessage);
        }

        [Fact]
        public void TrackAddedToALocalPlaylistReachesTheAccountAndASecondStorage()
        {
            var playlist = new Playlist { Name = "Road" };
            var first = LoggedIn(NewSyncManager("first"), playlist, true, out _);

            Synced(first, () => playlist.Tracks.Add(NewTrack("Northern Pier")));
            first.SyncController.Stop();
            Assert.Single(AccountTracks(playlist));

            var second = LoggedIn(NewSyncManager("second"), null, false, out _);
            Assert.Equal("Northern Pier", second.LocalStorage.Playlists.Single(p => p.Guid == playlist.Guid).Tracks.Single().Name);
        }

        [Fact]
        public void AfterLogoutChangesWaitInTheLogThroughANewSyncManagerAndReachTheAccountAtTheNextLogin()
        {
            var playlist = new Playlist { Name = "Road" };
            AccountViewModel account;
            LoggedIn(NewSyncManager("first"), playlist, true, out account);
            Execute(account, account.LogoutCommand);

            playlist.Tracks.Add(NewTrack("Glass Orchard"));
            Thread.Sleep(300);
            Assert.Empty(AccountTracks(playlist));

            var restarted = LoggedIn(NewSyncManager("first"), null, false, out _);
            Assert.Single(AccountTracks(playlist));
            Assert.Single(restarted.LocalStorage.Playlists.Single(p => p.Guid == playlist.Guid).Tracks);
        }

        [Fact]
        public void APlaylistDeletedOnOneSideGoesFromTheOtherWhileOneOnlyLocalIsSentToTheAccount()
        {
            var shared = new Playlist { Name = "Road" };
            var first = LoggedIn(NewSyncManager("first"), shared, true, out _);
            // The other side is the player's, with its default playlist.
            var player = new PlayerViewModel(new Storage(), true);
            Assert.True(SpinWait.SpinUntil(() => player.IsReady, 10000));
            _managers.Add(player.SyncManager);
            var own = player.Playlists.Single().PlaylistModel;
            var second = LoggedIn(player.SyncManager, null, false, out _);
            Assert.Equal(2, second.LocalStorage.Playlists.Count);

            // A playlist put on top on one side comes down on top of the other, on screen too.
            var top = new Playlist { Name = "Top" };
            Synced(first, () => first.LocalStorage.Playlists.Remove(shared));
            first.LocalStorage.Playlists.Insert(0, top);
            Synced(first, first.SyncController.Start);
            Synced(second, second.SyncController.Start);

            Assert.Equal(new[] { top.Guid, own.Guid }, first.LocalStorage.Playlists.Select(p => p.Guid));
            Assert.Equal(new[] { top.Guid, own.Guid }, second.LocalStorage.Playlists.Select(p => p.Guid));
            Assert.Equal(new[] { top.Guid, own.Guid }, player.Playlists.Select(p => p.Guid));
        }
    }
}
