/*
 * Parses '#'-separated plankton records. Each record is ';'-separated: initial x and y, mass and
 * color id as integers, then a new position x and y as decimals. It follows the same scheme as the
 * blob parser: PlanktonInfo objects are reused and the list only grows, so only the first
 * objectsInfoCount entries are current.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ValbeZo
{
	class PsInfoParserPlankton : PsInfoParserBase
	{
		public class PlanktonInfo
		{
			public int initPosX { get; set; }
			public int initPosY { get; set; }
			public int mass { get; set; }
			public int colorId { get; set; }
			public Vector2 newPos { get; set; }
		}
	
		private List<PlanktonInfo> _infos = new List<PlanktonInfo>();

		public List<PlanktonInfo> infos
		{
			get
			{
				return _infos;
			}
		}
	
		protected override void DoParseNewInfoString(ref string str)
		{
			for (int i = 0; i < str.Length; i = SkipAllSeparatorChars(ref str, i, '#'))
			{
				int entryStart = i;
				IncrementObjectsInfoCount();
				int curInfoIndex = objectsInfoCount - 1;
				if (_infos.Count < objectsInfoCount)
					_infos.Add(new PlanktonInfo());

				int initPosX;
				i = ParseInt(ref str, i, out initPosX);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].initPosX = initPosX;
			
				int initPosY;
				i = ParseInt(ref str, i, out initPosY);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].initPosY = initPosY;
			
				int mass;
				i = ParseInt(ref str, i, out mass);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].mass = mass;
			
				int colorId;
				i = ParseInt(ref str, i, out colorId);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].colorId = colorId;

				float x;
				i = ParseFloat(ref str, i, out x);
				i = SkipAllSeparatorChars(ref str, i, ';');
			
				float y;
				i = ParseFloat(ref str, i, out y);
				i = SkipAllSeparatorChars(ref str, i, ';');
			
				Vector2 newPos = new Vector2(x, y);
				_infos[curInfoIndex].newPos = newPos;
				// If an entry consumes nothing, such as one starting with a letter, the index
				// jumps to the next '#'. Without this jump the loop would never advance.
				if (i == entryStart)
				{
					i = FindNextChar(ref str, i, '#');
				}
			}
		}
	}
}
