/*
 * Shows the About dialog modally over the given window, after wiring its two named hyperlinks so
 * that clicking either one starts a process on that link's target address.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.FSharp.Core;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

namespace ZenraNia.UI.Controllers
{
  public static class About
  {
    internal static void ShowWindow(Window w)
    {
      var aboutWindow = (Window)XAML.LoadXaml("About.xaml");
      ListModule.Iterate(FSharpFunc<string, Unit>.FromConverter(name => {
        var link = (Hyperlink)XAML.FindControl(name, aboutWindow);
        link.Click += (sender, args) => {
          System.Diagnostics.Process.Start(link.NavigateUri.AbsoluteUri);
        };
        return null;
      }), 
      ListModule.OfArray(new string[] { "LaunchWebsite", "LaunchOnlineHelp" }));
      // Setting the owner before the modal call ties the dialog to the caller's window.
      aboutWindow.Owner = w;
      aboutWindow.ShowDialog();
    }
  }
}
