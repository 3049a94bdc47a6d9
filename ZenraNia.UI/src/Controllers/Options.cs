/*
 * Runs the options dialog. ShowWindow loads OptionsWindow.xaml, adds one checkbox per library,
 * fills the default-library combo with the enabled ones and shows it modally. SaveClicked turns
 * the unchecked boxes into the disabled-library list, saves it with the default library and link
 * mode, and closes with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenraNia.Common;
using ZenraNia.Libraries;
namespace ZenraNia.UI.Controllers
{
    public static class Options
    {
        internal static void SaveClicked<T>(Window w, T e)
        {            
            StackPanel panel = (StackPanel)XAML.FindControl("LibrarySources", w);
            ComboBox def = (ComboBox)XAML.FindControl("ComboDefaultLibrary", w);
            CheckBox http = (CheckBox)XAML.FindControl("CheckUseSpotifyHttp", w);
            // Indexes 0 through Count-1 and casts each child to CheckBox, so the panel must hold
            // only boxes from AddLibraryCheckBox; Tag gives the bare name, since Content may carry
            // a suffix.
            var disabled = (        from i in Microsoft.FSharp.Core.Operators.OperatorIntrinsics.RangeInt32(0, 1, panel.Children.Count - 1)
                                    let c = (CheckBox)panel.Children[i]
                                    where !c.IsChecked.Value
                                    select c.Tag.ToString()).ToArray();
            // If every box is unchecked, nothing is saved and the dialog stays open. Unavailable
            // libraries are always unchecked, so with three libraries and one unavailable, one of
            // the other two must stay checked.
            if (disabled.Length == panel.Children.Count)
            {
                MessageBox.Show(w, "You must enable at least one library plugin!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                ApplicationSettings settings = new ApplicationSettings();
                settings.DisabledLibraries = disabled;
                settings.DefaultLibrary = (string)def.SelectedItem;
                // The checkbox means "use HTTP links", so it is the inverse of UseSpotifyUris,
                // matching the inversion in ShowWindow.
                settings.UseSpotifyUris = !(http.IsChecked ?? false);
                settings.Save();
                w.DialogResult = Util.nullable(true);
                w.Close();
            }
        }

        internal static bool? ShowWindow(Window w)
        {
            var options = (Window)XAML.LoadXaml("OptionsWindow.xaml");
            ComboBox defaultLib = (ComboBox)XAML.FindControl("ComboDefaultLibrary", options);
            CheckBox useSpotifyHttp = (CheckBox)XAML.FindControl("CheckUseSpotifyHttp", options);
            // AddPanelChild returns the panel it was given, so the fold keeps that one panel as
            // its accumulator.
            Library.Libraries().Aggregate((Panel)XAML.FindControl("LibrarySources", options), (panel, lib) => AddLibraryCheckBox(defaultLib, panel, lib));

            if (ApplicationState.GetDefaultLibrary() != "")
            {
                defaultLib.SelectedItem = ApplicationState.GetDefaultLibrary();
            }
            useSpotifyHttp.IsChecked = !(new ApplicationSettings().UseSpotifyUris);
            XAML.AddButtonClick("ButtonSave", options, (sender, args) => SaveClicked(options, args));
            options.Owner = w;
            return options.ShowDialog();
        }

        private static Panel AddLibraryCheckBox(ComboBox defaultLib, Panel panel, ILibrary l)
        {
            bool available = l.IsAvailable();
            // A box is checked only for a library that is available and not disabled, and only
            // those libraries are offered as defaults.
            bool enabled = ApplicationState.IsLibraryEnabled(l) ? available : false;
            string label = available ? l.GetName() : l.GetName() + " (Not Available)";
            CheckBox box = new CheckBox();
            box.Content = label;
            box.Tag = l.GetName();
            box.IsChecked = Util.nullable(enabled);
            box.IsEnabled = available;
            if (enabled)
            {
                defaultLib.Items.Add(l.GetName());
            }
            return XAML.AddPanelChild(panel, box);
        }
    }
}
