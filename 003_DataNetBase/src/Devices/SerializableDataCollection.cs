/*
 * Wraps objects for runtime serialization together with saved sample data. SerializableDataItem<T>
 * writes its wrapped Instance and three lists under fixed names in GetObjectData and reads them
 * back in its deserialization constructor. Once the whole object graph is restored,
 * OnDeserialization appends the saved lists onto the instance's arrays when the instance is a
 * SensorInformation. SerializableList<T> stores these wrappers, but callers add, enumerate and
 * list the bare T items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using DataNetBase.Defintions;
using DataNetBase.Sensors;
using DataNetBase;

namespace DataNetBase.Devices
{
    [Serializable()]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableDataItem<T> : ISerializable, IDeserializationCallback where T : ISerializable,new()
    {
        public List<DateTime> SerializedTimeArray;
        public List<float> SerializedValueArray;
        public SList<AnnotatedTimeStamp> SerializedTimeStampArray;

        public T Instance
        {
            get { return _Instance; }
            set { _Instance = value; }
        }
        private T _Instance;

        public SerializableDataItem()
        {
            this.SerializedTimeArray = new List<DateTime>();
            this.SerializedValueArray = new List<float>();
            this.SerializedTimeStampArray = new SList<AnnotatedTimeStamp>();
        }

        /// <summary>
        /// Reads the same four names that GetObjectData writes, in order. If one read fails, the
        /// error is logged and the fields not yet read stay null.
        /// </summary>
        public SerializableDataItem(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                SerializedTimeArray = (List<DateTime>)info.GetValue("SerializedTimeArray", typeof(List<DateTime>));
                SerializedValueArray = (List<float>)info.GetValue("SerializedValueArray", typeof(List<float>));
                SerializedTimeStampArray = (SList<AnnotatedTimeStamp>)info.GetValue("SerializedTimeStampArray", typeof(SList<AnnotatedTimeStamp>));
                Instance = (T)info.GetValue("Instance", typeof(T));
            }
            catch (Exception ex)
            {
                GenericDevice.WriteToLog("ERROR SerializableDataItem<T> SerializableDataItem - " + ex.Message);
            }
        }

        #region IDeserializationCallback Members
        /// <summary>
        /// Runs after deserialization completes, so Instance is fully restored first. The saved
        /// times, values and annotated time stamps are appended after any samples the instance
        /// already holds. For instances that are not SensorInformation, the lists are ignored.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            if (Instance is SensorInformation)
            {
                ((SensorInformation)(object)Instance).SampleTimeArray.AddRange(SerializedTimeArray);
                ((SensorInformation)(object)Instance).SampleValueArray.AddRange(SerializedValueArray);
                ((List<AnnotatedTimeStamp>)((SensorInformation)(object)Instance).TimeStampArray).AddRange(SerializedTimeStampArray);
            }
        }
        #endregion

        #region ISerializable Members
        /// <summary>
        /// These key names must stay identical to those read in the deserialization constructor. A
        /// failure is logged and leaves the remaining values unwritten.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("SerializedTimeArray", SerializedTimeArray, typeof(List<DateTime>));
                info.AddValue("SerializedValueArray", SerializedValueArray, typeof(List<float>));
                info.AddValue("SerializedTimeStampArray", SerializedTimeStampArray, typeof(SList<AnnotatedTimeStamp>));
                info.AddValue("Instance", Instance, typeof(T));
            }
            catch (Exception ex)
            {
                GenericDevice.WriteToLog("ERROR SerializableDataItem<T> GetObjectData - " + ex.Message);
            }
        }
        #endregion
    }

    [Serializable()]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableList<T>: SList<SerializableDataItem<T>> where T :ISerializable, IDeserializationCallback, new()
    {
        public SerializableList() : base() { }

        /// <summary>
        /// Each item gets its own wrapper, which starts with empty sample lists.
        /// </summary>
        public void Add(T item)
        {
            SerializableDataItem<T> ts = new SerializableDataItem<T>();
            ts.Instance = item;
            base.Add(ts);
        }
        public void AddRange(IEnumerable<T> collection)
        {
            foreach (T item in collection)
            {
                SerializableDataItem<T> ts = new SerializableDataItem<T>();
                ts.Instance = item;
                base.Add(ts);
            }
        }

        /// <summary>
        /// Reports the wrapped item type T, not the wrapper type.
        /// </summary>
        public Type Type
        {
            get
            {
                return typeof(T);
            }
        }

        /// <summary>
        /// Hides the base enumerator, so foreach on a SerializableList&lt;T&gt; variable yields the
        /// wrapped items, while code holding the list as its base type still sees the wrappers. It
        /// walks a ToArray snapshot, so the list can change during iteration.
        /// </summary>
        public new IEnumerator<T> GetEnumerator()
        {
            foreach (SerializableDataItem<T> Item in ToArray())
            {
                yield return Item.Instance;
            }
        }

        public List<T> ToList()
        {
            var list = new List<T>();
            // Binds to the T enumerator above, so each wrapper is unwrapped here.
            foreach (T item in this)
            {
                list.Add(item);
            }
            return list;
        }
        public SerializableList(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {

        }

        /// <summary>
        /// Adds nothing of its own; the wrappers are written by SList's serialization.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
        }
    }
}
