using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolraVio.PlaylistParser
{
    /// <summary>
    /// Makes the parser for a playlist file or for a list of audio files.
    /// </summary>
    public static class PlaylistParserCreator
    {
        /// <summary>
        /// A parser of the playlist file; throws NotSupportedException for an extension that is
        /// not a supported playlist format.
        /// </summary>
        public static IPlaylistParser Create(string playlistFile)
        {
            if (!PlaylistParser.SupportedPlaylistFormats.HashFormats.Contains(Path.GetExtension(playlistFile)))
            {
                throw new NotSupportedException("Not a supported playlist file: " + playlistFile);
            }
            return new PlaylistParser(() => PlaylistParser.ReadPlaylist(playlistFile));
        }

        /// <summary>
        /// A parser that makes a track of every audio file of the list.
        /// </summary>
        public static IPlaylistParser Create(IEnumerable<string> audioFiles)
        {
            var files = audioFiles.ToList();
            return new PlaylistParser(() => files);
        }
    }
}
