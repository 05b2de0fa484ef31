/*
 * Shared base for parsers of text records. ParseNewInfoString sets the object counter to zero and
 * then runs the subclass's DoParseNewInfoString, which counts each record through
 * IncrementObjectsInfoCount. Each protected helper takes the current index and returns the index
 * just past what it consumed, so callers chain them. None of them throws on bad input; each stops
 * at the first char it does not accept.
 */
using UnityEngine;

namespace ValbeZo
{
	abstract class PsInfoParserBase
	{
		private int _objectsInfoCount;

		public int objectsInfoCount
		{
			get
			{
				return _objectsInfoCount;
			}
		}

		public void ParseNewInfoString(ref string str)
		{
			ResetObjectsInfoCount();
			DoParseNewInfoString(ref str);
		}

		protected abstract void DoParseNewInfoString(ref string str);

		protected void IncrementObjectsInfoCount()
		{
			_objectsInfoCount++;
		}

		/// <summary>
		/// Returns str.Length when the rest of the string is all separators.
		/// </summary>
		protected int SkipAllSeparatorChars(ref string str, int curIndex, char separator)
		{
			for ( ; curIndex < str.Length && str[curIndex] == separator; curIndex++);
			return curIndex;
		}

		protected int FindNextChar(ref string str, int curIndex, char charToFind)
		{
			for ( ; curIndex < str.Length && str[curIndex] != charToFind; curIndex++);
			return curIndex;
		}
		
		/// <summary>
		/// Accepts an optional leading '-' followed by decimal digits. With no digits the result is
		/// 0 and the index moves only past the minus, if there is one. No overflow check is made on
		/// long digit runs.
		/// </summary>
		protected int ParseInt(ref string str, int curCharIndex, out int result)
		{
			result = 0;
			if (curCharIndex < str.Length)
			{
				bool isMinus = IsMinus(str[curCharIndex]);
				if (isMinus)
				{
					curCharIndex++;
				}

				int digit;
				while (curCharIndex < str.Length && IsDigit(str[curCharIndex], out digit))
				{
					result = result * 10 + digit;
					curCharIndex++;
				}

				if (isMinus)
				{
					result *= -1;
				}
			}
			return curCharIndex;
		}
		
		protected int ParseFloat(ref string str, int curCharIndex, out float result)
		{
			// The sign is read before ParseInt because a negative value whose integer part is 0
			// loses its sign there. For "-0.25", ParseInt gives 0 and the divisor starts at -10,
			// adding 2/-10 and 5/-100 for -0.25. For "-1.25" the sum is -1 - 0.2 - 0.05.
			bool isNegative = curCharIndex < str.Length && IsMinus(str[curCharIndex]);
			int intPart;
			curCharIndex = ParseInt(ref str, curCharIndex, out intPart);
			result = intPart;
			bool isHasPoint = curCharIndex < str.Length && IsPoint(str[curCharIndex]);
			if (isHasPoint)
			{
				curCharIndex++;
				int digit;
				float pointPartPosDelimeter = isNegative ? -10 : 10;
				while (curCharIndex < str.Length && IsDigit(str[curCharIndex], out digit))
				{
					result += digit / pointPartPosDelimeter;
					pointPartPosDelimeter *= 10;
					curCharIndex++;
				}
			}
			return curCharIndex;
		}

		protected int ParseBool(ref string str, int curCharIndex, out bool result)
		{
			int intResult;
			curCharIndex = ParseInt(ref str, curCharIndex, out intResult);
			// Only exactly 1 is true; 0, 2 or an empty field all give false.
			result = intResult == 1;
			return curCharIndex;
		}

		private void ResetObjectsInfoCount()
		{
			_objectsInfoCount = 0;
		}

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
