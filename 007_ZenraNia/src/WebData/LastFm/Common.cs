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
        string item = tupledArg.Item1;
        string item2 = tupledArg.Item2;
        this.web.QueryString.Add(item, Uri.EscapeDataString(item2));
        return null;
      }
    }
  }
}
