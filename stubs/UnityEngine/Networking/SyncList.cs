// Stand-in for UNET's SyncList<T> family: a list on a NetworkBehaviour whose changes on the server are sent to the
// clients (MsgType.SyncList: operation, index, item) and applied there, raising Callback. SyncListStruct<T> serializes
// a struct's public fields in order, as the weaver would, unless the project's subclass overrides the item methods.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    internal interface ISyncList
    {
        bool IsInitialized { get; }

        void InitializeBehaviour(NetworkBehaviour beh, int cmdHash);

        void HandleMsg(NetworkReader reader);

        void WriteAll(NetworkWriter writer);

        void ReadAll(NetworkReader reader);
    }

    public abstract class SyncList<T> : IList<T>, ISyncList
    {
        public delegate void SyncListChanged(Operation op, int itemIndex);

        public enum Operation
        {
            OP_ADD,
            OP_CLEAR,
            OP_INSERT,
            OP_REMOVE,
            OP_REMOVEAT,
            OP_SET,
            OP_DIRTY
        }

        private readonly List<T> _objects = new List<T>();
        private NetworkBehaviour _behaviour;
        private int _cmdHash;

        public SyncListChanged Callback { get; set; }

        public int Count => _objects.Count;

        public bool IsReadOnly => false;

        bool ISyncList.IsInitialized => _behaviour != null;

        public abstract void SerializeItem(NetworkWriter writer, T item);

        public abstract T DeserializeItem(NetworkReader reader);

        public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
        {
            _behaviour = beh;
            _cmdHash = cmdHash;
        }

        public T this[int i]
        {
            get => _objects[i];
            set
            {
                bool changed = _objects[i] == null ? value != null : !_objects[i].Equals(value);
                _objects[i] = value;
                if (changed)
                {
                    SendMsg(Operation.OP_SET, i, value);
                }
            }
        }

        public void Add(T item)
        {
            _objects.Add(item);
            SendMsg(Operation.OP_ADD, _objects.Count - 1, item);
        }

        // Adds without telling anyone (the state reader uses it).
        public void AddInternal(T item) => _objects.Add(item);

        public void Clear()
        {
            _objects.Clear();
            SendMsg(Operation.OP_CLEAR, 0, default);
        }

        public bool Contains(T item) => _objects.Contains(item);

        public void CopyTo(T[] array, int index) => _objects.CopyTo(array, index);

        public int IndexOf(T item) => _objects.IndexOf(item);

        public void Insert(int index, T item)
        {
            _objects.Insert(index, item);
            SendMsg(Operation.OP_INSERT, index, item);
        }

        public bool Remove(T item)
        {
            bool result = _objects.Remove(item);
            if (result)
            {
                SendMsg(Operation.OP_REMOVE, 0, item);
            }
            return result;
        }

        public void RemoveAt(int index)
        {
            _objects.RemoveAt(index);
            SendMsg(Operation.OP_REMOVEAT, index, default);
        }

        // Re-sends an item that was changed in place.
        public void Dirty(int index) => SendMsg(Operation.OP_DIRTY, index, _objects[index]);

        public IEnumerator<T> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void SendMsg(Operation op, int itemIndex, T item)
        {
            if (_behaviour == null)
            {
                // An unset behaviour makes this stub drop the change silently, where UNET logs an
                // error that the SyncList is not initialized before returning.
                return;
            }
            NetworkIdentity uv = _behaviour.GetComponent<NetworkIdentity>();
            if (uv == null || !uv.isServer)
            {
                // Not spawned yet: the spawn carries the whole list.
                return;
            }
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage(MsgType.SyncList);
            writer.Write(uv.netId);
            writer.WritePackedUInt32((uint)_cmdHash);
            writer.Write((byte)op);
            writer.WritePackedUInt32((uint)itemIndex);
            SerializeItem(writer, item);
            writer.FinishMessage();
            // This stub always sends on Channels.DefaultReliable, whereas UNET sends on the
            // channel the owning behaviour returns from GetNetworkChannel. UNET also raises
            // Callback at this point when the behaviour is both server and client (a host), which
            // this stub never does.
            NetworkServer.SendWriterToReady(uv.gameObject, writer, Channels.DefaultReliable);
        }

        // Client: applies a change that the server sent, then raises Callback.
        public void HandleMsg(NetworkReader reader)
        {
            Operation op = (Operation)reader.ReadByte();
            int itemIndex = (int)reader.ReadPackedUInt32();
            T item = DeserializeItem(reader);
            switch (op)
            {
                case Operation.OP_ADD:
                    _objects.Add(item);
                    break;
                case Operation.OP_CLEAR:
                    _objects.Clear();
                    break;
                case Operation.OP_INSERT:
                    _objects.Insert(itemIndex, item);
                    break;
                case Operation.OP_REMOVE:
                    _objects.Remove(item);
                    break;
                case Operation.OP_REMOVEAT:
                    _objects.RemoveAt(itemIndex);
                    break;
                case Operation.OP_SET:
                case Operation.OP_DIRTY:
                    _objects[itemIndex] = item;
                    break;
            }
            Callback?.Invoke(op, itemIndex);
        }

        // The whole list, as the weaver writes a SyncList field into a spawn: a UInt16 count and the items.
        void ISyncList.WriteAll(NetworkWriter writer)
        {
            writer.Write((ushort)_objects.Count);
            foreach (T item in _objects)
            {
                SerializeItem(writer, item);
            }
        }

        void ISyncList.ReadAll(NetworkReader reader)
        {
            ushort count = reader.ReadUInt16();
            _objects.Clear();
            for (int i = 0; i < count; i++)
            {
                _objects.Add(DeserializeItem(reader));
            }
        }
    }

    public class SyncListStruct<T> : SyncList<T> where T : struct
    {
        public override void SerializeItem(NetworkWriter writer, T item) => FieldCodec.Write(writer, typeof(T), item);

        public override T DeserializeItem(NetworkReader reader) => (T)FieldCodec.Read(reader, typeof(T));
    }
}
