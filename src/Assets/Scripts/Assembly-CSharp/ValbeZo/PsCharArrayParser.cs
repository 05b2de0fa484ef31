/*
 * Base for parsers that take raw message bytes. ParseNewByteArray decodes them as UTF-8 into one
 * reusable buffer and passes the buffer and the decoded length to the subclass's
 * DoParseNewByteArray.
 */
using System.Text;

namespace ValbeZo
{
	abstract class PsCharArrayParser
	{
		/// <summary>
		/// The buffer holds 64K chars and is reused across calls, so chars past the current decoded
		/// length are left over from earlier messages and subclasses must stop at curDataLength. A
		/// message that decodes to more chars than this makes GetChars throw.
		/// </summary>
		private char[] _charBuffer = new char[1024 * 64];

		public void ParseNewByteArray(byte[] arrayBytes, bool isPacked)
		{
			int charLength = Encoding.UTF8.GetChars(arrayBytes, 0, arrayBytes.Length, _charBuffer, 0);
			DoParseNewByteArray(ref _charBuffer, charLength, isPacked);
		}

		protected abstract void DoParseNewByteArray(ref char[] charArray, int curDataLength, bool isPacked);
	
		private bool IsDigit(char c, out int digit)
		{
			bool result = false;
			digit = -1;
			if (c == '0')
			{
				result = true;
				digit = 0;
			}
			else if (c == '1')
			{
				result = true;
				digit = 1;
			}
			else if (c == '2')
			{
				result = true;
				digit = 2;
			}
			else if (c == '3')
			{
				result = true;
				digit = 3;
			}
			else if (c == '4')
			{
				result = true;
				digit = 4;
			}
			else if (c == '5')
			{
				result = true;
				digit = 5;
			}
			else if (c == '6')
			{
				result = true;
				digit = 6;
			}
			else if (c == '7')
			{
				result = true;
				digit = 7;
			}
			else if (c == '8')
			{
				result = true;
				digit = 8;
			}
			else if (c == '9')
			{
				result = true;
				digit = 9;
			}

			return result;
		}

		private bool IsMinus(char c)
		{
			return c == '-';
		}

		private bool IsPoint(char c)
		{
			return c == '.';
		}
	}
}
