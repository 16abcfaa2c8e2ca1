/*
 * Starts a Netcode for GameObjects session as host or client over the UnityTransport on the
 * NetworkManager singleton, and reports each outcome as a status string. The public setters only
 * store the LAN address, port and join code in fields, so they must run before StartHost or
 * StartClient, which read those fields later. A start first shuts down any running session in a
 * coroutine, then runs the async start, which configures the transport from the current mode.
 * Client connect and disconnect callbacks go through the same status path, which stores the text,
 * logs it and raises OnStatus.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

public class ConnectionManager_LAN_Relay : MonoBehaviour
{
    public enum Mode { LAN, Relay }

    [Header("Mode")]
    public Mode mode = Mode.LAN;

    [Header("LAN Settings")]
    public string lanHostIp = "127.0.0.1";
    /// <summary>
    /// ushort holds ports 0 to 65535, and SetLanPort only ever writes a value that parsed into that
    /// range.
    /// </summary>
    public ushort lanPort = 7777;
    /// <summary>
    /// This is passed as the listen address only when hosting; a client passes null instead.
    /// </summary>
    public string lanListenAddress = "0.0.0.0";

    [Header("Relay Settings")]
    public int relayMaxConnections = 5;
    public string relayConnectionType = "dtls";
    [Tooltip("Client enters this join code")]
    public string relayJoinCode;

    [Header("Status (read-only)")]
    [SerializeField] private string status;

    public event Action<string> OnStatus;
    public event Action<string> OnRelayJoinCode;

    /// <summary>
    /// The component is looked up again on every access instead of being cached.
    /// </summary>
    UnityTransport Transport =>
        NetworkManager.Singleton.GetComponent<UnityTransport>();

    void Awake()
    {
        // Returning early here also skips the callback subscriptions below, so status messages for
        // client connects are never produced.
        if (NetworkManager.Singleton == null)
        {
            Debug.LogError("Missing NetworkManager in scene.");
            enabled = false;
            return;
        }

        if (Transport == null)
        {
            Debug.LogError("Missing UnityTransport on NetworkManager.");
            enabled = false;
            return;
        }

        NetworkManager.Singleton.OnClientConnectedCallback += HandleClientConnected;

        NetworkManager.Singleton.OnClientDisconnectCallback += HandleClientDisconnected;
    }

    void OnDestroy()
    {
        // The singleton can already be gone during teardown, and then there is nothing to
        // unsubscribe from.
        if (NetworkManager.Singleton == null) return;

        NetworkManager.Singleton.OnClientConnectedCallback -= HandleClientConnected;

        NetworkManager.Singleton.OnClientDisconnectCallback -= HandleClientDisconnected;
    }

    void HandleClientConnected(ulong id) => PushStatus($"Client connected: {id}");

    void HandleClientDisconnected(ulong id) => PushStatus($"Client disconnected: {id}");

    // -------- Public buttons --------

    public void StartHost()
    {
        // The returned Task is discarded, so nothing awaits it or observes its result.
        StartCoroutine(AfterShutdown(() => _ = StartHostAsync()));
    }

    public void StartClient()
    {
        StartCoroutine(AfterShutdown(() => _ = StartClientAsync()));
    }

    public void SetLanIp(string ip) => lanHostIp = ip;

    public void SetLanPort(string portStr)
    {
        // Text such as "70000" or "abc" fails to parse, and lanPort keeps its previous value.
        if (ushort.TryParse(portStr, out var p)) lanPort = p;
    }

    public void SetRelayJoinCode(string code)
    {
        relayJoinCode = code;
    }

    public void Shutdown()
    {
        if (NetworkManager.Singleton != null)
            NetworkManager.Singleton.Shutdown();
    }

    // -------- Implementation --------

    /// <summary>
    /// A shutdown finishes at the end of the frame and a start before then fails, so a running
    /// session is shut down and the start waits for that; with none running it starts at once.
    /// </summary>
    IEnumerator AfterShutdown(Action start)
    {
        Shutdown();
        // The loop checks once per frame until the NetworkManager reports that shutdown has
        // finished, or until the singleton disappears.
        while (NetworkManager.Singleton != null && NetworkManager.Singleton.ShutdownInProgress)
            yield return null;
        start();
    }

    async Task StartHostAsync()
    {
        Shutdown();

        if (mode == Mode.LAN)
        {
            // The address, port and listen address are all applied before StartHost, because the
            // transport binds with whatever data it holds at start.
            Transport.SetConnectionData(lanHostIp, lanPort, lanListenAddress);
            var ok = NetworkManager.Singleton.StartHost();
            PushStatus(ok ? $"[LAN] Host started on {lanHostIp}:{lanPort}" : "[LAN] Host failed to start");
            return;
        }

        if (mode == Mode.Relay)
        {
            PushStatus("Relay is not enabled. Install UGS Relay packages and add scripting define: UGS_RELAY");
        }
    }

    async Task StartClientAsync()
    {
        Shutdown();

        if (mode == Mode.LAN)
        {
            // A client only needs the remote address and port, so no listen address is given.
            Transport.SetConnectionData(lanHostIp, lanPort, null);
            var ok = NetworkManager.Singleton.StartClient();
            PushStatus(ok
                ? $"[LAN] Client connecting to {lanHostIp}:{lanPort}..."
                : "[LAN] Client failed to start");
            return;
        }

        if (mode == Mode.Relay)
        {
            PushStatus("Relay is not enabled. Install UGS Relay packages and add scripting define: UGS_RELAY");
        }
    }

    void PushStatus(string msg)
    {
        status = msg;
        Debug.Log(msg);
        OnStatus?.Invoke(msg);
    }
}
