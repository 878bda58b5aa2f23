using System;
using System.ComponentModel;
using System.IO;
using NLog;

namespace SolraVio.LocalMusicStorage
{
    /// <summary>
    /// An audio file on disk. Its tags are read with TagLib when it is made; when the file has no
    /// title, the name is the file name. A PropertyChanged handler gets "All" at once, as name,
    /// artist, album and duration are known, so that the player's import puts the track in place
    /// before the parser reports that it has finished.
    /// </summary>
    public class LocalTrack : INotifyPropertyChanged
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly string _filePath;
        private string _name;
        private string _artistName;
        private string _albumName;
        private TimeSpan _duration;

        public LocalTrack(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            _filePath = filePath;
            _name = Path.GetFileNameWithoutExtension(filePath);
            ReadTags();
        }

        /// <summary>
        /// The tags are read when the track is made and do not change, so a handler only gets
        /// "All", at once.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { value(this, new PropertyChangedEventArgs("All")); }
            remove { }
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Null when the file names no artist.
        /// </summary>
        public string ArtistName
        {
            get { return _artistName; }
        }

        /// <summary>
        /// Null when the file names no album.
        /// </summary>
        public string AlbumName
        {
            get { return _albumName; }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// A file that cannot be read keeps its file name and a zero duration.
        /// </summary>
        private void ReadTags()
        {
            try
            {
                using (var file = TagLib.File.Create(_filePath))
                {
                    if (!string.IsNullOrEmpty(file.Tag.Title))
                        _name = file.Tag.Title;
                    _artistName = file.Tag.FirstPerformer;
                    _albumName = file.Tag.Album;
                    _duration = file.Properties.Duration;
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Tags of {0} not read: {1}", _filePath, e.Message);
            }
        }
    }
}
