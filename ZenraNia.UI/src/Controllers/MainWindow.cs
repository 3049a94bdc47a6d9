using System.Windows;

using Microsoft.FSharp.Control;

using ZenraNia.Libraries;
using ZenraNia.UI.Controllers;

namespace ZenraNia.UI.Controllers
{
    public static class MainWindow
    { 
        // Contains the main window the user sees when they run the application
        internal readonly static Window window = XAML.LoadXaml("MainWindow.xaml") as Window;

        /// <summary>
        /// Each call adds another ContentRendered handler to the same shared window. Setup waits
        /// for rendering so the UI synchronization context is stored before the label updates that
        /// switch to it.
        /// </summary>
        internal static Window Load()
        {
            // Load home page
            Home.Load(window);

            // Do stuff after homepage is loaded
            window.ContentRendered += (sender, args) =>
            {
                // Save the current synchronization context
                ApplicationState.UiContext =
                    System.Threading.SynchronizationContext.Current;

                // Add click handlers to navigation buttons
                Navigation.AddHandlers(window);

                // Insert all media services: enabled services to
                // the combo box
                Navigation.SetMediaLibraries(window);

                // Add click handlers to toolbar buttons
                Toolbar.AddHandlers(window);
            };

            // Give window back to higher-ups
            return window;
        }
    }
}
