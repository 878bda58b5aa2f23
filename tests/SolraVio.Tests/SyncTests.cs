using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolraVio.Models;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback.Playlists;
using SolraVio.PlaylistSync.AccountManagement;
using SolraVio.PlaylistSync.PlaylistsSyncService;
using SolraVio.PlaylistSync.RemotePlaylists;
using SolraVio.PlaylistSync.ServiceClient;
using SolraVio.PlaylistSync.SyncLogic;
using SolraVio.PlaylistSync.SyncLogic.Actions;
using SolraVio.PlaylistSync.SyncLogic.PlaylistActions;
using Xunit;

namespace SolraVio.Tests
{
    public class SyncTests : IDisposable
    {
        private const string Password = "secret";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "SolraVioSyncTests", Guid.NewGuid().ToString("N"));
        private readonly string _login = Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.example";
        private readonly List<Stack> _stacks = new List<Stack>();

        public SyncTests()
        {
            TestServices.Start();
        }

        public void Dispose()
        {
            foreach (var stack in _stacks)
                stack.Controller.Stop();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The sync stack as SyncManager builds it, over a storage bound to a playlists folder.
        /// </summary>
        private class Stack
        {
            public PlaylistStorage Storage;
            public Manager Account;
            public PlaylistSyncService Remote;
            public SyncController Controller;
        }

        private Stack NewStack(string playlistsFolder)
        {
            var provider = new ConnectionProvider();
            var stack = new Stack { Storage = new PlaylistStorage(new CoverStorage(CoverStorage.CoverStorageMode.Memory)) };
            stack.Account = new Manager(provider);
            stack.Remote = new PlaylistSyncService(provider, stack.Account);
            stack.Controller = new SyncController(stack.Storage, stack.Remote);
            stack.Controller.ActionLog.Bind(Path.Combine(_folder, "ActionLog.xml"), new ActionFactory(new Dictionary<string, Func<IAction>>
            {
                { typeof(AddAction).Name, () => new AddAction() },
                { typeof(DeleteAction).Name, () => new DeleteAction() },
                { typeof(MoveAction).Name, () => new MoveAction() },
                { typeof(RenamePlaylistAction).Name, () => new RenamePlaylistAction() }
            }));
            List<string> invalid;
            stack.Storage.BindToFolder(Path.Combine(_folder, playlistsFolder), out invalid);
            _stacks.Add(stack);
            return stack;
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static void Run(Manager account, Action operation)
        {
            var done = new ManualResetEvent(false);
            EventHandler completed = (s, e) => done.Set();
            account.Completed += completed;
            operation();
            Assert.True(done.WaitOne(10000));
            account.Completed -= completed;
        }

        private static PlaylistTrack NewTrack(string name)
        {
            var artist = new Artist("Harbor Lights");
            return new PlaylistTrack(new Track(name, artist, new Album("Low Tide", artist), TimeSpan.FromSeconds(200)));
        }

        private List<RemotePlaylist> AccountPlaylists()
        {
            var account = new Manager(new ConnectionProvider());
            Run(account, () => account.Login(_login, Password));
            int revision;
            return new PlaylistSyncService(new ConnectionProvider(), account).GetPlaylists(out revision);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheServiceCode()
        {
            var account = NewStack("first").Account;
            Exception error = null;
            account.ErrorOccured += (s, e) => error = e;
            Run(account, () => account.CreateAccount(_login, Password));
            Run(account, () => account.Login(_login, "wrong"));

            Assert.False(account.IsLoggedIn);
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, ((SyncServiceOperationFailedException)error).ResponseCode);
        }

        /// <summary>
        /// Runs the change and waits for the sync round it starts to end.
        /// </summary>
        private static void Synced(SyncController controller, Action change)
        {
            var done = new ManualResetEvent(false);
            System.ComponentModel.PropertyChangedEventHandler handler = (s, e) => done.Set();
            controller.PropertyChanged += handler;
            change();
            Assert.True(done.WaitOne(10000));
            controller.PropertyChanged -= handler;
        }

        [Fact]
        public void TrackAddedToALocalPlaylistReachesTheAccountAndASecondStorage()
        {
            var first = NewStack("first");
            var playlist = new Playlist { Name = "Road" };
            first.Storage.Playlists.Add(playlist);
            Run(first.Account, () => first.Account.CreateAccount(_login, Password));
            Run(first.Account, () => first.Account.Login(_login, Password));
            Synced(first.Controller, first.Controller.Start);

            Synced(first.Controller, () => playlist.Tracks.Add(NewTrack("Northern Pier")));
            first.Controller.Stop();
            Assert.Single(AccountPlaylists().Single(p => p.Guid == playlist.Guid).Tracks);

            var second = NewStack("second");
            Run(second.Account, () => second.Account.Login(_login, Password));
            Synced(second.Controller, second.Controller.Start);
            Assert.Equal("Northern Pier", second.Storage.Playlists.Single(p => p.Guid == playlist.Guid).Tracks.Single().Name);
        }

        [Fact]
        public void ChangesMadeAfterLogoutWaitInTheLogAcrossARestartAndReachTheAccountAtTheNextLogin()
        {
            var first = NewStack("first");
            var playlist = new Playlist { Name = "Road" };
            first.Storage.Playlists.Add(playlist);
            Run(first.Account, () => first.Account.CreateAccount(_login, Password));
            Run(first.Account, () => first.Account.Login(_login, Password));
            Synced(first.Controller, first.Controller.Start);
            Run(first.Account, () => first.Account.Logout());
            first.Controller.Stop();

            playlist.Tracks.Add(NewTrack("Glass Orchard"));
            Thread.Sleep(300);
            Assert.Empty(AccountPlaylists().Single(p => p.Guid == playlist.Guid).Tracks);

            var restarted = NewStack("first");
            Run(restarted.Account, () => restarted.Account.Login(_login, Password));
            Synced(restarted.Controller, restarted.Controller.Start);
            Assert.Single(AccountPlaylists().Single(p => p.Guid == playlist.Guid).Tracks);
            Assert.Single(restarted.Storage.Playlists.Single(p => p.Guid == playlist.Guid).Tracks);
        }
    }
}
