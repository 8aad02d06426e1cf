// Stand-in for the EN54 controller, a server that commands other machines and is not rebuilt here. It
// does only the host's part: the log web service at http://<address>/log, one EvvofenNet listener at
// net.tcp://<host>:<port + 1>/EvvofenNet, and the live faults, alarms and zones under /acs, read from
// faults.json, alarms.json and zones.json in a data folder at each request.
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Evvofen.Logging.Etw.Listeners;
using Evvofen.Logging.Service;

namespace Evvofen.Controller
{
    [ServiceContract]
    public interface IActiveState
    {
        [OperationContract]
        [WebGet(UriTemplate = "faults")]
        Stream GetFaults();

        [OperationContract]
        [WebGet(UriTemplate = "alarms")]
        Stream GetAlarms();

        [OperationContract]
        [WebGet(UriTemplate = "zones")]
        Stream GetZones();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ActiveState : IActiveState
    {
        private readonly string dataFolder;

        public ActiveState(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public Stream GetFaults()
        {
            return List("faults");
        }

        public Stream GetAlarms()
        {
            return List("alarms");
        }

        public Stream GetZones()
        {
            return List("zones");
        }

        /// <summary>
        /// The list in &lt;name&gt;.json, wrapped as {"&lt;name&gt;": [...]}.
        /// </summary>
        private Stream List(string name)
        {
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
            string list = File.ReadAllText(Path.Combine(dataFolder, name + ".json"));
            return new MemoryStream(Encoding.UTF8.GetBytes("{\"" + name + "\":" + list + "}"));
        }
    }

    public class Controller : IDisposable
    {
        private readonly ServiceHostBase[] hosts;

        public Controller(string address, string dataFolder)
        {
            var baseAddress = new Uri("http://" + address);
            var evvofenNet = new ServiceHost(new EvvofenNetEventListener(), new Uri("net.tcp://" + baseAddress.Host + ":" + (baseAddress.Port + 1) + "/EvvofenNet"));
            evvofenNet.AddServiceEndpoint(typeof(IEvvofenNetEventListenerService), new NetTcpBinding(SecurityMode.None), string.Empty);
            hosts = new ServiceHostBase[]
            {
                new WebServiceHost(new LogWebService(), new Uri(baseAddress, "log")),
                new WebServiceHost(new ActiveState(dataFolder), new Uri(baseAddress, "acs")),
                evvofenNet
            };
            foreach (var host in hosts)
            {
                host.Open();
            }
        }

        public void Dispose()
        {
            foreach (var host in hosts)
            {
                host.Close();
            }
        }
    }

    public static class Program
    {
        /// <summary>
        /// Arguments: the address to listen on (default localhost:8080) and the data folder (default
        /// the current folder). Runs until Enter is pressed or standard input closes.
        /// </summary>
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "localhost:8080";
            string dataFolder = args.Length > 1 ? args[1] : ".";
            using (new Controller(address, dataFolder))
            {
                Console.WriteLine("Controller stand-in: http://{0}/log, http://{0}/acs and the EvvofenNet listener; Enter stops it.", address);
                Console.ReadLine();
            }
        }
    }
}
