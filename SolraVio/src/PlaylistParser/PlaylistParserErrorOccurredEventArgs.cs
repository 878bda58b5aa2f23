using System;

namespace SolraVio.PlaylistParser
{
    /// <summary>
    /// The arguments of a parser's ErrorOccurred: the input could not be read.
    /// </summary>
    public class PlaylistParserErrorOccurredEventArgs : EventArgs
    {
    }
}
