/*
 * Wraps repetitive WPF work: looking up a named control, casting it to the expected type, and then
 * wiring an F# function as an event handler or setting a property on it. Most helpers find their
 * control with FindControl and an explicit cast, so a wrong control type throws
 * InvalidCastException. Handlers given as curried functions of the window are applied to the
 * window once, when the handler is registered, not on every event. The helpers that return the
 * window or parent can be chained in a pipeline.
 */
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
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Documents;

// Getting rid of the ugly and repetative parts of realizing XAML
namespace ZenraNia.UI
{
    public static partial class XAML
    {
        /// <summary>
        /// One shared converter is used by SetImageUrl to turn URL strings into image sources.
        /// </summary>
        static internal System.Windows.Media.ImageSourceConverter ImageSource { get; } = new System.Windows.Media.ImageSourceConverter();

        // We need a cast to a wider type if we use non-panel control types that are children of panels
        static internal FSharpFunc<Panel, FSharpFunc<T, Panel>> CastToPanel<T>() where T : UIElement => FSharpFunc<Panel, FSharpFunc<T, Panel>>.FromConverter(x => FSharpFunc<T, Panel>.FromConverter(y => x));

        static internal Window AddCanvasClick(string canvasName, FSharpFunc<Window, FSharpFunc<MouseButtonEventArgs, Unit>> fn,  Window window)
        {
            Canvas target = (Canvas)FindControl(canvasName, window);
            // The window is applied once here. The resulting handler is reused for every
            // mouse-down, whichever mouse button is pressed.
            FSharpFunc<MouseButtonEventArgs, Unit> handler = fn.Invoke(window);
            target.MouseDown += (sender, e) => handler.Invoke(e);
            return window;
        }

        static internal FrameworkElement AddUIElementClick(string element, FSharpFunc<MouseButtonEventArgs, Unit> fn, FrameworkElement parent)
        {
            UIElement target = (UIElement)FindControl(element, parent);
            // Only a left-button release triggers the handler. Presses and other mouse buttons are
            // ignored.
            target.MouseLeftButtonUp += (sender, e) => fn.Invoke(e);
            return parent;
        }

        /// <summary>
        /// Unlike the Window variant, this helper returns nothing, so it cannot be chained.
        /// </summary>
        static internal void AddButtonClick(string buttonName, FrameworkElement parent, FSharpFunc<RoutedEventArgs, Unit> fn)
        {
            ButtonBase b = (ButtonBase)FindControl(buttonName, parent);
            b.Click += (sender, e) => fn.Invoke(e);
        }

        static internal Window AddButtonClickWindow(string buttonName, FSharpFunc<Window, FSharpFunc<RoutedEventArgs, Unit>> fn, Window parent)
        {
            ButtonBase b = (ButtonBase)FindControl(buttonName, parent);
            // The window is applied once at registration, and the partially applied handler is
            // then reused for every Click.
            FSharpFunc<RoutedEventArgs, Unit> handler = fn.Invoke(parent);
            b.Click += (sender, e) => handler.Invoke(e);
            return parent;
        }

        // A page's content replaces whatever the panel held
        static internal Panel SetPanelContents(Panel panel, FrameworkElement element)
        {
            panel.Children.Clear();
            // Returns whatever AddPanelChild returns, which keeps the call chainable.
            return AddPanelChild(panel, element);
        }

        static internal Panel SetPanelChildren<T>(Panel panel, FSharpList<T> children) where T : UIElement
        {
            // Children are replaced, not appended. An empty list leaves the panel empty, and the
            // rest are added in list order.
            panel.Children.Clear();
            foreach (T child in children)
                panel.Children.Add(child);
            return panel;
        }

        static internal void SetIsChecked(string name, DependencyObject parent, bool value)
        {
            ((ToggleButton)FindControl(name, parent)).IsChecked = value;
        }

        /// <summary>
        /// The value is stored in Content as an object, so value types are boxed.
        /// </summary>
        static internal void SetControlContents<T>(string name, DependencyObject parent, T value)
        {
            ((ContentControl)FindControl(name, parent)).Content = value;
        }

        static internal void SetFlowDocument(string name, DependencyObject parent, FlowDocument document)
        {
            ((FlowDocumentScrollViewer)FindControl(name, parent)).Document = document;
        }

        static internal void CollapseUiElement(string name, DependencyObject parent)
        {
            ((UIElement)FindControl(name, parent)).Visibility = Visibility.Collapsed;
        }

        static internal void ShowUiElement(string name, DependencyObject parent)
        {
            ((UIElement)FindControl(name, parent)).Visibility = Visibility.Visible;
        }

        static internal void SetImageUrl(string name, DependencyObject parent, string url)
        {
            ((Image)FindControl(name, parent)).Source = (ImageSource)ImageSource.ConvertFromString(url);
        }

        // The style is looked up in the window's resources
        static internal void SetElementStyle(string name, string styleKey, DependencyObject parent, Window window)
        {
            ((FrameworkElement)FindControl(name, parent)).Style = (Style)window.FindResource(styleKey);
        }

        static internal void SetPieChartItemSource<T>(FSharpList<T> results, PieSeries series)
        {
            // The F# list is enumerable, so it binds as the series' items directly, with no copy
            // into another collection.
            series.ItemsSource = results;
        }
    }
}
