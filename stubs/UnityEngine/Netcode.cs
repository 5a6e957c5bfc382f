// Stand-in for Unity's Netcode for GameObjects package (Unity.Netcode): one process is the host
// (server and client) or a client, and only the server may spawn network objects.
using System;

namespace Unity.Netcode
{
    public class NetworkManager : UnityEngine.MonoBehaviour
    {
        public static NetworkManager? Singleton { get; private set; }

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }

        private void Awake() => Singleton = this;

        public bool StartHost() => IsServer = IsClient = true;

        public bool StartClient() => IsClient = true;

        public void Shutdown() => IsServer = IsClient = false;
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
