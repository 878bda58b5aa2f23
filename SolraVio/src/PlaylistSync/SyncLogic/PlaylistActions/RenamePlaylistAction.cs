using System.Collections.Generic;
using System.Xml.Linq;
using SolraVio.PlaylistSync.RemotePlaylists;
using SolraVio.PlaylistSync.SyncLogic.Actions;

namespace SolraVio.PlaylistSync.SyncLogic.PlaylistActions
{
    /// <summary>
    /// A playlist was given a new name.
    /// </summary>
    public class RenamePlaylistAction : PlaylistActionBase
    {
        public string Name { get; set; }

        public override void Apply(List<RemotePlaylist> playlists)
        {
            var playlist = FindPlaylist(playlists);
            if (playlist != null)
                playlist.Name = Name;
        }

        public override XElement ToXml()
        {
            var element = base.ToXml();
            element.Add(new XAttribute("Name", Name ?? string.Empty));
            return element;
        }

        public override void ReadXml(XElement element)
        {
            base.ReadXml(element);
            Name = (string)element.Attribute("Name");
        }
    }
}
