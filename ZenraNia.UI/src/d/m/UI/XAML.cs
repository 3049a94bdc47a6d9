using System.Windows;
using System.Windows.Media;

namespace d.m.UI
{
  internal static class XAML
  {
    /// <summary>
    /// One converter instance, created once and shared by every caller.
    /// </summary>
    internal static readonly ImageSourceConverter nr = new ImageSourceConverter();

    internal static int ns;
  }
}
