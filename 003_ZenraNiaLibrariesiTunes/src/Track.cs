using System;

using iTunesLib;

using ZenraNia.Libraries;

namespace ZenraNia.Libraries.iTunes
{
    [Serializable]
    internal class Track : ITrack
    {
        /// <summary>
        /// Holds the player's COM track object; this wrapper adds no copy of its data.
        /// </summary>
        internal IITTrack track;

        public Track(IITTrack track) => this.track = track;
    }
}
