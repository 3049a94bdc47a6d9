using System.Windows;
using System.Windows.Controls;

using ZenraNia.Libraries;

namespace ZenraNia.UI.Controllers
{
    /// <summary>
    /// The XAML is loaded once per process. `as` leaves the field null if the XAML root is not a
    /// Window.
    /// </summary>
    public static class LibrariesUnavailable
    {
        // Contains the window that can load more app-launching libraries
        internal readonly static Window window = XAML.LoadXaml("LibrariesUnavailable.xaml") as Window;
    }
}
