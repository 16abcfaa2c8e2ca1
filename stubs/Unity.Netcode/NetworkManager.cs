// Stand-in for Unity's Netcode for GameObjects package (not that package): the NetworkManager. It
// runs a host or a client over a TCP socket on this machine, polled once a frame, and spawns the
// player prefab for each connected client on every end. Shutdown is a request that finishes at
// the end of the frame; a start before then fails. Written from the calls in src/.
//
// The host sends each client lines of ASCII text, each ending in '\n':
//   "welcome <yourId> <ownerId> <ownerId>..."  the client's id and the players spawned so far
//   "spawn <ownerId>"                           a client joined
//   "despawn <ownerId>"                         a client left
// Clients send nothing; a closed socket is a disconnect on either end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Unity.Netcode
{
    [Serializable]
    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkManager : MonoBehaviour
    {
        // The most recently enabled manager.
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public bool ShutdownInProgress { get; private set; }

        internal ulong LocalClientId;
        Socket listener;
        Link server;
        ulong nextClientId;
        readonly List<Link> clients = new List<Link>();
        readonly Dictionary<ulong, NetworkObject> players = new Dictionary<ulong, NetworkObject>();

        // One TCP connection, read a line at a time.
        class Link
        {
            public Socket socket;
            public ulong id;
            public Task connecting = Task.CompletedTask;
            string pending = "";

            public void Send(string line)
            {
                try { socket.Send(Encoding.ASCII.GetBytes(line + "\n")); }
                catch (SocketException) { }
            }

            // Adds the complete lines that have arrived; false once the other end has closed.
            public bool Receive(List<string> lines)
            {
                var buffer = new byte[1024];
                try
                {
                    while (socket.Poll(0, SelectMode.SelectRead))
                    {
                        int n = socket.Receive(buffer);
                        if (n == 0) return false;
                        pending += Encoding.ASCII.GetString(buffer, 0, n);
                        int end;
                        while ((end = pending.IndexOf('\n')) >= 0)
                        {
                            lines.Add(pending.Substring(0, end));
                            pending = pending.Substring(end + 1);
                        }
                    }
                    return true;
                }
                catch (SocketException) { return false; }
            }
        }

        void OnEnable() => Singleton = this;

        void OnDisable()
        {
            if (Singleton == this) Singleton = null;
        }

        void OnDestroy()
        {
            if (Singleton == this) Singleton = null;
            ShutdownNow();
        }

        bool CanStart(out UnityTransport transport)
        {
            transport = GetComponent<UnityTransport>();
            if (listener != null || server != null) Debug.LogError("Cannot start: a network session is already running.");
            else if (transport == null) Debug.LogError("Cannot start: no UnityTransport on the NetworkManager.");
            else return true;
            return false;
        }

        // Listens on the transport's listen address (or its address) and port; false when it cannot.
        public bool StartHost()
        {
            if (!CanStart(out var transport) || !IPAddress.TryParse(transport.listenAddress ?? transport.address, out var ip)) return false;
            var socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Bind(new IPEndPoint(ip, transport.port));
                socket.Listen(16);
            }
            catch (SocketException)
            {
                socket.Dispose();
                return false;
            }
            listener = socket;
            LocalClientId = 0;
            nextClientId = 1;
            Spawn(0);
            Raise(OnClientConnectedCallback, 0);
            return true;
        }

        // Starts connecting to the transport's address and port; the connection completes on later
        // frames.
        public bool StartClient()
        {
            if (!CanStart(out var transport) || !IPAddress.TryParse(transport.address, out var ip)) return false;
            var socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            server = new Link { socket = socket, connecting = socket.ConnectAsync(ip, transport.port) };
            return true;
        }

        public void Shutdown()
        {
            if (listener != null || server != null) ShutdownInProgress = true;
        }

        void ShutdownNow()
        {
            ShutdownInProgress = false;
            listener?.Dispose();
            listener = null;
            server?.socket.Dispose();
            server = null;
            foreach (var link in clients) link.socket.Dispose();
            clients.Clear();
            foreach (var owner in players.Keys.ToArray()) Despawn(owner);
            LocalClientId = 0;
        }

        internal override void EngineUpdate()
        {
            if (ShutdownInProgress) ShutdownNow();
            if (listener != null) PollHost();
            else if (server != null) PollClient();
        }

        void PollHost()
        {
            var socket = listener;
            while (listener == socket && socket.Poll(0, SelectMode.SelectRead)) Accept(socket.Accept());
            foreach (var link in clients.ToArray())
                if (clients.Contains(link) && !link.Receive(new List<string>())) Drop(link);
        }

        void Accept(Socket socket)
        {
            var link = new Link { socket = socket, id = nextClientId++ };
            Spawn(link.id);
            link.Send("welcome " + link.id + " " + string.Join(" ", players.Keys));
            foreach (var other in clients) other.Send("spawn " + link.id);
            clients.Add(link);
            Raise(OnClientConnectedCallback, link.id);
        }

        void Drop(Link link)
        {
            clients.Remove(link);
            link.socket.Dispose();
            Despawn(link.id);
            foreach (var other in clients) other.Send("despawn " + link.id);
            Raise(OnClientDisconnectCallback, link.id);
        }

        void PollClient()
        {
            var link = server;
            if (!link.connecting.IsCompleted) return;
            var lines = new List<string>();
            bool open = !link.connecting.IsFaulted && link.Receive(lines);
            foreach (var line in lines)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var ids = words.Skip(1).Select(ulong.Parse).ToArray();
                if (words[0] == "welcome")
                {
                    LocalClientId = ids[0];
                    foreach (var owner in ids.Skip(1)) Spawn(owner);
                    Raise(OnClientConnectedCallback, LocalClientId);
                }
                else if (words[0] == "spawn") Spawn(ids[0]);
                else if (words[0] == "despawn") Despawn(ids[0]);
                if (server != link) return;
            }
            if (open) return;
            ulong id = LocalClientId;
            ShutdownNow();
            Raise(OnClientDisconnectCallback, id);
        }

        // Makes this end's copy of a client's player; it is owned here when the client is this end.
        void Spawn(ulong owner)
        {
            if (NetworkConfig.PlayerPrefab == null) return;
            var player = Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>();
            player.manager = this;
            player.OwnerClientId = owner;
            players[owner] = player;
            foreach (var behaviour in player.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                try { behaviour.OnNetworkSpawn(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        void Despawn(ulong owner)
        {
            if (!players.Remove(owner, out var player) || player == null) return;
            player.manager = null;
            Destroy(player.gameObject);
        }

        static void Raise(Action<ulong> callback, ulong id)
        {
            try { callback?.Invoke(id); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
