/*
 * Installs the page loaders that ZenraNia.UI.Navigation uses to open genre, artist, album and
 * record-label pages. Each loader is a curried F# function that calls the matching Information
 * controller's Load with the window and the names, then returns null as unit. Program.Startup runs
 * this before any window is shown.
 */
using Microsoft.FSharp.Core;
using ZenraNia.UI;
using ZenraNia.UI.Controllers;
using System.Windows;
using System.Windows.Controls;

namespace ZenraNia.UI.Controllers
{
    public static class RegisterLoaders
    {
        public static void Register()
        {
            // Arguments are positional: genre, artist, album, then label. The album loader takes
            // the window, then the artist, then the album, which is the same order Album.Load
            // expects.
            ZenraNia.UI.Navigation.Loader = new ZenraNia.UI.Navigation.LoaderType
            (
                FSharpFunc<Window, FSharpFunc<string, Unit>>.FromConverter(window =>
                    FSharpFunc<string, Unit>.FromConverter(genre =>
                    {
                        Controllers.Information.Genre.Load(window, genre);

                        return null;
                    })),
                FSharpFunc<Window, FSharpFunc<string, Unit>>.FromConverter(window =>
                    FSharpFunc<string, Unit>.FromConverter(artistName =>
                    {
                        Controllers.Information.Artist.Load(window, artistName);

                        return null;
                    })),
                FSharpFunc<Window, FSharpFunc<string, FSharpFunc<string, Unit>>>.FromConverter(window =>
                    FSharpFunc<string, FSharpFunc<string, Unit>>.FromConverter(artist =>
                        FSharpFunc<string, Unit>.FromConverter(album =>
                        {
                            Controllers.Information.Album.Load(window, artist, album);

                            return null;
                        }))),
                FSharpFunc<Window, FSharpFunc<string, Unit>>.FromConverter(window =>
                    FSharpFunc<string, Unit>.FromConverter(name =>
                    {
                        Controllers.Information.Label.Load(window, name);

                        return null;
                    }))
            );
        }
    }
}
