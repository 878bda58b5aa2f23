using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using NLog;
using SolraVio.LocalMusicStorage;

namespace SolraVio.PlaylistParser
{
    /// <summary>
    /// Makes a local track of every existing file its source names. Playlist files are read by
    /// family: foobar2000 playlists (.fpl) as binary with "file://" strings; any file beginning
    /// with '&lt;' as XML (asx, wpl, zpl, smi, smil, xspf, vlc), taking src, href and location
    /// attributes and location elements; every other as text lines (m3u, m3u8, pls, kpl, aimppl,
    /// plc, vlc), taking each line, or the value of a key naming a file (File1=, 1*file=).
    /// Relative paths are taken from the playlist's folder; entries that are no existing file,
    /// such as web addresses and the other keys, are skipped.
    /// </summary>
    public class PlaylistParser : IPlaylistParser
    {
        /// <summary>
        /// The playlist formats the parser reads.
        /// </summary>
        public static class SupportedPlaylistFormats
        {
            /// <summary>
            /// The extensions of the supported playlist files, with the dot, in any case.
            /// </summary>
            public static readonly HashSet<string> HashFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".m3u", ".m3u8", ".asx", ".fpl", ".kpl", ".wpl", ".aimppl", ".plc", ".pls", ".vlc", ".zpl", ".xspf", ".smi", ".smil"
            };
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly Regex KeyValue = new Regex(@"^([^=\\/:.]+)=(.*)$");
        private static readonly HashSet<string> XmlFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "src", "href", "location" };

        private readonly Func<IEnumerable<string>> _readFiles;
        private readonly ObservableCollection<LocalTrack> _tracks = new ObservableCollection<LocalTrack>();

        /// <summary>
        /// The source gives the full paths of the files; it is called on the parsing thread.
        /// </summary>
        internal PlaylistParser(Func<IEnumerable<string>> readFiles)
        {
            _readFiles = readFiles;
        }

        public ObservableCollection<LocalTrack> Tracks
        {
            get { return _tracks; }
        }

        public event Action<object> Completed;

        public event EventHandler<PlaylistParserErrorOccurredEventArgs> ErrorOccurred;

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(state => Parse());
        }

        private void Parse()
        {
            try
            {
                foreach (string file in _readFiles())
                {
                    if (file != null && File.Exists(file))
                    {
                        _tracks.Add(new LocalTrack(file));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Parsing failed: {0}", e.Message);
                var errorHandler = ErrorOccurred;
                if (errorHandler != null)
                {
                    errorHandler(this, new PlaylistParserErrorOccurredEventArgs());
                }
                return;
            }

            var handler = Completed;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// The full paths of the entries of the playlist file; entries that are no local path
        /// give null.
        /// </summary>
        internal static IEnumerable<string> ReadPlaylist(string playlistFile)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(playlistFile));
            byte[] bytes = File.ReadAllBytes(playlistFile);
            IEnumerable<string> entries;

            if (string.Equals(Path.GetExtension(playlistFile), ".fpl", StringComparison.OrdinalIgnoreCase))
            {
                entries = Encoding.UTF8.GetString(bytes).Split('\0')
                    .Where(s => s.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    .Select(s => s.Substring("file://".Length));
            }
            else
            {
                string text = Decode(bytes);
                entries = text.TrimStart().StartsWith("<") ? ReadXml(text) : ReadLines(text);
            }

            return entries.Select(entry => ToFullPath(entry, folder)).ToList();
        }

        /// <summary>
        /// UTF-16 when a UTF-16 byte order mark says so; else UTF-8 (with or without a byte order
        /// mark) when the bytes are valid UTF-8, else the system's ANSI code page, as older m3u
        /// files use.
        /// </summary>
        private static string Decode(byte[] bytes)
        {
            if (bytes.Length >= 2 && ((bytes[0] == 0xFF && bytes[1] == 0xFE) || (bytes[0] == 0xFE && bytes[1] == 0xFF)))
            {
                return (bytes[0] == 0xFF ? Encoding.Unicode : Encoding.BigEndianUnicode).GetString(bytes, 2, bytes.Length - 2);
            }
            try
            {
                return new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
            }
            catch (DecoderFallbackException)
            {
                return Encoding.Default.GetString(bytes);
            }
        }

        private static IEnumerable<string> ReadXml(string text)
        {
            foreach (var element in XDocument.Parse(text).Descendants())
            {
                foreach (var attribute in element.Attributes().Where(a => XmlFileNames.Contains(a.Name.LocalName)))
                {
                    yield return attribute.Value;
                }
                if (!element.HasElements && string.Equals(element.Name.LocalName, "location", StringComparison.OrdinalIgnoreCase))
                {
                    yield return element.Value;
                }
            }
        }

        private static IEnumerable<string> ReadLines(string text)
        {
            foreach (string rawLine in text.Split('\r', '\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == '#' || line[0] == '[')
                {
                    continue;
                }

                var match = KeyValue.Match(line);
                if (match.Success)
                {
                    if (match.Groups[1].Value.IndexOf("file", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        yield return match.Groups[2].Value;
                    }
                }
                else
                {
                    // AIMP lists put the title and other fields after the path, split by '|'.
                    yield return line.Split('|')[0];
                }
            }
        }

        /// <summary>
        /// The full local path of an entry: file URIs are decoded, relative paths are taken from
        /// the playlist's folder. Null for web addresses and text that is no path.
        /// </summary>
        private static string ToFullPath(string entry, string folder)
        {
            entry = entry.Trim();
            Uri uri;
            if (entry.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(entry, UriKind.Absolute, out uri))
            {
                return uri.LocalPath;
            }
            if (entry.Length == 0 || entry.Contains("://"))
            {
                return null;
            }

            try
            {
                return Path.GetFullPath(Path.Combine(folder, entry));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
