// Stand-in for the Mirror networking package: not Mirror, one process as the host (server and local
// client in one), with only the members that the game and the host in example/ call. The attributes
// are markers: the marked methods run where they are called.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class CommandAttribute : Attribute {}
    public class ClientRpcAttribute : Attribute {}
    public class TargetRpcAttribute : Attribute {}
    public class ServerAttribute : Attribute {}
    public class ServerCallbackAttribute : Attribute {}
    public class ClientCallbackAttribute : Attribute {}

    public static class NetworkTime
    {
        /// <summary>
        /// Round trip time in seconds; 0, as server and client share this process.
        /// </summary>
        public static double rtt;
    }

    public class NetworkConnectionToClient
    {
        public GameObject identity;

        public void Disconnect() => NetworkServer.Destroy(identity);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        [field: NonSerialized] public bool isServer { get; internal set; }
        [field: NonSerialized] public bool isOwned { get; internal set; }
        [NonSerialized] Dictionary<FieldInfo, object> synced;

        public virtual void OnStartServer() {}
        public virtual void OnStartClient() {}
        public virtual void OnStartAuthority() {}
        public virtual void OnStopClient() {}

        internal void RememberSyncVars()
        {
            synced = new Dictionary<FieldInfo, object>();
            for (Type t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<SyncVarAttribute>()?.hook != null)
                    {
                        synced[f] = f.GetValue(this);
                    }
                }
            }
        }

        /// <summary>
        /// What Mirror's generated code does on a change: the hook is called with the old and new values.
        /// </summary>
        internal void CallSyncVarHooks()
        {
            foreach (var pair in synced.ToList())
            {
                object value = pair.Key.GetValue(this);
                if (!Equals(value, pair.Value))
                {
                    synced[pair.Key] = value;
                    Send(pair.Key.GetCustomAttribute<SyncVarAttribute>().hook, pair.Value, value);
                }
            }
        }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;

        public void SetTrigger(string triggerName) => animator.SetTrigger(triggerName);
    }

    public static class NetworkServer
    {
        public static bool active;
        internal static NetworkConnectionToClient localConnection;
        internal static readonly List<GameObject> spawned = new List<GameObject>();

        static NetworkServer()
        {
            Engine.EndOfFrame += () =>
            {
                foreach (GameObject obj in spawned.ToArray().Where(o => spawned.Contains(o)))
                {
                    Array.ForEach(obj.GetComponentsInChildren<NetworkBehaviour>(true), b => b.CallSyncVarHooks());
                }
            };
        }

        public static void Spawn(GameObject obj)
        {
            NetworkBehaviour[] behaviours = obj.GetComponentsInChildren<NetworkBehaviour>(true);
            spawned.Add(obj);
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.isServer = true;
                behaviour.RememberSyncVars();
            }
            Array.ForEach(behaviours, b => b.OnStartServer());
            Array.ForEach(behaviours, b => b.OnStartClient());
        }

        public static void Destroy(GameObject obj)
        {
            spawned.Remove(obj);
            Array.ForEach(obj.GetComponentsInChildren<NetworkBehaviour>(true), b => b.OnStopClient());
            UnityEngine.Object.Destroy(obj);
        }

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            conn.identity = player;
            NetworkBehaviour[] behaviours = player.GetComponentsInChildren<NetworkBehaviour>(true);
            foreach (NetworkBehaviour behaviour in behaviours)
            {
                behaviour.isOwned = conn == localConnection;
            }
            Spawn(player);
            if (conn == localConnection)
            {
                Array.ForEach(behaviours, b => b.OnStartAuthority());
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public GameObject playerPrefab;

        void Awake()
        {
            singleton = this;
        }

        /// <summary>
        /// Spawns the scene's network objects, then adds the host's own connection.
        /// </summary>
        public void StartHost()
        {
            NetworkServer.active = true;
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (root.GetComponentsInChildren<NetworkBehaviour>(true).Length > 0)
                {
                    NetworkServer.Spawn(root);
                }
            }
            NetworkServer.localConnection = new NetworkConnectionToClient();
            OnServerAddPlayer(NetworkServer.localConnection);
        }

        /// <summary>
        /// Stand-in only: a further client connects to this host.
        /// </summary>
        public NetworkConnectionToClient ConnectClient()
        {
            var conn = new NetworkConnectionToClient();
            OnServerAddPlayer(conn);
            return conn;
        }

        public void StopHost()
        {
            while (NetworkServer.spawned.Count > 0)
            {
                NetworkServer.Destroy(NetworkServer.spawned[0]);
            }
            NetworkServer.active = false;
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
        }
    }
}
