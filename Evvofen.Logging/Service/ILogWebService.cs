/*
 * Declares the REST contract of the log service: each operation is an HTTP GET whose query values
 * bind by name to its parameters. Echo returns its string as JSON, while the six list operations
 * return a raw Stream, so the service sets the body and its content type itself. Each list
 * operation takes a compression value, and all but the configuration one also take a minutes
 * count.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Evvofen.Logging.Service
{
    /// <summary>
    /// REST contract of the log web service, hosted at http://&lt;controller&gt;/log.
    /// </summary>
    [ServiceContract]
    public interface ILogWebService
    {
        /// <summary>
        /// With no UriTemplate the path is the method name, so a call looks like Echo?message=ping.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string Echo(string message);

        [OperationContract]
        [WebGet(UriTemplate = "announcements?minutes={minutes}&compression={compression}")]
        Stream GetAnnouncements(int minutes, string compression);

        [OperationContract]
        [WebGet(UriTemplate = "faults?minutes={minutes}&compression={compression}")]
        Stream GetFaults(int minutes, string compression);

        [OperationContract]
        [WebGet(UriTemplate = "zones?minutes={minutes}&compression={compression}")]
        Stream GetZones(int minutes, string compression);

        [OperationContract]
        [WebGet(UriTemplate = "alarms?minutes={minutes}&compression={compression}")]
        Stream GetAlarms(int minutes, string compression);

        [OperationContract]
        [WebGet(UriTemplate = "configuration?compression={compression}")]
        Stream GetConfigurationChanges(string compression);

        [OperationContract]
        [WebGet(UriTemplate = "userActivity?minutes={minutes}&compression={compression}")]
        Stream GetUserActivity(int minutes, string compression);
    }
}
