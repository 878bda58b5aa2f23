/*
 * Records a removal and replays it on the account's playlists. A null Track means the whole
 * playlist is deleted; otherwise one track, located by FindTrack from Index, is removed.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using SolraVio.PlaylistSync.RemotePlaylists;

namespace SolraVio.PlaylistSync.SyncLogic.Actions
{
    /// <summary>
    /// A track was removed from a playlist at an index, or, with no track, the playlist was
    /// deleted.
    /// </summary>
    public class DeleteAction : PlaylistActionBase
    {
        public int Index { get; set; }

        public override void Apply(List<RemotePlaylist> playlists)
        {
            var playlist = FindPlaylist(playlists);
            if (playlist == null)
                return;

            // The playlist deletion is checked before any track lookup, so Index plays no part in
            // it.
            if (Track == null)
            {
                playlists.Remove(playlist);
                return;
            }

            // A negative result means the track is no longer there, and the action is skipped.
            int index = FindTrack(playlist, Index);
            if (index >= 0)
                playlist.Tracks.RemoveAt(index);
        }

        public override XElement ToXml()
        {
            var element = base.ToXml();
            element.Add(new XAttribute("Index", Index));
            return element;
        }

        public override void ReadXml(XElement element)
        {
            // The base reads its part first, matching the order ToXml writes in. A missing Index
            // attribute throws.
            base.ReadXml(element);
            Index = (int)element.Attribute("Index");
        }
    }
}
