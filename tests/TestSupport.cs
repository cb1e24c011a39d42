using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WifiGraph.Tests
{
    /// <summary>
    /// A scratch folder and the stand-in's settings (environment variables) for one test.
    /// </summary>
    public sealed class Scratch : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wifigraph-" + Guid.NewGuid().ToString("N"));

        public Scratch()
        {
            Directory.CreateDirectory(Folder);
        }

        public string File(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// <summary>Points the stand-in's serial port COM<paramref name="port"/>: at a file.</summary>
        public void Port(int port, string path)
        {
            Environment.SetEnvironmentVariable("WIFIGRAPH_COM" + port, path);
        }

        /// <summary>Writes the stand-in's adapter file and points WIFIGRAPH_ADAPTER at it.</summary>
        public string Adapter(params string[] accessPoints)
        {
            string path = File("adapter.txt", "driver TIACXWLN1\ndescription TI ACX111 Wireless LAN\n" + string.Join("\n", accessPoints) + "\n");
            Environment.SetEnvironmentVariable("WIFIGRAPH_ADAPTER", path);
            return path;
        }

        public void Dispose()
        {
            for (int port = 0; port < 10; port++)
                Environment.SetEnvironmentVariable("WIFIGRAPH_COM" + port, null);
            Directory.Delete(Folder, true);
        }
    }
}
