/*
 * Tests drive a PlayerViewModel over one shared Storage and wait for its background work by
 * polling a condition for up to ten seconds. The constructor moves any existing playlists folder
 * aside. Dispose pauses the player, deletes what the test wrote and moves the saved folder back,
 * so each test starts with no playlists on disk. NewPlayer must run before Add, which reads the
 * player it stored. Settings checks read the registry through a private method of UserSettings,
 * and one import test reads a private field by reflection to learn when the import has ended.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using SolraVio.Models;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback.Playlists;
using SolraVio.UI.Settings;
using SolraVio.UI.ViewModels;
using Xunit;

namespace SolraVio.Tests
{
    /// <summary>
    /// The player's jobs through PlayerViewModel as MainViewModel builds it. It keeps its playlists
    /// at the program's place (Mono takes that from the HOME of the process start, not from one set
    /// later); a folder found there is put aside for the test and put back after it.
    /// </summary>
    public class PlayerViewModelTests : IDisposable
    {
        /// <summary>
        /// The player keeps its playlist files under this path, so tests count files here, and
        /// TheLastSelectedPlaylistIsRestored writes two playlists here before any player exists.
        /// </summary>
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                             "Dravoto", "AlsaTix", "Playlists");
        private const string Aside = ".test-aside";

        /// <summary>
        /// Shared by the player and by Add, so tracks that Add builds come from the same Storage
        /// the player was given.
        /// </summary>
        private readonly Storage _storage = new Storage();
        /// <summary>
        /// Set by NewPlayer and left null in tests that build no player, which Dispose checks
        /// before pausing.
        /// </summary>
        private PlayerViewModel _player;

        public PlayerViewModelTests()
        {
            TestServices.Start();
            // Moved rather than deleted, so the playlists already there survive the test and come
            // back in Dispose.
            if (Directory.Exists(Folder))
                Directory.Move(Folder, Folder + Aside);
        }

        public void Dispose()
        {
            // Pauses a track that may still be playing when the test ends.
            if (_player != null)
                _player.PlayerControlViewModel.PauseCommand.Execute(null);
            // Deleted first because Directory.Move throws when its destination exists, so the
            // saved folder can only be moved back once this one is gone.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            if (Directory.Exists(Folder + Aside))
                Directory.Move(Folder + Aside, Folder);
        }

        private static void WaitUntil(Func<bool> condition, string what)
        {
            // SpinUntil checks the condition until it holds or 10000 ms pass, and returns false on
            // timeout, which fails the test with the given text.
            Assert.True(SpinWait.SpinUntil(condition, 10000), what);
        }

        private PlayerViewModel NewPlayer()
        {
            // The player loads its playlists in the background, so each test waits for IsReady
            // before reading them.
            _player = new PlayerViewModel(_storage, false);
            WaitUntil(() => _player.IsReady, "the player did not get ready");
            return _player;
        }

        /// <summary>
        /// Adds a music-info track of the album to the active playlist.
        /// </summary>
        private PlaylistTrackViewModel Add(string artist, string name, string album)
        {
            // Writes to the playlist model, not the view model; the view model's Tracks follows
            // the model, so its last item is the view of the track just added.
            var model = _player.ActivePlaylist.PlaylistModel;
            // One artist owns both the track and its album, so two calls with one album name give
            // tracks of one album.
            var owner = _storage.GetArtist(artist);
            model.Tracks.Add(new PlaylistTrack(_storage.GetTrack(name, owner, _storage.GetAlbum(album, owner), TimeSpan.FromSeconds(200))));
            return _player.ActivePlaylist.Tracks.Last();
        }

        [Fact]
        public void AnEmptyFolderGetsTheDefaultPlaylist()
        {
            var player = NewPlayer();

            // With the folder empty, the player makes one playlist, selects it and saves it as one
            // .playlist file.
            Assert.Single(player.Playlists);
            Assert.Same(player.Playlists[0], player.ActivePlaylist);
            Assert.Single(Directory.GetFiles(Folder, "*.playlist"));
        }

        [Fact]
        public void TheLastSelectedPlaylistIsRestored()
        {
            // A second PlaylistStorage bound to the same folder writes the playlists the player
            // later reads.
            var storage = new PlaylistStorage(new CoverStorage(CoverStorage.CoverStorageMode.Memory));
            List<string> invalid;
            storage.BindToFolder(Folder, out invalid);
            storage.Playlists.Add(new Playlist { Name = "First" });
            storage.Playlists.Add(new Playlist { Name = "Second" });
            // The setting holds the Guid as text; pointing it at the second playlist checks that
            // the player selects by this setting rather than taking the first.
            UserSettings.Instance.LastSelectedPlaylist = storage.Playlists[1].Guid.ToString();

            var player = NewPlayer();

            Assert.Equal(new[] { "First", "Second" }, player.Playlists.Select(p => p.Name));
            Assert.Equal(storage.Playlists[1].Guid, player.ActivePlaylist.Guid);
        }

        [Fact]
        public void AddNewPlaylistCommandAddsAndSelectsANewPlaylist()
        {
            var player = NewPlayer();

            player.AddNewPlaylistCommand.Execute(null);

            // The new playlist goes after the default one, becomes active, and its Guid is written
            // to the setting.
            Assert.Equal(2, player.Playlists.Count);
            Assert.Same(player.Playlists[1], player.ActivePlaylist);
            Assert.Equal(player.ActivePlaylist.Guid.ToString(), UserSettings.Instance.LastSelectedPlaylist);
        }

        [Fact]
        public void VolumeShuffleRepeatAndSyncTimeAreSavedAndReadBack()
        {
            // A first start, with no settings stored, reads the fallbacks.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\SolraVioTests\Settings", false);
            // DeleteSubKeyTree is given false so a missing key raises no error; with the key gone,
            // the volume falls back to 75.
            Assert.Equal(75.0, ReadSettings().VolumeLevel);

            var controls = NewPlayer().PlayerControlViewModel;
            // Each value differs from what the player starts with, so a match on read-back cannot
            // come from old values: volume is 42, or 43 if it already is 42.
            bool shuffle = !controls.IsShuffle, repeat = !controls.IsRepeat;
            double volume = controls.Volume == 42 ? 43 : 42;

            controls.Volume = volume;
            controls.IsShuffle = shuffle;
            controls.IsRepeat = repeat;

            // ReadSettings builds fresh settings from the registry, so each setter above must
            // already have saved.
            var read = ReadSettings();
            Assert.Equal(volume, read.VolumeLevel);
            Assert.Equal(shuffle, read.IsShuffle);
            Assert.Equal(repeat, read.IsRepeat);
            // Shuffle and repeat go back off, saved the same way, so later players start without
            // them.
            controls.IsShuffle = false;
            controls.IsRepeat = false;

            // The sync time is read back on a machine whose dates put the day first.
            var culture = Thread.CurrentThread.CurrentCulture;
            // en-GB writes dates day first, and the day used is above 12, so text read back month
            // first would not give the same date.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                var synced = new DateTime(2026, 12, 13, 10, 20, 30);
                UserSettings.Instance.LastSyncTime = synced;
                // Saved explicitly before the read, which goes to the registry and not to
                // Instance.
                UserSettings.Instance.SaveToRegistry();
                Assert.Equal(synced, ReadSettings().LastSyncTime);
            }
            finally
            {
                // Restored even when the assertion fails, since the culture belongs to the
                // runner's thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        private static UserSettings ReadSettings()
        {
            // Calls the private static GetSettingsFromRegistry with no arguments; it returns a new
            // UserSettings, separate from Instance.
            return (UserSettings)typeof(UserSettings).GetMethod("GetSettingsFromRegistry", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void PlayingATrackOfThePlaylistShowsItOnTheControlBarAndEachTrackItsLargeCover()
        {
            NewPlayer();
            var covers = new List<Bitmap>();
            // The handler may run off the test thread, so the list is locked here and in the final
            // wait.
            _player.PropertyChanged += (s, e) =>
            {
                var cover = _player.CurrentLargeCover;
                // Only non-null covers are recorded, so a cleared cover is never counted.
                if (e.PropertyName == "CurrentLargeCover" && cover != null)
                    lock (covers)
                        covers.Add(cover);
            };
            // Two tracks from different albums; the first is played and the second follows it.
            var track = Add("Velvet Harbor", "Gulls", "Low Tide");
            Add("Mira Solenne", "Glass Orchard", "Glass Orchard");

            track.PlayPauseCommand.Execute(null);

            var controls = _player.PlayerControlViewModel;
            // Waits for the duration the control bar shows once the track plays, which is one
            // second here rather than the 200 seconds Add gave the model.
            WaitUntil(() => controls.Duration == TimeSpan.FromSeconds(1), "the track did not play");
            Assert.Same(track.TrackModel, controls.CurrentTrack);
            Assert.True(track.IsPlayed);
            Assert.Equal("Velvet Harbor", controls.ArtistName);
            Assert.Equal("Gulls", controls.TrackName);
            // A time left above zero and below the duration shows it is counting, not stuck at
            // either end.
            WaitUntil(() => controls.LeftTime > TimeSpan.Zero && controls.LeftTime < controls.Duration, "the time left did not count down");
            // At its end the next track plays, with its own album's cover.
            WaitUntil(() => { lock (covers) return covers.Distinct().Count() == 2; }, "the next track kept the first track's cover");
        }

        [Fact]
        public void ClearPlaylistCommandEmptiesTheActivePlaylist()
        {
            var player = NewPlayer();
            var tracks = player.ActivePlaylist.PlaylistModel.Tracks;
            // Tracks made with no album; the clear only needs them in the model.
            tracks.Add(new PlaylistTrack(_storage.GetTrack("One", _storage.GetArtist("A"), null, TimeSpan.FromSeconds(9))));
            tracks.Add(new PlaylistTrack(_storage.GetTrack("Two", _storage.GetArtist("A"), null, TimeSpan.FromSeconds(9))));

            player.ClearPlaylistCommand.Execute(null);

            // Both the model list and the view model list must be empty.
            Assert.Empty(tracks);
            Assert.Empty(player.ActivePlaylist.Tracks);
        }

        [Fact]
        public void ImportedPlaylistFileBecomesAPlaylistAndAudioFilesAreAppended()
        {
            string folder = PlaylistParserTests.NewFolder();
            string a = PlaylistParserTests.WriteWav(Path.Combine(folder, "a.wav"));
            string b = PlaylistParserTests.WriteWav(Path.Combine(folder, "b.wav"));
            string list = Path.Combine(folder, "Evening.m3u");
            // The playlist names both files by absolute path, one per line.
            File.WriteAllText(list, a + "\n" + b + "\n");
            var player = NewPlayer();
            var first = player.ActivePlaylist;

            // A playlist file is imported as a new playlist that becomes active, named by the file
            // name without its extension.
            player.ImportFiles(new[] { list }, false);
            // Both counts are awaited because the tracks arrive after the playlist exists.
            WaitUntil(() => player.Playlists.Count == 2 && player.ActivePlaylist.Tracks.Count == 2, "the playlist was not imported");
            Assert.Equal("Evening", player.ActivePlaylist.Name);
            Assert.Equal(new[] { a, b }, player.ActivePlaylist.Tracks.Select(t => t.TrackModel.LocalTrack.FilePath));
            // Without a dispatcher the import ends on the parser's thread after its last track is
            // in; files given before that are queued and can miss its last look at the queue.
            var importing = typeof(PlayerViewModel).GetField("_isPlaylistImporting", BindingFlags.NonPublic | BindingFlags.Instance);
            // Polls the private flag by reflection until it clears.
            WaitUntil(() => !(bool)importing.GetValue(player), "the import did not end");

            // Selecting the first playlist again makes it the target of the next import.
            player.ActivePlaylist = first;
            // An audio file, unlike a playlist file, is appended to the active playlist.
            player.ImportFiles(new[] { b }, false);
            WaitUntil(() => first.Tracks.Count == 1, "the file was not appended");
            Assert.Equal(b, first.Tracks[0].TrackModel.LocalTrack.FilePath);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AFileTheProgramStartsWithIsImportedAndPlayed()
        {
            string file = PlaylistParserTests.WriteWav(Path.Combine(PlaylistParserTests.NewFolder(), "Start.wav"));
            var player = NewPlayer();

            // With true the player adds the file and starts playing it.
            player.ImportFiles(new[] { file }, true);

            var controls = player.PlayerControlViewModel;
            WaitUntil(() => controls.IsPlayed && controls.CurrentTrack != null, "the file did not play");
            Assert.Equal(file, controls.CurrentTrack.LocalTrack.FilePath);
            // The playing track is the same object as the only track in the active playlist, so
            // the file was added once.
            Assert.Same(controls.CurrentTrack, player.ActivePlaylist.PlaylistModel.Tracks.Single());
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void VersionCommandsFollowTheVersionsOfTheTrack()
        {
            var player = NewPlayer();
            // Before any track plays, there is no next version.
            Assert.False(player.NextVersionCommand.CanExecute(null));

            // Two tracks of one artist and album, the second named like the album.
            var track = Add("Velvet Harbor", "Salt on the Window", "Low Tide");
            var next = Add("Velvet Harbor", "Low Tide", "Low Tide");
            track.PlayPauseCommand.Execute(null);
            // Once the first track plays, it has a next version and no previous one.
            WaitUntil(() => player.HasNextVersion, "no next version");
            Assert.True(player.NextVersionCommand.CanExecute(null));
            Assert.False(player.PreviousVersionCommand.CanExecute(null));

            // A version change while paused plays, and the end of that version moves on.
            var controls = player.PlayerControlViewModel;
            // Waits for the position to move, so the pause stops a track that has really started.
            WaitUntil(() => controls.Position > TimeSpan.Zero, "the first version did not play");
            controls.PauseCommand.Execute(null);
            player.NextVersionCommand.Execute(null);
            WaitUntil(() => player.HasPreviousVersion && !player.HasNextVersion, "the version did not change");
            Assert.False(player.NextVersionCommand.CanExecute(null));
            Assert.True(player.PreviousVersionCommand.CanExecute(null));
            WaitUntil(() => controls.IsPlayed, "the control bar still shows paused");
            // After the version ends, the player moves to the second track; after that one the
            // playlist ends and the current track becomes null.
            WaitUntil(() => controls.CurrentTrack == next.TrackModel, "the end of the version did not move on");
            WaitUntil(() => controls.CurrentTrack == null, "the end of the playlist did not reset the player");

            // A reset, and a track change while paused, forget the versions.
            track.PlayPauseCommand.Execute(null);
            WaitUntil(() => player.HasNextVersion, "no next version");
            // Reset clears the versions at once, so the check follows without waiting.
            controls.Reset();
            Assert.False(player.NextVersionCommand.CanExecute(null) || player.PreviousVersionCommand.CanExecute(null), "a reset kept the versions");
            track.PlayPauseCommand.Execute(null);
            WaitUntil(() => player.HasNextVersion, "no next version");
            controls.PauseCommand.Execute(null);
            // Next(false) changes track while paused, and the versions must be gone right after.
            controls.Next(false);
            Assert.False(player.NextVersionCommand.CanExecute(null) || player.PreviousVersionCommand.CanExecute(null), "a track change while paused kept the versions");
        }
    }
}
