/*
 * Looks up an album on the Last.fm service through album.getInfo and pulls its wiki text, track
 * names or mega-size image address out of the XML reply. Each method sends the same method with
 * the same artist and album pair, so Common.ExecuteQuery's cache answers repeat calls for one
 * album with a single request. Any exception inside the try, from the request to a missing
 * element, is caught and returned as None (null).
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Xml.Linq;

namespace ZenraNia.WebData.LastFm
{
  public static class Album
  {
    public static FSharpOption<string> GetInformation(string artist, string album)
    {
      try
      {
        // The path uses plain names without the reply's namespace. GetElement throws at the first
        // missing step, and the catch turns that into None.
        return FSharpOption<string>.Some(
                  XmlHelpers.GetElementValue(XmlHelpers.GetElement(
                    FSharpList<string>.Cons("album", FSharpList<string>.Cons("wiki", FSharpList<string>.Cons("content", FSharpList<string>.Empty))), 
                    Common.ExecuteQuery("album.getInfo", FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("artist", artist), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("album", album), FSharpList<Tuple<string, string>>.Empty))))));
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static FSharpOption<IEnumerable<string>> GetTracks(string artist, string album)
    {
      try
      {
        // Each child of album/tracks yields the text of its name child. The mapping is lazy, so
        // the names are read only when the caller enumerates the result.
        return FSharpOption<IEnumerable<string>>.Some(
                    SeqModule.Map(FSharpFunc<XElement, string>.FromConverter(x => XmlHelpers.GetSubElementValue("name", x)), 
                      XmlHelpers.GetSubElements(
                        FSharpList<string>.Cons("album", FSharpList<string>.Cons("tracks", FSharpList<string>.Empty)), 
                        Common.ExecuteQuery("album.getInfo", FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("artist", artist), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("album", album), FSharpList<Tuple<string, string>>.Empty))))));
      }
      catch (Exception)
      {
        return null;
      }
    }

    public static FSharpOption<string> GetImageUrl(string artist, string album)
    {
      try
      {
        var images = XmlHelpers.GetElements(FSharpList<string>.Cons("album", FSharpList<string>.Cons("image", FSharpList<string>.Empty)), 
                            Common.ExecuteQuery("album.getInfo", FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("artist", artist), FSharpList<Tuple<string, string>>.Cons(new Tuple<string, string>("album", album), FSharpList<Tuple<string, string>>.Empty))));

        // Find throws when no image has size mega, and a missing size attribute throws inside
        // AttributeHasValue; both cases end in None.
        var imageUrl = XmlHelpers.GetElementValue(SeqModule.Find(FSharpFunc<XElement, bool>.FromConverter(x => XmlHelpers.AttributeHasValue("size", "mega", x)), images));
        // An address made only of whitespace counts as no image.
        if (imageUrl.Trim() == string.Empty) return null;
        return FSharpOption<string>.Some(imageUrl);
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
