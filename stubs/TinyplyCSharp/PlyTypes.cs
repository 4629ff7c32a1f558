// Stand-in for the TinyplyCSharp library: the PLY types, elements, properties and read buffers.
using System.Collections.Generic;

namespace TinyplyCSharp
{
    /// <summary>Value type of a PLY property.</summary>
    public enum Type { INVALID, INT8, UINT8, INT16, UINT16, INT32, UINT32, FLOAT32, FLOAT64 }

    /// <summary>Size in bytes and header name of a property type.</summary>
    public class PlyTypeInfo
    {
        public readonly int Stride;
        public readonly string Str;
        public PlyTypeInfo(int stride, string str) { Stride = stride; Str = str; }
    }

    public static class PlyHelper
    {
        public static readonly Dictionary<Type, PlyTypeInfo> PropertyTable = new Dictionary<Type, PlyTypeInfo>
        {
            { Type.INT8, new PlyTypeInfo(1, "char") }, { Type.UINT8, new PlyTypeInfo(1, "uchar") },
            { Type.INT16, new PlyTypeInfo(2, "short") }, { Type.UINT16, new PlyTypeInfo(2, "ushort") },
            { Type.INT32, new PlyTypeInfo(4, "int") }, { Type.UINT32, new PlyTypeInfo(4, "uint") },
            { Type.FLOAT32, new PlyTypeInfo(4, "float") }, { Type.FLOAT64, new PlyTypeInfo(8, "double") },
            { Type.INVALID, new PlyTypeInfo(0, "INVALID") },
        };

        /// <summary>The type named in a header, by its usual or its sized name; INVALID if unknown.</summary>
        public static Type TypeFromString(string s)
        {
            switch (s)
            {
                case "char": case "int8": return Type.INT8;
                case "uchar": case "uint8": return Type.UINT8;
                case "short": case "int16": return Type.INT16;
                case "ushort": case "uint16": return Type.UINT16;
                case "int": case "int32": return Type.INT32;
                case "uint": case "uint32": return Type.UINT32;
                case "float": case "float32": return Type.FLOAT32;
                case "double": case "float64": return Type.FLOAT64;
                default: return Type.INVALID;
            }
        }
    }

    public class PlyProperty
    {
        public string Name;
        /// <summary>The value type; for a list, the type of its items.</summary>
        public Type PropertyType;
        public bool IsList;
        /// <summary>For a list, the type of its leading item count.</summary>
        public Type ListType = Type.INVALID;
    }

    public class PlyElement
    {
        public string Name;
        public int Size;
        public List<PlyProperty> Properties = new List<PlyProperty>();
    }

    /// <summary>Bytes read for a request: little-endian values, packed.</summary>
    public class PlyBuffer
    {
        private byte[] _data;
        public PlyBuffer(byte[] data) { _data = data; }
        public byte[] Get() { return _data; }
        public int SizeBytes() { return _data.Length; }
        internal void Set(byte[] data) { _data = data; }
    }

    /// <summary>
    /// The result of a request: after <see cref="PlyFile.Read"/>, Buffer holds for each of the
    /// element's Count instances the requested properties in the order they were requested,
    /// each as a value of type T. A list property is flattened: its items only, no counts.
    /// </summary>
    public class PlyData
    {
        public Type T;
        public int Count;
        public PlyBuffer Buffer = new PlyBuffer(new byte[0]);
    }
}
