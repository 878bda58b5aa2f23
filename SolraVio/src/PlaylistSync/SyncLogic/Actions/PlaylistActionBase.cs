using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SolraVio.PlaylistSync.RemotePlaylists;

namespace SolraVio.PlaylistSync.SyncLogic.Actions
{
    /// <summary>
    /// An action on one playlist, named by its Guid, and optionally one of its tracks.
    /// </summary>
    public abstract class PlaylistActionBase : IAction
    {
        public Guid PlaylistGuid { get; set; }

        /// <summary>
        /// The track the action concerns; null for an action on the playlist itself.
        /// </summary>
        public RemoteTrack Track { get; set; }

        public abstract void Apply(List<RemotePlaylist> playlists);

        public virtual XElement ToXml()
        {
            var element = new XElement(GetType().Name, new XAttribute("Playlist", PlaylistGuid));
            if (Track != null)
                element.Add(Track.ToXml());
            return element;
        }

        public virtual void ReadXml(XElement element)
        {
            PlaylistGuid = (Guid)element.Attribute("Playlist");
            var track = element.Element("Track");
            Track = track != null ? RemoteTrack.FromXml(track) : null;
        }

        protected RemotePlaylist FindPlaylist(List<RemotePlaylist> playlists)
        {
            return playlists.FirstOrDefault(p => p.Guid == PlaylistGuid);
        }

        /// <summary>
        /// Index of the action's track in the playlist: at the recorded index when it is there,
        /// else its first occurrence; -1 when the playlist has no such track.
        /// </summary>
        protected int FindTrack(RemotePlaylist playlist, int recordedIndex)
        {
            if (recordedIndex >= 0 && recordedIndex < playlist.Tracks.Count && Track.Matches(playlist.Tracks[recordedIndex]))
                return recordedIndex;

            return playlist.Tracks.FindIndex(Track.Matches);
        }
    }
}
