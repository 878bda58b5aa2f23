using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolraVio.BassPlayer;
using SolraVio.Interface;

namespace SolraVio.LocalMusicStorage
{
    /// <summary>
    /// Finds a track among local files: the file the track names in its Url, and the imported
    /// files of the same name and artist. Each file becomes a token with the path as its Url and
    /// Rank 1. Events come on a pool thread.
    /// </summary>
    public class LocalMusicSearcher : TokenSearcher
    {
        private readonly object _contentProviderId;

        public LocalMusicSearcher(string contentProviderId)
        {
            _contentProviderId = contentProviderId;
        }

        protected override List<ITrackToken> FindTokens(Track track)
        {
            var files = new List<string>();
            if (IsPlayableFile(track.Url))
                files.Add(track.Url);

            using (var service = FileSearcherService.Create())
            {
                string artistName = track.RelatedArtist != null ? track.RelatedArtist.ArtistName : null;
                files.AddRange(service.Find(track.TrackName, artistName).Select(t => t.FilePath).Where(IsPlayableFile));
            }

            return files.Distinct(StringComparer.OrdinalIgnoreCase).Select(file => (ITrackToken)new TrackToken
            {
                Url = file,
                Duration = track.Duration,
                ContentProviderId = _contentProviderId,
                Rank = 1
            }).ToList();
        }

        private static bool IsPlayableFile(string path)
        {
            return !string.IsNullOrEmpty(path) && !path.Contains("://") && File.Exists(path) &&
                   BassPlayerWrapper.SupportedAudioFileFormats.Contains(Path.GetExtension(path));
        }
    }
}
