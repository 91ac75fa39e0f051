/*
 * Base for client-side handlers. Client creates one and sets its client field, then calls the
 * hooks on connect, disconnect, response and event. The forwarding members pass straight through
 * to that Client, so they need client set, which SetClientPeerHandlerType does right after
 * construction.
 */
using System;

namespace Sybelor.Internals
{
    public abstract class IClientPeerHandler
	{
		public Client client;
		public int networkId { get { return client.networkId; } }
		public bool isConnected { get { return client.isConnected; } }

		public void Connect(string ipAddress, int port, Action onConnect = null, Action<string> onFailedToConnect = null)
		{
			client.Connect(ipAddress, port, onConnect, onFailedToConnect);
		}

		public void Disconnect(Action onDisconnect = null)
		{
			client.Disconnect(onDisconnect);
		}

		public Writer PrepareOperationRequest(OperationCode operationCode, Action<Reader> onResponse = null, Action<string> onError = null)
		{
			return client.PrepareOperationRequest(operationCode, onResponse, onError);
		}

		public bool SendOperationRequest(Channel channel)
		{
			return client.SendOperationRequest(channel);
		}

		public bool PrepareAndSendOperationRequest(OperationCode operationCode, Channel channel, Action<Reader> onResponse = null, Action<string> onError = null)
		{
			return client.PrepareAndSendOperationRequest(operationCode, channel, onResponse, onError);
		}

		public abstract void OnConnect();
		public abstract void OnExpectedDisconnect();
		public abstract void OnUnexpectedDisconnect();
		/// <summary>
		/// Empty by default, so subclasses need not override it; Client calls it after any
		/// per-request callback for the same code.
		/// </summary>
		public virtual void OnOperationResponse(OperationCode operationCode, Reader reader, Channel channel, string error) { }
		public abstract void OnEvent(EventCode eventCode, Reader networkReader, Channel channel);
	}
}
