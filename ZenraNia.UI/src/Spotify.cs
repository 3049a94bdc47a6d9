/*
 * Opens a Spotify URI through the shell, either as-is when UseSpotifyUris is set or after
 * WebData.Spotify.ConvertToHTTP otherwise; a Win32Exception from Process.Start leads to one more
 * attempt with the converted form.
 */
using System.ComponentModel;
using System.Diagnostics;
using ZenraNia.Common;
using ZenraNia.Libraries;

namespace ZenraNia.UI
{
    public static class Spotify
    {
        public static void Launch(string uri)
        {
            try
            {
                if (new ApplicationSettings().UseSpotifyUris)
                {
                    Process.Start(uri);  //Open in official app
                }
                else
                {
                    Process.Start(ZenraNia.WebData.Spotify.ConvertToHTTP(uri));
                }
            }
            catch (Win32Exception)        //Launch HTTPs instead
            {
                Process.Start(ZenraNia.WebData.Spotify.ConvertToHTTP(uri));
            }
        }
    }
}
