// Stand-in for the TinyplyCSharp library: PlyFile parses a PLY header and reads the requested properties.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TinyplyCSharp
{
    /// <summary>
    /// A PLY file (ascii, binary_little_endian or binary_big_endian 1.0). Use: ParseHeader(stream),
    /// RequestPropertiesFromElement(...) for what is wanted, then Read(stream) with the same stream,
    /// which continues where the header ended and fills the requests' buffers.
    /// </summary>
    public class PlyFile
    {
        private enum Format { None, Ascii, BinaryLittleEndian, BinaryBigEndian }

        private class Request
        {
            public PlyElement Element;
            public List<PlyProperty> Properties;
            public PlyData Data;
        }

        private Format _format;
        private readonly List<string> _comments = new List<string>();
        private readonly List<string> _info = new List<string>();
        private readonly List<PlyElement> _elements = new List<PlyElement>();
        private readonly List<Request> _requests = new List<Request>();
        private string[] _tokens; // ascii body, split on white space
        private int _next;

        public bool IsBinaryFile() { return _format == Format.BinaryLittleEndian || _format == Format.BinaryBigEndian; }
        public List<string> GetComments() { return _comments; }
        public List<string> GetInfo() { return _info; }
        public List<PlyElement> GetElements() { return _elements; }

        /// <summary>Reads the header up to and including end_header; throws InvalidDataException if it is malformed.</summary>
        public void ParseHeader(Stream stream)
        {
            _format = Format.None;
            _comments.Clear(); _info.Clear(); _elements.Clear(); _requests.Clear();
            if (ReadLine(stream)?.Trim() != "ply") throw new InvalidDataException("Not a PLY file");
            while (true)
            {
                string line = ReadLine(stream) ?? throw new InvalidDataException("PLY header has no end_header");
                string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                switch (t[0])
                {
                    case "format":
                        if (t.Length != 3 || t[2] != "1.0") throw Bad(line);
                        if (t[1] == "ascii") _format = Format.Ascii;
                        else if (t[1] == "binary_little_endian") _format = Format.BinaryLittleEndian;
                        else if (t[1] == "binary_big_endian") _format = Format.BinaryBigEndian;
                        else throw Bad(line);
                        break;
                    case "comment": _comments.Add(line.Trim().Substring(7).Trim()); break;
                    case "obj_info": _info.Add(line.Trim().Substring(8).Trim()); break;
                    case "element":
                        if (t.Length != 3 || !int.TryParse(t[2], NumberStyles.None, CultureInfo.InvariantCulture, out int size)) throw Bad(line);
                        _elements.Add(new PlyElement { Name = t[1], Size = size });
                        break;
                    case "property":
                        if (_elements.Count == 0) throw Bad(line);
                        PlyProperty p;
                        if (t.Length == 5 && t[1] == "list")
                            p = new PlyProperty { IsList = true, ListType = PlyHelper.TypeFromString(t[2]), PropertyType = PlyHelper.TypeFromString(t[3]), Name = t[4] };
                        else if (t.Length == 3)
                            p = new PlyProperty { PropertyType = PlyHelper.TypeFromString(t[1]), Name = t[2] };
                        else throw Bad(line);
                        if (p.PropertyType == Type.INVALID || (p.IsList && p.ListType == Type.INVALID)) throw Bad(line);
                        _elements[_elements.Count - 1].Properties.Add(p);
                        break;
                    case "end_header":
                        if (_format == Format.None) throw new InvalidDataException("PLY header has no format line");
                        return;
                    default: throw Bad(line);
                }
            }
        }

        /// <summary>
        /// Asks for properties of an element, to be filled by Read. Returns null if the element or
        /// one of the properties is not in the header. The properties must share one type, and a
        /// list property must be requested alone.
        /// </summary>
        public PlyData RequestPropertiesFromElement(string elementKey, List<string> propertyKeys)
        {
            PlyElement element = _elements.Find(e => e.Name == elementKey);
            if (element == null || propertyKeys == null || propertyKeys.Count == 0) return null;
            var props = new List<PlyProperty>();
            foreach (string key in propertyKeys)
            {
                PlyProperty p = element.Properties.Find(q => q.Name == key);
                if (p == null) return null;
                if (props.Count > 0 && p.PropertyType != props[0].PropertyType)
                    throw new ArgumentException("Requested properties of " + elementKey + " have different types");
                props.Add(p);
            }
            if (props.Count > 1 && props.Exists(p => p.IsList))
                throw new ArgumentException("A list property must be requested alone");
            var data = new PlyData { T = props[0].PropertyType, Count = element.Size };
            _requests.Add(new Request { Element = element, Properties = props, Data = data });
            return data;
        }

        /// <summary>Reads the body (the stream positioned after the header) into the requests' buffers.</summary>
        public void Read(Stream stream)
        {
            if (_format == Format.None) throw new InvalidOperationException("ParseHeader must be called before Read");
            if (_format == Format.Ascii)
            {
                using (var reader = new StreamReader(stream, Encoding.ASCII, false, 4096, true))
                    _tokens = reader.ReadToEnd().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                _next = 0;
            }
            var value = new byte[8];
            foreach (PlyElement e in _elements)
            {
                // For each property of the element, the requests it goes to and its slot in them.
                var targets = new List<(Request r, int slot)>[e.Properties.Count];
                var fixedBufs = new Dictionary<Request, byte[]>();
                var listBufs = new Dictionary<Request, MemoryStream>();
                foreach (Request r in _requests)
                {
                    if (r.Element != e) continue;
                    for (int k = 0; k < r.Properties.Count; k++)
                    {
                        int j = e.Properties.IndexOf(r.Properties[k]);
                        (targets[j] ??= new List<(Request, int)>()).Add((r, k));
                    }
                    if (r.Properties[0].IsList) listBufs[r] = new MemoryStream();
                    else fixedBufs[r] = new byte[(long)e.Size * r.Properties.Count * PlyHelper.PropertyTable[r.Data.T].Stride];
                }
                for (int i = 0; i < e.Size; i++)
                {
                    for (int j = 0; j < e.Properties.Count; j++)
                    {
                        PlyProperty p = e.Properties[j];
                        int stride = PlyHelper.PropertyTable[p.PropertyType].Stride;
                        if (p.IsList)
                        {
                            ReadValue(stream, p.ListType, value);
                            long n = ToLong(p.ListType, value);
                            if (n < 0) throw new InvalidDataException("Negative list length in element " + e.Name);
                            for (long m = 0; m < n; m++)
                            {
                                ReadValue(stream, p.PropertyType, value);
                                if (targets[j] != null)
                                    foreach (var (r, _) in targets[j]) listBufs[r].Write(value, 0, stride);
                            }
                        }
                        else
                        {
                            ReadValue(stream, p.PropertyType, value);
                            if (targets[j] != null)
                                foreach (var (r, slot) in targets[j])
                                    Array.Copy(value, 0, fixedBufs[r], ((long)i * r.Properties.Count + slot) * stride, stride);
                        }
                    }
                }
                foreach (var kv in fixedBufs) kv.Key.Data.Buffer.Set(kv.Value);
                foreach (var kv in listBufs) kv.Key.Data.Buffer.Set(kv.Value.ToArray());
            }
            _tokens = null;
        }

        // One value of type t, little-endian, into the start of dst.
        private void ReadValue(Stream stream, Type t, byte[] dst)
        {
            int stride = PlyHelper.PropertyTable[t].Stride;
            if (_format != Format.Ascii)
            {
                stream.ReadExactly(dst, 0, stride);
                if (_format == Format.BinaryBigEndian) Array.Reverse(dst, 0, stride);
                return;
            }
            if (_next >= _tokens.Length) throw new EndOfStreamException("PLY body ends early");
            double d = double.Parse(_tokens[_next++], NumberStyles.Float, CultureInfo.InvariantCulture);
            var span = dst.AsSpan();
            switch (t)
            {
                case Type.INT8: dst[0] = (byte)(sbyte)d; break;
                case Type.UINT8: dst[0] = (byte)d; break;
                case Type.INT16: BinaryPrimitives.WriteInt16LittleEndian(span, (short)d); break;
                case Type.UINT16: BinaryPrimitives.WriteUInt16LittleEndian(span, (ushort)d); break;
                case Type.INT32: BinaryPrimitives.WriteInt32LittleEndian(span, (int)d); break;
                case Type.UINT32: BinaryPrimitives.WriteUInt32LittleEndian(span, (uint)d); break;
                case Type.FLOAT32: BinaryPrimitives.WriteSingleLittleEndian(span, (float)d); break;
                case Type.FLOAT64: BinaryPrimitives.WriteDoubleLittleEndian(span, d); break;
            }
        }

        private static long ToLong(Type t, byte[] b)
        {
            switch (t)
            {
                case Type.INT8: return (sbyte)b[0];
                case Type.UINT8: return b[0];
                case Type.INT16: return BinaryPrimitives.ReadInt16LittleEndian(b);
                case Type.UINT16: return BinaryPrimitives.ReadUInt16LittleEndian(b);
                case Type.INT32: return BinaryPrimitives.ReadInt32LittleEndian(b);
                case Type.UINT32: return BinaryPrimitives.ReadUInt32LittleEndian(b);
                case Type.FLOAT32: return (long)BinaryPrimitives.ReadSingleLittleEndian(b);
                default: return (long)BinaryPrimitives.ReadDoubleLittleEndian(b);
            }
        }

        // A header line (bytes up to '\n', without '\r'), or null at the end of the stream.
        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) >= 0 && c != '\n') if (c != '\r') sb.Append((char)c);
            return c < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        private static InvalidDataException Bad(string line) { return new InvalidDataException("Bad PLY header line: " + line); }
    }
}
