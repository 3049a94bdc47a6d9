/*
 * Defines four levels, Genre, Artist, Album and Track, as a union-style class with one shared
 * instance per case, and converts between those levels and their names. Each case is identified
 * only by its integer tag, 0 to 3. That tag drives the Is checks, equality, hashing and ordering,
 * so two Level values count as the same exactly when their tags match. LevelAsString maps a tag to
 * its capitalised name, and StringToLevel parses a name back case-insensitively, so a name written
 * by one can be read by the other.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

namespace ZenraNia.Common
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Levels
    {

        /// <summary>
        /// The constructor is internal, so code outside this assembly can only get the four static
        /// instances, with tags 0 to 3. The debugger display text comes from __DebugDisplay.
        /// </summary>
        [Serializable()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]

#pragma warning disable S4035 // Classes implementing "IEquatable<T>" should be sealed
        public class Level : IEquatable<ZenraNia.Common.Levels.Level>, System.Collections.IStructuralEquatable, System.IComparable<ZenraNia.Common.Levels.Level>, IComparable, System.Collections.IStructuralComparable
#pragma warning restore S4035 // Classes implementing "IEquatable<T>" should be sealed
        {
            /// <summary>
            /// The case number. Every comparison, hash and name lookup in this file reads it
            /// instead of object identity.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// The tag is stored without a range check. A tag outside 0 to 3 would be named "Genre"
            /// by LevelAsString and hashed as 0.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            internal Level(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Singleton for tag 0. The Genre property hands out this same instance each time.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Level _unique_Genre = new Level(0);

            [System.Diagnostics.DebuggerNonUserCode()]
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static ZenraNia.Common.Levels.Level Genre
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return _unique_Genre;
                }
            }

            /// <summary>
            /// Tests the tag rather than the reference, so it is also true for any other Level
            /// created with tag 0.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode()]
            public bool IsGenre
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return Tag == 0;
                }
            }

            /// <summary>
            /// Tag 1 singleton. Tags follow declaration order, which is also the order CompareTo
            /// sorts by.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Level _unique_Artist = new Level(1);

            [System.Diagnostics.DebuggerNonUserCode()]
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static ZenraNia.Common.Levels.Level Artist
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return _unique_Artist;
                }
            }


            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode()]
            public bool IsArtist
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return Tag == 1;
                }
            }


            /// <summary>
            /// Tag 2 singleton, returned by the Album property.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Level _unique_Album = new Level(2);

            [System.Diagnostics.DebuggerNonUserCode()]
            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static ZenraNia.Common.Levels.Level Album
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return _unique_Album;
                }
            }


            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode()]
            public bool IsAlbum
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return Tag == 2;
                }
            }


            /// <summary>
            /// Tag 3 singleton, the highest tag and so the last in sort order.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Level _unique_Track = new Level(3);

            [System.Diagnostics.DebuggerNonUserCode()]
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static ZenraNia.Common.Levels.Level Track
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return _unique_Track;
                }
            }


            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode()]
            public bool IsTrack
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return Tag == 3;
                }
            }


            /// <summary>
            /// Public read of the case number; the Is properties and LevelAsString switch on it.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode()]
            public int Tag
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return _tag;
                }
            }

            /// <summary>
            /// Backs the DebuggerDisplay attribute by formatting this value with FSharp.Core's
            /// %A-style structured printer.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName()]
            [System.Diagnostics.DebuggerNonUserCode()]
            internal object __DebugDisplay()
            {
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Level, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<Level, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

#pragma warning disable S3358 // Ternary operators should not be nested
            /// <summary>
            /// Orders by the difference of the tags, so Genre &lt; Artist &lt; Album &lt; Track.
            /// For example, Track.CompareTo(Artist) gives 3 - 1 = 2; callers should rely only on
            /// the sign. A null argument returns 1, so null sorts before any level.
            /// </summary>
            public int CompareTo(ZenraNia.Common.Levels.Level obj) => this == null ?
                                                                          obj == null ? 0 : -1 :
                                                                          obj == null ? 1 :
                                                                          _tag - obj._tag;
#pragma warning restore S3358 // Ternary operators should not be nested

            /// <summary>
            /// Casts the argument, so passing a non-Level object throws InvalidCastException. A
            /// null argument casts to a null Level and is handled by the typed overload.
            /// </summary>
            public int CompareTo(object obj) => CompareTo((ZenraNia.Common.Levels.Level)obj);

            /// <summary>
            /// Uses the same tag ordering as the typed overload. The comparer argument is never
            /// consulted.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp) => this == null ?
                                                                                       (ZenraNia.Common.Levels.Level)obj == null ? 0 : -1 :
                                                                                       (ZenraNia.Common.Levels.Level)obj == null ? 1 :
                                                                                       _tag - ((ZenraNia.Common.Levels.Level)obj)._tag;

#pragma warning disable S3358 // Ternary operators should not be nested
            /// <summary>
            /// The hash is the tag itself, 0 to 3, and any other tag hashes to 0. The comparer is
            /// ignored, so equal levels always share a hash.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp) => this == null ?
                                                                                     0 :
                                                                                     Tag switch
                                                                                     {
                                                                                         0 => 0,
                                                                                         1 => 1,
                                                                                         2 => 2,
                                                                                         3 => 3,
                                                                                         _ => 0
                                                                                     };
#pragma warning restore S3358 // Ternary operators should not be nested

            /// <summary>
            /// Sealed together with Equals below, so hashing and equality stay consistent on the
            /// same tag.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);


            /// <summary>
            /// Structural equality is true only when obj is a Level with the same tag. The comparer
            /// is ignored.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) => this == null ?
                                                                                              obj == null :
                                                                                              obj is Level ?
                                                                                                (((Level)obj)._tag == _tag) :
                                                                                                false;


            /// <summary>
            /// Compares tags, not references, and a null argument is never equal.
            /// </summary>
            public bool Equals(ZenraNia.Common.Levels.Level obj) => this == null ? obj == null : obj == null ? false : _tag == obj._tag;

            /// <summary>
            /// Anything that is not a Level, including null, is unequal.
            /// </summary>
            public sealed override bool Equals(object obj) => obj is Level ? Equals((Level)obj) : false;
        }


        /// <summary>
        /// Returns the capitalised case name, and an unrecognised tag falls back to "Genre" instead
        /// of failing. The output round-trips through StringToLevel, for example Album -&gt;
        /// "Album" -&gt; "album" -&gt; Album. A null level throws when Tag is read.
        /// </summary>
        public static string LevelAsString(Level level)
        {
            switch (level.Tag)
            {
                case 0:
                    {
                        return "Genre";
                    }

                case 1:
                    {
                        return "Artist";
                    }

                case 2:
                    {
                        return "Album";
                    }

                case 3:
                    {
                        return "Track";
                    }

                default:
                    {
                        return "Genre";
                    }
            };
        }

        public static Level StringToLevel(string level)
        {
            // ToLower uses the current culture, and a null argument throws here before any
            // comparison.
            var loweredStr = level.ToLower();
            // Each branch compares the lowered text with ordinal equality, so "TRACK" and "Track"
            // both reach Level.Track.
            if (string.Equals(loweredStr, "genre"))
            {
                return Level.Genre;
            }
            else if (string.Equals(loweredStr, "artist"))
            {
                return Level.Artist;
            }
            else if (string.Equals(loweredStr, "album"))
            {
                return Level.Album;
            }
            else if (string.Equals(loweredStr, "track"))
            {
                return Level.Track;
            }
            // Any other text, such as " genre" with a leading space, raises an exception through
            // FailWith with the message "Unknown level" instead of returning a default.
            return Microsoft.FSharp.Core.Operators.FailWith<Level>("Unknown level");
        }
    }
}
