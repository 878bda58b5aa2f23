/*
 * Tests for the playlist player, driven through a PlayerDispatcher wired up as the constructor
 * shows: one UniversalPlayer serves all three site keys, and the local-file and video-site
 * searchers find the media to play. Tracks come from Storage with a 200 s duration, so a reported
 * duration of one or two seconds shows that the real media was loaded. The waits poll state rather
 * than events: WaitUntil checks every 20 ms for at most 250 rounds, about five seconds, then
 * asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolraVio.Downloader.AudioExtractor;
using SolraVio.Interface;
using SolraVio.LocalMusicStorage;
using SolraVio.Models.MusicInfo;
using SolraVio.Playback;
using SolraVio.Playback.Playlists;
using SolraVio.Playback.Universal;
using WebServices;
using Xunit;

namespace SolraVio.Tests
{
    /// <summary>
    /// The player chain as PlayerViewModel builds it, against the video-site stand-in; its media
    /// last one or two seconds.
    /// </summary>
    public class PlaybackTests
    {
        private readonly Storage _storage = new Storage();
        private readonly PlayerDispatcher _dispatcher = new PlayerDispatcher();
        private readonly PlaylistPlayer _player = new PlaylistPlayer();
        private readonly Playlist _playlist = new Playlist();

        public PlaybackTests()
        {
            TestServices.Start();
            var searchers = new List<ISearcher>();
            var players = new Dictionary<object, ITrackTokenPlayer>();
            _dispatcher.ContentSearchers = searchers;
            _dispatcher.Players = players;
            var universalPlayer = new UniversalPlayer(new HybridYoutubeParser());
            players.Add("vk.com", universalPlayer);
            players.Add("LocalFiles", universalPlayer);
            // The local searcher is listed first and the video-site finder after it.
            searchers.Add(new LocalMusicSearcher("LocalFiles"));
            searchers.Add(new FileFinder(SourceSite.YOUTUBE, "youtube.com"));
            players.Add("youtube.com", universalPlayer);
            _player.TrackPlayer = _dispatcher;
            _player.Playlist = _playlist;
        }

        private PlaylistTrack Add(string artist, string name)
        {
            // No album. The 200 s is the music-info duration, which differs from the one- or
            // two-second media.
            var track = new PlaylistTrack(_storage.GetTrack(name, _storage.GetArtist(artist), null, TimeSpan.FromSeconds(200)));
            _playlist.Tracks.Add(track);
            return track;
        }

        private static void WaitUntil(Func<bool> condition, string what)
        {
            for (int i = 0; i < 250 && !condition(); i++)
                Thread.Sleep(20);
            Assert.True(condition(), what);
        }

        private void WaitPlaying(TimeSpan duration)
        {
            // Both the media's own duration and the dispatcher's playing state must be reached.
            WaitUntil(() => _player.TrackDuration == duration && _dispatcher.IsPlaying, "not playing a " + duration + " media");
        }

        [Fact]
        public void MusicInfoTrackPlaysFromVideoSiteWithPauseSeekAndNext()
        {
            // The 2 s media is paused, so that it cannot end first on a slow machine.
            var salt = Add("Velvet Harbor", "Salt on the Window");
            var lowTide = Add("Velvet Harbor", "Low Tide");

            _player.Play(salt);
            Assert.Same(salt, _player.CurrentTrack);
            Assert.True(_player.IsPlayed, "the player does not show playing");
            WaitPlaying(TimeSpan.FromSeconds(2));
            WaitUntil(() => _player.TrackPosition > TimeSpan.Zero, "position stands");

            _player.Pause();
            // While paused, the position must stand still for 100 ms.
            var paused = _player.TrackPosition;
            Thread.Sleep(100);
            Assert.Equal(paused, _player.TrackPosition);
            Assert.False(_player.IsPlayed, "the player still shows playing");

            // Seek is expected to take effect at once, even while paused.
            _player.Seek(TimeSpan.FromMilliseconds(500));
            Assert.Equal(TimeSpan.FromMilliseconds(500), _player.TrackPosition);
            _player.Play();
            Assert.True(_dispatcher.IsPlaying, "the media did not resume");

            _player.Next(false);
            Assert.Same(lowTide, _player.CurrentTrack);
            WaitPlaying(TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void NextAndPreviousStopAtTheEndsUnlessLooping()
        {
            var tracks = new[] { Add("A", "One"), Add("A", "Two"), Add("A", "Three") };
            var finished = new List<bool>();
            _player.PlaylistFinished += (s, forward) => finished.Add(forward);

            // With no current track, the first Next is expected to select the first track, so
            // three calls reach the third.
            _player.Next(false);
            _player.Next(false);
            _player.Next(false);
            Assert.Same(tracks[2], _player.CurrentTrack);
            // At the end without looping, the playlist reports finished going forward, and the
            // current track stays.
            _player.Next(false);
            Assert.Equal(new[] { true }, finished);
            Assert.Same(tracks[2], _player.CurrentTrack);
            // Looping wraps from the last track to the first. Previous at the first track without
            // looping reports finished going backward.
            _player.Next(true);
            Assert.Same(tracks[0], _player.CurrentTrack);
            _player.Previous(false);
            Assert.Equal(new[] { true, false }, finished);
            _player.Previous(true);
            Assert.Same(tracks[2], _player.CurrentTrack);
            // Nothing was started with Play, so moving through the list does not start playback.
            Assert.False(_player.IsPlayed);
        }

        [Fact]
        public void ShuffleVisitsEveryTrackOnceInAnotherOrder()
        {
            var tracks = Enumerable.Range(1, 20).Select(i => Add("A", "Track " + i)).ToList();
            bool finished = false;
            _player.PlaylistFinished += (s, forward) => finished = true;
            _player.IsShuffle = true;

            var played = new List<PlaylistTrack>();
            for (int i = 0; i < tracks.Count; i++)
            {
                _player.Next(false);
                played.Add(_player.CurrentTrack);
            }
            // Twenty Next calls visit each track once without finishing. Sorting both lists by
            // name compares the visited set with the playlist.
            Assert.False(finished);
            Assert.Equal(tracks.OrderBy(t => t.Name), played.OrderBy(t => t.Name));
            // The shuffled order is expected to differ from the playlist order, and the 21st Next
            // finishes.
            Assert.NotEqual(tracks, played);
            _player.Next(false);
            Assert.True(finished);
        }

        [Fact]
        public void RepeatReplaysTheTrackAtItsEndAndOtherwiseTheNextPlays()
        {
            var lowTide = Add("Velvet Harbor", "Low Tide");
            var gulls = Add("Velvet Harbor", "Gulls");
            _player.IsRepeat = true;

            _player.Play(lowTide);
            WaitPlaying(TimeSpan.FromSeconds(1));
            // 1.3 s passes the end of the 1 s media, so with repeat on, the same track must still
            // be current and playing.
            Thread.Sleep(1300);
            Assert.Same(lowTide, _player.CurrentTrack);
            Assert.True(_player.IsPlayed);

            _player.IsRepeat = false;
            WaitUntil(() => _player.CurrentTrack == gulls, "the next track did not follow");
        }

        [Fact]
        public void LocalFilePlaysThroughTheLocalSearcher()
        {
            // A unique name with an upper-case .WAV extension, copied from the service's
            // two-second media.
            string file = Path.Combine(Path.GetTempPath(), "Quiet Room " + Guid.NewGuid().ToString("N") + ".WAV");
            File.Copy(Path.Combine(Server.DataFolder, "videos", "silence_2s.wav"), file);
            try
            {
                _player.Play(new PlaylistTrack(new LocalTrack(file)));
                WaitPlaying(TimeSpan.FromSeconds(2));
            }
            finally
            {
                // Runs even when the wait fails, so the copy is removed either way.
                _player.Reset();
                File.Delete(file);
            }
        }

        [Fact]
        public void UnplayableVideoRaisesTrackPlayerError()
        {
            var error = new ManualResetEventSlim();
            _player.TrackPlayerErrorOccurred += (s, e) => error.Set();

            // The test expects this video to yield no playable media. The player must raise
            // TrackPlayerErrorOccurred within 5 s while still showing as playing.
            _player.Play(Add("Mira Solenne", "Pale Fruit"));
            Assert.True(error.Wait(5000));
            Assert.True(_player.IsPlayed);
        }
    }
}
