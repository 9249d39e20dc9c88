/*
 * Stores values of mixed types in one ordered list, each entry recording the runtime type it was
 * added with. Add wraps a value in an Item, whose SetValue overload fills the matching typed
 * field, or the object slot, and stamps the type. Typed getters read an entry back by index and
 * check it against that stamped type first. Entries keep their insertion order until Clear empties
 * the list.
 */
using System;
using System.Collections.Generic;

namespace TELVINIA.Utils.Collections
{
    /// <summary>
    /// A value-type copy: reads from _items return a fresh copy, so changes made to a fetched Item
    /// never reach the list.
    /// </summary>
    internal struct Item
    {
        /// <summary>
        /// Each primitive SetValue overload writes only its own field here and leaves RefTypeValue
        /// null.
        /// </summary>
        internal Storage ValueTypeValue;
        internal object RefTypeValue;
        internal Type ValueType;
        internal void SetValue(bool value) { ValueTypeValue._boolean = value; ValueType = typeof(bool); }
        internal void SetValue(byte value) { ValueTypeValue._byte = value; ValueType = typeof(byte); }
        internal void SetValue(DateTime value) { ValueTypeValue._dateTime = value; ValueType = typeof(DateTime); }
        internal void SetValue(double value) { ValueTypeValue._double = value; ValueType = typeof(double); }
        internal void SetValue(decimal value) { ValueTypeValue._decimal = value; ValueType = typeof(decimal); }
        internal void SetValue(short value) { ValueTypeValue._int16 = value; ValueType = typeof(short); }
        internal void SetValue(int value) { ValueTypeValue._int32 = value; ValueType = typeof(int); }
        internal void SetValue(long value) { ValueTypeValue._int64 = value; ValueType = typeof(long); }
        internal void SetValue(float value) { ValueTypeValue._single = value; ValueType = typeof(float); }
        /// <summary>
        /// value.GetType() means a null argument throws NullReferenceException before anything is
        /// stored. For a non-null value, ValueType is the runtime type, not the declared one: a
        /// string passed as object records typeof(string).
        /// </summary>
        internal void SetValue(object value) { RefTypeValue = value; ValueType = value.GetType(); }
    }

    public class MultiTypeList
    {

        private List<Item> _items = new List<Item>();

        /// <summary>
        /// List indexing throws ArgumentOutOfRangeException for an index below 0 or at or beyond
        /// Count, here and in every getter.
        /// </summary>
        public Type GetValueType(int index)
        {
            return _items[index].ValueType;
        }

        public bool GetBoolean(int index)
        {
            Item i = _items[index];
            // The type must match exactly, with no widening: an entry added as int fails this
            // check with an Exception naming System.Int32.
            if (i.ValueType != typeof(bool))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._boolean;
        }

        public byte GetByte(int index)
        {
            Item i = _items[index];
            if (i.ValueType != typeof(byte))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._byte;
        }

        public DateTime GetDateTime(int index)
        {
            Item i = _items[index];
            if (i.ValueType != typeof(DateTime))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._dateTime;
        }

        public double GetDouble(int index)
        {
            Item i = _items[index];
            if (i.ValueType != typeof(double))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._double;
        }

        public decimal GetDecimal(int index)
        {
            Item i = _items[index];
            if (i.ValueType != typeof(decimal))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._decimal;
        }

        public short GetShort(int index)
        {
            Item i = _items[index];
            // Add has no short overload, so Add((short)5) binds to Add(int) by implicit conversion
            // and stores typeof(int); GetShort on that entry throws.
            if (i.ValueType != typeof(short))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._int16;
        }

        public int GetInt(int index)
        {
            Item i = _items[index];
            if (i.ValueType != typeof(int))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._int32;
        }

        public long GetLong(int index)
        {
            Item i = _items[index];
            if (i.ValueType != typeof(long))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._int64;
        }

        public float GetFloat(int index)
        {
            Item i = _items[index];
            if (i.ValueType != typeof(float))
                throw new Exception("Invalid item type " + i.ValueType.ToString() + ".");
            return i.ValueTypeValue._single;
        }

        /// <summary>
        /// No type check is made here; for an entry stored through a primitive overload, such as
        /// Add(true), this returns null.
        /// </summary>
        public object GetValue(int index)
        {
            return _items[index].RefTypeValue;
        }


        public void Add(bool value)
        {
            Item item = new Item();
            item.SetValue(value);
            _items.Add(item);
        }

        /// <summary>
        /// Byte and short arguments also bind here by implicit conversion and are read back only
        /// through GetInt.
        /// </summary>
        public void Add(int value)
        {
            Item item = new Item();
            item.SetValue(value);
            _items.Add(item);
        }

        /// <summary>
        /// Any argument without a closer overload, such as a double or a string, lands here; a
        /// value type is boxed on the way.
        /// </summary>
        public void Add(object value)
        {
            Item item = new Item();
            item.SetValue(value);
            _items.Add(item);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    /// <summary>
    /// Pairs a value type with a position in a list; the constructor sets both fields at once.
    /// </summary>
    internal struct ItemInfo
    {
        internal Type ValueType;
        internal int ListIndex;

        internal ItemInfo(Type valueType, int listIndex) { ValueType = valueType; ListIndex = listIndex; }
    }
}
