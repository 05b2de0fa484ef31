/*
 * Computes 32-bit CRC checksums with a slicing-by-4 lookup table, using either the CRC-32 or the
 * CRC-32C polynomial. The table is static. It is built on the first CalcCRC call and rebuilt
 * whenever SetCrcType switches the type, and the type defaults to CRC-32C when none was chosen.
 * Both ends of a link must use the same type, since the same bytes give different checksums under
 * each.
 */
using Belvatix.Debug;

namespace Belvatix.Network
{
    public class SpCrc32
    {
        public enum CrcType
        {
            Crc32 = 0,
            Crc32c,
            None
        }

        /// <summary>
        /// Both polynomials are in bit-reversed form, matching the right-shifting table generation
        /// below.
        /// </summary>
        private const uint _dwGeneratorPolyCrc32c = 0x82F63B78;
        private const uint _dwGeneratorPolyCrc32 = 0xEDB88320;

        private static uint[,] _aCRC32CTable = null;
        private static uint _curDwGeneratorPoly;
        private static CrcType _curCrcType = CrcType.None;
        private const CrcType _defaultCrcType = CrcType.Crc32c;

        /* Calculates the CRC checksum of the array data using the slicing-by-4 algorithm.
         * buffer: the input array
         *
         * returns: 32 bit unsigned crc
         */
        public static uint CalcCRC(byte[] buffer)
        {
            if (_aCRC32CTable == null)
                InitCRCTable();

            uint pos = 0;
            uint length = (uint)buffer.Length;

            // fill with F's first 32 bit checksum... this is basically an identity factor for the calculation - see http://srecord.sourceforge.net/crc16-x25.html
            uint u4CalculatedCrcc = 0xFFFFFFFF;

            /* Use slice by 4 algorithm */
            while (length >= 4)
            {
                // Each step folds four bytes at once. The first byte still has three more bytes to
                // pass through, so it uses row 3, and the fourth byte uses row 0.
                u4CalculatedCrcc = _aCRC32CTable[3, (u4CalculatedCrcc ^ buffer[pos]) & 0xFF] ^
                        _aCRC32CTable[2, ((u4CalculatedCrcc >> 8) ^ buffer[pos + 1]) & 0xFF] ^
                        _aCRC32CTable[1, ((u4CalculatedCrcc >> 16) ^ buffer[pos + 2]) & 0xFF] ^
                        _aCRC32CTable[0, ((u4CalculatedCrcc >> 24) ^ buffer[pos + 3]) & 0xFF];
                pos += 4;
                length -= 4;
            }

            /* End Use slice by 4 algorithm */

            /* Use 1 byte at a time */
            while (length > 0)
            {
                // Leftover bytes, for example the last 3 of a 7-byte buffer, go through the
                // ordinary one-byte table step.
                u4CalculatedCrcc = _aCRC32CTable[0, (u4CalculatedCrcc ^ buffer[pos]) & 0xFF] ^ (u4CalculatedCrcc >> 8);
                pos++;
                length--;
            }

            /* End use 1 byte at a time */

            /* One's Complement */
            u4CalculatedCrcc ^= 0xFFFFFFFF;
            /* End One's Complement */

            return u4CalculatedCrcc;
        }

        public static void SetCrcType(CrcType t)
        {
            // The table is rebuilt only when the type changes. An unhandled value such as None
            // fails the assert and leaves the polynomial unchanged, after which the rebuild falls
            // back to the default type.
            bool needRecalculate = (t != _curCrcType);
            _curCrcType = t;
            switch (t)
            {
                case CrcType.Crc32:
                    _curDwGeneratorPoly = _dwGeneratorPolyCrc32;
                    break;
                case CrcType.Crc32c:
                    _curDwGeneratorPoly = _dwGeneratorPolyCrc32c;
                    break;
                default:
                    SpDebug.Assert(false, "unhandled crc type - " + t);
                    break;
            }
            if (needRecalculate)
                InitCRCTable();
        }

        private static void InitCRCTable()
        {
            // When no type has been chosen yet, the default is set first. That nested call builds
            // the table itself, and this call then builds it again with the same polynomial.
            if (_curCrcType == CrcType.None)
                SetCrcType(_defaultCrcType);

            _aCRC32CTable = new uint[4, 256];
            // Row 0 holds, for each byte value, its remainder after eight shift-and-xor steps, one
            // per bit.
            for (uint uiDividend = 0; uiDividend < 256; uiDividend++)
            {
                uint u4Remainder = uiDividend;

                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;
                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;
                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;
                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;
                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;
                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;
                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;
                u4Remainder = (u4Remainder & 0x1) == 1 ? (u4Remainder >> 1) ^ _curDwGeneratorPoly : u4Remainder >> 1;

                _aCRC32CTable[0, uiDividend] = u4Remainder;
            }

            // Row k holds the CRC of byte value i followed by k zero bytes, derived by running the
            // entry from row k-1 one more byte through row 0.
            for (uint uiDividend = 0; uiDividend < 256; uiDividend++)
            {
                uint u4Remainder = _aCRC32CTable[0, uiDividend];

                for (uint uiBase = 1; uiBase < 4; uiBase++)
                {
                    u4Remainder = _aCRC32CTable[0, u4Remainder & 0xFF] ^ (u4Remainder >> 8);
                    _aCRC32CTable[uiBase, uiDividend] = u4Remainder;
                }
            }
        }
    }
}
