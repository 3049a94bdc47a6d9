using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenraNia.WebData.Freebase
{
  /// <summary>
  /// Reads a topic of a type by its name through the MQL read service, asking for its description
  /// and its artists.
  /// </summary>
  internal static class Common
  {
    internal static string ServiceUrl => Environment.GetEnvironmentVariable("FREEBASE_URL") ?? "https://www.googleapis.com/freebase/v1/";

    internal const string NotFound = "No description found";

    internal const string DescriptionProperty = "/common/topic/description";

    internal static JToken Read(string type, string artistsProperty, string name)
    {
      var sw = new StringWriter();
      var query = new JsonHelpers.ZenraNiaJsonWriter(sw, new JsonTextWriter(sw));
      var writer = query.GetWriter();
      writer.WriteStartObject();
      writer.WritePropertyName("type");
      writer.WriteValue(type);
      writer.WritePropertyName("name");
      writer.WriteValue(name);
      writer.WritePropertyName(DescriptionProperty);
      writer.WriteNull();
      writer.WritePropertyName(artistsProperty);
      writer.WriteStartArray();
      writer.WriteEndArray();
      writer.WriteEndObject();
      writer.Flush();
      using (var web = new WebClient())
      {
        web.Encoding = System.Text.Encoding.UTF8;
        return JToken.Parse(web.DownloadString(ServiceUrl + "mqlread?query=" + Uri.EscapeDataString(query.GetString())));
      }
    }

    /// <summary>
    /// The topic's description, or the not-found text when there is none or the read fails.
    /// </summary>
    internal static string GetDescription(string type, string artistsProperty, string name)
    {
      try
      {
        var description = JsonHelpers.GetTokenElement(ListModule.OfArray(new[] { "result", DescriptionProperty }), Read(type, artistsProperty, name));
        return description == null ? NotFound : description.Value.ToString();
      }
      catch (Exception)
      {
        return NotFound;
      }
    }

    /// <summary>
    /// The topic's artists; empty when there are none or the read fails.
    /// </summary>
    internal static IEnumerable<string> GetArtists(string type, string artistsProperty, string name)
    {
      try
      {
        var artists = JsonHelpers.GetTokenElement(ListModule.OfArray(new[] { "result", artistsProperty }), Read(type, artistsProperty, name));
        return artists == null ? Enumerable.Empty<string>() : artists.Value.Select(a => a.ToString()).ToList();
      }
      catch (Exception)
      {
        return Enumerable.Empty<string>();
      }
    }
  }
}
