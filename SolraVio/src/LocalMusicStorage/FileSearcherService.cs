using System;
using System.Collections.Generic;
using System.Linq;

namespace SolraVio.LocalMusicStorage
{
    /// <summary>
    /// The register of the local files the user imported, shared by every instance, where
    /// LocalMusicSearcher looks a track up by name and artist.
    /// </summary>
    public class FileSearcherService : IDisposable
    {
        private static readonly List<LocalTrack> _tracks = new List<LocalTrack>();

        private FileSearcherService()
        {
        }

        public static FileSearcherService Create()
        {
            return new FileSearcherService();
        }

        /// <summary>
        /// Registers the tracks; a file already registered is skipped.
        /// </summary>
        public void AddLocalTracks(IEnumerable<LocalTrack> tracks)
        {
            lock (_tracks)
            {
                foreach (var track in tracks)
                {
                    if (!_tracks.Any(t => string.Equals(t.FilePath, track.FilePath, StringComparison.OrdinalIgnoreCase)))
                        _tracks.Add(track);
                }
            }
        }

        /// <summary>
        /// The registered tracks of this name and artist, ignoring case.
        /// </summary>
        public List<LocalTrack> Find(string name, string artistName)
        {
            lock (_tracks)
            {
                return _tracks.Where(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase) &&
                                          string.Equals(t.ArtistName, artistName, StringComparison.OrdinalIgnoreCase))
                              .ToList();
            }
        }

        /// <summary>
        /// The register outlives the instance, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
