/*
 * Adapts one Windows Media Player media item to ITrack. Each property reads a metadata attribute
 * through getItemInfo on every access, with nothing cached, and unparseable numbers or an empty
 * genre fall back to defaults.
 */
using System;

namespace ZenraNia.Libraries.WindowsMediaPlayer
{
	[Serializable]
	internal class Track : ZenraNia.Libraries.ITrack
	{
		internal WMPLib.IWMPMedia track;

		public Track(WMPLib.IWMPMedia track)
		{
			this.track = track;
		}

		string ITrack.Title => track.getItemInfo("Title");

		/// <summary>
		/// Seconds; a missing or non-numeric duration is 0.
		/// </summary>
		double ITrack.Length => double.TryParse(track.getItemInfo("Duration"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double length) ? length : 0.0;

		string ITrack.Album => track.getItemInfo("Album");

		string ITrack.Artist => track.getItemInfo("Artist");

		/// <summary>
		/// Unlike Length, this parses with the current culture, and blank or non-numeric text gives
		/// 0.
		/// </summary>
		int ITrack.Playcount => int.TryParse(track.getItemInfo("UserPlayCount"), out int count) ? count : 0;

		string ITrack.Genre
		{
			get
			{
				string genre = track.getItemInfo("Genre");

				// Only an exactly empty string is replaced; whitespace-only genres pass through
				// unchanged.
				if (genre == "") {
					return "Unknown";
				} else {
					return genre;
				}
			}
		}

		int ITrack.Year
		{
			get
			{
				int year;

				try {
					year = int.Parse(track.getItemInfo("WM/Year"));
				} catch (FormatException e) {
					year = 0;
				}

				return year;
			}
		}
	}
}
