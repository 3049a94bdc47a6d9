/*
 * Walks XML replies by lists of element names. GetElement and GetSubElements fold the list down to
 * one element, GetElements returns every match for the last name, and the small readers take an
 * element's text or an attribute's value.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace ZenraNia.WebData
{
  public static partial class XmlHelpers
  {
    public static XElement GetElement(FSharpList<string> path, XElement x)
    {
      // Takes one child per name, using plain names with no namespace. An empty path returns x
      // itself. A missing step leaves null, so the next step or the caller's value read throws.
      return ListModule.Fold(FSharpFunc<XElement, FSharpFunc<string, XElement>>.FromConverter(acc => FSharpFunc<string, XElement>.FromConverter(elem => acc.Element(elem))), x, path);
    }

    public static IEnumerable<XElement> GetElements(FSharpList<string> path, XElement x)
    {
      for(;;) {
        // An empty path returns all children. When one name is left, all children with that name
        // are returned, and each earlier name moves to the first matching child. So [album; image]
        // steps into album and then returns every image under it.
        if (path.TailOrNull == null) {
          return x.Elements();
        }
        else {
          if (path.TailOrNull.TailOrNull == null) {
            var lastName = path.HeadOrDefault;
            return x.Elements(xname(lastName, x));
          }
          else {
            var rest = path.TailOrNull;
            var name = path.HeadOrDefault;
            x = x.Element(xname(name, x));
            path = rest;
          }
        }
      }
    }

    /// <summary>
    /// The name in the element's namespace, so a namespaced reply is read with plain names.
    /// </summary>
    public static XName xname(string name, XElement x)
    {
      return x.Name.Namespace + name;
    }

    public static string GetElementValue(XElement x)
    {
      return x.Value;
    }

    public static string GetAttributeValue(string name, XElement x)
    {
      // A missing attribute makes Attribute return null, so this throws instead of returning a
      // default.
      return x.Attribute(name).Value;
    }

    public static string GetSubElementValue(string name, XElement x)
    {
      return x.Element(xname(name, x)).Value;
    }

    /// <summary>
    /// The children of the element the path leads to.
    /// </summary>
    public static IEnumerable<XElement> GetSubElements(FSharpList<string> path, XElement x)
    {
      // Unlike GetElement, each step uses the current element's namespace. The result is the
      // children of the final element.
      return ListModule.Fold(FSharpFunc<XElement, FSharpFunc<string, XElement>>.FromConverter(acc => FSharpFunc<string, XElement>.FromConverter(elem => acc.Element(xname(elem, acc)))), x, path).Elements();
    }

    public static bool AttributeHasValue(string attribute, string value, XElement x)
    {
      return GetAttributeValue(attribute, x) == value;
    }
  }
}
