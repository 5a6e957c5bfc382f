// Stand-in for Unity's Netcode for GameObjects package (Unity.Netcode): one process is the host
// (server and client) or a client, and only the server may spawn network objects.
using System;

namespace Unity.Netcode
{
    public class NetworkManager : UnityEngine.MonoBehaviour
    {
        public static NetworkManager? Singleton { get; private set; }

        public bool IsServer { get; private set; }

        private void Awake() => Singleton = this;

        public bool StartHost() => IsServer = true;

        /// <summary>A client is not the server.</summary>
        public bool StartClient()
        {
            IsServer = false;
            return true;
        }

        public void Shutdown() => IsServer = false;
    }

    public class NetworkObject : UnityEngine.MonoBehaviour
    {
        private static ulong _nextId = 1;

        public bool IsSpawned { get; private set; }
        public ulong NetworkObjectId { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
                throw new InvalidOperationException("Only the server can spawn network objects.");
            NetworkObjectId = _nextId++;
            IsSpawned = true;
        }
    }
}
