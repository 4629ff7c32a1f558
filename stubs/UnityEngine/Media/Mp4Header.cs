// Part of the stand-in for UnityEngine.Video (the Unity engine is not available here): reads what a
// video player learns when it prepares an MP4/QuickTime file, from the 'moov' boxes; nothing is decoded.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    internal sealed class Mp4Header
    {
        public double Length;
        public ulong FrameCount;
        public float FrameRate;
        public uint Width, Height;
        public ushort AudioTrackCount;

        /// <summary>The header of the file, or null when it is not an MP4 (no 'moov' box with an 'mvhd').</summary>
        public static Mp4Header Read(string path)
        {
            try
            {
                using (var fs = File.OpenRead(path))
                {
                    var moov = FindTopLevel(fs, "moov");
                    if (moov == null) return null;
                    var h = new Mp4Header();
                    bool found = false;
                    foreach (var (type, start, end) in Boxes(moov, 0, moov.Length))
                    {
                        if (type == "mvhd")
                        {
                            ReadTimes(moov, start, out uint scale, out ulong duration);
                            if (scale > 0) h.Length = (double)duration / scale;
                            found = true;
                        }
                        else if (type == "trak") h.ReadTrack(moov, start, end);
                    }
                    return found ? h : null;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is IndexOutOfRangeException)
            {
                return null; // unreadable or malformed: not an MP4 as far as the player can tell
            }
        }

        private void ReadTrack(byte[] b, int start, int end)
        {
            string handler = null;
            uint scale = 0, width = 0, height = 0;
            ulong duration = 0, samples = 0;
            var tkhd = Find(b, start, end, "tkhd");
            if (tkhd.start >= 0)
            {
                int at = tkhd.start + (b[tkhd.start] == 1 ? 88 : 76); // width and height, 16.16 fixed point
                if (at + 8 <= tkhd.end) { width = U32(b, at) >> 16; height = U32(b, at + 4) >> 16; }
            }
            var mdia = Find(b, start, end, "mdia");
            if (mdia.start < 0) return;
            var mdhd = Find(b, mdia.start, mdia.end, "mdhd");
            if (mdhd.start >= 0) ReadTimes(b, mdhd.start, out scale, out duration);
            var hdlr = Find(b, mdia.start, mdia.end, "hdlr");
            if (hdlr.start >= 0 && hdlr.start + 12 <= hdlr.end) handler = Encoding.ASCII.GetString(b, hdlr.start + 8, 4);
            var minf = Find(b, mdia.start, mdia.end, "minf");
            var stbl = Find(b, minf.start, minf.end, "stbl");
            var stts = Find(b, stbl.start, stbl.end, "stts");
            if (stts.start >= 0)
            {
                uint entries = U32(b, stts.start + 4);
                for (int i = 0, at = stts.start + 8; i < entries && at + 8 <= stts.end; i++, at += 8) samples += U32(b, at);
            }
            if (handler == "soun") AudioTrackCount++;
            else if (handler == "vide" && FrameCount == 0)
            {
                FrameCount = samples;
                Width = width;
                Height = height;
                if (scale > 0 && duration > 0) FrameRate = (float)(samples / ((double)duration / scale));
            }
        }

        /// <summary>Timescale and duration of an 'mvhd' or 'mdhd' body (version 0: 32-bit fields, version 1: 64-bit).</summary>
        private static void ReadTimes(byte[] b, int at, out uint scale, out ulong duration)
        {
            if (b[at] == 1) { scale = U32(b, at + 20); duration = ((ulong)U32(b, at + 24) << 32) | U32(b, at + 28); }
            else { scale = U32(b, at + 12); duration = U32(b, at + 16); }
        }

        private static (int start, int end) Find(byte[] b, int start, int end, string type)
        {
            foreach (var box in start < 0 ? Array.Empty<(string, int, int)>() : Boxes(b, start, end))
            {
                if (box.Item1 == type) return (box.Item2, box.Item3);
            }
            return (-1, -1);
        }

        /// <summary>The boxes between start and end: type and body range.</summary>
        private static System.Collections.Generic.IEnumerable<(string type, int start, int end)> Boxes(byte[] b, int start, int end)
        {
            int at = start;
            while (at + 8 <= end)
            {
                long size = U32(b, at);
                int header = 8;
                if (size == 1 && at + 16 <= end) { size = (long)(((ulong)U32(b, at + 8) << 32) | U32(b, at + 12)); header = 16; }
                else if (size == 0) size = end - at;
                if (size < header || at + size > end) yield break;
                yield return (Encoding.ASCII.GetString(b, at + 4, 4), at + header, (int)(at + size));
                at += (int)size;
            }
        }

        /// <summary>Walks the top-level boxes (skipping the media data) and returns the body of the one asked for.</summary>
        private static byte[] FindTopLevel(Stream s, string type)
        {
            var head = new byte[16];
            long at = 0;
            while (at + 8 <= s.Length)
            {
                s.Position = at;
                if (s.Read(head, 0, 16) < 8) return null;
                long size = U32(head, 0);
                int header = 8;
                if (size == 1) { size = (long)(((ulong)U32(head, 8) << 32) | U32(head, 12)); header = 16; }
                else if (size == 0) size = s.Length - at;
                if (size < header || at + size > s.Length) return null;
                if (Encoding.ASCII.GetString(head, 4, 4) == type)
                {
                    if (size - header > 64 << 20) return null;
                    var body = new byte[size - header];
                    s.Position = at + header;
                    s.ReadExactly(body, 0, body.Length);
                    return body;
                }
                at += size;
            }
            return null;
        }

        private static uint U32(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
    }
}
