/*
 * Read-only view of one track returned by ILibrary.GetTracks: title, length as a double, genre,
 * album, artist, play count and year, exposed through getters only so callers cannot change a
 * track through this interface.
 */
using Microsoft.FSharp.Core;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;

namespace ZenraNia.Libraries
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ITrack
    {
        string Title {
            get;
        }

        double Length {
            get;
        }

        string Genre {
            get;
        }

        string Album {
            get;
        }

        string Artist {
            get;
        }

        int Playcount {
            get;
        }

        int Year {
            get;
        }
    }
}
