/*
 * Base for the server's per-connection handler. It keeps the owning Server and the connection's
 * networkId, and forwards response and event writing to that Server with its own networkId as the
 * target. expectingDisconnect is set by Disconnect and read once by IOnDisconnect to choose the
 * expected or unexpected hook, then reset.
 */
using System;
using UnityEngine;

namespace Sybelor.Internals
{
    public abstract class IServerPeerHandler
    {
        public Server server;
        public int networkId;
        public bool expectingDisconnect;

        /// <summary>
        /// Resets the flag before calling the hook, so a later disconnect is reported as unexpected
        /// unless Disconnect is called again.
        /// </summary>
        public void IOnDisconnect()
        {
            if (expectingDisconnect)
            {
                expectingDisconnect = false;
                OnExpectedDisconnect();
                return;
            }
            OnUnexpectedDisconnect();
        }

        /// <summary>
        /// An exception from the subclass's handler is logged and answered with a response for the
        /// same code whose error text is the exception message. The client's OnOperationResponse
        /// passes that text to the error callback registered for the code.
        /// </summary>
        public void IOnOperationRequest(OperationCode operationCode, Reader reader, Channel channel)
        {
            try
            {
                OnOperationRequest(operationCode, reader, channel);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("uncaught exception on request {0}: {1}", operationCode, e.Message);
                PrepareAndSendOperationResponse(operationCode, channel, e.Message);
            }
        }

        public void Disconnect()
        {
            expectingDisconnect = true;
            server.Disconnect(networkId, false);
        }

        public Writer PrepareOperationResponse(OperationCode operationCode, string error = "")
        {
            return server.PrepareOperationResponse(operationCode, error);
        }

        public bool SendOperationResponse(Channel channel)
        {
            return server.SendOperationResponse(networkId, channel);
        }

        /// <summary>
        /// Writes nothing between preparing and sending, so the response carries only the code and
        /// error.
        /// </summary>
        public bool PrepareAndSendOperationResponse(OperationCode operationCode, Channel channel, string error = "")
        {
            PrepareOperationResponse(operationCode, error);
            return SendOperationResponse(channel);
        }

        public Writer PrepareEvent(EventCode eventCode)
        {
            return server.PrepareEvent(eventCode);
        }

        public bool SendEvent(Channel channel)
        {
            return server.SendEvent(networkId, channel);
        }

        /// <summary>
        /// Writes nothing between preparing and sending, so the event carries only its code.
        /// </summary>
        public bool PrepareAndSendEvent(EventCode eventCode, Channel channel)
        {
            PrepareEvent(eventCode);
            return SendEvent(channel);
        }

        public abstract void OnConnect();
        public abstract void OnExpectedDisconnect();
        public abstract void OnUnexpectedDisconnect();
        public abstract void OnOperationRequest(OperationCode operationCode, Reader reader, Channel channel);
    }
}
