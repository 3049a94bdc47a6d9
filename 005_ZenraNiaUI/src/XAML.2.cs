using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Collections;
using System.Runtime.CompilerServices;

// Getting rid of the ugly and repetative parts of realizing XAML
namespace ZenraNia.UI
{
    public static partial class XAML
    {
        static internal System.Windows.Media.ImageSourceConverter ImageSource { get; } = new System.Windows.Media.ImageSourceConverter();

        // We need a cast to a wider type if we use non-panel control types that are children of panels
        static internal FSharpFunc<Panel, FSharpFunc<T, Panel>> CastToPanel<T>() where T : UIElement => FSharpFunc<Panel, FSharpFunc<T, Panel>>.FromConverter(x => FSharpFunc<T, Panel>.FromConverter(y => x));

        static internal Window AddCanvasClick(string canvasName, FSharpFunc<Window, FSharpFunc<MouseButtonEventArgs, Unit>> fn,  Window window)
        {
            // Throws an invalid cast if the named control is not a Canvas.
            Canvas target = (Canvas)FindControl(canvasName, window);
            // The window is applied once here, so every click shares the same partially applied
            // handler.
            FSharpFunc<MouseButtonEventArgs, Unit> handler = fn.Invoke(window);
            // MouseDown fires for any mouse button, unlike the left-button-up handler below.
            target.MouseDown += (sender, e) => handler.Invoke(e);
            // The window is returned so calls can be chained.
            return window;
        }

        static internal FrameworkElement AddUIElementClick(string element, FSharpFunc<MouseButtonEventArgs, Unit> fn, FrameworkElement parent)
        {
            UIElement target = (UIElement)FindControl(element, parent);
            target.MouseLeftButtonUp += (sender, e) => fn.Invoke(e);
            return parent;
        }

        static internal void AddButtonClick(string buttonName, FrameworkElement parent, FSharpFunc<RoutedEventArgs, Unit> fn)
        {
            // ButtonBase covers toggle and repeat buttons as well as plain ones.
            ButtonBase b = (ButtonBase)FindControl(buttonName, parent);
            b.Click += (sender, e) => fn.Invoke(e);
        }

        static internal Window AddButtonClickWindow(string buttonName, FSharpFunc<Window, FSharpFunc<RoutedEventArgs, Unit>> fn, Window parent)
        {
            ButtonBase b = (ButtonBase)FindControl(buttonName, parent);
            // The window is bound once when wiring, not on each click.
            FSharpFunc<RoutedEventArgs, Unit> handler = fn.Invoke(parent);
            b.Click += (sender, e) => handler.Invoke(e);
            return parent;
        }
    }
}
