/*
 * Builds and parses the binary frames exchanged with the server. Each frame is a 2-byte 0xFFFF
 * start marker, a 4-byte size equal to the payload length plus 4, the payload, and a 4-byte
 * SpCrc32 checksum of the payload. Outgoing text is UTF-8 encoded and, above a size threshold,
 * compressed and prefixed. Incoming payloads are checked, then decompressed when the helper
 * recognises them as compressed. The sockets create one package per outgoing message and write it
 * with GetBytes or Serialize, and one empty package per incoming frame, filled by Extract and read
 * through dataBytes, ToString or GetProcessedDataAsStream.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using UnityEngine;

namespace Belvatix.Network
{
    class SpPackage
    {
        private ushort _starter;
        private int _dataSize;
        private byte[] _realData;
        private byte[] _processedData;

        private SpPackageProcessHelper _helper;

        private bool _isPacked;
        /// <summary>
        /// Payloads longer than 51200 bytes are compressed before sending.
        /// </summary>
        private int _uncompressedDataLengthThreshold = 1024 * 50;

        public SpPackage(SpPackageProcessHelper helper)
        {
            _helper = helper;
        }

        public SpPackage(string data, SpPackageProcessHelper helper)
            : this(helper)
        {
            _starter = 0xFFFF;
            _realData = Encoding.UTF8.GetBytes(data);
            _processedData = DataToSend(_realData);
            // The size field counts the payload plus the 4-byte checksum, so a 20-byte payload
            // gives 24 and a 30-byte frame.
            _dataSize = _processedData.Length + 4;
        }

        /* default size of byte area for message length, package info and checksum 
		 * (they are stored in packed form contains 4 bytes for size, 2 byte for package starter identifier and 4 bytes for crc */

        private static string _compressedDataPrefix = "PK";
        private static byte[] _compressedDataPrefixBytes = Encoding.UTF8.GetBytes(_compressedDataPrefix);

        /// <summary>
        /// For an outgoing package this includes the 4 checksum bytes, while after Extract it is
        /// the payload length alone.
        /// </summary>
        public int length
        {
            get
            {
                return _dataSize;
            }
        }

        public bool IsValid
        {
            get
            {
                // Extract sets the start marker to 0xFFFE on a checksum mismatch, so a corrupted
                // frame fails here. The size comparison holds after Extract, where the size has
                // been reduced to the payload length.
                if (_starter != 0xFFFF)
                    return false;

                if (_dataSize != _realData.Length)
                    return false;

                return true;
            }
        }

        public byte[] dataBytes
        {
            get
            {
                return _processedData;
            }
        }

        public bool isPacked
        {
            get
            {
                return _isPacked;
            }
        }

        public byte[] GetBytes()
        {
            // BitConverter writes the fields in the machine's byte order. The checksum covers the
            // payload as it is sent, after any compression.
            byte[] b1 = BitConverter.GetBytes(_starter);

            byte[] b2 = BitConverter.GetBytes(_dataSize);
            byte[] b4 = BitConverter.GetBytes(SpCrc32.CalcCRC(_processedData));

            byte[] b3 = new byte[b1.Length + _processedData.Length + b2.Length + b4.Length];

            int i = 0;
            byte[] n = BitConverter.GetBytes(_starter);
            Buffer.BlockCopy(n, 0, b3, i, n.Length);
            i += n.Length;

            n = BitConverter.GetBytes(_dataSize);
            Buffer.BlockCopy(n, 0, b3, i, n.Length);
            i += n.Length;


            n = _processedData;
            Buffer.BlockCopy(n, 0, b3, i, n.Length);
            i += n.Length;

            n = BitConverter.GetBytes(SpCrc32.CalcCRC(_processedData));
            Buffer.BlockCopy(n, 0, b3, i, n.Length);

            return b3;
        }

        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            byte[] bytes = GetBytes();
            writer.Write(bytes);
            writer.Flush();
        }


        /// <summary>
        /// Reads one frame from the stream's current position; a wrong start marker, a size below 4
        /// or a truncated payload returns false.
        /// </summary>
        public bool Extract(Stream stream, long amountOfData)
        {
            BinaryReader reader = new BinaryReader(stream);

            _starter = reader.ReadUInt16();
            if (_starter != 0xFFFF)
                return false;

            _dataSize = reader.ReadInt32();
            if (_dataSize < 4)
                return false;

            // subtract the size of _checksum, which belongs to fixed bool part of the _package
            _dataSize -= 4;

            _realData = reader.ReadBytes(_dataSize);
            if (_realData.Length != _dataSize)
                return false;
            _processedData = DataToStore(_realData);

            uint checksum = reader.ReadUInt32();
            if (checksum != SpCrc32.CalcCRC(_realData))
                _starter = 0xFFFE;

            return IsValid;
        }

        /// <summary>
        /// Parses one frame starting at index, where amountOfData is how many bytes from index are
        /// available. Fewer than 10 bytes, a wrong start marker, a frame longer than the available
        /// bytes, or a checksum mismatch returns false. Index advances past the frame only when it
        /// is valid, so the caller decides how to skip a bad one.
        /// </summary>
        public bool Extract(byte[] bytes, long amountOfData, ref int index)
        {
            if (amountOfData < 10)
                return false;

            int communicationIndex = index;
            _starter = BitConverter.ToUInt16(bytes, communicationIndex);
            communicationIndex += 2;
            if (_starter != 0xFFFF)
                return false;

            _dataSize = BitConverter.ToInt32(bytes, communicationIndex);
            communicationIndex += 4;
            long packageSize = 6 + _dataSize;
            if (_dataSize < 4 || packageSize > amountOfData)
                return false;

            // subtract the size of _checksum, which belongs to fixed bool part of the _package
            _dataSize -= 4;

            _realData = new byte[_dataSize];
            Buffer.BlockCopy(bytes, communicationIndex, _realData, 0, _dataSize);
            _processedData = DataToStore(_realData);
            communicationIndex += _dataSize;

            uint crc = BitConverter.ToUInt32(bytes, communicationIndex);
            communicationIndex += 4;
            if (crc != SpCrc32.CalcCRC(_realData))
                _starter = 0xFFFE;

            bool valid = IsValid;
            // isPacked marks a stored payload whose first byte is 0xFE; ToString then returns that
            // payload as plain text instead of parsing it as XML.
            _isPacked = _processedData.Length > 0 && _processedData[0] == 0xFE;
            if (valid)
                index = communicationIndex;

            return valid;
        }

        public override string ToString()
        {
            if (_isPacked)
            {
                return Encoding.UTF8.GetString(_processedData);
            }
            else
            {
                // The payload is parsed as XML and written back indented, so a payload that is not
                // well-formed XML throws here.
                MemoryStream m = new MemoryStream();
                XmlTextWriter w = new XmlTextWriter(m, System.Text.Encoding.Unicode);
                XmlDocument d = new XmlDocument();

                d.LoadXml(Encoding.UTF8.GetString(_processedData));
                w.Formatting = Formatting.Indented;
                d.WriteContentTo(w);

                w.Flush();
                m.Flush();

                m.Position = 0;
                return new StreamReader(m).ReadToEnd();
            }
        }

        public MemoryStream GetProcessedDataAsStream()
        {
            MemoryStream memoryStream = new MemoryStream(_processedData);
            return memoryStream;
        }

        /// <summary>
        /// Compressed output is the 'PK' prefix bytes followed by the helper's compressed data;
        /// smaller payloads go out unchanged.
        /// </summary>
        private byte[] DataToSend(byte[] curBytes)
        {
            byte[] result = null;
            if (curBytes.Length > _uncompressedDataLengthThreshold)
            {
                byte[] compressed = _helper.Compress(curBytes);
                result = new byte[_compressedDataPrefixBytes.Length + compressed.Length];
                Buffer.BlockCopy(_compressedDataPrefixBytes, 0, result, 0, _compressedDataPrefixBytes.Length);
                Buffer.BlockCopy(compressed, 0, result, _compressedDataPrefixBytes.Length, compressed.Length);
            }
            else
            {
                result = curBytes;
            }
            return result;
        }

        private byte[] DataToStore(byte[] receivedBytes)
        {
            byte[] result = null;
            bool isCompressed = _helper.IsCompressed(receivedBytes);
            if (!isCompressed)
            {
                result = receivedBytes;
            }
            else
            {
                // The prefix is cut off the front before the rest is handed to Decompress.
                int originalBytesSize = receivedBytes.Length - _compressedDataPrefixBytes.Length;
                byte[] compressedData = new byte[originalBytesSize];
                Buffer.BlockCopy(receivedBytes, _compressedDataPrefixBytes.Length, compressedData, 0, originalBytesSize);
                result = _helper.Decompress(compressedData);
            }
            return result;
        }
    }
}
