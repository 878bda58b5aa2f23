using System;
using System.Collections.Generic;
using System.Threading;

namespace SolraVio.Interface
{
    /// <summary>
    /// Base of the searchers: runs FindTokens on a pool thread and raises Completed with its
    /// tokens, or ErrorOccured when it throws. A search started while another runs replaces it.
    /// </summary>
    public abstract class TokenSearcher : ISearcher
    {
        private int _request;
        private bool _isSearching;

        public event SearchCompletedEventHandler Completed;

        public event EventHandler ErrorOccured;

        public event EventHandler Cancelled;

        public bool IsSearching
        {
            get { return _isSearching; }
        }

        public void StartSearch(Track track)
        {
            int request = Interlocked.Increment(ref _request);
            _isSearching = true;
            ThreadPool.QueueUserWorkItem(o => Search(request, track));
        }

        public void CancelSearch()
        {
            Interlocked.Increment(ref _request);
            if (!_isSearching)
                return;
            _isSearching = false;
            var handler = Cancelled;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Finds the tokens of the track; runs on a pool thread.
        /// </summary>
        protected abstract List<ITrackToken> FindTokens(Track track);

        private void Search(int request, Track track)
        {
            List<ITrackToken> tokens;
            try
            {
                tokens = FindTokens(track);
            }
            catch (Exception e)
            {
                if (request != _request)
                    return;
                _isSearching = false;
                var errorHandler = ErrorOccured;
                if (errorHandler != null)
                    errorHandler(this, new ErrorEventArgs(e));
                return;
            }

            if (request != _request)
                return;
            _isSearching = false;
            var handler = Completed;
            if (handler != null)
                handler(this, tokens);
        }
    }
}
