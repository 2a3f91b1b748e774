// Stand-in for the prizes' pictures on the PHP backend: one blank 8x8 white PNG, made in code.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace QuavitorServer
{
    public static class Png
    {
        public static readonly byte[] Blank = Make(8, 8);

        static byte[] Make(int w, int h)
        {
            byte[] raw = new byte[h * (1 + w * 3)];
            for (int i = 0; i < raw.Length; i++)
                raw[i] = (i % (1 + w * 3) == 0) ? (byte)0 : (byte)0xFF; // filter byte 0, then white RGB

            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                    z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }

            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w);
            BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 2;  // colour type RGB
            // compression, filter, interlace: 0

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                Chunk(png, "IHDR", ihdr);
                Chunk(png, "IDAT", idat);
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            BigEndian(b, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            BigEndian(b, 8 + data.Length, Crc(b, 4, 4 + data.Length));
            s.Write(b, 0, b.Length);
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static uint Crc(byte[] b, int start, int count)
        {
            uint c = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                c ^= b[i];
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }
}
