using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Web;
using Evvofen.Logging.Service;
using Newtonsoft.Json.Linq;

namespace Evvofen.Logging.Tests
{
    /// <summary>
    /// The log web service hosted once for all tests on a free localhost port, over an event log
    /// folder of this test run's own.
    /// </summary>
    internal static class LogService
    {
        public static readonly string Address;
        private static readonly WebServiceHost Host;

        static LogService()
        {
            Environment.SetEnvironmentVariable("EVENTLOG_FOLDER", Path.Combine(Path.GetTempPath(), "EvvofenLoggingTests", Guid.NewGuid().ToString()));
            Address = "localhost:" + FreePort();
            Host = new WebServiceHost(new LogWebService(), new Uri("http://" + Address + "/log"));
            Host.Open();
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
