/*
 * Holds JSON helpers: a writer object that pairs a JsonTextWriter with the StringWriter it fills,
 * and a walk that follows a list of keys down a token tree.
 */
using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenraNia.WebData
{
  public static class JsonHelpers
  {
    [Serializable]
    public class ZenraNiaJsonWriter
    {
        internal JsonTextWriter writer;
        internal StringWriter sw;

        public ZenraNiaJsonWriter(StringWriter sw, JsonTextWriter writer)
        {
          this.sw = sw;
          this.writer = writer;
        }

        public string GetString() 
        {
          // Reads sw's buffer, which holds the JSON text only if writer was built over this same
          // sw.
          return this.sw.GetStringBuilder().ToString();
        }

        public JsonTextWriter GetWriter() {
          return this.writer;
        }
    }
    
    public static FSharpOption<JToken> GetTokenElement (FSharpList<string> path, JToken obj) {
      for(;;) {
        // An empty path ends the walk. A null or JSON-null token there becomes None and anything
        // else becomes Some, so keys [a; b] give obj[a][b].
        if(path.TailOrNull == null) {
          if(obj == null || obj.Type == JTokenType.Null) return null;

          return FSharpOption<JToken>.Some(obj);
        }

        var rest = path.TailOrNull;
        var key = path.HeadOrDefault;

        if(obj == null || obj.Type == JTokenType.Null) return null;

        obj = obj[key];
        path = rest;
      }
    }
  }

}
