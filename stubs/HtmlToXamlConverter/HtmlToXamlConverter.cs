// Stand-in for the HTML to XAML converter, which no package registry serves: a small converter
// that makes a FlowDocument (or a Section) whose paragraphs come from the HTML's paragraphs and
// line breaks; other tags are dropped, entities decoded and the text escaped.
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace HTMLConverter
{
    public static class HtmlToXamlConverter
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            var paragraphs = Regex.Split(htmlString, @"<\s*/?\s*(?:p|br)\b[^>]*>", RegexOptions.IgnoreCase)
                .Select(part => WebUtility.HtmlDecode(Regex.Replace(part, @"<[^>]*>", "")).Trim())
                .Where(text => text != "")
                .Select(text => new XElement(Presentation + "Paragraph", text));
            return new XElement(Presentation + (asFlowDocument ? "FlowDocument" : "Section"), paragraphs).ToString(SaveOptions.DisableFormatting);
        }
    }
}
