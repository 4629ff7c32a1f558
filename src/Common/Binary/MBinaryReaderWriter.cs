/*
 * Adds an isBigEnd switch to BinaryReader and BinaryWriter that changes how multi-byte numbers are
 * laid out, and adds a zero-terminated UTF-8 string format. When the switch is off, each numeric
 * override defers to the base class. When it is on, integers go through the Endian swap helpers
 * and floats and doubles have their bytes reversed by hand. The writer always builds its own
 * MemoryStream, which ToArray returns and Clear truncates. WriteStringC writes exactly the layout
 * that ReadStringC consumes.
 */
using System.IO;
using System.Text;

namespace Dordatra.Common.Binary
{

    public class MBinaryReader : BinaryReader
    {
        /// <summary>
        /// Checked on every numeric read, so it can be flipped between reads to mix layouts within
        /// one stream.
        /// </summary>
        public bool isBigEnd { get; set; }


        /// <summary>
        /// Wraps the array in a new MemoryStream; the default of false keeps the base class's
        /// little-endian reads.
        /// </summary>
        public MBinaryReader(byte[] bytes, bool isBigEnd = false) : base(new MemoryStream(bytes))
        {
            this.isBigEnd = isBigEnd;
        }
        public MBinaryReader(MemoryStream ms, bool isBigEnd = false) : base(ms)
        {
            this.isBigEnd = isBigEnd;
        }

        public override short ReadInt16()
        {
            if (!this.isBigEnd)
                return base.ReadInt16();
            return Endian.SwapInt16(base.ReadInt16());
        }

        public override ushort ReadUInt16()
        {
            if (!this.isBigEnd)
                return base.ReadUInt16();
            return Endian.SwapUInt16(base.ReadUInt16());
        }

        public override int ReadInt32()
        {
            if (!this.isBigEnd)
                return base.ReadInt32();
            return Endian.SwapInt32(base.ReadInt32());
        }

        public override uint ReadUInt32()
        {
            if (!this.isBigEnd)
                return base.ReadUInt32();
            return Endian.SwapUInt32(base.ReadUInt32());
        }

        public override long ReadInt64()
        {
            if (!this.isBigEnd)
                return base.ReadInt64();
            return Endian.SwapInt64(base.ReadInt64());
        }

        public override ulong ReadUInt64()
        {
            if (!this.isBigEnd)
                return base.ReadUInt64();
            return Endian.SwapUInt64(base.ReadUInt64());
        }

        public override float ReadSingle()
        {
            if (this.isBigEnd)
            {
                // Bytes arrive most significant first and are placed in reverse for BitConverter;
                // for example 3F 80 00 00 becomes 00 00 80 3F, which is 1.0f on a little-endian
                // host.
                byte d = base.ReadByte();
                byte c = base.ReadByte();
                byte b = base.ReadByte();
                byte a = base.ReadByte();
                return System.BitConverter.ToSingle(new byte[4] { a, b, c, d }, 0);
            }
            else
                return base.ReadSingle();
        }

        public override double ReadDouble()
        {
            if (this.isBigEnd)
            {
                // Same reversal as ReadSingle over eight bytes: the first byte read ends up last
                // in the array.
                byte h = base.ReadByte();
                byte g = base.ReadByte();
                byte f = base.ReadByte();
                byte e = base.ReadByte();
                byte d = base.ReadByte();
                byte c = base.ReadByte();
                byte b = base.ReadByte();
                byte a = base.ReadByte();
                return System.BitConverter.ToDouble(new byte[8] { a, b, c, d, e, f, g, h }, 0);
            }
            else
                return base.ReadDouble();
        }


