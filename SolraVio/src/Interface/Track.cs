/*
 * Defines the track model and the contract for finding playable sources for a track. An ISearcher
 * takes a Track and reports the outcome through events: Completed delivers ranked ITrackToken
 * results, and ErrorOccured and Cancelled report the other outcomes. TrackToken is the concrete
 * result, with URL, duration and embedding details.
 */
using System.Collections.Generic;

namespace SolraVio.Interface
{
    public enum SourceSite
    {
        VK,
        YOUTUBE
    }

    public class ErrorEventArgs : System.EventArgs
    {
        public readonly System.Exception Exception;

        public ErrorEventArgs(System.Exception exception)
        {
            Exception = exception;
        }
    }

    public delegate void SearchCompletedEventHandler(
        object sender, IEnumerable<ITrackToken> result);

    public interface ISearcher
    {
        void StartSearch(Track track);

        void CancelSearch();

        bool IsSearching { get; }

        event SearchCompletedEventHandler Completed;

        event System.EventHandler ErrorOccured;

        event System.EventHandler Cancelled;
    }

    public class Track : Common
    {
        private int _duration;

        public string TrackName { get; set; }

        public Artist RelatedArtist { get; set; }

        /// <summary>
        /// Starts as an empty Album, so it is non-null by default, unlike RelatedArtist, which
        /// ToString dereferences.
        /// </summary>
        public Album RelatedAlbum = new Album();

        public int Duration
        {
            get
            {
                // Values up to 1000 are taken as seconds and returned unchanged. Larger values are
                // treated as milliseconds: 245000 gives 245, and 1001 gives 1 by integer division.
                if (_duration <= 1000)
                    return _duration;

                return _duration/1000;
            }
            set { _duration = value; }
        }

        public override string ToString()
        {
            return RelatedArtist.ArtistName + " - " + TrackName;
        }
    }

    public interface ITrackToken
    {
        object ContentProviderId { get; set; }

        double Rank { get; set; }
    }

    public class TrackToken : ITrackToken
    {
        public string Url { get; set; }

        public long Duration { get; set; }

        public bool AllowEmbed { get; set; }

        public bool IsCopyrightVideo { get; set; }

        public Dictionary<string, string> EmbedNameValueParam { get; set; }

        public object ContentProviderId { get; set; }

        public double Rank { get; set; }
    }
}
