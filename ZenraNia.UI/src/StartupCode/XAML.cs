/*
 * Holds one shared WPF ImageSourceConverter, created with the class, and an integer field.
 */
using System.Windows;
using System.Windows.Media;

namespace ZenraNia.UI.StartupCode
{
  internal static class XAML
  {
    internal static readonly ImageSourceConverter ImageSource = new ImageSourceConverter();

    internal static int init;
  }
}
