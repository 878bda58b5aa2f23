using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolraVio.BassPlayer;
using SolraVio.Interface;

namespace SolraVio.LocalMusicStorage
{
    /// <summary>
    /// Finds a track among local files: the file the track names in its Url, and the imported
    /// files of the same name and artist. Each file becomes a token with the path as its Url and
    /// Rank 1. Events come on a pool thread.
    /// </summary>
    public class LocalMusicSearcher : ISearcher
    {
        private readonly object _contentProviderId;
        private int _request;
        private bool _isSearching;

        public LocalMusicSearcher(string contentProviderId)
        {
            _contentProviderId = contentProviderId;
        }

        public event SearchCompletedEventHandler Completed;

        public event EventHandler ErrorOccured;

        public event EventHandler Cancelled;

        public bool IsSearching
        {
            get { return _isSearching; }
        }

        public void StartSearch(Track track)
        {
            int request = Interlocked.Increment(ref _request);
            _isSearching = true;
            ThreadPool.QueueUserWorkItem(o => Search(request, track));
        }

        public void CancelSearch()
        {
            Interlocked.Increment(ref _request);
            if (!_isSearching)
                return;
            _isSearching = false;
            var handler = Cancelled;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void Search(int request, Track track)
        {
            var files = new List<string>();
            if (IsPlayableFile(track.Url))
                files.Add(track.Url);

            using (var service = FileSearcherService.Create())
            {
                string artistName = track.RelatedArtist != null ? track.RelatedArtist.ArtistName : null;
                files.AddRange(service.Find(track.TrackName, artistName).Select(t => t.FilePath).Where(IsPlayableFile));
            }

            var tokens = files.Distinct(StringComparer.OrdinalIgnoreCase).Select(file => (ITrackToken)new TrackToken
            {
                Url = file,
                Duration = track.Duration,
                ContentProviderId = _contentProviderId,
                Rank = 1
            }).ToList();

            if (request != _request)
                return;
            _isSearching = false;
            var handler = Completed;
            if (handler != null)
                handler(this, tokens);
        }

        private static bool IsPlayableFile(string path)
        {
            return !string.IsNullOrEmpty(path) && !path.Contains("://") && File.Exists(path) &&
                   BassPlayerWrapper.SupportedAudioFileFormats.Contains(Path.GetExtension(path));
        }
    }
}
