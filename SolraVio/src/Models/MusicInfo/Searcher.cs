using System;
using System.Collections.ObjectModel;
using System.Threading;
using Newtonsoft.Json.Linq;
using NLog;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Searches the music-info service for tracks, albums and artists, page by page, and fills
    /// SearchResult from a worker thread. Every search and every "more" request raises its
    /// completion event on its worker thread, unless StopSearch or Reset comes first: those raise
    /// SearchCanceled once for all the requests still running, on the caller's thread, and never
    /// wait for a worker, so a worker held up by a result handler cannot block them; what a
    /// stopped worker still loads is dropped.
    /// </summary>
    public class Searcher
    {
        private const int PageSize = 10;
        private const int TrackKind = 0;
        private const int AlbumKind = 1;
        private const int ArtistKind = 2;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Storage _storage;
        private readonly AdditionalInfoLoader _loader;
        private readonly MusicInfoClient _client = new MusicInfoClient();
        private readonly object _sync = new object();
        private readonly int[] _pages = new int[3];

        private SearchResult _searchResult = new SearchResult();
        private volatile int _generation;
        private int _running;
        private string _text;
        private Artist _artist;
        private Album _album;

        public event EventHandler SearchCanceled;
        public event EventHandler SearchCompleted;
        public event EventHandler FindMoreTracksCompleted;
        public event EventHandler FindMoreAlbumsCompleted;
        public event EventHandler FindMoreArtistsCompleted;

        public Searcher(Storage storage, AdditionalInfoLoader loader)
        {
            _storage = storage;
            _loader = loader;
        }

        /// <summary>
        /// What the current search has found; a new object after every Reset.
        /// </summary>
        public SearchResult SearchResult
        {
            get { return _searchResult; }
        }

        #region Searching

        /// <summary>
        /// Searches everything for the text.
        /// </summary>
        public void StartNewSearch(string text)
        {
            Start(text, null, null);
        }

        /// <summary>
        /// Searches the artist's tracks and albums for the text; a blank text finds them all.
        /// </summary>
        public void StartNewSearch(string text, Artist artist)
        {
            Start(text, artist, null);
        }

        /// <summary>
        /// Searches the album's tracks for the text; a blank text finds them all.
        /// </summary>
        public void StartNewSearch(string text, Album album)
        {
            Start(text, null, album);
        }

        public void FindMoreTracks()
        {
            FindMore(TrackKind, () => FindMoreTracksCompleted);
        }

        public void FindMoreAlbums()
        {
            FindMore(AlbumKind, () => FindMoreAlbumsCompleted);
        }

        public void FindMoreArtists()
        {
            FindMore(ArtistKind, () => FindMoreArtistsCompleted);
        }

        /// <summary>
        /// Stops the running search and "more" requests and raises SearchCanceled once if any was
        /// running. Their workers add nothing more and raise nothing.
        /// </summary>
        public void StopSearch()
        {
            bool wasRunning;
            lock (_sync)
            {
                wasRunning = _running > 0;
                _running = 0;
                _generation++;
            }
            var handler = SearchCanceled;
            if (wasRunning && handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops any search and starts a fresh, empty SearchResult.
        /// </summary>
        public void Reset()
        {
            StopSearch();
            lock (_sync)
            {
                _searchResult = new SearchResult();
                _text = null;
                _artist = null;
                _album = null;
            }
        }

        #endregion

        #region Workers

        /// <summary>
        /// What one worker needs, taken when it starts.
        /// </summary>
        private sealed class Job
        {
            public int Generation;
            public SearchResult Result;
            public string Text;
            public Artist Artist;
            public Album Album;
        }

        private void Start(string text, Artist artist, Album album)
        {
            StopSearch();
            Job job;
            lock (_sync)
            {
                _text = text;
                _artist = artist;
                _album = album;
                for (int kind = 0; kind < _pages.Length; kind++)
                    _pages[kind] = 1;
                job = NewJob();
            }
            Run(job, () =>
            {
                for (int kind = 0; kind < _pages.Length; kind++)
                    LoadPage(job, kind, 1);
            }, () => SearchCompleted);
        }

        private void FindMore(int kind, Func<EventHandler> completed)
        {
            Job job;
            int page;
            lock (_sync)
            {
                page = ++_pages[kind];
                job = NewJob();
            }
            Run(job, () => LoadPage(job, kind, page), completed);
        }

        private Job NewJob()
        {
            _running++;
            return new Job { Generation = _generation, Result = _searchResult, Text = _text, Artist = _artist, Album = _album };
        }

        private void Run(Job job, Action work, Func<EventHandler> completed)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Music-info search failed");
                }
                bool current;
                lock (_sync)
                {
                    current = job.Generation == _generation;
                    if (current)
                        _running--;
                }
                var handler = completed();
                if (current && handler != null)
                    handler(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Loads one page of one kind: its total first, then its items one by one, as long as the
        /// job's search is still the current one.
        /// </summary>
        private void LoadPage(Job job, int kind, int page)
        {
            string artistName = job.Artist != null ? job.Artist.Name :
                                job.Album != null && job.Album.Artist != null ? job.Album.Artist.Name : null;
            string albumName = job.Album != null ? job.Album.Name : null;
            var data = _client.Search(kind == TrackKind ? "track" : kind == AlbumKind ? "album" : "artist",
                                      job.Text, page, PageSize, artistName, albumName);
            if (job.Generation != _generation)
                return;
            int total = (int)data["total"];
            var result = job.Result;
            if (kind == TrackKind)
            {
                result.TotalTrackEntriesFound = total;
                AddItems(job, data, result.Tracks, item => MusicInfoClient.ToTrack(_storage, item));
            }
            else if (kind == AlbumKind)
            {
                result.TotalAlbumEntriesFound = total;
                AddItems(job, data, result.Albums, item =>
                {
                    var album = MusicInfoClient.ToAlbum(_storage, item);
                    _loader.Load(album, true);
                    return album;
                });
            }
            else
            {
                result.TotalArtistEntriesFound = total;
                AddItems(job, data, result.Artists, item => MusicInfoClient.ToArtist(_storage, item));
            }
        }

        private void AddItems<T>(Job job, JObject data, ObservableCollection<T> items, Func<JToken, T> convert)
        {
            foreach (var item in data["items"])
            {
                var value = convert(item);
                if (job.Generation != _generation)
                    return;
                items.Add(value);
            }
        }

        #endregion
    }
}
