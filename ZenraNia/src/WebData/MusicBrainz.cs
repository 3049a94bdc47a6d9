using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace ZenraNia.WebData
{
  /// <summary>
  /// Artist dates and record labels from the MusicBrainz search service, whose replies are
  /// namespaced XML.
  /// </summary>
  public static class MusicBrainz
  {
    internal static string ServiceUrl => Environment.GetEnvironmentVariable("MUSICBRAINZ_URL") ?? "http://musicbrainz.org/ws/2/";

    internal static XElement Search(string entity, string artist)
    {
      using (var web = new WebClient())
      {
        web.Encoding = System.Text.Encoding.UTF8;
        web.Headers.Add("User-Agent", "ZenraNia");
        return XDocument.Parse(web.DownloadString(ServiceUrl + entity + "/?query=" + Uri.EscapeDataString("artist:\"" + artist + "\""))).Root;
      }
    }

    internal static string GetDate(string name, XElement lifeSpan)
    {
      return lifeSpan == null || lifeSpan.Element(XmlHelpers.xname(name, lifeSpan)) == null ? null : XmlHelpers.GetSubElementValue(name, lifeSpan);
    }

    /// <summary>
    /// The artist's type, begin date and end date (null when unknown); None when no artist has
    /// that name or the search fails.
    /// </summary>
    public static FSharpOption<Tuple<string, string, string>> GetArtistDates(string name)
    {
      try
      {
        var artist = SeqModule.Find(FSharpFunc<XElement, bool>.FromConverter(x => string.Equals(XmlHelpers.GetSubElementValue("name", x), name, StringComparison.OrdinalIgnoreCase)),
                       XmlHelpers.GetElements(FSharpList<string>.Cons("artist-list", FSharpList<string>.Cons("artist", FSharpList<string>.Empty)), Search("artist", name)));
        var lifeSpan = artist.Element(XmlHelpers.xname("life-span", artist));
        return FSharpOption<Tuple<string, string, string>>.Some(Tuple.Create((string)artist.Attribute("type"), GetDate("begin", lifeSpan), GetDate("end", lifeSpan)));
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// The distinct names of the labels of the artist's releases; None when the search fails.
    /// </summary>
    public static FSharpOption<IEnumerable<string>> GetArtistRecordLabels(string name)
    {
      try
      {
        var releases = XmlHelpers.GetElements(FSharpList<string>.Cons("release-list", FSharpList<string>.Cons("release", FSharpList<string>.Empty)), Search("release", name));
        return FSharpOption<IEnumerable<string>>.Some(
                  (from release in releases
                   from label in release.Descendants(XmlHelpers.xname("label", release))
                   select XmlHelpers.GetSubElementValue("name", label)).Distinct().ToList());
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
