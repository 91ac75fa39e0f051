// Stand-in for the Unity engine's low-level transport (UNET NetworkTransport) over UDP.
// Only the types and members the project's scripts call, under Unity's names. Each host is a
// UDP socket bound to all IPv4 addresses, served by one background thread that receives
// datagrams, resends unacknowledged reliable messages, sends keep-alives and drops silent peers;
// events wait in a per-host queue that ReceiveFromHost pops without blocking. A message is one
// datagram (up to MaxMessageSize bytes), so fragmented channels need no fragments of their own.
// Reliable channels resend each message until acknowledged and deliver in send order.

namespace UnityEngine.Networking
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3
    }

    public enum QosType
    {
        Unreliable = 0,
        UnreliableFragmented = 1,
        UnreliableSequenced = 2,
        Reliable = 3,
        ReliableFragmented = 4,
        ReliableSequenced = 5
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        BadMessage = 5,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        VersionMismatch = 9,
        CRCMismatch = 10,
        DNSFailure = 11,
        UsageError = 12
    }

    [Serializable]
    public class ChannelQOS
    {
        private QosType m_Type;

        public ChannelQOS() { }
        public ChannelQOS(QosType value) { m_Type = value; }

        public QosType QOS { get { return m_Type; } }
    }

    [Serializable]
    public class ConnectionConfig
    {
        private List<ChannelQOS> m_Channels = new List<ChannelQOS>();

        public ConnectionConfig() { }

        public List<ChannelQOS> Channels { get { return m_Channels; } }

        /// <summary>Adds a channel and returns its id: 0, 1, 2... in the order added.</summary>
        public byte AddChannel(QosType value)
        {
            if (m_Channels.Count > 255) throw new ArgumentOutOfRangeException("value", "Channels count exceeds 255");
            m_Channels.Add(new ChannelQOS(value));
            return (byte)(m_Channels.Count - 1);
        }
    }

    [Serializable]
    public class GlobalConfig
    {
        public GlobalConfig() { }
    }

    public class HostTopology
    {
        private ConnectionConfig m_DefConfig;
        private int m_MaxDefConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            if (defaultConfig == null) throw new ArgumentNullException("defaultConfig");
            if (maxDefaultConnections <= 0) throw new ArgumentOutOfRangeException("maxDefaultConnections", "Number of connections should be > 0");
            m_DefConfig = defaultConfig;
            m_MaxDefConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get { return m_DefConfig; } }
        public int MaxDefaultConnections { get { return m_MaxDefConnections; } }
    }

    public sealed class NetworkTransport
    {
        private NetworkTransport() { }

        // Timing, in milliseconds.
        private const int TickMs = 10;               // housekeeping period of a host's thread
        private const int ConnectRetryMs = 500;      // a connect request is resent this often...
        private const int ConnectTimeoutMs = 5000;   // ...until accepted or this long has passed (Timeout)
        private const int PingIntervalMs = 500;      // keep-alive period of a connection
        private const int DisconnectTimeoutMs = 5000; // a peer silent this long is dropped (Timeout)
        private const int ResendMs = 200;            // an unacknowledged reliable message is resent this often

        // Datagram kinds; every datagram starts with the kind byte and the connection's token.
        private const byte KindConnect = 1;    // [token]
        private const byte KindAccept = 2;     // [token]
        private const byte KindDisconnect = 3; // [token][error]
        private const byte KindPing = 4;       // [token][time: 8]
        private const byte KindPong = 5;       // [token][time: 8]
        private const byte KindData = 6;       // [token][channel][payload]
        private const byte KindReliable = 7;   // [token][channel][seq: 4][payload]
        private const byte KindAck = 8;        // [token][channel][seq: 4]
        private const int TokenEnd = 5;
        private const int ReliableHeader = 10;
        private const int MaxDatagram = 65507;
        private const int MaxMessageSize = MaxDatagram - ReliableHeader;

        private const int StateConnecting = 0, StateConnected = 1, StateClosed = 2;

        private sealed class Pending
        {
            public byte[] packet;
            public long lastSent;
        }

        private sealed class ChannelState
        {
            public bool reliable;
            public uint nextSend;
            public uint nextExpected;
            public SortedDictionary<uint, Pending> unacked = new SortedDictionary<uint, Pending>();
            public Dictionary<uint, byte[]> early = new Dictionary<uint, byte[]>();
        }

        private sealed class Connection
        {
            public int id;
            public uint token;
            public IPEndPoint remote;
            public int state;
            public long started, lastAttempt, lastHeard, lastPing;
            public int rtt;
            public ChannelState[] channels;
        }

        private sealed class NetEvent
        {
            public NetworkEventType type;
            public Connection connection;
            public int channelId;
            public byte[] data;
            public byte error;
        }

        private sealed class Host
        {
            public int id;
            public Socket socket;
            public QosType[] channels;
            public int maxConnections;
            public Dictionary<int, Connection> byId = new Dictionary<int, Connection>();
            public Dictionary<uint, Connection> byToken = new Dictionary<uint, Connection>();
            public Queue<NetEvent> events = new Queue<NetEvent>();
            public int lastConnectionId;
            public volatile bool closed;
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
        private static readonly System.Random random = new System.Random();
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        private static long Now() { return clock.ElapsedMilliseconds; }

        /// <summary>
        /// Does nothing, so hosts work whether or not it is called, unlike Unity, which needs
        /// NetworkTransport.Init before any other NetworkTransport call.
        /// </summary>
        public static void Init() { }

        /// <summary>
        /// The config is ignored, unlike Unity, which takes its global transport settings from it.
        /// </summary>
        public static void Init(GlobalConfig config) { Init(); }

        /// <summary>Removes every host.</summary>
        public static void Shutdown()
        {
            lock (sync)
            {
                foreach (Host host in new List<Host>(hosts.Values)) CloseHost(host);
            }
        }

        /// <summary>Opens a UDP socket on the port (0: any free port); returns the host id or -1.</summary>
        public static int AddHost(HostTopology topology, int port = 0)
        {
            if (topology == null) return -1;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.ReceiveBufferSize = 4 * 1024 * 1024;
                socket.SendBufferSize = 4 * 1024 * 1024;
                socket.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            catch (Exception)
            {
                socket.Close();
                return -1;
            }

            Host host = new Host();
            host.socket = socket;
            host.maxConnections = topology.MaxDefaultConnections;
            List<ChannelQOS> channels = topology.DefaultConfig.Channels;
            host.channels = new QosType[channels.Count];
            for (int i = 0; i < channels.Count; i++) host.channels[i] = channels[i].QOS;

            lock (sync)
            {
                int id = 0;
                while (hosts.ContainsKey(id)) id++;
                host.id = id;
                hosts[id] = host;
            }
            Thread thread = new Thread(() => Run(host));
            thread.IsBackground = true;
            thread.Name = "NetworkTransport host " + host.id;
            thread.Start();
            return host.id;
        }

        /// <summary>Closes the host's socket without telling its peers (they time out).</summary>
        public static bool RemoveHost(int hostId)
        {
            lock (sync)
            {
                Host host;
                if (!hosts.TryGetValue(hostId, out host)) return false;
                CloseHost(host);
                return true;
            }
        }

        public static int Connect(int hostId, string address, int port, int exeptionConnectionId, out byte error)
        {
            lock (sync)
            {
                Host host;
                if (!hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return 0;
                }
                IPAddress ip;
                if (address == null || !IPAddress.TryParse(address, out ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                {
                    error = (byte)NetworkError.DNSFailure;
                    return 0;
                }
                if (port <= 0 || port > 65535)
                {
                    error = (byte)NetworkError.UsageError;
                    return 0;
                }
                if (ActiveConnections(host) >= host.maxConnections)
                {
                    error = (byte)NetworkError.NoResources;
                    return 0;
                }
                uint token;
                do { token = (uint)random.Next(1, int.MaxValue); } while (host.byToken.ContainsKey(token));
                Connection c = NewConnection(host, token, new IPEndPoint(ip, port), StateConnecting);
                c.lastAttempt = c.started;
                SendControl(host, c, KindConnect);
                host.lastConnectionId = c.id;
                error = (byte)NetworkError.Ok;
                return c.id;
            }
        }

        /// <summary>Tells the peer once (best effort) and closes; both sides get a DisconnectEvent.</summary>
        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            lock (sync)
            {
                Host host;
                Connection c;
                error = Find(hostId, connectionId, out host, out c);
                if (error != 0) return false;
                byte[] packet = Packet(KindDisconnect, c.token, 1);
                packet[TokenEnd] = (byte)NetworkError.Ok;
                SendRaw(host, c.remote, packet);
                Close(host, c, NetworkError.Ok);
                return true;
            }
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            lock (sync)
            {
                Host host;
                Connection c;
                error = Find(hostId, connectionId, out host, out c);
                if (error != 0) return false;
                if (c.state != StateConnected)
                {
                    error = (byte)NetworkError.WrongOperation;
                    return false;
                }
                if (channelId < 0 || channelId >= host.channels.Length)
                {
                    error = (byte)NetworkError.WrongChannel;
                    return false;
                }
                if (buffer == null || size < 0 || size > buffer.Length)
                {
                    error = (byte)NetworkError.BadMessage;
                    return false;
                }
                // Every channel, fragmented or not, takes messages up to MaxMessageSize, unlike
                // Unity, which refuses a message on a non-fragmented channel if it is bigger than
                // the connection's packet size.
                if (size > MaxMessageSize)
                {
                    error = (byte)NetworkError.MessageToLong;
                    return false;
                }
                ChannelState channel = c.channels[channelId];
                byte[] packet;
                if (channel.reliable)
                {
                    uint seq = channel.nextSend++;
                    packet = Packet(KindReliable, c.token, ReliableHeader - TokenEnd + size);
                    packet[TokenEnd] = (byte)channelId;
                    WriteUInt(packet, TokenEnd + 1, seq);
                    Buffer.BlockCopy(buffer, 0, packet, ReliableHeader, size);
                    Pending pending = new Pending();
                    pending.packet = packet;
                    pending.lastSent = Now();
                    channel.unacked[seq] = pending;
                }
                else
                {
                    packet = Packet(KindData, c.token, 1 + size);
                    packet[TokenEnd] = (byte)channelId;
                    Buffer.BlockCopy(buffer, 0, packet, TokenEnd + 1, size);
                }
                SendRaw(host, c.remote, packet);
                return true;
            }
        }

        /// <summary>
        /// Pops the host's next event without blocking. With Nothing, connectionId is the id of the
        /// host's latest connection event (or of its latest Connect), so a one-connection host keeps
        /// its id in a variable that receives it every frame.
        /// </summary>
        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = (byte)NetworkError.Ok;
            lock (sync)
            {
                Host host;
                if (!hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return NetworkEventType.Nothing;
                }
                if (host.events.Count == 0)
                {
                    connectionId = host.lastConnectionId;
                    return NetworkEventType.Nothing;
                }
                NetEvent e = host.events.Dequeue();
                connectionId = e.connection.id;
                host.lastConnectionId = e.connection.id;
                error = e.error;
                if (e.type == NetworkEventType.DataEvent)
                {
                    channelId = e.channelId;
                    receivedSize = e.data.Length;
                    if (buffer == null || e.data.Length > bufferSize || e.data.Length > buffer.Length)
                        error = (byte)NetworkError.MessageToLong;
                    else
                        Buffer.BlockCopy(e.data, 0, buffer, 0, e.data.Length);
                }
                else if (e.type == NetworkEventType.DisconnectEvent)
                {
                    // The id becomes free only once its DisconnectEvent has been handed out.
                    Connection c;
                    if (host.byId.TryGetValue(e.connection.id, out c) && c == e.connection) host.byId.Remove(c.id);
                }
                return e.type;
            }
        }

        /// <summary>Round trip time in milliseconds, measured by the keep-alives.</summary>
        public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            lock (sync)
            {
                Host host;
                Connection c;
                error = Find(hostId, connectionId, out host, out c);
                return error == 0 ? c.rtt : 0;
            }
        }

        // ---- internals (all under sync) ----

        private static byte Find(int hostId, int connectionId, out Host host, out Connection c)
        {
            c = null;
            if (!hosts.TryGetValue(hostId, out host)) return (byte)NetworkError.WrongHost;
            if (!host.byId.TryGetValue(connectionId, out c) || c.state == StateClosed) return (byte)NetworkError.WrongConnection;
            return (byte)NetworkError.Ok;
        }

        private static void CloseHost(Host host)
        {
            host.closed = true;
            hosts.Remove(host.id);
            try { host.socket.Close(); } catch (Exception) { }
        }

        private static int ActiveConnections(Host host)
        {
            int n = 0;
            foreach (Connection c in host.byId.Values) if (c.state != StateClosed) n++;
            return n;
        }

        private static Connection NewConnection(Host host, uint token, IPEndPoint remote, int state)
        {
            Connection c = new Connection();
            int id = 1;
            while (host.byId.ContainsKey(id)) id++;
            c.id = id;
            c.token = token;
            c.remote = remote;
            c.state = state;
            c.started = c.lastHeard = c.lastPing = Now();
            c.channels = new ChannelState[host.channels.Length];
            for (int i = 0; i < c.channels.Length; i++)
            {
                c.channels[i] = new ChannelState();
                QosType q = host.channels[i];
                // Only reliability is taken from the QoS type. Every reliable channel delivers in
                // send order, unlike Unity's Reliable, which does not promise order.
                // UnreliableSequenced behaves like Unreliable here, unlike Unity, which drops
                // messages that arrive after a newer one.
                c.channels[i].reliable = q == QosType.Reliable || q == QosType.ReliableFragmented || q == QosType.ReliableSequenced;
            }
            host.byId[id] = c;
            host.byToken[token] = c;
            return c;
        }

        private static void Enqueue(Host host, NetworkEventType type, Connection c, int channelId, byte[] data, NetworkError error)
        {
            NetEvent e = new NetEvent();
            e.type = type;
            e.connection = c;
            e.channelId = channelId;
            e.data = data;
            e.error = (byte)error;
            host.events.Enqueue(e);
        }

        private static void Close(Host host, Connection c, NetworkError error)
        {
            if (c.state == StateClosed) return;
            c.state = StateClosed;
            host.byToken.Remove(c.token);
            Enqueue(host, NetworkEventType.DisconnectEvent, c, 0, null, error);
        }

        private static void MakeConnected(Host host, Connection c, long now)
        {
            if (c.state != StateConnecting) return;
            c.state = StateConnected;
            c.rtt = (int)(now - c.lastAttempt);
            c.lastPing = now;
            Enqueue(host, NetworkEventType.ConnectEvent, c, 0, null, NetworkError.Ok);
        }

        private static byte[] Packet(byte kind, uint token, int extra)
        {
            byte[] packet = new byte[TokenEnd + extra];
            packet[0] = kind;
            WriteUInt(packet, 1, token);
            return packet;
        }

        private static void SendControl(Host host, Connection c, byte kind)
        {
            SendRaw(host, c.remote, Packet(kind, c.token, 0));
        }

        private static void SendRaw(Host host, IPEndPoint remote, byte[] packet)
        {
            try { host.socket.SendTo(packet, remote); }
            catch (Exception) { } // lost like any datagram; resends and timeouts deal with it
        }

        private static void WriteUInt(byte[] b, int at, uint v)
        {
            b[at] = (byte)v; b[at + 1] = (byte)(v >> 8); b[at + 2] = (byte)(v >> 16); b[at + 3] = (byte)(v >> 24);
        }

        private static uint ReadUInt(byte[] b, int at)
        {
            return (uint)(b[at] | b[at + 1] << 8 | b[at + 2] << 16 | b[at + 3] << 24);
        }

        private static void WriteLong(byte[] b, int at, long v)
        {
            WriteUInt(b, at, (uint)v);
            WriteUInt(b, at + 4, (uint)(v >> 32));
        }

        private static long ReadLong(byte[] b, int at)
        {
            return (long)ReadUInt(b, at) | (long)ReadUInt(b, at + 4) << 32;
        }

        private static void Run(Host host)
        {
            byte[] buffer = new byte[65536];
            long nextTick = 0;
            while (!host.closed)
            {
                try
                {
                    if (host.socket.Poll(TickMs * 1000, SelectMode.SelectRead))
                    {
                        EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        int n = host.socket.ReceiveFrom(buffer, ref from);
                        lock (sync)
                        {
                            if (!host.closed) Handle(host, buffer, n, (IPEndPoint)from);
                        }
                    }
                }
                catch (SocketException) { } // e.g. an ICMP "port unreachable" reported on some systems
                catch (ObjectDisposedException) { break; }
                long now = Now();
                if (now >= nextTick)
                {
                    nextTick = now + TickMs;
                    lock (sync)
                    {
                        if (!host.closed) Tick(host, now);
                    }
                }
            }
        }

        private static void Handle(Host host, byte[] b, int n, IPEndPoint from)
        {
            if (n < TokenEnd) return;
            byte kind = b[0];
            uint token = ReadUInt(b, 1);
            long now = Now();
            Connection c;
            host.byToken.TryGetValue(token, out c);

            if (kind == KindConnect)
            {
                if (c != null)
                {
                    if (c.state == StateConnected) SendControl(host, c, KindAccept); // our accept was lost
                    return;
                }
                if (ActiveConnections(host) >= host.maxConnections)
                {
                    byte[] refuse = Packet(KindDisconnect, token, 1);
                    refuse[TokenEnd] = (byte)NetworkError.NoResources;
                    SendRaw(host, from, refuse);
                    return;
                }
                c = NewConnection(host, token, new IPEndPoint(from.Address, from.Port), StateConnected);
                Enqueue(host, NetworkEventType.ConnectEvent, c, 0, null, NetworkError.Ok);
                SendControl(host, c, KindAccept);
                return;
            }

            if (c == null)
            {
                // Unknown connection: tell the sender it is gone (never answer a disconnect).
                if (kind != KindDisconnect)
                {
                    byte[] gone = Packet(KindDisconnect, token, 1);
                    gone[TokenEnd] = (byte)NetworkError.Ok;
                    SendRaw(host, from, gone);
                }
                return;
            }

            c.lastHeard = now;
            switch (kind)
            {
                case KindAccept:
                    MakeConnected(host, c, now);
                    break;

                case KindDisconnect:
                    Close(host, c, n > TokenEnd ? (NetworkError)b[TokenEnd] : NetworkError.Ok);
                    break;

                case KindPing:
                    if (n < TokenEnd + 8) return;
                    MakeConnected(host, c, now);
                    byte[] pong = Packet(KindPong, token, 8);
                    Buffer.BlockCopy(b, TokenEnd, pong, TokenEnd, 8);
                    SendRaw(host, c.remote, pong);
                    break;

                case KindPong:
                    if (n < TokenEnd + 8) return;
                    c.rtt = (int)Math.Max(0, now - ReadLong(b, TokenEnd));
                    break;

                case KindData:
                {
                    if (n < TokenEnd + 1) return;
                    int channelId = b[TokenEnd];
                    if (channelId >= c.channels.Length || c.channels[channelId].reliable) return;
                    MakeConnected(host, c, now);
                    byte[] data = new byte[n - TokenEnd - 1];
                    Buffer.BlockCopy(b, TokenEnd + 1, data, 0, data.Length);
                    Enqueue(host, NetworkEventType.DataEvent, c, channelId, data, NetworkError.Ok);
                    break;
                }

                case KindReliable:
                {
                    if (n < ReliableHeader) return;
                    int channelId = b[TokenEnd];
                    if (channelId >= c.channels.Length || !c.channels[channelId].reliable) return;
                    MakeConnected(host, c, now);
                    uint seq = ReadUInt(b, TokenEnd + 1);
                    byte[] ack = Packet(KindAck, token, 5);
                    Buffer.BlockCopy(b, TokenEnd, ack, TokenEnd, 5);
                    SendRaw(host, c.remote, ack);

                    ChannelState channel = c.channels[channelId];
                    if (seq - channel.nextExpected >= int.MaxValue) return; // already delivered
                    if (seq != channel.nextExpected)
                    {
                        if (!channel.early.ContainsKey(seq))
                        {
                            byte[] early = new byte[n - ReliableHeader];
                            Buffer.BlockCopy(b, ReliableHeader, early, 0, early.Length);
                            channel.early[seq] = early;
                        }
                        return;
                    }
                    byte[] data = new byte[n - ReliableHeader];
                    Buffer.BlockCopy(b, ReliableHeader, data, 0, data.Length);
                    Enqueue(host, NetworkEventType.DataEvent, c, channelId, data, NetworkError.Ok);
                    channel.nextExpected++;
                    byte[] next;
                    while (channel.early.TryGetValue(channel.nextExpected, out next))
                    {
                        channel.early.Remove(channel.nextExpected);
                        Enqueue(host, NetworkEventType.DataEvent, c, channelId, next, NetworkError.Ok);
                        channel.nextExpected++;
                    }
                    break;
                }

                case KindAck:
                {
                    if (n < ReliableHeader) return;
                    int channelId = b[TokenEnd];
                    if (channelId >= c.channels.Length) return;
                    c.channels[channelId].unacked.Remove(ReadUInt(b, TokenEnd + 1));
                    break;
                }
            }
        }

        private static void Tick(Host host, long now)
        {
            foreach (Connection c in host.byId.Values)
            {
                if (c.state == StateConnecting)
                {
                    if (now - c.started >= ConnectTimeoutMs)
                    {
                        Close(host, c, NetworkError.Timeout);
                    }
                    else if (now - c.lastAttempt >= ConnectRetryMs)
                    {
                        c.lastAttempt = now;
                        SendControl(host, c, KindConnect);
                    }
                }
                else if (c.state == StateConnected)
                {
                    if (now - c.lastHeard >= DisconnectTimeoutMs)
                    {
                        Close(host, c, NetworkError.Timeout);
                        continue;
                    }
                    if (now - c.lastPing >= PingIntervalMs)
                    {
                        c.lastPing = now;
                        byte[] ping = Packet(KindPing, c.token, 8);
                        WriteLong(ping, TokenEnd, now);
                        SendRaw(host, c.remote, ping);
                    }
                    foreach (ChannelState channel in c.channels)
                    {
                        foreach (Pending pending in channel.unacked.Values)
                        {
                            if (now - pending.lastSent >= ResendMs)
                            {
                                pending.lastSent = now;
                                SendRaw(host, c.remote, pending.packet);
                            }
                        }
                    }
                }
            }
        }
    }
}
