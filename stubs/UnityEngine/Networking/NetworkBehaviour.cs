// Stand-in for UNET's NetworkBehaviour: a script on a networked object. It knows its side (isServer, isClient,
// isLocalPlayer, hasAuthority) through the object's NetworkIdentity, keeps the SyncVar dirty bits, and carries what the
// weaver's output calls: the Command/RPC/SyncList delegate registry and SendCommandInternal/SendRPCInternal/
// SendTargetRPCInternal, which send to the other side where the registered delegate runs on the object with the same
// netId. A class that has no weaver output (no OnSerialize of its own) has its [SyncVar] fields and SyncLists
// synchronized at run time instead (see the Unweaved region).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Gives each networked script its side flags through the object's NetworkIdentity, its dirty
    /// bits, and the send and dispatch calls that weaver output uses. It also syncs unweaved
    /// SyncVars and SyncLists by reflection, which UNET itself never does: there an unweaved
    /// [SyncVar] stays unsynchronized. It does less than UNET's class in other ways: there is no
    /// SyncEvent sending or registration, no observer callbacks such as OnRebuildObservers or
    /// OnCheckObserver, and no send interval or channel override.
    /// </summary>
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        internal enum InvokeKind
        {
            Command,
            ClientRpc,
            SyncList
        }

        private sealed class Invoker
        {
            public InvokeKind Kind;
            public Type InvokeClass;
            public CmdDelegate Function;
        }

        private static readonly Dictionary<int, List<Invoker>> s_cmdHandlerDelegates = new Dictionary<int, List<Invoker>>();

        [NonSerialized] private uint _syncVarDirtyBits;
        [NonSerialized] private NetworkIdentity _myView;
        [NonSerialized] private byte[][] _unweavedSent;

        public bool localPlayerAuthority => MyView.localPlayerAuthority;

        public bool isServer => MyView.isServer;

        public bool isClient => MyView.isClient;

        public bool isLocalPlayer => MyView.isLocalPlayer;

        public bool hasAuthority => MyView.hasAuthority;

        public NetworkInstanceId netId => MyView.netId;

        public NetworkConnection connectionToServer => MyView.connectionToServer;

        public NetworkConnection connectionToClient => MyView.connectionToClient;

        public short playerControllerId => MyView.playerControllerId;

        protected uint syncVarDirtyBits => _syncVarDirtyBits;

        internal uint syncVarDirtyBitsInternal => _syncVarDirtyBits;

        protected bool syncVarHookGuard { get; set; }

        private NetworkIdentity MyView
        {
            get
            {
                if (_myView == null)
                {
                    _myView = GetComponent<NetworkIdentity>();
                    if (_myView == null && LogFilter.logError)
                    {
                        Debug.LogError("There is no NetworkIdentity on this object. Please add one.");
                    }
                }
                return _myView;
            }
        }

        #region Callbacks

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState)
            {
                writer.WritePackedUInt32(0);
            }
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState)
            {
                reader.ReadPackedUInt32();
            }
        }

        public virtual void OnNetworkDestroy()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

        public virtual void OnStopAuthority()
        {
        }

        #endregion

        #region SyncVars

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            bool changed = value == null ? fieldValue != null : !value.Equals(fieldValue);
            if (changed)
            {
                SetDirtyBit(dirtyBit);
                fieldValue = value;
            }
        }

        public void SetDirtyBit(uint dirtyBit) => _syncVarDirtyBits |= dirtyBit;

        /// <summary>
        /// UNET also records the send time here, which together with GetNetworkSendInterval spaces
        /// out SyncVar updates. This stub only zeroes the bits.
        /// </summary>
        public void ClearAllDirtyBits() => _syncVarDirtyBits = 0;

        #endregion

        #region Commands and RPCs (what the weaver's output calls)

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) =>
            RegisterDelegate(InvokeKind.Command, invokeClass, cmdHash, func);

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) =>
            RegisterDelegate(InvokeKind.ClientRpc, invokeClass, cmdHash, func);

        protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func) =>
            RegisterDelegate(InvokeKind.SyncList, invokeClass, cmdHash, func);

        /// <summary>
        /// UNET keeps one delegate per hash and logs an error when a different function registers
        /// the same hash. Here each hash keeps a list with one entry per kind and class, and a
        /// repeat for the same kind and class is ignored; for example, a Command and a ClientRpc
        /// with the same hash both stay.
        /// </summary>
        private static void RegisterDelegate(InvokeKind kind, Type invokeClass, int cmdHash, CmdDelegate func)
        {
            if (!s_cmdHandlerDelegates.TryGetValue(cmdHash, out List<Invoker> invokers))
            {
                s_cmdHandlerDelegates[cmdHash] = invokers = new List<Invoker>();
            }
            if (!invokers.Any(i => i.Kind == kind && i.InvokeClass == invokeClass))
            {
                invokers.Add(new Invoker { Kind = kind, InvokeClass = invokeClass, Function = func });
            }
        }

        internal static string GetCmdHashHandlerName(int cmdHash) =>
            s_cmdHandlerDelegates.TryGetValue(cmdHash, out List<Invoker> invokers) && invokers.Count > 0
                ? invokers[0].Kind + ":" + invokers[0].InvokeClass.Name + "." + invokers[0].Function.Method.Name
                : cmdHash.ToString();

        // Runs the delegate registered for cmdHash when this behaviour is of (a subclass of) the registering class.
        internal bool InvokeHandler(InvokeKind kind, int cmdHash, NetworkReader reader)
        {
            if (!s_cmdHandlerDelegates.TryGetValue(cmdHash, out List<Invoker> invokers))
            {
                return false;
            }
            Invoker invoker = invokers.FirstOrDefault(i => i.Kind == kind && i.InvokeClass.IsInstanceOfType(this));
            if (invoker == null)
            {
                return false;
            }
            invoker.Function(this, reader);
            return true;
        }

        // Client: the writer holds [size][MsgType.Command][cmdHash][netId][arguments]; the server runs the Command.
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("Trying to send command for object without authority.");
                }
                return;
            }
            if (ClientScene.readyConnection == null)
            {
                Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            writer.FinishMessage();
            ClientScene.readyConnection.SendWriter(writer, channelId);
        }

        // Server: to every ready client that observes this object.
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("ClientRpc call on un-spawned object");
                }
                return;
            }
            writer.FinishMessage();
            NetworkServer.SendWriterToReady(gameObject, writer, channelId);
        }

        // Server: to the client of conn only.
        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("TargetRpc call on un-spawned object");
                }
                return;
            }
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        /// <summary>
        /// When no weaver delegate matches, this falls back to the unweaved SyncList fields,
        /// matched by their FNV hash. UNET has only the delegate lookup.
        /// </summary>
        internal bool InvokeSyncList(int cmdHash, NetworkReader reader)
        {
            if (InvokeHandler(InvokeKind.SyncList, cmdHash, reader))
            {
                return true;
            }
            UnweavedLayout layout = UnweavedLayout.For(GetType());
            for (int i = 0; i < layout.Lists.Length; i++)
            {
                if (layout.ListHashes[i] == cmdHash && layout.Lists[i].GetValue(this) is ISyncList list)
                {
                    list.HandleMsg(reader);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Unweaved: SyncVars and SyncLists of classes without weaver output

        // Server start: the SyncLists send their changes from now on.
        internal void InitializeUnweaved()
        {
            UnweavedLayout layout = UnweavedLayout.For(GetType());
            for (int i = 0; i < layout.Lists.Length; i++)
            {
                if (layout.Lists[i].GetValue(this) is ISyncList list && !list.IsInitialized)
                {
                    list.InitializeBehaviour(this, layout.ListHashes[i]);
                }
            }
        }

        // Server: what the clients have of the SyncVars, to find changes against.
        internal void TakeUnweavedSnapshot()
        {
            UnweavedLayout layout = UnweavedLayout.For(GetType());
            _unweavedSent = layout.Vars.Select(v => Encode(v)).ToArray();
        }

        internal bool UnweavedChanged()
        {
            UnweavedLayout layout = UnweavedLayout.For(GetType());
            if (layout.Vars.Length == 0)
            {
                return false;
            }
            if (_unweavedSent == null)
            {
                TakeUnweavedSnapshot();
                return false;
            }
            for (int i = 0; i < layout.Vars.Length; i++)
            {
                if (!Encode(layout.Vars[i]).AsSpan().SequenceEqual(_unweavedSent[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private byte[] Encode(FieldInfo field)
        {
            NetworkWriter writer = new NetworkWriter();
            FieldCodec.Write(writer, field.FieldType, field.GetValue(this));
            return writer.ToArray();
        }

        // Initial state: every SyncVar and SyncList. Update: the changed SyncVars as (index, value) pairs.
        // Writes nothing for a class whose SyncVars are all in weaver output.
        internal bool SerializeUnweaved(NetworkWriter writer, bool initialState)
        {
            UnweavedLayout layout = UnweavedLayout.For(GetType());
            if (layout.IsEmpty)
            {
                return false;
            }
            if (initialState)
            {
                foreach (FieldInfo field in layout.Vars)
                {
                    FieldCodec.Write(writer, field.FieldType, field.GetValue(this));
                }
                foreach (FieldInfo field in layout.Lists)
                {
                    WriteList(writer, field.GetValue(this) as ISyncList);
                }
                return true;
            }
            if (_unweavedSent == null)
            {
                TakeUnweavedSnapshot();
            }
            List<int> changed = new List<int>();
            for (int i = 0; i < layout.Vars.Length; i++)
            {
                byte[] current = Encode(layout.Vars[i]);
                if (!current.AsSpan().SequenceEqual(_unweavedSent[i]))
                {
                    changed.Add(i);
                    _unweavedSent[i] = current;
                }
            }
            writer.WritePackedUInt32((uint)changed.Count);
            foreach (int i in changed)
            {
                writer.WritePackedUInt32((uint)i);
                writer.Write(_unweavedSent[i], _unweavedSent[i].Length);
            }
            return changed.Count > 0;
        }

        private static void WriteList(NetworkWriter writer, ISyncList list)
        {
            if (list == null)
            {
                writer.Write((ushort)0);
            }
            else
            {
                list.WriteAll(writer);
            }
        }

        // Client: applies what SerializeUnweaved wrote; an update goes through the SyncVar's hook when it names one.
        internal void DeserializeUnweaved(NetworkReader reader, bool initialState)
        {
            UnweavedLayout layout = UnweavedLayout.For(GetType());
            if (layout.IsEmpty)
            {
                return;
            }
            if (initialState)
            {
                foreach (FieldInfo field in layout.Vars)
                {
                    field.SetValue(this, FieldCodec.Read(reader, field.FieldType));
                }
                foreach (FieldInfo field in layout.Lists)
                {
                    if (!(field.GetValue(this) is ISyncList list))
                    {
                        list = (ISyncList)Activator.CreateInstance(field.FieldType);
                        field.SetValue(this, list);
                    }
                    list.ReadAll(reader);
                }
                return;
            }
            uint count = reader.ReadPackedUInt32();
            for (uint n = 0; n < count; n++)
            {
                int i = (int)reader.ReadPackedUInt32();
                FieldInfo field = layout.Vars[i];
                object value = FieldCodec.Read(reader, field.FieldType);
                MethodInfo hook = layout.Hooks[i];
                if (hook != null)
                {
                    hook.Invoke(this, new[] { value });
                }
                else
                {
                    field.SetValue(this, value);
                }
            }
        }

        #endregion
    }

    // The [SyncVar] fields (with their hooks) and SyncList fields of the classes in a NetworkBehaviour's hierarchy that
    // have no weaver output of their own (they declare no OnSerialize).
    internal sealed class UnweavedLayout
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, UnweavedLayout> s_layouts = new Dictionary<Type, UnweavedLayout>();

        internal FieldInfo[] Vars;
        internal MethodInfo[] Hooks;
        internal FieldInfo[] Lists;
        internal int[] ListHashes;

        internal bool IsEmpty => Vars.Length == 0 && Lists.Length == 0;

        internal static UnweavedLayout For(Type type)
        {
            lock (s_layouts)
            {
                if (!s_layouts.TryGetValue(type, out UnweavedLayout layout))
                {
                    s_layouts[type] = layout = Build(type);
                }
                return layout;
            }
        }

        private static UnweavedLayout Build(Type type)
        {
            List<FieldInfo> vars = new List<FieldInfo>();
            List<MethodInfo> hooks = new List<MethodInfo>();
            List<FieldInfo> lists = new List<FieldInfo>();
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                if (t.GetMethod("OnSerialize", Declared, null, new[] { typeof(NetworkWriter), typeof(bool) }, null) != null)
                {
                    continue;
                }
                foreach (FieldInfo field in t.GetFields(Declared).OrderBy(f => f.MetadataToken))
                {
                    SyncVarAttribute syncVar = field.GetCustomAttribute<SyncVarAttribute>();
                    if (syncVar != null && FieldCodec.Supports(field.FieldType))
                    {
                        vars.Add(field);
                        hooks.Add(string.IsNullOrEmpty(syncVar.hook) ? null : FindHook(type, syncVar.hook, field.FieldType));
                    }
                    else if (syncVar == null && typeof(ISyncList).IsAssignableFrom(field.FieldType))
                    {
                        lists.Add(field);
                    }
                }
            }
            return new UnweavedLayout
            {
                Vars = vars.ToArray(),
                Hooks = hooks.ToArray(),
                Lists = lists.ToArray(),
                ListHashes = lists.Select(f => StableHash(f.DeclaringType.FullName + "." + f.Name)).ToArray()
            };
        }

        private static MethodInfo FindHook(Type type, string name, Type valueType)
        {
            for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, Declared, null, new[] { valueType }, null);
                if (method != null)
                {
                    return method;
                }
            }
            Debug.LogError("SyncVar hook " + name + "(" + valueType.Name + ") not found on " + type.Name);
            return null;
        }

        // FNV-1a, so that both sides compute the same id for a SyncList field.
        private static int StableHash(string text)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in text)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }
    }
}
