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

		string ITrack.Genre
		{
			get
			{
				string genre = track.getItemInfo("Genre");

				// An empty Genre tag is reported as "Unknown" so blank genres don't show up as
				// empty strings.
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

				// A missing or non-numeric year falls back to 0 rather than throwing.
				try {
					string w = track.getItemInfo("WM/Year");
					year = int.Parse(w);
				} catch (FormatException e) {
					year = 0;
				}

				return year;
			}
		}
	}
}
