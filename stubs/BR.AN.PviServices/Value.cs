// Stand-in for the PVI services library (BR.AN.PviServices): the value of a variable, a scalar
// or an array of one PLC data type, with conversions from and to the .NET types the callers use.
using System;
using System.Globalization;

namespace BR.AN.PviServices
{
    public class Value
    {
        private readonly Variable owner;
        private DataType dataType;
        private object[] items;

        /// <summary> The value of a variable: empty (Unknown) until connected. </summary>
        internal Value(Variable owner)
        {
            this.owner = owner;
            this.dataType = DataType.Unknown;
            this.items = new object[0];
        }

        internal Value(DataType dataType, object item)
        {
            this.dataType = dataType;
            this.items = new object[] { item };
        }

        public DataType DataType
        {
            get { return dataType; }
        }

        /// <summary> Number of elements (1 for a scalar). </summary>
        public int ArrayLength
        {
            get { lock (this) { return items.Length; } }
        }

        /// <summary>
        /// One element. Assigning converts to this value's type and, on a variable with
        /// WriteValueAutomatic, writes the variable when the element changed.
        /// </summary>
        public Value this[int index]
        {
            get
            {
                lock (this)
                {
                    return new Value(dataType, items[index]);
                }
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                object item = value.First();
                bool bChanged;
                lock (this)
                {
                    object newItem = dataType == DataType.Unknown ? item : PlcConvert.To(dataType, item);
                    bChanged = !object.Equals(items[index], newItem);
                    items[index] = newItem;
                }
                if (owner != null && bChanged)
                    owner.OnLocalChange();
            }
        }

        internal void Assign(DataType dataType, object[] items)
        {
            lock (this)
            {
                this.dataType = dataType;
                this.items = items;
            }
        }

        /// <summary> Takes the elements of source, converted to this value's type. </summary>
        internal void AssignConverted(Value source)
        {
            object[] sourceItems = source.CopyItems();
            lock (this)
            {
                int nCount = Math.Min(sourceItems.Length, items.Length);
                for (int i = 0; i < nCount; i++)
                    items[i] = PlcConvert.To(dataType, sourceItems[i]);
            }
        }

        internal object[] CopyItems()
        {
            lock (this)
            {
                return (object[])items.Clone();
            }
        }

        private object First()
        {
            lock (this)
            {
                if (items.Length == 0)
                    throw new InvalidCastException("The value holds no data");
                return items[0];
            }
        }

        public override string ToString()
        {
            object[] copy = CopyItems();
            string[] saItems = new string[copy.Length];
            for (int i = 0; i < copy.Length; i++)
                saItems[i] = Convert.ToString(copy[i], CultureInfo.CurrentCulture);
            return string.Join(";", saItems);
        }

        public static implicit operator Value(sbyte value) { return new Value(DataType.SInt, value); }
        public static implicit operator Value(byte value) { return new Value(DataType.USInt, value); }
        public static implicit operator Value(short value) { return new Value(DataType.Int, value); }
        public static implicit operator Value(ushort value) { return new Value(DataType.UInt, value); }
        public static implicit operator Value(int value) { return new Value(DataType.DInt, value); }
        public static implicit operator Value(uint value) { return new Value(DataType.UDInt, value); }
        public static implicit operator Value(float value) { return new Value(DataType.Real, value); }
        public static implicit operator Value(bool value) { return new Value(DataType.Bool, value); }
        public static implicit operator Value(string value) { return new Value(DataType.String, value); }

        public static explicit operator sbyte(Value value) { return Convert.ToSByte(ItemOf(value), CultureInfo.CurrentCulture); }
        public static explicit operator byte(Value value) { return Convert.ToByte(ItemOf(value), CultureInfo.CurrentCulture); }
        public static explicit operator short(Value value) { return Convert.ToInt16(ItemOf(value), CultureInfo.CurrentCulture); }
        public static explicit operator ushort(Value value) { return Convert.ToUInt16(ItemOf(value), CultureInfo.CurrentCulture); }
        public static explicit operator int(Value value) { return Convert.ToInt32(ItemOf(value), CultureInfo.CurrentCulture); }
        public static explicit operator uint(Value value) { return Convert.ToUInt32(ItemOf(value), CultureInfo.CurrentCulture); }
        public static explicit operator float(Value value) { return Convert.ToSingle(ItemOf(value), CultureInfo.CurrentCulture); }
        public static explicit operator bool(Value value) { return PlcConvert.ToBool(ItemOf(value)); }
        public static explicit operator string(Value value) { return value == null ? null : Convert.ToString(ItemOf(value), CultureInfo.CurrentCulture); }

        private static object ItemOf(Value value)
        {
            if (value == null)
                throw new InvalidCastException("The value is null");
            return value.First();
        }
    }
}
