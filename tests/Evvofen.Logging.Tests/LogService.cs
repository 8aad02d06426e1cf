using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Evvofen.Logging.Tests
{
    /// <summary>
    /// The controller's hosting, with the log web service, started once for all tests on a free
    /// localhost port, over an event log folder and live lists of this test run's own.
    /// </summary>
    internal static class LogService
    {
        public static readonly string Address;
        private static readonly Controller.Controller Controller;

        static LogService()
        {
            // The hosts hold pool threads in blocking waits: enough threads from the start keep
            // the requests of tests running side by side from waiting for the pool to grow.
            ThreadPool.SetMinThreads(32, 32);
            string folder = Path.Combine(Path.GetTempPath(), "EvvofenLoggingTests", Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("EVENTLOG_FOLDER", folder);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "faults.json"), "[{'id':'F2','description':'Line 4 open','firstOccurred':'2026-12-14T09:12:00'},{'id':'F1','description':'Amplifier hot'}]");
            File.WriteAllText(Path.Combine(folder, "alarms.json"), "[{'id':'A1','description':'Evacuate','active':true,'activationTimestamp':'2026-12-14T09:20:00'}]");
            File.WriteAllText(Path.Combine(folder, "zones.json"), "[{'id':'Z1','description':'Lobby','order':1,'faulted':true}]");
            Address = "localhost:" + FreePort();
            Controller = new Controller.Controller(Address, folder);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static byte[] GetBytes(string pathAndQuery)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData("http://" + Address + "/log/" + pathAndQuery);
            }
        }

        public static JToken Get(string pathAndQuery)
        {
            using (var reader = new StreamReader(new MemoryStream(GetBytes(pathAndQuery))))
            {
                return JToken.Parse(reader.ReadToEnd());
            }
        }

        public static JToken GetGzip(string pathAndQuery)
        {
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(GetBytes(pathAndQuery)), CompressionMode.Decompress)))
            {
                return JToken.Parse(reader.ReadToEnd());
            }
        }
    }
}
