/*
 * Fetches a record label's description and artists from Freebase, reading artists from the
 * singular "artist" property.
 */
using System.Collections.Generic;

namespace ZenraNia.WebData.Freebase
{
  public static class Label
  {
    public static string GetDescription(string name) => Common.GetDescription("/music/record_label", "artist", name);

    public static IEnumerable<string> GetArtists(string name) => Common.GetArtists("/music/record_label", "artist", name);
  }
}
