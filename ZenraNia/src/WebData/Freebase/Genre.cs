/*
 * Fetches a music genre's description and artists from Freebase, querying the "artists" property
 * in both calls.
 */
using System.Collections.Generic;

namespace ZenraNia.WebData.Freebase
{
  public static class Genre
  {
    public static string GetDescription(string name) => Common.GetDescription("/music/genre", "artists", name);

    public static IEnumerable<string> GetArtists(string name) => Common.GetArtists("/music/genre", "artists", name);
  }
}
