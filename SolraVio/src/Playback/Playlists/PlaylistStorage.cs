/*
 * Maps each playlist to its file path and to the list index last written into that file. Both maps
 * and the folder path sit under one lock shared by Save and DeleteFile. Changes arrive through
 * three hooks: the list's CollectionChanged, each playlist's PropertyChanged and each track
 * collection's CollectionChanged, and all of them end in Save. After any change to the list,
 * SaveMovedPlaylists rewrites only the files whose stored index no longer matches the playlist's
 * place. Nothing is written before BindToFolder sets the folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NLog;
using SolraVio.LocalMusicStorage;
using SolraVio.Models;
using SolraVio.Models.MusicInfo;

namespace SolraVio.Playback.Playlists
{
    /// <summary>
    /// Keeps the playlists, each in its own XML file (*.playlist) of the bound folder. Once bound,
    /// a playlist is saved whenever it, its tracks or its place in Playlists change, and the file
    /// of a removed playlist is deleted. Each file holds the playlist's place, so Playlists comes
    /// back in the same order. Other files and folders of the folder are left alone.
    /// </summary>
    public class PlaylistStorage
    {
        /// <summary>
        /// Serves both as the search pattern when loading and as the suffix of new file names.
        /// </summary>
        private const string FileExtension = ".playlist";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards _files, _savedIndexes and _folderPath, and serialises file writes and deletes.
        /// </summary>
        private readonly object _sync = new object();
        private readonly CoverStorage _coverStorage;
        private readonly ObservableCollection<Playlist> _playlists = new ObservableCollection<Playlist>();
        /// <summary>
        /// Filled from the file a playlist was read from or, for a new playlist, on its first save;
        /// the path is kept even if the Guid changes later.
        /// </summary>
        private readonly Dictionary<Playlist, string> _files = new Dictionary<Playlist, string>();
        /// <summary>
        /// The index written into the playlist's file. A missing entry means the playlist was never
        /// saved, which SaveMovedPlaylists treats as moved.
        /// </summary>
        private readonly Dictionary<Playlist, int> _savedIndexes = new Dictionary<Playlist, int>();
        private string _folderPath;

        /// <summary>
        /// Loaded music-info tracks take their album covers from the cover storage.
        /// </summary>
        public PlaylistStorage(CoverStorage coverStorage)
        {
            _coverStorage = coverStorage;
            // Hooked here, so playlists added before binding are already wired; Save ignores them
            // until a folder is set.
            _playlists.CollectionChanged += OnPlaylistsChanged;
        }

        public ObservableCollection<Playlist> Playlists
        {
            get { return _playlists; }
        }

        /// <summary>
        /// Creates the folder when missing, adds the playlists of its files to Playlists in their
        /// stored order and from then on keeps the files up to date. The paths of playlist files
        /// that cannot be read go to invalidPlaylists.
        /// </summary>
        public void BindToFolder(string folderPath, out List<string> invalidPlaylists)
        {
            Directory.CreateDirectory(folderPath);
            invalidPlaylists = new List<string>();
            // The index, playlist and path of each readable file, kept aside so the list can be
            // filled in index order.
            var loaded = new List<Tuple<int, Playlist, string>>();

            foreach (string file in Directory.GetFiles(folderPath, "*" + FileExtension))
            {
                try
                {
                    var root = XDocument.Load(file).Root;
                    // A missing or non-integer Index, a bad Guid, malformed XML or an unreadable
                    // track all throw here. Any of these puts the file in invalidPlaylists instead
                    // of the list.
                    loaded.Add(Tuple.Create((int)root.Attribute("Index"), ReadPlaylist(root), file));
                }
                catch (Exception e)
                {
                    Log.Warn("Playlist file {0} not read: {1}", file, e.Message);
                    invalidPlaylists.Add(file);
                }
            }

            lock (_sync)
            {
                _folderPath = folderPath;
                // The maps are filled before the playlists join the list, so the save pass run by
                // each Add finds the loaded file and its stored index.
                foreach (var item in loaded.OrderBy(i => i.Item1))
                {
                    _files[item.Item2] = item.Item3;
                    _savedIndexes[item.Item2] = item.Item1;
                }
            }

            // Playlists added before binding are saved by the first pass over the list.
            foreach (var item in loaded.OrderBy(i => i.Item1))
            {
                // Each Add hooks the playlist and runs SaveMovedPlaylists. For example, files
                // stored with indexes 2 and 5 land at places 0 and 1 of an empty list; both
                // indexes differ from those places, so both files are rewritten.
                _playlists.Add(item.Item2);
            }
            // Covers playlists that were in the list before binding when no file was loaded, since
            // no Add then ran a pass with the folder set.
            SaveMovedPlaylists();
        }

        private void OnPlaylistsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.OldItems != null)
            {
                foreach (Playlist playlist in args.OldItems)
                {
                    // A playlist held twice in the list keeps its file and handlers until its last
                    // copy is removed.
                    if (!_playlists.Contains(playlist))
                    {
                        playlist.PropertyChanged -= OnPlaylistChanged;
                        playlist.Tracks.CollectionChanged -= OnTracksChanged;
                        DeleteFile(playlist);
                    }
                }
            }
            if (args.NewItems != null)
            {
                foreach (Playlist playlist in args.NewItems)
                {
                    playlist.PropertyChanged += OnPlaylistChanged;
                    playlist.Tracks.CollectionChanged += OnTracksChanged;
                }
            }
            // Runs on every change, Move included, because an insert, removal or move shifts the
            // places of later playlists.
            SaveMovedPlaylists();
        }

        private void OnPlaylistChanged(object sender, PropertyChangedEventArgs args)
        {
            Save((Playlist)sender);
        }

        private void OnTracksChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // The sender is the track collection, so its playlist is found by reference; a
            // collection whose playlist is no longer listed saves nothing.
            var playlist = _playlists.FirstOrDefault(p => p.Tracks == sender);
            if (playlist != null)
            {
                Save(playlist);
            }
        }

        /// <summary>
        /// Saves every playlist whose place differs from the one in its file, new ones included.
        /// </summary>
        private void SaveMovedPlaylists()
        {
            // For example, inserting N at place 0 of [A, B] gives [N, A, B]. N has no saved index,
            // and A and B had stored 0 and 1, so all three files are written.
            var playlists = _playlists.ToList();
            for (int i = 0; i < playlists.Count; i++)
            {
                int savedIndex;
                lock (_sync)
                {
                    // The lock is held only for the check and released before Save, which takes it
                    // again.
                    if (_savedIndexes.TryGetValue(playlists[i], out savedIndex) && savedIndex == i)
                    {
                        continue;
                    }
                }
                Save(playlists[i]);
            }
        }

        private void Save(Playlist playlist)
        {
            lock (_sync)
            {
                int index = _playlists.IndexOf(playlist);
                // Before binding, or for a playlist no longer in the list, nothing is written and
                // no path is assigned.
                if (_folderPath == null || index < 0)
                {
                    return;
                }

                string file;
                if (!_files.TryGetValue(playlist, out file))
                {
                    // New files are named after the playlist's Guid; a loaded playlist keeps the
                    // file it was read from.
                    file = Path.Combine(_folderPath, playlist.Guid + FileExtension);
                    _files[playlist] = file;
                }

                try
                {
                    WritePlaylist(playlist, index).Save(file);
                    // Set only after a successful write, so a playlist whose first save failed
                    // stays without an index and is tried again by the next pass.
                    _savedIndexes[playlist] = index;
                }
                catch (Exception e)
                {
                    // Logged and swallowed, so one failing file does not stop a save pass or the
                    // change that triggered it.
                    Log.Warn("Playlist {0} not saved: {1}", playlist.Name, e.Message);
                }
            }
        }

        private void DeleteFile(Playlist playlist)
        {
            lock (_sync)
            {
                string file;
                // A playlist never saved has no file, so there is nothing to delete.
                if (_files.TryGetValue(playlist, out file))
                {
                    File.Delete(file);
                    _files.Remove(playlist);
                    _savedIndexes.Remove(playlist);
                }
            }
        }

        private static XDocument WritePlaylist(Playlist playlist, int index)
        {
            var root = new XElement("Playlist",
                new XAttribute("Name", playlist.Name ?? string.Empty),
                new XAttribute("Guid", playlist.Guid),
                new XAttribute("Index", index));

            // Local entries store only the path; other tracks store their tag fields. No cover is
            // stored.
            foreach (var track in playlist.Tracks.ToList())
            {
                if (track.LocalTrack != null)
                {
                    root.Add(new XElement("LocalTrack", new XAttribute("Path", track.LocalTrack.FilePath)));
                }
                else
                {
                    var element = new XElement("Track",
                        new XAttribute("Name", track.Name ?? string.Empty),
                        new XAttribute("Duration", track.Duration),
                        new XAttribute("Year", track.AlbumYear));
                    // Left out when null, so ReadPlaylist can tell a missing artist or album from
                    // an empty name.
                    if (track.ArtistName != null)
                    {
                        element.Add(new XAttribute("Artist", track.ArtistName));
                    }
                    if (track.AlbumName != null)
                    {
                        element.Add(new XAttribute("Album", track.AlbumName));
                    }
                    root.Add(element);
                }
            }
            return new XDocument(root);
        }

        private Playlist ReadPlaylist(XElement root)
        {
            var playlist = new Playlist
            {
                Name = (string)root.Attribute("Name"),
                Guid = (Guid)root.Attribute("Guid")
            };

            foreach (var element in root.Elements())
            {
                if (element.Name == "LocalTrack")
                {
                    playlist.Tracks.Add(new PlaylistTrack(new LocalTrack((string)element.Attribute("Path"))));
                    continue;
                }

                string artistName = (string)element.Attribute("Artist");
                string albumName = (string)element.Attribute("Album");
                var artist = artistName != null ? new Artist(artistName) : null;
                // Year is read only for an album; a Track element with an Album but no Year
                // throws, and the file is reported invalid.
                var album = albumName != null ? new Album(albumName, artist) { Year = (int)element.Attribute("Year") } : null;
                var track = new PlaylistTrack(new Track((string)element.Attribute("Name"), artist, album, (TimeSpan)element.Attribute("Duration")));
                if (albumName != null)
                {
                    // Files hold no covers, so they come from the cover storage at load time.
                    // These Adds happen before the storage hooks the playlist, so they save
                    // nothing.
                    track.AlbumCover = _coverStorage.GetCover(albumName, artistName);
                }
                playlist.Tracks.Add(track);
            }
            return playlist;
        }
    }
}
