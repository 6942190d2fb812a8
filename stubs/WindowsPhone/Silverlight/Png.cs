// Stand-in helper of the phone's picture codecs: PNG decoding and encoding (8-bit, non-interlaced), used by BitmapSource and ImageTools.
using System.IO;
using System.IO.Compression;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Reads and writes PNG streams as arrays of ARGB ints, row by row. Decode collects the header,
    /// palette, transparency and all image-data chunks up to IEND, inflates the joined data with
    /// zlib, undoes each row's filter against the previous row, and turns every pixel into ARGB.
    /// Encode does the reverse for 8-bit RGBA, with filter 0 on every row, and writes each chunk
    /// with its length and CRC-32.
    /// </summary>
    internal static class PngCodec
    {
        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        /// <summary>Pixels as ARGB ints, row by row.</summary>
        internal static int[] Decode(Stream s, out int width, out int height)
        {
            BinaryReader r = new BinaryReader(s);
            byte[] sig = r.ReadBytes(8);
            for (int i = 0; i < 8; i++) if (sig.Length < 8 || sig[i] != signature[i]) throw new NotSupportedException("Only PNG pictures can be decoded here.");
            width = height = 0;
            int depth = 0, colorType = 0;
            byte[] palette = null, trns = null;
            MemoryStream idat = new MemoryStream();
            while (true)
            {
                int len = ReadInt(r);
                string type = new string(r.ReadChars(4));
                byte[] data = r.ReadBytes(len);
                // The four CRC bytes after each chunk are read and dropped, not compared with the
                // chunk's data.
                r.ReadBytes(4);
                if (type == "IHDR")
                {
                    width = BigEndian(data, 0);
                    height = BigEndian(data, 4);
                    depth = data[8];
                    colorType = data[9];
                    if (data[12] != 0) throw new NotSupportedException("Interlaced PNG is not supported.");
                }
                else if (type == "PLTE") palette = data;
                else if (type == "tRNS") trns = data;
                else if (type == "IDAT") idat.Write(data, 0, data.Length);
                else if (type == "IEND") break;
            }
            int channels = colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 1;
            int bitsPerPixel = channels * depth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            byte[] raw;
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            using (MemoryStream m = new MemoryStream())
            {
                z.CopyTo(m);
                raw = m.ToArray();
            }
            int[] argb = new int[width * height];
            byte[] prev = new byte[stride], line = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Buffer.BlockCopy(raw, y * (stride + 1) + 1, line, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? line[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    line[i] = (byte)(line[i] + add);
                }
                for (int x = 0; x < width; x++) argb[y * width + x] = Pixel(line, x, depth, colorType, palette, trns);
                byte[] t = prev; prev = line; line = t;
            }
            return argb;
        }

        static int Sample(byte[] line, int index, int depth)
        {
            if (depth == 8) return line[index];
            // A 16-bit sample keeps only its high byte, so the bytes 0x12 0x34 read as 0x12.
            if (depth == 16) return line[index * 2];
            int perByte = 8 / depth, shift = 8 - depth * (index % perByte + 1);
            return (line[index / perByte] >> shift) & ((1 << depth) - 1);
        }

        static int Pixel(byte[] line, int x, int depth, int colorType, byte[] palette, byte[] trns)
        {
            int scale = depth < 8 ? 255 / ((1 << depth) - 1) : 1;
            int r, g, b, a = 255;
            switch (colorType)
            {
                case 0: r = g = b = Sample(line, x, depth) * scale; break;
                case 2: r = Sample(line, x * 3, depth); g = Sample(line, x * 3 + 1, depth); b = Sample(line, x * 3 + 2, depth); break;
                case 3:
                    int i = Sample(line, x, depth);
                    r = palette[i * 3]; g = palette[i * 3 + 1]; b = palette[i * 3 + 2];
                    if (trns != null && i < trns.Length) a = trns[i];
                    break;
                case 4: r = g = b = Sample(line, x * 2, depth); a = Sample(line, x * 2 + 1, depth); break;
                default: r = Sample(line, x * 4, depth); g = Sample(line, x * 4 + 1, depth); b = Sample(line, x * 4 + 2, depth); a = Sample(line, x * 4 + 3, depth); break;
            }
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        /// <summary>Writes 8-bit RGBA PNG.</summary>
        internal static void Encode(Stream s, int[] argb, int width, int height)
        {
            s.Write(signature, 0, 8);
            byte[] hdr = new byte[13];
            PutBigEndian(hdr, 0, width);
            PutBigEndian(hdr, 4, height);
            hdr[8] = 8;
            hdr[9] = 6;
            Chunk(s, "IHDR", hdr);
            byte[] raw = new byte[height * (width * 4 + 1)];
            int o = 0;
            for (int y = 0; y < height; y++)
            {
                raw[o++] = 0;
                for (int x = 0; x < width; x++)
                {
                    int p = argb[y * width + x];
                    raw[o++] = (byte)(p >> 16);
                    raw[o++] = (byte)(p >> 8);
                    raw[o++] = (byte)p;
                    // Alpha goes last because PNG color type 6 stores red, green, blue, alpha in
                    // that order.
                    raw[o++] = (byte)(p >> 24);
                }
            }
            using (MemoryStream m = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(m, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                Chunk(s, "IDAT", m.ToArray());
            }
            Chunk(s, "IEND", new byte[0]);
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            PutBigEndian(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] t = Text.Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFF, t), data) ^ 0xFFFFFFFF;
            PutBigEndian(len, 0, (int)crc);
            s.Write(len, 0, 4);
        }

        static uint Crc(uint crc, byte[] data)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static int ReadInt(BinaryReader r) { return BigEndian(r.ReadBytes(4), 0); }
        static int BigEndian(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }
        static void PutBigEndian(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
    }
}
