/*
 * A click turns the inspector string and tag into char arrays and finds the first occurrence of
 * the tag. It logs the indexes of the quote pair that follows the tag and parses an integer just
 * inside the opening quote. The parsing helpers work like the string-based ones in TestParser but
 * on char arrays, each returning the index of the first character it did not consume.
 */
using UnityEngine;

using Belvatix;
using ValbeZo;
using System.Text;

class TestParserCharArray : SpTestBtnAction
{
	// ====== FIELDS
	[SerializeField]
	private string _str;
	[SerializeField]
	private int _startIndex;
	[SerializeField]
	private string 	_tag;

	/// <summary>
	/// Length of the data being searched. FindInfoIndexesForTag bounds its scan with it, so it must
	/// be set before that call, as DoBtnClick does.
	/// </summary>
	private int 	_curDataLength;

	// ====== OVERRIDED METHODS 
	protected override void DoBtnClick ()
	{
		char[] charArray	= Encoding.UTF8.GetChars(Encoding.UTF8.GetBytes(_str));
		_curDataLength		= charArray.Length;

		char[] tag			= Encoding.UTF8.GetChars(Encoding.UTF8.GetBytes(_tag));
		int infoStartIndex;
		int infoEndIndex;
		FindInfoIndexesForTag(ref charArray, ref tag, out infoStartIndex, out infoEndIndex);

		Debug.Log(string.Format("start index - {0}, end index - {1}", infoStartIndex, infoEndIndex));

		int tempInt;
		if(infoStartIndex >= 0)
		{
			// infoStartIndex sits on the opening quote, so +1 is the first value character. For
			// data x="12" and tag x, the indexes are 2 and 5 and the parsed value is 12.
			ParseInt(ref charArray, infoStartIndex + 1, out tempInt);
			Debug.Log("tempInt - " + tempInt);
		}
	}

	// ====== PROTECTED METHODS
	protected 	bool 		FindInfoIndexesForTag(ref char[] charArray, ref char[] tagChars, out int infoStartIndex, out int infoEndIndex)
	{
		bool result			= false;
		infoStartIndex		= -1;
		infoEndIndex		= -1;
		
		for(int i = 0; i <= _curDataLength - tagChars.Length; i++)
		{
			if(charArray[i] == tagChars[0])
			{
				result		= true;
	
				for(int j = 0; j < tagChars.Length; j++)
				{
					if(charArray[i + j] != tagChars[j])
					{
						result		= false;
						break;
					}
				}
	
				if(result)
				{
					infoStartIndex		= i;
					// If no quote follows the tag, the start index ends at _curDataLength and the
					// end index one past it, yet the method still returns true.
					while(infoStartIndex < _curDataLength && charArray[infoStartIndex] != '\"')
					{
						infoStartIndex++;
					}
	
					infoEndIndex		= infoStartIndex + 1;
					while(infoEndIndex < _curDataLength && charArray[infoEndIndex] != '\"')
					{
						infoEndIndex++;
					}
			
					break;
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Returns the index of the first character that differs from separator, or the array length if
	/// every remaining character matches.
	/// </summary>
	protected 	int			SkipAllSeparatorChars(ref char[] array, int curIndex, char separator)
	{
		for(; curIndex < array.Length && array[curIndex] == separator; curIndex++)
		{}

		return  curIndex;
	}

	protected	int 		ParseInt(ref char[] array, int curCharIndex, out int result)
	{
		result 	= 0;
		if(curCharIndex < array.Length)
		{
			bool isMinus 	= IsMinus(array[curCharIndex]);
			if(isMinus)
			{
				curCharIndex++;
			}

			int digit;
			for(; curCharIndex < array.Length && IsDigit(array[curCharIndex], out digit); curCharIndex++)
			{
				result	= result * 10 + digit;
			}
			
			if(isMinus)
			{
				result	= result * -1;
			}
		}
		
		return  curCharIndex;
	}
	
	protected 	int 		ParseFloat(ref char[] array, int curCharIndex, out float result)
	{
		bool isNegative	= curCharIndex < array.Length && IsMinus(array[curCharIndex]);
		int tempInt;
		curCharIndex	= ParseInt(ref array, curCharIndex, out tempInt);	
		result	= tempInt;
		
		bool isPoint	= curCharIndex < array.Length ? array[curCharIndex] == '.' : false;
		if(isPoint)
		{
			curCharIndex++;
			
			int digit;
			float divider	= isNegative ?	-10 : 10;
			for(; curCharIndex < array.Length && IsDigit(array[curCharIndex], out digit); curCharIndex++)
			{
				// Fraction digits add as tenths, hundredths and so on: "3.07" gives 3 + 0/10 +
				// 7/100 = 3.07.
				result	+= digit / divider;
				divider	*= 10;
			}
		}
		
		return curCharIndex;
	}
	
	protected 	int 		ParseBool(ref char[] array, int curCharIndex, out bool result)
	{
		int tempInt;
		int tempIndex = ParseInt(ref array, curCharIndex, out tempInt);
		result = tempInt == 1;
		
		return tempIndex;
	}
	
	// ====== PRIVATE METHODS
	private	bool IsDigit(char c, out int digit)
	{
		bool isDigit = false;
		digit		= -1;
		
		if(c == '0')
		{
			isDigit	= true;
			digit	= 0;
		}
		if(c == '1')
		{
			isDigit	= true;
			digit	= 1;
		}
		if(c == '2')
		{
			isDigit	= true;
			digit	= 2;
		}
		if(c == '3')
		{
			isDigit	= true;
			digit	= 3;
		}
		if(c == '4')
		{
			isDigit	= true;
			digit	= 4;
		}
		if(c == '5')
		{
			isDigit	= true;
			digit	= 5;
		}
		if(c == '6')
		{
			isDigit	= true;
			digit	= 6;
		}
		if(c == '7')
		{
			isDigit	= true;
			digit	= 7;
		}
		if(c == '8')
		{
			isDigit	= true;
			digit	= 8;
		}
		if(c == '9')
		{
			isDigit	= true;
			digit	= 9;
		}
		
		return isDigit;
	}
	
	private 	bool 		IsMinus(char c)
	{
		return c == '-';
	}
	
	private 	bool 		IsPoint(char c)
	{
		return c == '.';
	}
}
