/*
 * Runs a NetworkTransport host inside a Unity object: Listen opens the host, and Update drains
 * every queued transport event each frame, creating a peer handler per connection, routing request
 * messages to it and removing it on disconnect. Each peer gets its own network id, and two maps
 * translate between that id and the transport connection id. Outgoing messages share one Writer: a
 * Prepare method clears it and writes the header, the caller appends the payload, then a Send or
 * Broadcast method transmits it, so nothing else may prepare a message in between. An optional
 * overlay shows traffic statistics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Sybelor.Internals;

namespace Sybelor
{
    public class Server : MonoBehaviour
    {
        public string description;
        public bool debugTraffic;

        #region NetworkTransport		
        public NetworkConfig networkConfig;
        #endregion

        #region PRIVATE
        /// <summary>
        /// Last network id handed out; it starts at 0, so the first peer gets 1.
        /// </summary>
        private int networkIdIndex;

        /// <summary>
        /// Type instantiated for each new connection; changing it affects only connections made
        /// afterwards.
        /// </summary>
        private Type serverPeerHandlerType = typeof(ServerPeerHandler);
        /// <summary>
        /// Live peers keyed by network id. Kept in step with the two id maps below, which are
        /// inverses of each other; OnConnect adds to all three and OnDisconnect removes from all
        /// three.
        /// </summary>
        private Dictionary<int, IServerPeerHandler> peers = new Dictionary<int, IServerPeerHandler>();
        private Dictionary<int, int> peerConnectionIdToNetworkId = new Dictionary<int, int>();
        private Dictionary<int, int> peerNetworkIdToConnectionId = new Dictionary<int, int>();

        /// <summary>
        /// -1 means not listening: Update polls nothing and Listen may be called.
        /// </summary>
        private int hostId = -1;

        /// <summary>
        /// Single reader refilled with each received message and handed synchronously to the peer
        /// handler.
        /// </summary>
        private Reader reader = new Reader();
        /// <summary>
        /// Single outgoing buffer shared by every Prepare, Send and Broadcast method and by
        /// OnConnect.
        /// </summary>
        private Writer writer = new Writer();
        private int bufferSize = 50000;
        /// <summary>
        /// This and the fields below are scratch values reused by each receive and send call
        /// instead of locals; only the last call's error and check survive.
        /// </summary>
        private NetworkEventType type;
        private byte[] buffer;
        private byte error;
        private int chnId;
        private int recvSize;
        private bool check;
        private byte[] sendBuffer;
        private int sendSize;
        #endregion

        #region DEBUG
        private Vector2 scrollPosition = Vector2.zero;
        private float nextDisplayUpdate;
        private string display;

        /// <summary>
        /// Per-code traffic statistics; this class only reads them, for the OnGUI overlay.
        /// </summary>
        public Dictionary<OperationCode, MessageStats> operationMessageStats = new Dictionary<OperationCode, MessageStats>();
        public Dictionary<EventCode, MessageStats> eventMessageStats = new Dictionary<EventCode, MessageStats>();

        #endregion

        #region UNITY FUNCTIONS
        private void Awake()
        {
            // Keeps the server polling while the application is not focused.
            Application.runInBackground = true;

            // Runs before any host can be added, since Listen builds its topology from
            // networkConfig.connectionConfig.
            networkConfig.InitOnce();

            // Receive buffer; bufferSize is also the maximum length passed to every receive call.
            buffer = new byte[bufferSize];
        }
        private void Update()
        {
            // Nothing to poll until Listen has added a host.
            if (hostId == -1)
                return;

            // Loops until the transport reports Nothing, so all events queued since the last frame
            // are handled in this one Update.
            do
            {
                // receiveConnectionId is the transport connection id, not the network id; the
                // handlers below translate it.
                type = NetworkTransport.ReceiveFromHost(hostId, out int receiveConnectionId, out chnId, buffer, bufferSize, out recvSize, out error);
                switch (type)
                {
                    case NetworkEventType.ConnectEvent:
                        OnConnect(receiveConnectionId);
                        break;
                    case NetworkEventType.DataEvent:
                        // A data event carrying a transport error is logged and its bytes are not
                        // parsed.
                        if (error != 0)
                        {
                            Debug.LogErrorFormat("Data event error: " + (NetworkError)error);
                            break;
                        }
                        // Loads the received bytes into the shared reader; the first byte tells
                        // the message kind.
                        reader.Write(buffer, recvSize);
                        DataEventType dataEvent = (DataEventType)reader.ReadByte();
                        // Only requests are handled; connect, response and event markers arriving
                        // from a client are ignored.
                        switch (dataEvent)
                        {
                            case DataEventType.request:
                                OnOperationRequest(receiveConnectionId, (Channel)chnId);
                                break;
                        }
                        break;
                    case NetworkEventType.DisconnectEvent:                        
                        OnDisconnect(receiveConnectionId);
                        break;
                }
            } while (type != NetworkEventType.Nothing);
        }
        #endregion UNITY FUNCTIONS

        #region PUBLIC FUNCTIONS (Listen, Disconnect, SendEvent, SendOperationResponse, BroadcastEvent, GetPeer)
        /// <summary>
        /// Only connections made after this call use the new type; OnConnect creates it through
        /// Activator.CreateInstance, which needs a public parameterless constructor.
        /// </summary>
        public void SetServerPeerHandlerType<T>() where T : IServerPeerHandler
        {
            this.serverPeerHandlerType = typeof(T);
        }

        /// <summary>
        /// Only one host at a time: a second call throws. maximumConnections caps simultaneous
        /// connections through the host topology, and a negative host id from AddHost is turned
        /// into an exception, leaving hostId negative so Listen can be tried again.
        /// </summary>
        public void Listen(int port, int maximumConnections)
        {
            if (hostId >= 0)
                throw new Exception("Trying to listen while there is already a host listening...");

            hostId = NetworkTransport.AddHost(new HostTopology(networkConfig.connectionConfig, maximumConnections), port);

            if (hostId < 0)
                throw new Exception("Failed to setup host on port " + port);
        }

        /// <summary>
        /// Unknown ids are ignored. expectingDisconnect is set before the transport call, so it is
        /// already true when the handler's disconnect callback runs. On success the peer normally
        /// stays registered until the DisconnectEvent arrives in Update, while removePeerImmediate
        /// removes it now; if the transport call fails, the peer is removed at once.
        /// </summary>
        public void Disconnect(int networkId, bool removePeerImmediate = false)
        {
            if (peers.ContainsKey(networkId))
            {
                peers[networkId].expectingDisconnect = true;

                check = NetworkTransport.Disconnect(hostId, peerNetworkIdToConnectionId[networkId], out error);

                if (error != 0 || !check)
                {
                    OnDisconnect(peerNetworkIdToConnectionId[networkId]);
                    Debug.LogErrorFormat("Failed to disconnect {0}: {1}", networkId, (NetworkError)error);
                }
                else
                {
                    if (removePeerImmediate)
                    {
                        OnDisconnect(peerNetworkIdToConnectionId[networkId]);
                    }
                }

            }
        }

        /// <summary>
        /// Sends whatever the shared writer holds; unknown ids are skipped, yet true is still
        /// returned. A failed send returns false.
        /// </summary>
        private bool SendWriter(int networkId, Channel channel)
        {

            if (peers.ContainsKey(networkId))
            {
                check = NetworkTransport.Send(hostId, peerNetworkIdToConnectionId[networkId], (int)channel, writer.GetBuffer(), writer.GetLength(), out error);
                // True only when the transport accepted the message and reported no error.
                return check && error == 0;
            }


            return true;
        }
        /// <summary>
        /// Every id must belong to a connected peer, because its connection id is looked up with
        /// the dictionary indexer, which throws for a missing key. Send results are not returned;
        /// error keeps only the last one.
        /// </summary>
        private void SendWriter(List<int> networkIds, Channel channel)
        {

            if (networkIds.Count > 0)
            {
                sendBuffer = writer.GetBuffer();
                sendSize = writer.GetLength();
                foreach (var id in networkIds)
                {
                    NetworkTransport.Send(hostId, peerNetworkIdToConnectionId[id], (int)channel, sendBuffer, sendSize, out error);
                }
            }
        }
        /// <summary>
        /// Sends the prepared message straight to every connection id in the map, with no network
        /// id lookup; with no peers nothing is sent.
        /// </summary>
        private void SendWriter(Channel channel)
        {

            if (peers.Count > 0)
            {
                sendBuffer = writer.GetBuffer();
                sendSize = writer.GetLength();
                foreach (var conn in peerConnectionIdToNetworkId)
                {
                    NetworkTransport.Send(hostId, conn.Key, (int)channel, sendBuffer, sendSize, out error);
                }
            }
        }

        /// <summary>
        /// Starts a response in the shared writer: the response marker, the operation code and the
        /// error string. The caller appends the payload to the returned writer and then calls
        /// SendOperationResponse.
        /// </summary>
        public Writer PrepareOperationResponse(OperationCode operationCode, string error = "")
        {
            writer.Clear();
            writer.WriteByte((byte)DataEventType.response);
            writer.WriteByte((byte)operationCode);
            writer.WriteString(error);

            return writer;
        }
        /// <summary>
        /// Returns false for an id with no peer, otherwise the result of the send.
        /// </summary>
        public bool SendOperationResponse(int networkId, Channel channel)
        {
            //return false for a non existing peer - handled!
            if (peers.ContainsKey(networkId))
                return SendWriter(networkId, channel);

            return false;
        }
        /// <summary>
        /// Suits only responses with no payload, since nothing can be appended between the prepare
        /// and the send.
        /// </summary>
        public bool PrepareAndSendOperationResponse(int networkId, OperationCode operationCode, Channel channel, string error = "")
        {
            // parameters will be repeated a few times but its okay ;-)
            PrepareOperationResponse(operationCode, error);
            return SendOperationResponse(networkId, channel);
        }

        /// <summary>
        /// Starts an event in the shared writer with the event marker and the event code; the
        /// payload follows, and a Send or Broadcast method transmits it.
        /// </summary>
        public Writer PrepareEvent(EventCode eventCode)
        {
            writer.Clear();
            writer.WriteByte((byte)DataEventType.@event);
            writer.WriteByte((byte)eventCode);

            return writer;
        }
        //return false for a non existing peer - handled!
        public bool SendEvent(int networkId, Channel channel)
        {
            if (peers.ContainsKey(networkId))
                return SendWriter(networkId, channel);

            return false;
        }
        //return false for a non existing peer - handled!
        public bool PrepareAndSendEvent(int networkId, EventCode eventCode, Channel channel)
        {
            // As with the combined response form, the event goes out with no payload.
            PrepareEvent(eventCode);
            return SendEvent(networkId, channel);
        }


        public void BroadcastEvent(Channel channel)
        {
            SendWriter(channel);
        }
        /// <summary>
        /// The listed ids must all be connected peers, as the list form of SendWriter requires.
        /// </summary>
        public void BroadcastEvent(List<int> networkIds, Channel channel)
        {
            SendWriter(networkIds, channel);
        }
        /// <summary>
        /// Broadcasts an event with no payload to every connected peer.
        /// </summary>
        public void PrepareAndBroadcastEvent(EventCode eventCode, Channel channel)
        {
            PrepareEvent(eventCode);
            BroadcastEvent(channel);
        }

        /// <summary>
        /// Returns null for an unknown id, and also when the stored handler is not a T, since the
        /// cast uses as.
        /// </summary>
        public T GetPeer<T>(int networkId) where T : IServerPeerHandler
        {
            if (peers.ContainsKey(networkId))
                return peers[networkId] as T;

            return null;
        }
        public IServerPeerHandler GetPeer(int networkId)
        {
            return GetPeer<IServerPeerHandler>(networkId);
        }
        /// <summary>
        /// One entry per peer in dictionary order; a handler that is not a T appears as null
        /// instead of being skipped.
        /// </summary>
        public List<T> GetPeers<T>() where T : IServerPeerHandler
        {
            List<T> conv = new List<T>();
            foreach (var peer in peers)
            {
                conv.Add(peer.Value as T);
            }

            return conv;
        }
        public List<IServerPeerHandler> GetPeers()
        {
            return GetPeers<IServerPeerHandler>();
        }
        public int GetPeerCount() { return peers.Count; }
        public bool PeerExists(int networkId)
        {
            return peers.ContainsKey(networkId);
        }
        #endregion

        #region PRIVATE FUNCTIONS (OnOperationRequest, OnConnect, OnDisconnect)
        /// <summary>
        /// The reader has already consumed the marker byte, so the next byte is the operation code
        /// and the handler gets the reader positioned at the payload. Requests from connection ids
        /// with no peer are dropped.
        /// </summary>
        private void OnOperationRequest(int connectionId, Channel channel)
        {
            if (peerConnectionIdToNetworkId.ContainsKey(connectionId))
            {
                peers[peerConnectionIdToNetworkId[connectionId]].IOnOperationRequest((OperationCode)reader.ReadByte(), reader, channel);
            }

        }
        private void OnConnect(int connectionId)
        {
            // Once an increment reaches Int32.MaxValue - 10000, that is 2147473647, a warning is
            // logged and the id restarts at 1.
            networkIdIndex++;

            if (networkIdIndex >= Int32.MaxValue - 10000)
            {
                Debug.LogWarning("network id index reached near max value: " + networkIdIndex + ". Resetting...");
                networkIdIndex = 1;
            }

            var peerHandler = Activator.CreateInstance(serverPeerHandlerType) as IServerPeerHandler;
            peerHandler.server = this;
            peerHandler.networkId = networkIdIndex;

            // All three maps are filled before the handler's OnConnect runs, so the handler can
            // already look itself up and send to its own id.
            peers[peerHandler.networkId] = peerHandler;
            peerConnectionIdToNetworkId[connectionId] = peerHandler.networkId;
            peerNetworkIdToConnectionId[peerHandler.networkId] = connectionId;

            peers[peerHandler.networkId].OnConnect();

            // The writer is cleared only after the handler's OnConnect, so anything that callback
            // prepared but left unsent is discarded. The client is then told its network id as the
            // connect marker plus an int, on the reliable sequenced channel.
            writer.Clear();
            writer.WriteByte((byte)DataEventType.connect);
            writer.WriteInt(peerHandler.networkId);
            SendWriter(peerHandler.networkId, Channel.reliableSequenced);
        }
        private void OnDisconnect(int connectionId)
        {
            // Unknown connection ids are ignored, so a second call for the same connection does
            // nothing.
            if (peerConnectionIdToNetworkId.ContainsKey(connectionId))
            {
                IServerPeerHandler peerHandler = peers[peerConnectionIdToNetworkId[connectionId]];

                // The peer leaves all maps before its handler is told, so during IOnDisconnect it
                // is no longer found by GetPeer or reached by sends.
                peers.Remove(peerConnectionIdToNetworkId[connectionId]);
                peerConnectionIdToNetworkId.Remove(connectionId);
                peerNetworkIdToConnectionId.Remove(peerHandler.networkId);

                //peer handles his own logic
                peerHandler.IOnDisconnect();
            }

        }
        #endregion

        #region APPLICATION FUNCTIONS
        void OnApplicationQuit()
        {
            // Iterates over a copy of the keys because immediate removal deletes each peer from
            // the dictionary during the loop; removal must be immediate since the transport is
            // shut down right after.
            foreach (int networkId in new List<int>(peers.Keys))
            {
                this.Disconnect(networkId, true);
            }
            NetworkTransport.Shutdown();
        }
        #endregion

        #region DEBUG
        private void OnGUI()
        {
            if (debugTraffic)
            {
                // The text is rebuilt at most every 2 seconds of real time, which time scale does
                // not affect, but it is drawn on every OnGUI call.
                if (Time.realtimeSinceStartup > nextDisplayUpdate)
                {
                    nextDisplayUpdate = Time.realtimeSinceStartup + 2f;

                    display = "B/M = average bytes per message\n" +
                              "B/S = average bytes per second\n" +
                              "P/M = largest amount of bytes sent per message\n\n";

                    display += "==" + description.ToUpper() + "==\n";

                    display += "|_peer count: " + GetPeerCount() + "\n";
                    display += "|_EVENTS:\n";

                    foreach (var m in eventMessageStats)
                    {
                        display += "|__" + m.Key + "\n";
                        display += "|___B/M: o:" + m.Value.GetAverageBytesPerMessage_Out() + "\n";
                        display += "|___B/S: o:" + m.Value.GetAverageBytesPerSecond_Out() + "\n";
                        display += "|___P/M: o:" + m.Value.GetPeakBytes_Out() + "\n";
                    }

                    display += "|_OPERATIONS:\n";

                    foreach (var m in operationMessageStats)
                    {
                        display += "|__" + m.Key + "\n";
                        display += "|___B/M: i:" + m.Value.GetAverageBytesPerMessage_In() + " o:" + m.Value.GetAverageBytesPerMessage_Out() + "\n";
                        display += "|___B/S: i:" + m.Value.GetAverageBytesPerSecond_In() + " o:" + m.Value.GetAverageBytesPerSecond_Out() + "\n";
                        display += "|___P/M: i:" + m.Value.GetPeakBytes_In() + " o:" + m.Value.GetPeakBytes_Out() + "\n";
                    }
                }

                var displayWidth = 300;

                // A 300-pixel-wide panel on the right edge scrolls over a fixed 5000-pixel-tall
                // area, so text beyond that height is clipped.
                scrollPosition = GUI.BeginScrollView(new Rect(Screen.width - displayWidth, 0, displayWidth, Screen.height), scrollPosition, new Rect(0, 0, displayWidth, 5000), false, false);
                GUI.Label(new Rect(0, 0, displayWidth, 5000), display);
                GUI.EndScrollView();
            }
        }
        #endregion
    }

    #region SERVER PEER HANDLER		
    /// <summary>
    /// Default handler, used unless SetServerPeerHandlerType picks another type: every callback
    /// does nothing and the testing operation is accepted without a reply.
    /// </summary>
    public class ServerPeerHandler : IServerPeerHandler
    {
        public override void OnConnect() { }
        public override void OnExpectedDisconnect() { }
        public override void OnUnexpectedDisconnect() { }

        public override void OnOperationRequest(OperationCode operationCode, Reader reader, Channel channel)
        {
            switch (operationCode)
            {               
                case OperationCode.testing:                    
                    break;
            }
        }

    }
    #endregion
}
