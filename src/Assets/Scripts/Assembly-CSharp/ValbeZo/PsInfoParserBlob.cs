/*
 * Parses a string of blob records separated by '#'. Each record is a ';'-separated list of id,
 * owner id, color id, ship type, mass, position delta x and y, radius, angle, invisibility flag,
 * magnet flag and magnet radius, in that order. BlobInfo objects are reused between calls and the
 * list only grows. After a parse, only the first objectsInfoCount entries belong to the current
 * string; later entries keep older values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValbeZo
{
	class PsInfoParserBlob : PsInfoParserBase
	{
		public class BlobInfo
		{
			public int id { get; set; }
			public int ownerId { get; set; }
			public int colorId { get; set; }
			public int shipType { get; set; }
			public int mass { get; set; }
			public Vector2 positionDelta { get; set; }
			public float radius { get; set; }
			public float angle { get; set; }
			public bool isInvisible { get; set; }
			public bool isMagnetActive { get; set; }
			public float magnetRadius { get; set; }

            public override string ToString()
            {
                return string.Format("object: \n id - {0} \n ownerId - {1} \n colorId - {2} \n shipType - {3} \n mass - {4} \n posDelta - ({5:f5}, {6:f5}) \n radius - {7} \n angle - {8} \n isInvisible - {9} \n isMagnetActive - {10} \n magnetRadius - {11}",
						id, ownerId, colorId, shipType, mass, positionDelta.x, positionDelta.y, radius, angle, isInvisible, isMagnetActive, magnetRadius);
            }
		}
	
		private List<BlobInfo> _infos = new List<BlobInfo>();

		public List<BlobInfo> infos
		{
			get
			{
				return _infos;
			}
		}
	
		protected override void DoParseNewInfoString(ref string str)
		{
			// Example: "7;1;3;0;40;0.5;-1.25;2;90;0;1;3.5#8;..." fills one entry with isInvisible
			// false and isMagnetActive true. The loop step then skips the '#', and the next entry
			// starts at '8'.
			for (int i = 0; i < str.Length; i = SkipAllSeparatorChars(ref str, i, '#'))
			{
				int entryStart = i;
				IncrementObjectsInfoCount();
				int curInfoIndex = objectsInfoCount - 1;
				// A new BlobInfo is allocated only when this entry index has never been used
				// before.
				if (_infos.Count < objectsInfoCount)
				{
					_infos.Add(new BlobInfo());
				}
			
				int id;
				i = ParseInt(ref str, i, out id);
				// Consecutive ';' are skipped together, so an empty field is not read as 0; the
				// next value moves into it instead, as "1;;3" gives id 1 and ownerId 3.
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].id = id;

				int ownerId;
				i = ParseInt(ref str, i, out ownerId);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].ownerId = ownerId;

				int colorId;
				i = ParseInt(ref str, i, out colorId);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].colorId = colorId;

				int shipType;
				i = ParseInt(ref str, i, out shipType);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].shipType = shipType;
				
				int mass;
				i = ParseInt(ref str, i, out mass);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].mass = mass;

				float x;
				i = ParseFloat(ref str, i, out x);
				i = SkipAllSeparatorChars(ref str, i, ';');
				
				float y;
				i = ParseFloat(ref str, i, out y);
				i = SkipAllSeparatorChars(ref str, i, ';');
				
				Vector2 offset = new Vector2(x, y);
				_infos[curInfoIndex].positionDelta = offset;
				
				float radius;
				i = ParseFloat(ref str, i, out radius);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].radius = radius;
				
				float angle;
				i = ParseFloat(ref str, i, out angle);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].angle = angle;
				
				bool isInvis;
				i = ParseBool(ref str, i, out isInvis);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].isInvisible = isInvis;
				
				bool isMagnet;
				i = ParseBool(ref str, i, out isMagnet);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].isMagnetActive = isMagnet;
				
				float magnetRadius;
				i = ParseFloat(ref str, i, out magnetRadius);
				i = SkipAllSeparatorChars(ref str, i, ';');
				_infos[curInfoIndex].magnetRadius = magnetRadius;
				// If an entry consumed no char at all, for instance one starting with a letter,
				// the index jumps to the next '#' so the loop cannot spin in place. That entry
				// still counts as an object, with all fields 0 or false.
				if (i == entryStart)
				{
					i = FindNextChar(ref str, i, '#');
				}
			}
		}
	}
}
