using System.Collections.Generic;
using SolraVio.Models.MusicInfo;

namespace SolraVio.Miscellaneous
{
    /// <summary>
    /// The searches made, for Back and Forward. Appending after stepping back drops the queries
    /// that were ahead.
    /// </summary>
    public class SearchQueryHistory
    {
        /// <summary>
        /// One search: its scope (an artist, or an album, or neither) and its text.
        /// </summary>
        public class SearchQuery
        {
            public SearchQuery(Artist artist, Album album, string searchText)
            {
                Artist = artist;
                Album = album;
                SearchText = searchText;
            }

            public Artist Artist { get; private set; }

            public Album Album { get; private set; }

            public string SearchText { get; private set; }
        }

        private readonly List<SearchQuery> _queries = new List<SearchQuery>();
        private int _current = -1;

        public bool HasPrevious
        {
            get { return _current > 0; }
        }

        public bool HasNext
        {
            get { return _current < _queries.Count - 1; }
        }

        /// <summary>
        /// Records a search after the current one and makes it current.
        /// </summary>
        public void AppendQuery(Artist artist, Album album, string searchText)
        {
            _queries.RemoveRange(_current + 1, _queries.Count - _current - 1);
            _queries.Add(new SearchQuery(artist, album, searchText));
            _current = _queries.Count - 1;
        }

        /// <summary>
        /// Steps back and returns that query; null, without moving, at the first one.
        /// </summary>
        public SearchQuery GetPreviousQuery()
        {
            if (!HasPrevious)
                return null;
            _current--;
            return _queries[_current];
        }

        /// <summary>
        /// Steps forward and returns that query; null, without moving, at the last one.
        /// </summary>
        public SearchQuery GetNextQuery()
        {
            if (!HasNext)
                return null;
            _current++;
            return _queries[_current];
        }
    }
}
