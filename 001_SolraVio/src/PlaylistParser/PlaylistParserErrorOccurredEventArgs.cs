using System;

namespace SolraVio.PlaylistParser
{
    /// <summary>
    /// Says why a parser could not read its input.
    /// </summary>
    public class PlaylistParserErrorOccurredEventArgs : EventArgs
    {
        public PlaylistParserErrorOccurredEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
