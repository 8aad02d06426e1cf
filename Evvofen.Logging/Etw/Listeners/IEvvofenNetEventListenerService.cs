/*
 * Declares the session-based duplex WCF contract: a client calls Connect and Disconnect, and the
 * service calls back with MessageAlert, which carries a Received or Sent direction and the
 * message's details.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Evvofen.Logging.Etw.Listeners
{
    [ServiceContract(
        Namespace = "http://contracts.example/Contracts/",
        CallbackContract = typeof(IEvvofenNetEventListenerServiceCallback),
        SessionMode = SessionMode.Required)]
    public interface IEvvofenNetEventListenerService
    {
        [OperationContract(IsOneWay = true, IsInitiating = true)]
        void Connect();

        /// <summary>
        /// Terminating: once Disconnect runs, the session ends and the channel takes no more calls.
        /// </summary>
        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void Disconnect();
    }

    public interface IEvvofenNetEventListenerServiceCallback
    {
        /// <summary>
        /// One-way: the service does not wait for a reply.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MessageAlert(
            DateTime dateTime,
            MessageDirection direction,
            String source,
            Int32 objectId,
            Int32 messageId,
            Int32 messageNumber,
            String data);
    }
    
    [DataContract(Namespace = "http://contracts.example/Contracts/")]
    public enum MessageDirection
    {
        [EnumMember]
        Received,
        [EnumMember]
        Sent,
    }
}
