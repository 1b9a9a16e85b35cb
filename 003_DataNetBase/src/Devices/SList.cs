using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace DataNetBase.Devices
{
    /// <summary>
    /// Raised by SList when an item is added through Add.
    /// </summary>
    public delegate void OnItemAddedToListDelegate(object item);

    /// <summary>
    /// Serializable list: the base of every persisted list of the suite (devices, sensors, contacts,
    /// events, calibration parameters ...). The items are stored as one array under "Items", so a
    /// subclass adds its own values in GetObjectData after calling the base.
    /// </summary>
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SList<T> : List<T>, ISerializable
    {
        [NonSerialized]
        private T[] DeserializedItems;

        public event OnItemAddedToListDelegate OnItemAddedToListEvent;

        public SList() : base() { }

        public SList(IEnumerable<T> collection) : base(collection) { }

        public SList(ArrayList collection) : base(collection.Cast<T>()) { }

        public SList(SerializationInfo info, StreamingContext ctxt)
        {
            DeserializedItems = (T[])info.GetValue("Items", typeof(T[]));
            if (DeserializedItems != null)
                AddRange(DeserializedItems);
        }

        /// <summary>
        /// In a graph with cycles the item array can still be incomplete while the constructor runs;
        /// once the whole graph is fixed up the list is filled again from it.
        /// </summary>
        [OnDeserialized]
        private void SListOnDeserialized(StreamingContext ctxt)
        {
            if (DeserializedItems == null)
                return;
            Clear();
            AddRange(DeserializedItems);
            DeserializedItems = null;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Items", ToArray(), typeof(T[]));
        }

        public new void Add(T item)
        {
            base.Add(item);
            if (OnItemAddedToListEvent != null)
                OnItemAddedToListEvent(item);
        }

        public new SList<T> GetRange(int index, int count)
        {
            return new SList<T>(base.GetRange(index, count));
        }

        /// <summary>
        /// Copies the items into a device list of type U (items that are no U are skipped).
        /// </summary>
        public DeviceList<U> ToDeviceListOfType<U>() where U : GenericDevice, ISerializable
        {
            DeviceList<U> Result = new DeviceList<U>();
            foreach (T item in this)
            {
                if (item is U device)
                    Result.Add(device);
            }
            return Result;
        }

        public U[] ToDeviceArrayOfType<U>()
        {
            return this.OfType<U>().ToArray();
        }
    }
}
