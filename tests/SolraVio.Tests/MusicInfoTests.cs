/*
 * Tests for the music-info search, its paging, stopping and history, the suggestor, and the
 * loading of additional artist and album info, all against the test services started in the
 * constructor. xUnit builds a new instance for each test, so every test gets its own Storage,
 * Searcher and event list. The searcher's events are recorded by name as they are raised, and
 * WaitFor blocks the test thread on the list's monitor until enough events of a name have arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolraVio.Miscellaneous;
using SolraVio.Models.MusicInfo;
using SolraVio.UI.ViewModels;
using Xunit;

namespace SolraVio.Tests
{
    public class MusicInfoTests
    {
        private readonly Storage _storage = new Storage();
        private readonly Searcher _searcher;
        /// <summary>
        /// Names of the searcher events in the order they were raised; guarded by locking the list
        /// itself.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        public MusicInfoTests()
        {
            TestServices.Start();
            _searcher = new Searcher(_storage, new AdditionalInfoLoader(_storage));
            _searcher.SearchCompleted += (s, e) => Record("completed");
            _searcher.SearchCanceled += (s, e) => Record("canceled");
            _searcher.FindMoreTracksCompleted += (s, e) => Record("more tracks");
        }

        /// <summary>
        /// Adds under the lock and wakes every waiter, so that each WaitFor rechecks its count.
        /// </summary>
        private void Record(string name)
        {
            lock (_events)
            {
                _events.Add(name);
                Monitor.PulseAll(_events);
            }
        }

        /// <summary>
        /// Each Monitor.Wait releases the lock until Record pulses, and the test fails after 10
        /// seconds with no new event. Example: after two searches, WaitFor("completed", 2) returns
        /// only once the second completion is in the list.
        /// </summary>
        private void WaitFor(string name, int count = 1)
        {
            lock (_events)
            {
                while (_events.Count(e => e == name) < count)
                    Assert.True(Monitor.Wait(_events, 10000), "no " + name);
            }
        }

        [Fact]
        public void TextSearchFillsTracksAlbumsAndArtistsWithTheirTotalsAndEndsCompleted()
        {
            var totals = new List<string>();
            // Records the order in which the result reports its totals.
            _searcher.SearchResult.PropertyChanged += (s, e) => totals.Add(e.PropertyName);

            _searcher.StartNewSearch("harbor");
            WaitFor("completed");

            var result = _searcher.SearchResult;
            Assert.Equal(new[] { "completed" }, _events);
            Assert.Equal(new[] { "TotalTrackEntriesFound", "TotalAlbumEntriesFound", "TotalArtistEntriesFound" }, totals);
            // 19 tracks are found in all, but the first page holds only 10.
            Assert.Equal(19, result.TotalTrackEntriesFound);
            Assert.Equal(10, result.Tracks.Count);
            Assert.Equal(4, result.TotalAlbumEntriesFound);
            Assert.Equal(new[] { "Low Tide", "Harbor Lights", "Northern Pier", "Harbor Town Blues" }, result.Albums.Select(a => a.Name));
            Assert.Equal("Velvet Harbor", result.Artists.Single().Name);
            // One store: the artist of the tracks, of the albums and of the artist list is one object.
            Assert.Same(result.Artists[0], result.Tracks[0].Artist);
            Assert.Same(result.Albums[0].Artist, result.Tracks[0].Artist);
            Assert.Equal(TimeSpan.FromSeconds(214), result.Tracks[0].Duration);
        }

        [Fact]
        public void FindMoreTracksAddsTheNextPageAndRaisesItsCompletion()
        {
            _searcher.StartNewSearch("harbor");
            WaitFor("completed");

            _searcher.FindMoreTracks();
            WaitFor("more tracks");

            var tracks = _searcher.SearchResult.Tracks;
            // The second page adds the remaining 9 of the 19, with no track repeated.
            Assert.Equal(19, tracks.Count);
            Assert.Equal(19, tracks.Distinct().Count());
            Assert.Equal("Copper Moon", tracks.Last().Name);
            Assert.Equal(new[] { "completed", "more tracks" }, _events);
        }

        [Fact]
        public void ASearchInAnArtistOrAnAlbumReturnsOnlyItsItems()
        {
            var mira = _storage.GetArtist("Mira Solenne");
            // Empty text with an artist scope is expected to return all of that artist's items and
            // no artist list.
            _searcher.StartNewSearch("", mira);
            WaitFor("completed");
            var result = _searcher.SearchResult;
            Assert.Equal(8, result.Tracks.Count);
            Assert.All(result.Tracks, t => Assert.Same(mira, t.Artist));
            Assert.Equal(new[] { "Glass Orchard", "Paper Comets" }, result.Albums.Select(a => a.Name));
            Assert.Empty(result.Artists);

            // Reset is expected to replace the result object rather than empty the old one.
            _searcher.Reset();
            Assert.NotSame(result, _searcher.SearchResult);
            var blues = _storage.GetAlbum("Harbor Town Blues", _storage.GetArtist("The Copper Lanterns"));
            _searcher.StartNewSearch("o", blues);
            // The event list still holds the first search's completion, so the wait is for the
            // second one.
            WaitFor("completed", 2);
            result = _searcher.SearchResult;
            Assert.Equal(new[] { "Harbor Town Blues", "Dockside", "Copper Moon" }, result.Tracks.Select(t => t.Name));
            Assert.All(result.Tracks, t => Assert.Same(blues, t.Album));
            Assert.Empty(result.Albums);
            Assert.Empty(result.Artists);
        }

        [Fact]
        public void StopSearchWhileAResultHandlerWaitsEndsInSearchCanceledWithoutWaiting()
        {
            // The handler holds the worker, as the UI does while it takes each item.
            var gate = new ManualResetEventSlim();
            var entered = new ManualResetEventSlim();
            // The handler runs for each added track and blocks the worker until gate is set, so
            // the search stops moving after its first item.
            _searcher.SearchResult.Tracks.CollectionChanged += (s, e) =>
            {
                entered.Set();
                gate.Wait(10000);
            };
            _searcher.StartNewSearch("harbor");
            Assert.True(entered.Wait(10000));

            // StopSearch must return and raise SearchCanceled while the worker is still blocked
            // inside the handler.
            _searcher.StopSearch();
            Assert.Equal(new[] { "canceled" }, _events);

            gate.Set();
            // Once the worker is released, half a second gives it time to raise a late event. None
            // may come, and no further item may be added.
            Thread.Sleep(500);
            Assert.Equal(new[] { "canceled" }, _events);
            Assert.Single(_searcher.SearchResult.Tracks);
            Assert.Empty(_searcher.SearchResult.Albums);
        }

        [Fact]
        public void HistoryStepsBackAndForwardAndGivesNullPastEitherEnd()
        {
            var history = new SearchQueryHistory();
            // A first entry with no text, then "a" and "b"; "b" is current.
            history.AppendQuery(null, null, null);
            history.AppendQuery(null, null, "a");
            history.AppendQuery(null, null, "b");

            Assert.Equal("a", history.GetPreviousQuery().SearchText);
            // Stepping back again reaches the first entry, whose text is null. Past that entry,
            // GetPreviousQuery gives null.
            Assert.Null(history.GetPreviousQuery().SearchText);
            Assert.False(history.HasPrevious);
            Assert.Null(history.GetPreviousQuery());
            Assert.Equal("a", history.GetNextQuery().SearchText);
            Assert.Equal("b", history.GetNextQuery().SearchText);
            // Past the last entry, GetNextQuery also gives null.
            Assert.Null(history.GetNextQuery());

            // A new search after stepping back drops what was ahead.
            history.GetPreviousQuery();
            var artist = _storage.GetArtist("Kestrel Dunes");
            // Appended while "a" is current, so "b" is dropped and "c" now follows "a".
            history.AppendQuery(artist, null, "c");
            Assert.False(history.HasNext);
            Assert.Equal("a", history.GetPreviousQuery().SearchText);
            Assert.Same(artist, history.GetNextQuery().Artist);
        }

        [Fact]
        public void SuggestorReturnsArtistsAndTracksForAPrefixOffTheCallingThread()
        {
            var suggestor = new LastfmSuggestor(null);
            var done = new ManualResetEventSlim();
            string query = null;
            List<Interface.Common> suggestions = null;
            int thread = 0;
            // Raised with the query and the list once the lookup finishes. The handler records its
            // thread to show the event is not raised on the test thread.
            suggestor.SuggestionsUpdated += (sender, q, list) =>
            {
                query = q;
                suggestions = list;
                thread = Thread.CurrentThread.ManagedThreadId;
                done.Set();
            };

            suggestor.GetSuggestions("harb");

            Assert.True(done.Wait(10000));
            Assert.Equal("harb", query);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
            Assert.Equal("Velvet Harbor", ((Interface.Artist)suggestions[0]).ArtistName);
            var tracks = suggestions.OfType<Interface.Track>().ToList();
            Assert.Equal(5, tracks.Count);
            // A track suggestion prints as "artist - title", the same form as the site's
            // completions.
            Assert.Equal("Velvet Harbor - Salt on the Window", tracks[0].ToString());

            // Choosing the track suggestion searches its text.
            _searcher.StartNewSearch(tracks[0].ToString());
            WaitFor("completed");
            Assert.Equal("Salt on the Window", _searcher.SearchResult.Tracks.Single().Name);
        }

        [Fact]
        public void ObserverHasANewArtistsAlbumsTracksAndCoversLoadedAndTheArtistRowCountsTheAlbums()
        {
            // A loader of its own, so the AlbumProcessed counts come only from this test.
            var loader = new AdditionalInfoLoader(_storage);
            var processed = new List<string>();
            loader.AlbumProcessed += (s, a) =>
            {
                // The lock keeps adds from overlapping if the event is raised on more than one
                // thread.
                lock (processed)
                    processed.Add(a.Name + (a.IsFull && a.Tracks.Count > 0 ? " full" : " not full"));
            };
            // The observer is not kept. The test expects it to react to artists that the storage
            // creates from here on.
            new StorageObserver(_storage, loader, new CoverDownloadManager());

            var artist = _storage.GetArtist("Mira Solenne");
            // The row is made before the albums load, so its count shows that it follows albums
            // added later.
            var row = new ArtistViewModel(artist);

            var deadline = DateTime.Now.AddSeconds(10);
            // Polls every 50 ms for up to 10 seconds until the artist's cover is there, both
            // albums are full and have covers, and two albums have been processed.
            while (!(artist.Cover != null && artist.Albums.Count == 2 && artist.Albums.All(a => a.IsFull && a.Cover != null) && processed.Count == 2))
            {
                Assert.True(DateTime.Now < deadline, "not loaded");
                Thread.Sleep(50);
            }
            Assert.Equal(4, artist.Cover.Width);
            Assert.Equal(new[] { 2009, 2013 }, artist.Albums.Select(a => a.Year));
            // Sorted, since the two albums may be processed in either order.
            Assert.Equal(new[] { "Glass Orchard full", "Paper Comets full" }, processed.OrderBy(p => p));
            Assert.Equal(2, row.AlbumsCount);
        }

        [Fact]
        public void TheArtistRowPassesOnTheClicksOfATrackAddedLater()
        {
            var artist = _storage.GetArtist("Kestrel Dunes");
            var album = _storage.GetAlbum("Sand Clock", artist);
            // One track exists before the row is made; the second is added after it.
            album.Tracks.Add(new Track("Dune", artist, album, TimeSpan.FromSeconds(100)));
            var row = new ArtistViewModel(artist);
            object clicked = null;
            row.AlbumNameClicked += (s, e) => clicked = s;

            album.Tracks.Add(new Track("Sand Clock", artist, album, TimeSpan.FromSeconds(100)));

            // The row's second track entry is the one added later. Its command must raise the
            // row's AlbumNameClicked with that entry as the sender.
            row.Tracks[1].AlbumNameClickedCommand.Execute(null);
            Assert.Same(row.Tracks[1], clicked);
        }
    }
}
