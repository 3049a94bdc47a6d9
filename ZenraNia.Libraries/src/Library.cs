/*
 * Finds ILibrary implementations at run time with MEF: it scans the Extensions folder beside the
 * executing assembly for DLLs, composes them into a LibraryContainer and returns the imported
 * sequence. Each call builds a new catalog and container.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.FSharp.Core;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;

namespace ZenraNia.Libraries
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Library
    {
        public static IEnumerable<ILibrary> Libraries()
        {
            // CodeBase is a URI, so its path is unescaped (a %20 becomes a space) before taking
            // the directory and adding the Extensions segment.
            string extensionPath = Pipeline.String.Append("\\Extensions\\", Path.GetDirectoryName(Uri.UnescapeDataString(Pipeline.UriBuilder.GetPath(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase)))));

            AggregateCatalog catalog = new AggregateCatalog();

            DirectoryCatalog dirCatalog = new DirectoryCatalog(extensionPath, "*.dll");

            catalog.Catalogs.Add(dirCatalog);

            CompositionContainer container = new CompositionContainer(catalog);

            LibraryContainer instance = new LibraryContainer();
            // Fills the ImportMany field; with no matching exports it receives an empty sequence.
            AttributedModelServices.ComposeParts(container, instance);
            return instance.GetLibraries();
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        internal partial class LibraryContainer
        {
            [ImportMany(typeof(ILibrary))]
            internal IEnumerable<ILibrary> libraries;

            public LibraryContainer()
            {
                // Stays null until composition runs.
                this.libraries = null;
            }

            public IEnumerable<ILibrary> GetLibraries() => libraries;
        }
    }
}
