/*
 * Thin helpers over the WPF logical tree that find named elements, load a XAML file, move children
 * between panels and attach Click handlers given as delegates or F# functions. The helpers that
 * return a Panel hand back the one they changed, so callers can chain or fold over it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml;


namespace ZenraNia.UI
{
    public static partial class XAML
    {
        public static DependencyObject FindControl(string name, DependencyObject parent)
        {
            // Searches parent and its logical descendants by Name and returns null when nothing
            // matches.
            return LogicalTreeHelper.FindLogicalNode(parent, name);
        }

        public static DependencyObject LoadXaml(string path)
        {
            // A relative path resolves against the current working directory; Load builds the
            // whole tree before the streams are disposed.
            using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (XmlReader xr = XmlReader.Create(fs))
                {
                    return (DependencyObject)System.Windows.Markup.XamlReader.Load(xr);
                }
            }
        }

        public static Panel AddPanelChild(Panel p,  FrameworkElement c)
        {
            p.Children.Add(c);
            return p;
        }

        public static FrameworkElement RemoveElementChildByName(string name, DependencyObject parent)
        {
            var elem = (FrameworkElement)LogicalTreeHelper.FindLogicalNode(parent, name);
            ((Panel)LogicalTreeHelper.GetParent(elem)).Children.Remove(elem);
            return elem;
        }

        public static Panel MoveElementChildByName(string name, DependencyObject oldParent, Panel newParent)
        {
            // Removal comes first because an element may have only one logical parent, and adding
            // it while it is still attached would throw.
            var elem = RemoveElementChildByName(name, oldParent);
            return AddPanelChild(newParent, elem);
        }

        public static void AddButtonClick(string name, DependencyObject parent, Microsoft.FSharp.Core.FSharpFunc<RoutedEventArgs, Microsoft.FSharp.Core.Unit> handler)
        {
            ((Button)FindControl(name, parent)).Click += new RoutedEventHandler(delegate(object sender, RoutedEventArgs args) { handler.Invoke(args);});
        }

        public static void AddButtonClick(string name, DependencyObject parent, EventHandler<RoutedEventArgs> handler)
        {
            ((Button)FindControl(name, parent)).Click += new RoutedEventHandler(handler);
        }
    }
}
