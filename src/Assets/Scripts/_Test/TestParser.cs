/*
 * A click passes the inspector string to a PsInfoParserBlob, then logs how many infos it parsed
 * and the text of each. The protected helpers read a number from a string, starting at an index,
 * and return the index of the first character they did not consume, so calls can be chained along
 * one string.
 */
using UnityEngine;

using Belvatix;
using ValbeZo;

class TestParser : SpTestBtnAction
{
	// ====== FIELDS
	[SerializeField]
	private		string 			_str;
	[SerializeField]
	private 	int 			_startIndex;

	private 	PsInfoParserBlob 	_parserBlob	= new PsInfoParserBlob();

	// ====== OVERRIDED METHODS 
	protected override void DoBtnClick ()
	{
		_parserBlob.ParseNewInfoString(ref _str);
		Debug.Log("parsed objects count - " + _parserBlob.objectsInfoCount);

		for (int i = 0; i < _parserBlob.objectsInfoCount; i++) 
		{
			Debug.Log (_parserBlob.infos[i].ToString());
		}
	}
	
	// ====== PROTECTED METHODS
	protected	int 		ParseInt(ref string str, int curCharIndex, out int result)
	{
		result 	= 0;
		if(curCharIndex < str.Length)
		{
			bool isMinus 	= IsMinus(str[curCharIndex]);
			if(isMinus)
			{
				curCharIndex++;
			}
		
			int digit;
			for(; curCharIndex < str.Length && IsDigit(str[curCharIndex], out digit); curCharIndex++)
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

	protected 	int 		ParseFloat(ref string str, int curCharIndex, out float result)
	{
		// The sign is read separately because "-0.5" parses its integer part as 0, which loses the
		// minus.
		bool isNegative	= curCharIndex < str.Length && IsMinus(str[curCharIndex]);
		int tempInt;
		curCharIndex	= ParseInt(ref str, curCharIndex, out tempInt);	
		result	= tempInt;

		bool isPoint	= curCharIndex < str.Length ? str[curCharIndex] == '.' : false;
		if(isPoint)
		{
			curCharIndex++;

			int digit;
			// A negative divider makes the fraction subtract: "-1.25" gives -1, then adds -0.2 and
			// -0.05, ending at -1.25.
			float divider	= isNegative ?	-10 : 10;
			for(; curCharIndex < str.Length && IsDigit(str[curCharIndex], out digit); curCharIndex++)
			{
				result	+= digit / divider;
				divider	*= 10;
			}
		}

		return curCharIndex;
	}

	protected 	int 		ParseBool(ref string str, int curCharIndex, out bool result)
	{
		int tempInt;
		int tempIndex = ParseInt(ref str, curCharIndex, out tempInt);
		// Only an integer of exactly 1 gives true; "0", "2" or no digits give false.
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
