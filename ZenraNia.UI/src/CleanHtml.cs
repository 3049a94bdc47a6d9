/*
 * Turns an HTML fragment into a WPF FlowDocument: it strips two editor-specific span patterns,
 * wraps the fragment in a body styled 10pt Segoe UI, converts it to XAML and parses that.
 */
using System;
using System.Windows.Documents;
using System.Windows.Markup;
using HTMLConverter;

namespace ZenraNia.UI
{
    public static class CleanHtml
    {
        private static string ConvertToXaml(string html)
        {
            // Passing true asks for a FlowDocument root, which the cast in ConvertToFlowDocument
            // relies on.
            return HtmlToXamlConverter.ConvertHtmlToXaml(
                "<body style=\"font-size:10pt; font-family: Segoe UI\">" +
                html.Replace("<span class=\"Apple-converted-space\">&nbsp;</span>", " ")
                    .Replace("<span class=\"Apple-tab-span\"></span>", "") +
                "</body>", true);
        }

        internal static FlowDocument ConvertToFlowDocument(string html)
        {
            return (FlowDocument)XamlReader.Parse(ConvertToXaml(html));
        }
    }
}
