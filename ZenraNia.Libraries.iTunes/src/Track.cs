/*
 * Wraps a player track as an ITrack, forwarding each property read to the wrapped COM object, so
 * values reflect the player's state at read time rather than at construction.
 */
using System;

using iTunesLib;

using ZenraNia.Libraries;

namespace ZenraNia.Libraries.iTunes
{
    [Serializable]
    internal class Track : ITrack
    {
        internal IITTrack track;

        public Track(IITTrack track) => this.track = track;

        public string Title => track.Name;

        /// <summary>
        /// The player gives whole seconds.
        /// </summary>
        public double Length => track.Duration;

        public string Genre => track.Genre;

        public string Album => track.Album;

        public string Artist => track.Artist;

        public int Playcount => track.PlayedCount;

        public int Year => track.Year;
    }
}
