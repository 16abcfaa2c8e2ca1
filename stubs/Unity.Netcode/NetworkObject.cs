// Stand-in for Unity's Netcode for GameObjects package (not that package): NetworkObject, the
// component that marks a networked object and its owner, and NetworkBehaviour, the base of the
// scripts on it. Written from the calls in src/.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        // The manager that spawned this copy; null until spawned and after despawn.
        internal NetworkManager manager;

        public ulong OwnerClientId { get; internal set; }

        public bool IsOwner => manager != null && manager.LocalClientId == OwnerClientId;
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner
        {
            get
            {
                var networkObject = GetComponentInParent<NetworkObject>(true);
                return networkObject != null && networkObject.IsOwner;
            }
        }

        // Called by the manager once the object is spawned, after Awake and OnEnable.
        public virtual void OnNetworkSpawn() { }
    }
}
