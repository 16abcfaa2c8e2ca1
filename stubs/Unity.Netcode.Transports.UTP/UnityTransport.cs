// Stand-in for Unity's Netcode transport package (not that package): UnityTransport keeps the
// address and port the NetworkManager on the same object hosts or connects on. Written from the
// calls in src/.
using UnityEngine;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        internal string address = "127.0.0.1";
        internal ushort port = 7777;
        internal string listenAddress;

        // A host listens on listenAddress when given, else on the address.
        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            address = ipv4Address;
            this.port = port;
            this.listenAddress = listenAddress;
        }
    }
}
