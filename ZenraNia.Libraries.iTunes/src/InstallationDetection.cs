/*
 * Reports whether the player is available by creating its COM detector object; any exception while
 * creating or querying it yields false.
 */
using System;

namespace ZenraNia.Libraries.iTunes
{
    public static class InstallationDetection
    {
        internal static bool IsITunesInstalled()
        {
            try
            {
                var detector = new ITDETECTORLib.iTunesDetectorClass();

                return detector.IsiTunesAvailable;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
