using System;
using System.Net;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace ZenraNia.WebData.LastFm
{
  public static partial class Common
  {
    /// <summary>
    /// The cache is keyed by the method name and its argument list together.
    /// </summary>
    internal static FSharpMap<Tuple<string, FSharpList<Tuple<string, string>>>, XElement> queryCache = MapModule.Empty<Tuple<string, FSharpList<Tuple<string, string>>>, XElement>();

    /// <summary>
    /// The service address and key, from LASTFM_URL and LASTFM_API_KEY.
    /// </summary>
    internal static string ServiceUrl => Environment.GetEnvironmentVariable("LASTFM_URL") ?? "http://ws.audioscrobbler.com/2.0/";

    internal static string ApiKey => Environment.GetEnvironmentVariable("LASTFM_API_KEY") ?? "";

    /// <summary>
    /// Calls the method with the key and the arguments, and returns the reply's root element. A
    /// reply is remembered, so the same query is asked once.
    /// </summary>
    public static XElement ExecuteQuery(string method, FSharpList<Tuple<string, string>> args)
    {
      var key = Tuple.Create(method, args);
      var cached = MapModule.TryFind(key, queryCache);
      if (cached != null) return cached.Value;
      using (var web = new WebClient())
      {
        web.Encoding = System.Text.Encoding.UTF8;
        web.QueryString.Add("method", method);
        web.QueryString.Add("api_key", ApiKey);
        ListModule.Iterate(new addArgsToQuery(web), args);
        var reply = XDocument.Parse(web.DownloadString(ServiceUrl)).Root;
        queryCache = MapModule.Add(key, reply, queryCache);
        return reply;
      }
    }

    internal class addArgsToQuery : FSharpFunc<Tuple<string, string>, Unit>
    {
      public WebClient web;

      internal addArgsToQuery(WebClient web)
      {
        this.web = web;
      }

      /// <summary>
      /// Each argument value is escaped with Uri.EscapeDataString before it is added to the
      /// WebClient query string. The Unit return is null, as F# expects.
      /// </summary>
      public override Unit Invoke(Tuple<string, string> tupledArg)
      {
        string name = tupledArg.Item1;
        string value = tupledArg.Item2;
        this.web.QueryString.Add(name, Uri.EscapeDataString(value));
        return null;
      }
    }
  }
}
