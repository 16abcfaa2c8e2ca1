// Jobs 39 and 40: LAN host and client in one process over a real socket on 127.0.0.1.
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using Unity.Cinemachine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class NetcodeTests
{
    static int FreePort()
    {
        // Binding to port 0 makes the OS choose an unused TCP port; the listener is stopped again
        // so the transport can use that number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Shared by both sides. Connect assigns it before the first Side call, because Side copies it
    /// into each NetworkManager's PlayerPrefab.
    /// </summary>
    static GameObject playerPrefab;

    // One end of the game: a NetworkManager with its transport, the connection manager and its panel.
    static ConnectionUI_TMP Side(string name, int port)
    {
        var net = new GameObject(name + "Network");
        net.AddComponent<NetworkManager>().NetworkConfig.PlayerPrefab = playerPrefab;
        net.AddComponent<UnityTransport>();
        var manager = new GameObject(name + "Connection").AddComponent<ConnectionManager_LAN_Relay>();
        var ui = new GameObject(name + "Panel").AddComponent<ConnectionUI_TMP>();
        ui.manager = manager;
        ui.ipInput = new GameObject("Ip").AddComponent<TMP_InputField>();
        ui.ipInput.text = "127.0.0.1";
        ui.portInput = new GameObject("Port").AddComponent<TMP_InputField>();
        ui.portInput.text = port.ToString();
        ui.statusText = new GameObject("Status").AddComponent<TextMeshProUGUI>();
        return ui;
    }

    /// <summary>
    /// Steps at most 400 times with a 2 ms sleep so socket traffic can arrive. On timeout it
    /// returns quietly and the caller's assert reports the failure.
    /// </summary>
    static void StepUntil(System.Func<bool> done)
    {
        for (int i = 0; i < 400 && !done(); i++)
        {
            Host.Step();
            Thread.Sleep(2);
        }
    }

    static (ConnectionUI_TMP host, ConnectionUI_TMP client, int port) Connect()
    {
        int port = FreePort();
        ConnectionUI_TMP host = null, client = null;
        Host.Play(() =>
        {
            playerPrefab = Host.Prefab(() =>
            {
                var p = new GameObject("Player");
                p.AddComponent<NetworkObject>();
                // The camera sits on a child pivot. LocalPlayerOnly lists it so that only the
                // owner's copy keeps it enabled, which the ownership test checks.
                var pivot = new GameObject("Pivot");
                pivot.transform.SetParent(p.transform);
                var view = pivot.AddComponent<Camera>();
                var cm = pivot.AddComponent<CinemachineCamera>();
                var pc = p.AddComponent<PlayerController>();
                pc.cameraPivot = pivot.transform;
                pc.cinemachineCam = cm;
                p.AddComponent<LocalPlayerOnly>().enableOnlyForOwner = new Behaviour[] { view };
                return p;
            });
            // The floor's centre is at -1.5 and it is 1 unit high, so its top is at y = -1.
            var floor = new GameObject("Floor").AddComponent<BoxCollider>();
            floor.size = new Vector3(50f, 1f, 50f);
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            host = Side("Host", port);
        });
        host.HostLAN();
        // The client side is built after the host has started, in the same process, with the same
        // IP and port inputs.
        Host.Build(() => client = Side("Client", port));
        client.JoinLAN();
        // JoinLAN sets the connecting status right away, before any step runs.
        Assert.Equal($"[LAN] Client connecting to 127.0.0.1:{port}...", client.statusText.text);
        StepUntil(() => client.statusText.text == "Client connected: 1");
        return (host, client, port);
    }

    [Fact]
    public void HostAndClientConnectOverLan()
    {
        var (host, client, port) = Connect();
        Assert.Contains($"[LAN] Host started on 127.0.0.1:{port}", Host.Logs);
        Assert.Equal("Client connected: 1", host.statusText.text);
        Assert.Equal("Client connected: 1", client.statusText.text);

        // A port that does not parse keeps the old one; joining again drops the running session first.
        client.portInput.text = "notaport";
        client.JoinLAN();
        StepUntil(() => Host.Logs.Count(l => l == "Client connected: 2") == 2 && Host.Logs.Contains("Client disconnected: 1"));
        Assert.Equal(2, Host.Logs.Count(l => l == "Client connected: 2"));
        Assert.Contains("Client disconnected: 1", Host.Logs);

        client.Shutdown();
        StepUntil(() => host.statusText.text == "Client disconnected: 2");
        Assert.Equal("Client disconnected: 2", host.statusText.text);

        // With relay off, the status text must begin with "Relay is not enabled".
        client.HostRelay();
        Assert.StartsWith("Relay is not enabled", client.statusText.text);

        client.portInput.text = (port = FreePort()).ToString();
        client.HostLAN();
        // Each HostLAN logs its own start line, so a restart produces two identical lines.
        client.HostLAN(); // pressing Host again restarts the running host
        StepUntil(() => Host.Logs.Count(l => l == $"[LAN] Host started on 127.0.0.1:{port}") == 2);
        Assert.Equal(2, Host.Logs.Count(l => l == $"[LAN] Host started on 127.0.0.1:{port}"));
    }

    [Fact]
    public void OnlyTheOwnersCopyMoves()
    {
        Connect();
        Host.Frames(30);
        // Host and client each hold a copy of both players, giving four controllers.
        var players = Object.FindObjectsOfType<PlayerController>();
        Assert.Equal(4, players.Length);
        var start = players.ToDictionary(p => p, p => p.transform.position);

        Host.Hold(KeyCode.W);
        Host.MoveMouse(100f, 0f);
        Host.Frames(60);
        Host.Release(KeyCode.W);

        foreach (var p in players)
        {
            Vector3 moved = p.transform.position - start[p];
            var cam = p.GetComponentInChildren<CinemachineCamera>();
            var view = p.GetComponentInChildren<Camera>(true);
            if (p.IsOwner)
            {
                // Holding W for 60 frames moves each owned copy 4.5 to 5.5 units on the XZ plane,
                // and the mouse turns it to 12° of yaw.
                Assert.InRange(new Vector2(moved.x, moved.z).magnitude, 4.5f, 5.5f);
                Assert.Equal(12f, p.transform.eulerAngles.y, 1);
                Assert.True(view.enabled);
                // An owned copy has its camera enabled and Cinemachine priority 100; a non-owned
                // copy stays still, with its camera off and priority 0.
                Assert.Equal(100, cam.Priority);
            }
            else
            {
                Assert.Equal(Vector3.zero, moved);
                Assert.False(view.enabled);
                Assert.Equal(0, cam.Priority);
            }
        }
        // Exactly one owned copy exists per side, two in all.
        Assert.Equal(2, players.Count(p => p.IsOwner));
    }
}
