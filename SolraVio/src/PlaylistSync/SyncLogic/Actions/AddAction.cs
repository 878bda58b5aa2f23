/*
 * Records an insertion with its index and replays it on the account's playlists. The index is
 * saved as an Index attribute beside the base class's data.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SolraVio.PlaylistSync.RemotePlaylists;

namespace SolraVio.PlaylistSync.SyncLogic.Actions
{
    /// <summary>
    /// A track was inserted into a playlist at an index.
    /// </summary>
    public class AddAction : PlaylistActionBase
    {
        public int Index { get; set; }

        public override void Apply(List<RemotePlaylist> playlists)
        {
            var playlist = FindPlaylist(playlists);
            // An index past the end clamps to appending, as when the playlist has since become
            // shorter: Index 7 on 3 tracks inserts at 3.
            if (playlist != null)
                playlist.Tracks.Insert(Math.Min(Index, playlist.Tracks.Count), Track);
        }

        public override XElement ToXml()
        {
            var element = base.ToXml();
            element.Add(new XAttribute("Index", Index));
            return element;
        }

        public override void ReadXml(XElement element)
        {
            base.ReadXml(element);
            // Index is required, since casting a missing attribute to int throws.
            Index = (int)element.Attribute("Index");
        }
    }
}
