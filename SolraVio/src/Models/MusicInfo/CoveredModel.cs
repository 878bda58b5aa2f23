using System.Drawing;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Base of the artist and the album: a name, and a cover the cover manager downloads once its
    /// URL is known.
    /// </summary>
    public abstract class CoveredModel : NotifyingModel
    {
        private readonly string _name;
        private Bitmap _cover;
        private string _coverUrl;

        protected CoveredModel(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The picture; null until the cover manager has downloaded it.
        /// </summary>
        public Bitmap Cover
        {
            get { return _cover; }
            set
            {
                if (_cover != value)
                {
                    _cover = value;
                    OnPropertyChanged("Cover");
                }
            }
        }

        /// <summary>
        /// Where the picture is to be downloaded from; null when the service gave none.
        /// </summary>
        public string CoverUrl
        {
            get { return _coverUrl; }
            set
            {
                if (_coverUrl != value)
                {
                    _coverUrl = value;
                    OnPropertyChanged("CoverUrl");
                }
            }
        }
    }
}
