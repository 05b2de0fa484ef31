/*
 * Checks whether a memory stream holds a complete framed packet, detects the "PK" prefix on byte
 * arrays, and deflate-compresses or inflates byte arrays with SharpZipLib. CanExtract only peeks:
 * it reads a 6-byte header and restores the stream position before returning true or false, so the
 * caller still reads the packet itself. Compress and Decompress share one reusable memory stream
 * as their output buffer. Each call clears that buffer first and returns a copy of it, so one
 * call's result is not affected by the next call. Because the buffer is shared, calls on one
 * instance must not overlap.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System.Text;

namespace Belvatix.Network
{
    class SpPackageProcessHelper
    {
        /// <summary>
        /// Prefix that IsCompressed looks for, compared as its UTF-8 bytes.
        /// </summary>
        private static string _compressedDataPrefix = "PK";
        private static byte[] _compressedDataPrefixBytes = System.Text.Encoding.UTF8.GetBytes(_compressedDataPrefix);

        private InflaterInputStream _infStream = null;
        /// <summary>
        /// Output buffer reused by Compress and Decompress. Its initial capacity is 8192 bytes, and
        /// it grows as needed.
        /// </summary>
        private MemoryStream _memoryStream = new MemoryStream(8192);

        public SpPackageProcessHelper()
        {
        }

        /// <summary>
        /// The header is a 2-byte 0xFFFF marker followed by a 4-byte length, read little-endian by
        /// BinaryReader. The result is true only when the marker matches, the length is at least 4,
        /// and that many payload bytes follow the header. Example: 100 bytes remain and the header
        /// length is 94; since 94 &lt;= 100 - 6, the result is true. A length of 95 gives false.
        /// </summary>
        public bool CanExtract(MemoryStream stream)
        {
            int startPos = (int)stream.Seek(0, System.IO.SeekOrigin.Current);
            long bytesCount = (int)stream.Length - startPos;
            // With fewer than 6 bytes left the header cannot be read, so the method returns false
            // without moving the stream.
            if (bytesCount >= 6)
            {
                BinaryReader reader = new BinaryReader(stream);
                ushort commonPrefix = reader.ReadUInt16();
                if (commonPrefix != 0xffff)
                {
                    // Each exit path resets the position, so a failed or successful check consumes
                    // nothing.
                    stream.Position = startPos;
                    return false;
                }
                int originalLength = reader.ReadInt32();
                if (originalLength < 4)
                {
                    stream.Position = startPos;
                    return false;
                }
                else
                {
                    if (originalLength <= (bytesCount - 6))
                    {
                        stream.Position = startPos;
                        return true;
                    }
                    else
                    {
                        stream.Position = startPos;
                        return false;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Returns true only when the array starts with the prefix bytes. Arrays shorter than the
        /// prefix give false.
        /// </summary>
        public bool IsCompressed(byte[] bytes)
        {
            bool result = bytes.Length >= _compressedDataPrefixBytes.Length;
            if (result)
            {
                for (int i = 0; i < _compressedDataPrefixBytes.Length; ++i)
                {
                    if (bytes[i] != _compressedDataPrefixBytes[i])
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        public byte[] Compress(byte[] inBytes)
        {
            byte[] resultBytes = null;

            // Truncates the shared buffer so output from the previous call is discarded.
            _memoryStream.SetLength(0);
            DeflaterOutputStream compressor = new DeflaterOutputStream(_memoryStream);
            // Without this, closing the compressor in the finally block would also close the
            // shared buffer, and later calls would fail.
            compressor.IsStreamOwner = false;
            try
            {
                compressor.Write(inBytes, 0, inBytes.Length);
                compressor.Flush();
                // Finish writes the remaining deflate data and trailer. Only after this does the
                // buffer hold a complete compressed stream.
                compressor.Finish();

                // after successful finish memory stream contains compressed stream.
                resultBytes = _memoryStream.ToArray();
            }
            finally
            {
                compressor.Close();
            }

            return resultBytes;
        }

        /// <summary>
        /// Inflates until Read returns 0 and returns the concatenated output. Null input returns
        /// null, but the shared buffer is still cleared.
        /// </summary>
        public byte[] Decompress(byte[] inBytes)
        {
            byte[] resultBytes = null;

            _memoryStream.SetLength(0);
            if (inBytes != null)
            {
                MemoryStream inStream = new MemoryStream(inBytes);
                if (_infStream == null)
                {
                    _infStream = new InflaterInputStream(inStream);
                }
                else
                {
                    _infStream = new InflaterInputStream(inStream);
                }

                try
                {
                    // The read chunk size equals the input length. The output can be larger and
                    // simply accumulates over several reads.
                    byte[] buf = new byte[inBytes.Length];
                    int readLen = 0;
                    do
                    {
                        readLen = _infStream.Read(buf, 0, buf.Length);
                        if (readLen > 0)
                        {
                            _memoryStream.Write(buf, 0, readLen);
                        }
                    }
                    while (readLen > 0);

                    resultBytes = _memoryStream.ToArray();
                }
                finally
                {
                    inStream.Close();
                }
            }
            return resultBytes;
        }
    }
}
