/*
 * Runs the client side of a message protocol over Unity's NetworkTransport. Awake creates a
 * one-connection host, and Update drains every pending transport event each frame. Data messages
 * are routed by their first byte to connect, response or event handling. Connect, AutoConnect and
 * Disconnect drive the connecting and isConnected flags and the one-shot connect callbacks, which
 * OnConnect and OnDisconnect clear. Requests are built in one shared Writer, with
 * per-operation-code callbacks kept until the matching response arrives. A replaceable
 * IClientPeerHandler receives connect, disconnect, response and event notifications.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Sybelor.Internals;

namespace Sybelor
{
	public class Client : MonoBehaviour
	{
		public string description;
		public NetworkConfig networkConfig;

		/// <summary>
		/// Comes from the int that follows a connect data message, not from the transport.
		/// </summary>
		public int networkId { get; private set; }
		public bool isConnected { get; private set; }
		private Type clientPeerHandlerType = typeof(ClientPeerHandler);

		private IClientPeerHandler peer;
		private Reader reader = new Reader();
		private Writer writer = new Writer();
		/// <summary>
		/// Receive buffer reused for every event; Reader copies each message out of it before it is
		/// parsed.
		/// </summary>
		private byte[] buffer;
		/// <summary>
		/// -1 means no host: Update then does nothing, and Connect creates a fresh host.
		/// OnDisconnect and a failed Connect both remove the host and set this back to -1.
		/// </summary>
		private int hostId = -1;
		private int connectionId = -1;
		private int bufferSize = 50000;

		private NetworkEventType type;
		private byte error;
		private int chnId;
		private int recvSize;

		/// <summary>
		/// One pending callback per operation code. A second request with the same code before the
		/// response replaces the first one's callback, and a response with that code removes both
		/// entries.
		/// </summary>
		private Dictionary<OperationCode, Action<Reader>> onResponses = new Dictionary<OperationCode, Action<Reader>>();
		private Dictionary<OperationCode, Action<string>> onErrors = new Dictionary<OperationCode, Action<string>>();

		private bool connecting;
		private Action onConnect;
		private Action<string> onConnectFailed;

		private bool autoConnectEnabled;
		private string autoConnectIpAddress;
		private int autoConnectPort;
		private Action autoConnectOnConnecting;
		private Action autoConnectOnConnect;
		private int autoConnectMaximumAttempts;
		private Action<string> autoConnectMaximumAttemptsReached;
		private int autoConnectCurrentAttempt;

		private Action onDisconnect;
		private bool expectingDisconnect;

		private bool check;

		void Awake()
		{
			networkConfig.InitOnce();
			hostId = NetworkTransport.AddHost(new HostTopology(networkConfig.connectionConfig, 1));
			SetClientPeerHandlerType<ClientPeerHandler>();
			buffer = new byte[bufferSize];
		}

		void Update()
		{
			if (hostId == -1) return;

			// Loops until the transport reports Nothing, so all queued events are handled this
			// frame. The early returns below stop draining, leaving the remaining events for the
			// next Update.
			do
			{
				type = NetworkTransport.ReceiveFromHost(hostId, out connectionId, out chnId, buffer, bufferSize, out recvSize, out error);
				switch (type)
				{
					case NetworkEventType.Nothing: break;

					case NetworkEventType.ConnectEvent:
						if (error != 0)
						{
							// The attempt ends here; its callbacks are cleared before the failure
							// callback runs, so a new attempt started from it keeps its own.
							Action<string> failed = onConnectFailed;
							connecting = false;
							onConnect = null;
							onConnectFailed = null;
							if (failed != null)
							{
								failed("Connection attempt failed: " + (NetworkError)error);
							}
							return;
						}
						// The transport connection exists now, but onConnect waits for the
						// server's connect data message handled in OnConnect.
						isConnected = true;
						break;

					case NetworkEventType.DisconnectEvent:
						OnDisconnect();
						isConnected = false;
						break;

					case NetworkEventType.DataEvent:
						if (error != 0)
						{
							Debug.LogErrorFormat("Data event error: " + (NetworkError)error);
							return;
						}
						// Copies recvSize bytes and rewinds the reader, so each message is parsed
						// from its first byte: a DataEventType byte, then its payload.
						reader.Write(buffer, recvSize);
						switch ((DataEventType)reader.ReadByte())
						{
							case DataEventType.connect: OnConnect(reader.ReadInt()); break;
							case DataEventType.response: OnOperationResponse((Channel)chnId); break;
							case DataEventType.@event: OnEvent((Channel)chnId); break;
						}
						break;
				}
			} while (type != NetworkEventType.Nothing);
		}

		public int GetRTT()
		{
			return NetworkTransport.GetCurrentRTT(hostId, connectionId, out error);
		}

		/// <summary>
		/// Builds a new handler with the type's parameterless constructor and replaces the current
		/// one. Awake installs ClientPeerHandler this way.
		/// </summary>
		public void SetClientPeerHandlerType<T>() where T : IClientPeerHandler
		{
			clientPeerHandlerType = typeof(T);
			peer = Activator.CreateInstance(clientPeerHandlerType) as IClientPeerHandler;
			peer.client = this;
		}

		public IClientPeerHandler GetPeer()
		{
			return GetPeer<IClientPeerHandler>();
		}

		public T GetPeer<T>() where T : IClientPeerHandler
		{
			// Returns null when the current handler is not a T.
			return peer as T;
		}

		public void Connect(string ipAddress, int port, Action onConnect = null, Action<string> onFailedToConnect = null)
		{
			// Refused before the try, so the attempt or connection already there keeps its state
			// and callbacks; the refusal goes to this call's onFailedToConnect.
			if (connecting || isConnected)
			{
				if (onFailedToConnect != null)
				{
					onFailedToConnect("A connection attempt is already being attempted, or you are already connected to a server...");
				}
				return;
			}
			try
			{
				// The host made in Awake serves the first attempt; OnDisconnect and a failed
				// attempt remove theirs.
				if (hostId == -1) hostId = NetworkTransport.AddHost(new HostTopology(networkConfig.connectionConfig, 1));
				this.onConnect = onConnect;
				this.onConnectFailed = onFailedToConnect;
				expectingDisconnect = false;
				connecting = true;
				// Only starts the attempt. The result arrives through Update as a ConnectEvent
				// with an error, a connect data message, or a DisconnectEvent handled by
				// OnDisconnect as a timeout.
				connectionId = NetworkTransport.Connect(hostId, ipAddress, port, 0, out error);
				if (error != 0) throw new Exception("Connection attempt failed with error: " + (NetworkError)error);
			} catch(Exception e)
			{
				connecting = false;
				NetworkTransport.RemoveHost(hostId);
				hostId = -1;
				// Cleared before the failure callback, so a new attempt started from it keeps its own.
				this.onConnect = null;
				this.onConnectFailed = null;
				if (onFailedToConnect != null)
				{
					onFailedToConnect(e.Message);
				}
			}
		}

		/// <summary>
		/// Attempts are counted from 1. With maximumAttempts 3, attempts 1, 2 and 3 run; after the
		/// third failure 3 &gt;= 3, so auto-connect is disabled and onMaximumAttemptsReached
		/// receives the last error.
		/// </summary>
		public void AutoConnect(string ipAddress, int port, Action onConnecting = null, Action onConnect = null, int maximumAttempts = 10, Action<string> onMaximumAttemptsReached = null)
		{
			autoConnectIpAddress = ipAddress;
			autoConnectPort = port;
			autoConnectOnConnecting = onConnecting;
			autoConnectOnConnect = onConnect;
			autoConnectMaximumAttempts = maximumAttempts;
			autoConnectMaximumAttemptsReached = onMaximumAttemptsReached;
			autoConnectEnabled = true;
			autoConnectCurrentAttempt = 0;
			AutoConnect_Retry();
		}

		private void AutoConnect_Retry()
		{
			autoConnectCurrentAttempt++;
			if (autoConnectEnabled)
			{
				Debug.LogFormat("Auto connecting to {0}:{1}, attempt number: {2}", autoConnectIpAddress, autoConnectPort, autoConnectCurrentAttempt);
				if (autoConnectOnConnecting != null)
				{
					autoConnectOnConnecting();
				}
				// The failure callback retries at once, without delay, so a refusal that Connect
				// reports synchronously recurses through this method.
				Connect(autoConnectIpAddress, autoConnectPort, autoConnectOnConnect, (error) => {
					if (autoConnectCurrentAttempt >= autoConnectMaximumAttempts)
					{
						autoConnectEnabled = false;
						if (autoConnectMaximumAttemptsReached != null)
						{
							autoConnectMaximumAttemptsReached(error);
						} else
						{
							Debug.LogErrorFormat("Auto connect maximum attempts reached with error: " + error);
						}
						return;
					} else
					{
						AutoConnect_Retry();
					}
				});
			}
		}

		public void DisableAutoConnect()
		{
			autoConnectEnabled = false;
		}

		/// <summary>
		/// Auto-connect is disabled first so OnDisconnect does not restart it. expectingDisconnect
		/// routes the peer to OnExpectedDisconnect, and OnDisconnect is called directly instead of
		/// waiting for a transport event.
		/// </summary>
		public void Disconnect(Action onDisconnect = null)
		{
			DisableAutoConnect();
			expectingDisconnect = true;
			connecting = false;
			this.onDisconnect = onDisconnect;
			NetworkTransport.Disconnect(hostId, connectionId, out error);
			OnDisconnect();
		}

		private bool SendWriter(Channel channel)
		{
			if (!isConnected)
			{
				throw new Exception("Trying to send data while not connected...");
			}
			// On failure the connection is dropped through OnDisconnect without setting
			// expectingDisconnect, so the peer gets OnUnexpectedDisconnect unless a Disconnect
			// call was already pending.
			check = NetworkTransport.Send(hostId, connectionId, (int)channel, writer.GetBuffer(), writer.GetLength(), out error);
			if (error != 0 || !check)
			{
				// Logged and disconnected while the send's error and host are still at hand.
				Debug.LogErrorFormat("Failed to send {0} bytes over channel {1}: {2}", writer.GetLength(), channel, (NetworkError)error);
				NetworkTransport.Disconnect(hostId, connectionId, out error);
				OnDisconnect();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the one shared writer: it clears it and writes the request type byte and the code,
		/// the caller appends the payload, then SendOperationRequest sends it. Any other Prepare
		/// call in between overwrites the message.
		/// </summary>
		public Writer PrepareOperationRequest(OperationCode operationCode, Action<Reader> onResponse = null, Action<string> onError = null)
		{
			writer.Clear();
			writer.WriteByte((byte)DataEventType.request);
			writer.WriteByte((byte)operationCode);
			if (onResponse != null)
			{
				onResponses[operationCode] = onResponse;
			}
			if (onError != null)
			{
				onErrors[operationCode] = onError;
			}
			return writer;
		}

		public bool SendOperationRequest(Channel channel)
		{
			return SendWriter(channel);
		}

		public bool PrepareAndSendOperationRequest(OperationCode operationCode, Channel channel, Action<Reader> onResponse = null, Action<string> onError = null)
		{
			PrepareOperationRequest(operationCode, onResponse, onError);
			return SendOperationRequest(channel);
		}

		public void OnConnect(int networkId)
		{
			this.networkId = networkId;
			isConnected = true;
			connecting = false;
			if (onConnect != null)
			{
				onConnect();
			}
			onConnect = null;
			onConnectFailed = null;
			peer.OnConnect();
		}

		/// <summary>
		/// During an attempt, a disconnect counts as a timed-out connect. Callbacks are kept when
		/// auto-connect is on, because the failure callback has already started a new attempt with
		/// its own. After an established connection, auto-connect restarts with a fresh count and
		/// the peer learns whether the drop was expected.
		/// </summary>
		public void OnDisconnect()
		{
			isConnected = false;
			NetworkTransport.RemoveHost(hostId);
			hostId = -1;
			if (onDisconnect != null)
			{
				onDisconnect();
				onDisconnect = null;
			}
			if (connecting)
			{
				connecting = false;
				if (onConnectFailed != null)
				{
					onConnectFailed("Connection request timed out...");
				}
				if (!autoConnectEnabled)
				{
					onConnect = null;
					onConnectFailed = null;
				}
			}
			else
			{
				if (autoConnectEnabled)
				{
					autoConnectCurrentAttempt = 0;
					AutoConnect_Retry();
				} else
				{
					onConnect = null;
					onConnectFailed = null;
				}
				if (expectingDisconnect)
				{
					expectingDisconnect = false;
					peer.OnExpectedDisconnect();
				}
				else if (peer != null)
				{
					peer.OnUnexpectedDisconnect();
				}
			}
		}

		/// <summary>
		/// A response is the code byte, then an error string, then payload. The error callback runs
		/// only for a non-empty error when one is registered; otherwise the response callback gets
		/// the reader. The peer then reads from wherever that callback left off.
		/// </summary>
		public void OnOperationResponse(Channel channel)
		{
			OperationCode operationCode = (OperationCode)reader.ReadByte();
			string error = reader.ReadString();
			if (error.Length > 0 && onErrors.ContainsKey(operationCode))
			{
				onErrors[operationCode](error);
			} else if (onResponses.ContainsKey(operationCode))
			{
				onResponses[operationCode](reader);
			}
			onErrors.Remove(operationCode);
			onResponses.Remove(operationCode);
			peer.OnOperationResponse(operationCode, reader, channel, error);
		}

		public void OnEvent(Channel channel)
		{
			peer.OnEvent((EventCode)reader.ReadByte(), reader, channel);
		}

		void OnApplicationQuit()
		{
			// Only shuts down the transport while a host exists, disconnecting first when
			// connected.
			if (hostId >= 0)
			{
				if (isConnected) Disconnect(null);
				NetworkTransport.Shutdown();
			}
		}
	}
}
