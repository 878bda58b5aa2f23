/*
 * Two sides share one queue. Event handlers on the caller's thread fill it, and a single
 * background thread drains it. The queue object is both the lock and the monitor that the two
 * sides wait on and pulse. The constructor hooks the storage's list before walking the playlists
 * already in it, then starts the thread. A local track can be queued a second time when it raises
 * "All", so its lookup can use the names it has by then.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using SolraVio.Models;

namespace SolraVio.Playback.Playlists
{
    /// <summary>
    /// Finds, on a background thread, the covers of playlist tracks that have none: tracks of the
    /// storage's playlists are queued when they are added, and local tracks again once their tags
    /// are read ("All"). Each queued track is looked up once through the cover provider.
    /// </summary>
    public class PlaylistCoverValidator
    {
        /// <summary>
        /// Called only from the background thread.
        /// </summary>
        private readonly CoverProvider _provider;
        /// <summary>
        /// Guarded by locking on itself; Wait and Pulse on the same object wake the thread when
        /// tracks arrive or on stop.
        /// </summary>
        private readonly Queue<PlaylistTrack> _queue = new Queue<PlaylistTrack>();
        /// <summary>
        /// Read and written only under the queue lock; once true, Validate returns even if tracks
        /// are still queued.
        /// </summary>
        private bool _isStopped;

        public PlaylistCoverValidator(PlaylistStorage storage, CoverProvider provider)
        {
            _provider = provider;
            storage.Playlists.CollectionChanged += OnPlaylistsChanged;
            foreach (var playlist in storage.Playlists)
            {
                Watch(playlist);
            }

            // A background thread does not keep the process alive; it runs until StopValidation.
            new Thread(Validate) { IsBackground = true, Name = "PlaylistCoverValidator" }.Start();
        }

        /// <summary>
        /// Ends the background thread once the track in hand is done; queued tracks are dropped.
        /// </summary>
        public void StopValidation()
        {
            lock (_queue)
            {
                _isStopped = true;
                _queue.Clear();
                // Wakes the thread if it waits on an empty queue, so it sees the flag and returns.
                Monitor.Pulse(_queue);
            }
        }

        private void OnPlaylistsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only additions are followed: Remove, Move, Replace and Reset of playlists are
            // ignored.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Playlist playlist in args.NewItems)
                {
                    Watch(playlist);
                }
            }
        }

        private void Watch(Playlist playlist)
        {
            playlist.Tracks.CollectionChanged += OnTracksChanged;
            // Queues the tracks already in the playlist, so loaded playlists get covers too.
            Enqueue(playlist.Tracks);
        }

        private void OnTracksChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // A Replace puts the new item in NewItems, so it is queued like an Add; removed tracks
            // stay queued and are skipped in Validate when their Playlist is null.
            if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace)
            {
                Enqueue(args.NewItems);
            }
        }

        private void Enqueue(IEnumerable tracks)
        {
            lock (_queue)
            {
                foreach (PlaylistTrack track in tracks)
                {
                    if (track.LocalTrack != null)
                    {
                        // Removing before adding keeps at most one handler per track when the same
                        // track is queued again.
                        track.PropertyChanged -= OnTrackPropertyChanged;
                        track.PropertyChanged += OnTrackPropertyChanged;
                    }
                    _queue.Enqueue(track);
                }
                Monitor.Pulse(_queue);
            }
        }

        private void OnTrackPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Unhooked first, so "All" triggers the extra lookup only once per track.
            if (args.PropertyName == "All")
            {
                ((PlaylistTrack)sender).PropertyChanged -= OnTrackPropertyChanged;
                // sender is an object, so this array is object[]; Enqueue casts each item back to
                // PlaylistTrack.
                Enqueue(new[] { sender });
            }
        }

        private void Validate()
        {
            while (true)
            {
                PlaylistTrack track;
                lock (_queue)
                {
                    // Loops on the condition, so a wake-up that still finds the queue empty waits
                    // again.
                    while (_queue.Count == 0 && !_isStopped)
                    {
                        Monitor.Wait(_queue);
                    }
                    if (_isStopped)
                    {
                        return;
                    }
                    // Taken under the lock; the lookup below runs outside it, so Enqueue is not
                    // held up by the provider.
                    track = _queue.Dequeue();
                }

                // Tracks removed from their playlist meanwhile are skipped.
                if (track.AlbumCover == null && track.Playlist != null && !string.IsNullOrEmpty(track.AlbumName))
                {
                    // A null result leaves the cover unset, and the track is not retried unless it
                    // is queued again. The assignment raises the track's "AlbumCover" change on
                    // this thread.
                    var cover = _provider.GetCover(track.AlbumName, track.ArtistName);
                    if (cover != null)
                    {
                        track.AlbumCover = cover;
                    }
                }
            }
        }
    }
}
