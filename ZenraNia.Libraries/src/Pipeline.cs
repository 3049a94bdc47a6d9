using Microsoft.FSharp.Core;

namespace ZenraNia.Libraries
{
    /// <summary>
    /// Small functions Library.Libraries pipes its values through.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Pipeline
    {
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class String
        {
            /// <summary>
            /// The text followed by the suffix; the suffix comes first so it can be applied ahead.
            /// </summary>
            public static string Append(string suffix, string text) => text + suffix;
        }

        [CompilationMapping(SourceConstructFlags.Module)]
        public static class UriBuilder
        {
            public static string GetPath(System.UriBuilder builder) => builder.Path;
        }
    }
}
