using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SolraVio.PlaylistSync.RemotePlaylists;

namespace SolraVio.PlaylistSync.SyncLogic.Actions
{
    /// <summary>
    /// A track of a playlist was moved from one index to another.
    /// </summary>
    public class MoveAction : PlaylistActionBase
    {
        public int OldIndex { get; set; }

        public int NewIndex { get; set; }

        public override void Apply(List<RemotePlaylist> playlists)
        {
            var playlist = FindPlaylist(playlists);
            int index = playlist != null ? FindTrack(playlist, OldIndex) : -1;
            if (index < 0)
                return;

            var track = playlist.Tracks[index];
            playlist.Tracks.RemoveAt(index);
            playlist.Tracks.Insert(Math.Min(NewIndex, playlist.Tracks.Count), track);
        }

        public override XElement ToXml()
        {
            var element = base.ToXml();
            element.Add(new XAttribute("OldIndex", OldIndex), new XAttribute("NewIndex", NewIndex));
            return element;
        }

        public override void ReadXml(XElement element)
        {
            base.ReadXml(element);
            OldIndex = (int)element.Attribute("OldIndex");
            NewIndex = (int)element.Attribute("NewIndex");
        }
    }
}