        /// <summary>
        /// Scans ahead to count the bytes up to and including the zero terminator, then rewinds and
        /// reads them in one call, so the stream must be seekable. For 68 69 00 the count is 3 and
        /// the first two bytes decode to "hi"; a lone 00 gives an empty string. The stream is left
        /// just past the terminator, and a missing terminator ends in EndOfStreamException from
        /// ReadByte.
        /// </summary>
        public string ReadStringC()
        {
            long pos = this.BaseStream.Position;
            int length = 1;
            byte result = this.ReadByte();
            while (result != '\0')
            {
                result = this.ReadByte();
                length++;
            }
            this.BaseStream.Position = pos;
            byte[] buffer = this.ReadBytes(length);
            return Encoding.UTF8.GetString(buffer, 0, buffer.Length - 1);
        }

        public override void Close()
        {
            base.Close();
            this.Dispose(true);
        }
    }


    public class MBinaryWriter : BinaryWriter
    {
        public bool isBigEnd { get; set; }

        /// <summary>
        /// Uses the parameterless base constructor, then swaps in a fresh MemoryStream, which is
        /// what the cast in ToArray relies on.
        /// </summary>
        public MBinaryWriter(bool isBigEnd = false)
        {
            this.OutStream = new MemoryStream();
            this.isBigEnd = isBigEnd;
        }


        public void Clear()
        {
            // Truncates to zero bytes so the same writer can build a new payload.
            this.OutStream.SetLength(0);
        }

        public byte[] ToArray()
        {
            return ((MemoryStream)this.OutStream).ToArray();
        }

        public override void Write(short value)
        {
            base.Write(this.isBigEnd ? Endian.SwapInt16(value) : value);
        }

        public override void Write(ushort value)
        {
            base.Write(this.isBigEnd ? Endian.SwapUInt16(value) : value);
        }

        public override void Write(int value)
        {
            base.Write(this.isBigEnd ? Endian.SwapInt32(value) : value);
        }

        public override void Write(uint value)
        {
            base.Write(this.isBigEnd ? Endian.SwapUInt32(value) : value);
        }

        public override void Write(long value)
        {
            base.Write(this.isBigEnd ? Endian.SwapInt64(value) : value);
        }

        public override void Write(ulong value)
        {
            base.Write(this.isBigEnd ? Endian.SwapUInt64(value) : value);
        }

        public override void Write(float value)
        {
            if (this.isBigEnd)
            {
                // GetBytes follows the host's byte order; swapping the outer pair and then the
                // inner pair reverses all four bytes before they go straight to OutStream.
                byte[] value_bytes = System.BitConverter.GetBytes(value);
                byte tmp;
                tmp = value_bytes[0]; value_bytes[0] = value_bytes[3]; value_bytes[3] = tmp;
                tmp = value_bytes[1]; value_bytes[1] = value_bytes[2]; value_bytes[2] = tmp;
                this.OutStream.Write(value_bytes, 0, 4);
            }
            else
                base.Write(value);
        }

        public override void Write(double value)
        {
            if (this.isBigEnd)
            {
                byte[] value_bytes = System.BitConverter.GetBytes(value);
                byte tmp;
                tmp = value_bytes[0]; value_bytes[0] = value_bytes[7]; value_bytes[7] = tmp;
                tmp = value_bytes[1]; value_bytes[1] = value_bytes[6]; value_bytes[6] = tmp;
                tmp = value_bytes[2]; value_bytes[2] = value_bytes[5]; value_bytes[5] = tmp;
                tmp = value_bytes[3]; value_bytes[3] = value_bytes[4]; value_bytes[4] = tmp;
                this.OutStream.Write(value_bytes, 0, 8);
            }
            else
                base.Write(value);
        }

        /// <summary>
        /// Writes no length prefix, unlike Write(string); the char overload writes '\0' through the
        /// writer's UTF-8 encoding as one zero byte. If the value itself contains '\0', ReadStringC
        /// reads it back only up to that character.
        /// </summary>
        public void WriteStringC(string value)
        {
            var buffer = Encoding.UTF8.GetBytes(value);
            Write(buffer);
            Write('\0');
        }

        public override void Close()
        {
            base.Close();
            this.OutStream.Close();
            this.Dispose(true);
            this.OutStream.Dispose();
        }

    }



}
