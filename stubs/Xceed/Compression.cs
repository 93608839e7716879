// Stand-in for Xceed.Compression.Formats, a commercial compression library that no package registry serves.
// It holds only the members that Evteria.DataTables calls. Compression hands on to System.IO.Compression's GZipStream,
// whose header and CRC make data that was not compressed by it fail to decompress.
using System;
using System.IO;
using System.IO.Compression;

namespace Xceed.Compression.Formats
{
    public static class XceedCompressedStreamEx
    {
        public static byte[] Compress(byte[] buffer)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(buffer, 0, buffer.Length);
                }
                return output.ToArray();
            }
        }

        // GZipStream reads past the one zero byte that writers append to make a block's length even
        // (DataTables.UnCompressDataSafe retries without it where a reader does not).
        // Throws an IOException on data that it cannot read.
        public static byte[] Decompress(byte[] buffer)
        {
            try
            {
                using (GZipStream gzip = new GZipStream(new MemoryStream(buffer), CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    gzip.CopyTo(output);
                    return output.ToArray();
                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new IOException("The data is not compressed data: " + ex.Message, ex);
            }
        }
    }

    public static class ChecksumStream
    {
        static readonly uint[] s_Table = makeTable();

        static uint[] makeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        // Standard CRC-32 (as zlib's crc32) of buffer[offset..offset+count), continued from previousCrc.
        public static int CalculateCrc32(byte[] buffer, int offset, int count, int previousCrc)
        {
            uint crc = ~(uint)previousCrc;
            for (int i = offset; i < offset + count; i++)
                crc = s_Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            return (int)~crc;
        }
    }

    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }
}
