/*
 * Reads an artist's data from the Last.fm service: similar artists, biography and the mega-size
 * image come from artist.getInfo, and the album list comes from artist.getTopAlbums. The three
 * getInfo methods send identical queries for one artist, so Common.ExecuteQuery's cache serves
 * them all with one request. Exceptions caught inside the try become None, or an empty sequence
 * for GetAlbums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ZenraNia.Common;

namespace ZenraNia.WebData.LastFm
{
  public static class Artist
  {
    public static FSharpOption<IEnumerable<string>> GetSimilarArtists(string artist)
    {
      try
      {
        // The children of artist/similar each give the text of their name child. These are read
        // lazily, when the result is enumerated.
        return FSharpOption<IEnumerable<string>>.Some(
                    SeqModule.Map(FSharpFunc<XElement, string>.FromConverter(x => XmlHelpers.GetSubElementValue("name", x)),
                      XmlHelpers.GetSubElements(
                        FSharpList<string>.Cons("artist", FSharpList<string>.Cons("similar", FSharpList<string>.Empty)), 
                        Common.ExecuteQuery("artist.getInfo", FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("artist", artist), FSharpList<Tuple<string, string>>.Empty))))
                  );
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static FSharpOption<string> GetBiography(string artist)
    {
      try
      {
        // Plain names are used here, without the reply's namespace. A missing step throws, and the
        // catch turns that into None.
        var biography = XmlHelpers.GetElementValue(XmlHelpers.GetElement(
                          FSharpList<string>.Cons("artist", FSharpList<string>.Cons("bio", FSharpList<string>.Cons("content", FSharpList<string>.Empty))), 
                          Common.ExecuteQuery("artist.getInfo", FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("artist", artist), FSharpList<Tuple<string, string>>.Empty))));
        if (biography.Trim() == string.Empty) return null;
        // Each newline becomes <p>, and then doubled markers collapse. For example, "a\n\nb"
        // becomes "a<p><p>b" and then "a<p>b".
        return FSharpOption<string>.Some(
                  biography.Replace('\n'.ToString(CultureInfo.InvariantCulture), "<p>").Replace("<p><p>", "<p>"));
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static FSharpOption<string> GetImageUrl(string artist)
    {
      try
      {
        var images = XmlHelpers.GetElements(FSharpList<string>.Cons("artist", FSharpList<string>.Cons("image", FSharpList<string>.Empty)), 
                            Common.ExecuteQuery("artist.getInfo", FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("artist", artist), FSharpList<Tuple<string, string>>.Empty)));

        // Picks the first image whose size attribute is mega. Find throws when there is none, and
        // that ends in None.
        var imageUrl = XmlHelpers.GetElementValue(SeqModule.Find(FSharpFunc<XElement, bool>.FromConverter(x => XmlHelpers.AttributeHasValue("size", "mega", x)), images));
        if (imageUrl.Trim() == string.Empty) return null;
        return FSharpOption<string>.Some(imageUrl);
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static IEnumerable<Tuple<string, string>> GetAlbums(string artist)
    {
      try
      {
        // Keeps the topalbums/album entries whose artist/name equals the argument exactly
        // (ordinal, case-sensitive), then pairs each album's name with its mbid. It drops later
        // entries whose Util.GetKey key repeats an earlier one. The filter, map and distinct steps
        // are lazy, so they run when the caller enumerates the result, outside this try.
        return SeqModule.DistinctBy(FSharpFunc<Tuple<string, string>, string>.FromConverter(album => Util.GetKey(album.Item1, album.Item2)),
                SeqModule.Map(FSharpFunc<XElement, Tuple<string, string>>.FromConverter(x => new Tuple<string, string>(XmlHelpers.GetSubElementValue("name", x), XmlHelpers.GetSubElementValue("mbid", x))), 
                  SeqModule.Filter(FSharpFunc<XElement, bool>.FromConverter(x => string.Equals(XmlHelpers.GetElementValue(XmlHelpers.GetElement(FSharpList<string>.Cons("artist", FSharpList<string>.Cons("name", FSharpList<string>.Empty)), x)), artist)), 
                    XmlHelpers.GetElements(FSharpList<string>.Cons("topalbums", FSharpList<string>.Cons("album", FSharpList<string>.Empty)), 
                      Common.ExecuteQuery("artist.getTopAlbums", FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("artist", artist), FSharpList<Tuple<string, string>>.Empty))))));
      }
      catch
      {
        // Failure here yields an empty sequence rather than None.
        return SeqModule.Empty<Tuple<string, string>>();
      }
    }
  }
}
