/*
 * Tests check that PlaylistStorage writes its playlists to a folder so that a second storage bound
 * there reads back the same order, names, Guids and tracks, and that removing a playlist deletes
 * its file. Cover tests fetch a cover through CoverProvider, let PlaylistCoverValidator attach
 * small covers to tracks, and check that the memory CoverStorage drops the least recently used
 * covers beyond its byte quota. Each folder test uses a fresh temp folder from
 * PlaylistParserTests.NewFolder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using SolraVio.LocalMusicStorage;
using SolraVio.Models;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback.Playlists;
using Xunit;

namespace SolraVio.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Covers are kept as files; invalid receives the playlist files that could not be read.
        /// </summary>
        private static PlaylistStorage Bind(string folder, out List<string> invalid)
        {
            var storage = new PlaylistStorage(new CoverStorage(CoverStorage.CoverStorageMode.Files));
            storage.BindToFolder(folder, out invalid);
            return storage;
        }

        /// <summary>
        /// A track with its own artist and album objects, so album year and duration reach the
        /// saved file.
        /// </summary>
        private static PlaylistTrack MusicTrack(string name, string artistName, string albumName, int year, int seconds)
        {
            var artist = new Artist(artistName);
            return new PlaylistTrack(new Track(name, artist, new Album(albumName, artist) { Year = year }, TimeSpan.FromSeconds(seconds)));
        }

        [Fact]
        public void PlaylistsSavedByOneStorageAreReadBackByAnotherInOrderWithTheirTracks()
        {
            string folder = PlaylistParserTests.NewFolder();
            // A Covers folder, an action log and a broken playlist sit beside the playlists, and
            // only the .playlist file that fails to read is reported.
            Directory.CreateDirectory(Path.Combine(folder, "Covers"));
            File.WriteAllText(Path.Combine(folder, "ActionLog.xml"), "<Actions />");
            File.WriteAllText(Path.Combine(folder, "broken.playlist"), "<Playlist Name=");
            List<string> invalid;
            var first = Bind(folder, out invalid);
            Assert.Equal(new[] { Path.Combine(folder, "broken.playlist") }, invalid);

            var rock = new Playlist { Name = "Rock" };
            var calm = new Playlist { Name = "Calm" };
            first.Playlists.Add(rock);
            first.Playlists.Add(calm);
            rock.Tracks.Add(MusicTrack("Low Tide", "Velvet Harbor", "Low Tide", 2004, 241));
            rock.Tracks.Add(new PlaylistTrack(new LocalTrack(Path.Combine(folder, "song.mp3"))));
            calm.Tracks.Add(MusicTrack("Ink Sky", "Mira Solenne", "Paper Comets", 2013, 199));
            // Order and name change after the tracks are in, so the second storage shows that
            // later changes are saved too.
            first.Playlists.Move(1, 0);
            rock.Name = "Loud";

            // A second storage reads the folder the first one wrote.
            var second = Bind(folder, out invalid).Playlists;

            Assert.Equal(new[] { "Calm", "Loud" }, second.Select(p => p.Name));
            Assert.Equal(new[] { calm.Guid, rock.Guid }, second.Select(p => p.Guid));
            var tracks = second[1].Tracks;
            // 241 seconds prints as 00:04:01 in TimeSpan's default format.
            Assert.Equal("Low Tide|Velvet Harbor|Low Tide|2004|00:04:01",
                string.Join("|", tracks[0].Name, tracks[0].ArtistName, tracks[0].AlbumName, tracks[0].AlbumYear, tracks[0].Duration));
            // A local track comes back with its file path.
            Assert.Equal(Path.Combine(folder, "song.mp3"), tracks[1].LocalTrack.FilePath);
            Assert.Equal("Ink Sky", second[0].Tracks.Single().Name);
        }

        [Fact]
        public void RemovingAPlaylistDeletesItsFile()
        {
            string folder = PlaylistParserTests.NewFolder();
            List<string> invalid;
            var storage = Bind(folder, out invalid);
            storage.Playlists.Add(new Playlist { Name = "Kept" });
            storage.Playlists.Add(new Playlist { Name = "Gone" });

            // Removing the second playlist must leave only the first one's file.
            storage.Playlists.RemoveAt(1);

            Assert.Single(Directory.GetFiles(folder));
            Assert.Equal("Kept", Bind(folder, out invalid).Playlists.Single().Name);
        }

        [Fact]
        public void CoverProviderHandsBackTheCoverTheServiceServesAndKeepsIt()
        {
            TestServices.Start();
            // Memory mode with a byte quota large enough for the one cover.
            var storage = new CoverStorage(CoverStorage.CoverStorageMode.Memory, 10000000);
            var provider = new CoverProvider(storage, CoverProvider.CoverSize.Big, true);
            Bitmap cover = null;
            var done = new ManualResetEventSlim();
            provider.Completed += (sender, c) => { cover = c; done.Set(); };

            provider.GetCoverAsync("Glass Orchard", "Mira Solenne");

            Assert.True(done.Wait(10000));
            Assert.NotNull(cover);
            // The lookup uses other letter case and still gets the same object, so the cover was
            // stored and names match regardless of case.
            Assert.Same(cover, storage.GetCover("glass orchard", "MIRA SOLENNE"));
        }

        [Fact]
        public void ValidatorGivesPlaylistTracksTheirSmallCoversAndStoresThem()
        {
            TestServices.Start();
            string covers = PlaylistParserTests.NewFolder();
            var coverStorage = new CoverStorage(CoverStorage.CoverStorageMode.Files);
            // Files mode bound to a temp folder, so a stored cover shows up as a file.
            coverStorage.BindToFolder(covers);
            var storage = new PlaylistStorage(coverStorage);
            var validator = new PlaylistCoverValidator(storage, new CoverProvider(coverStorage, CoverProvider.CoverSize.Little, false));
            var playlist = new Playlist();
            storage.Playlists.Add(playlist);

            var track = MusicTrack("Ink Sky", "Mira Solenne", "Paper Comets", 2013, 199);
            playlist.Tracks.Add(track);

            // The validator works in the background; adding the track to a playlist of the storage
            // is enough for it to set a cover.
            Assert.True(SpinWait.SpinUntil(() => track.AlbumCover != null, 10000));
            // Stopped before the assertions so no more work runs in the background.
            validator.StopValidation();
            // Little gives 64 by 64 pixels, and one file is written for the album.
            Assert.Equal(new Size(64, 64), track.AlbumCover.Size);
            Assert.Single(Directory.GetFiles(covers));
        }

        [Fact]
        public void MemoryStorageDropsTheOldestCoversBeyondItsQuota()
        {
            // Three 10 x 10 covers take 1200 bytes; the quota holds two.
            var storage = new CoverStorage(CoverStorage.CoverStorageMode.Memory, 800);
            storage.AddCover("One", "A", new Bitmap(10, 10));
            storage.AddCover("Two", "A", new Bitmap(10, 10));
            // Reading One makes it recent, so Two is the oldest when Three pushes the total to
            // 1200 bytes; dropping Two alone brings it to 800, within the quota.
            storage.GetCover("One", "A");
            storage.AddCover("Three", "A", new Bitmap(10, 10));

            Assert.NotNull(storage.GetCover("One", "A"));
            Assert.Null(storage.GetCover("Two", "A"));
            Assert.NotNull(storage.GetCover("Three", "A"));
        }
    }
}
