/*
 * Connects TextMeshPro input fields and labels to a ConnectionManager_LAN_Relay. Each button
 * handler sets the manager's mode, copies any assigned input text into it, and then asks it to
 * start a host or a client. Status and join-code events from the manager are written into the
 * labels when those are assigned.
 */
using TMPro;
using UnityEngine;

public class ConnectionUI_TMP : MonoBehaviour
{
    public ConnectionManager_LAN_Relay manager;

    [Header("LAN UI")]
    public TMP_InputField ipInput;
    public TMP_InputField portInput;

    [Header("Relay UI")]
    public TMP_InputField joinCodeInput;
    public TMP_Text hostJoinCodeText;  // displays join code on host

    [Header("Status UI")]
    public TMP_Text statusText;

    void Awake()
    {
        // Subscriptions happen only if the manager is assigned by Awake; a manager set later gets
        // no handlers.
        if (manager != null)
        {
            manager.OnStatus += (s =>
            {
                if (statusText) statusText.text = s;
            });

            manager.OnRelayJoinCode += (code =>
            {
                if (hostJoinCodeText) hostJoinCodeText.text = code;
            });
        }
    }

    public void HostLAN()
    {
        // Setting the mode before StartHost is enough, because the manager reads it only after its
        // shutdown wait.
        manager.mode = ConnectionManager_LAN_Relay.Mode.LAN;
        if (ipInput) manager.SetLanIp(ipInput.text);
        if (portInput) manager.SetLanPort(portInput.text);
        manager.StartHost();
    }

    public void JoinLAN()
    {
        manager.mode = ConnectionManager_LAN_Relay.Mode.LAN;
        if (ipInput) manager.SetLanIp(ipInput.text);
        if (portInput) manager.SetLanPort(portInput.text);
        manager.StartClient();
    }

    public void HostRelay()
    {
        manager.mode = ConnectionManager_LAN_Relay.Mode.Relay;
        manager.StartHost();
    }

    public void JoinRelay()
    {
        manager.mode = ConnectionManager_LAN_Relay.Mode.Relay;
        if (joinCodeInput) manager.SetRelayJoinCode(joinCodeInput.text);
        manager.StartClient();
    }

    public void Shutdown()
    {
        manager.Shutdown();
    }
}
