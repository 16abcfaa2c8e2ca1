/*
 * On network spawn, enables each listed behaviour only on the owning instance and disables it on
 * all others, skipping null entries.
 */
using Unity.Netcode;
using UnityEngine;

public class LocalPlayerOnly : NetworkBehaviour
{
    public Behaviour[] enableOnlyForOwner;

    public override void OnNetworkSpawn()
    {
        bool isOwner = IsOwner;

        if (enableOnlyForOwner == null) return;

        foreach (var b in enableOnlyForOwner)
        {
            if (b != null) b.enabled = isOwner;
        }
    }
}
