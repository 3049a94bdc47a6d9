using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZenraNia.Libraries;

namespace ZenraNia.Tests
{
    /// <summary>
    /// Points the player stand-ins at their sample track files, starts the web stand-in on a free
    /// port with the web clients' settings pointing at it, and puts both plug-ins into the
    /// Extensions folder, named by the very expression Library.Libraries() builds.
    /// </summary>
    public class Services : IDisposable
    {
        public readonly WebServices.Server Server;

        public Services()
        {
            var dir = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Path.Combine(dir, "itunes.tsv"));
            Environment.SetEnvironmentVariable("WMP_LIBRARY", Path.Combine(dir, "wmp.tsv"));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new WebServices.Server(Path.Combine(dir, "services.json"), port);
            foreach (var service in new[] { "LASTFM", "SPOTIFY", "FREEBASE", "MUSICBRAINZ" })
                Environment.SetEnvironmentVariable(service + "_URL", Server.Address + service.ToLower() + "/");
#pragma warning disable SYSLIB0012
            var extensions = Pipeline.String.Append("\\Extensions\\", Path.GetDirectoryName(Uri.UnescapeDataString(Pipeline.UriBuilder.GetPath(new UriBuilder(typeof(ILibrary).Assembly.CodeBase)))));
#pragma warning restore SYSLIB0012
            Directory.CreateDirectory(extensions);
            foreach (var dll in new[] { "ZenraNia.Libraries.iTunes", "ZenraNia.Libraries.WindowsMediaPlayer", "Interop.iTunesLib", "Interop.WMPLib" })
                File.Copy(Path.Combine(dir, dll + ".dll"), Path.Combine(extensions, dll + ".dll"), true);
        }

        public static ILibrary Plugin(string name) => Library.Libraries().Single(l => l.GetName() == name);

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("services")]
    public class ServicesCollection : ICollectionFixture<Services>
    {
    }
}
