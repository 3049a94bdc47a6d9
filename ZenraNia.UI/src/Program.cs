using System;
using System.Linq;
using System.Windows;
using ZenraNia.Libraries;
using ZenraNia.WebData;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace ZenraNia.UI
{
    [Serializable]
    public partial class ApplicationSettings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// The stored value of the setting, or the fallback when nothing is stored.
        /// </summary>
        internal T GetItem<T>(string name, T fallback)
        {
            return this[name] is T value ? value : fallback;
        }

        [System.Configuration.UserScopedSetting()]
        public string[] DisabledLibraries
        {
            get
            {
                // Whatever GetItem returns when nothing is stored, the fallback handed to it is an
                // empty array rather than null.
                return GetItem("DisabledLibraries", new string[0]);
            }
            set
            {
                this["DisabledLibraries"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string DefaultLibrary
        {
            get
            {
                return GetItem("DefaultLibrary", "");
            }
            set
            {
                this["DefaultLibrary"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool UseSpotifyUris
        {
            get
            {
                return GetItem("UseSpotifyUris", false);
            }
            set
            {
                this["UseSpotifyUris"] = value;
            }
        }
    }

    /// <summary>
    /// Entry point. Only one top-level window is ever opened: the warning window or the main
    /// window.
    /// </summary>
    public static class Program
    {
        [STAThreadAttribute()]
        public static void Main()
        {
            Startup();
        }

        /// <summary>
        /// ShowDialog blocks until the chosen window closes, so the process ends when that window
        /// is closed.
        /// </summary>
        [STAThreadAttribute()]
        static void Startup()
        {
            // Genre, artist, album and record label links open their pages through these loaders
            Controllers.RegisterLoaders.Register();

            // Find any libraries that are available
            var available = ZenraNia.Libraries.Library.Libraries().Where(l =>
                l.IsAvailable());

            // If none are available, load the
            // Unavailable window
            if (available.Count() == 0)
            {
                // This window is created by a static field initializer on first use of the
                // controller class.
                Controllers.LibrariesUnavailable.window.ShowDialog();
            }

            // Otherwise show the main window
            else
            {
                Controllers.MainWindow.Load().ShowDialog();
            }
        }
    }
}
