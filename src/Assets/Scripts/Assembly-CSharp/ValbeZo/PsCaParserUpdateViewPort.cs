/*
 * Reads a view-port update message. It finds the tick-number tag, parses the tick, and asks the
 * update-info manager for the record stored for that tick. Only when such a record exists are the
 * view origin X, view origin Y and view scale tags found and parsed into it, and the scale is also
 * kept as lastViewPortScale. Each tag has a text form and a packed two-byte form, and isPacked
 * picks one per call. SetUpdateInfoManager must run before the first parse, because parsing
 * dereferences the manager.
 */
using System.Text;
using UnityEngine;

namespace ValbeZo
{
	class PsCaParserUpdateViewPort : PsCharArrayParser
	{
		/// <summary>
		/// Text tags are matched by their exact characters, including the trailing space, so they
		/// must match the incoming text exactly.
		/// </summary>
		private const string TAG_TICK_NUMBER = "<iTickNumber ";
		private const string TAG_VIEW_ORIGIN_X = "<fViewOriginX ";
		private const string TAG_VIEW_ORIGIN_Y = "<fViewOriginY ";
		private const string TAG_VIEW_SCALE = "<fViewScale ";
	
		private PsGameFieldUpdateInfoManager _updateInfoManager;
	
		private bool _wasDumped;
		private char[] _tickNumberTagChars = TAG_TICK_NUMBER.ToCharArray();
		/// <summary>
		/// Packed tags are decoded to chars once per instance with UTF-8, the same decoding the
		/// base class applies to incoming bytes, so both sides of a comparison use one encoding.
		/// </summary>
		private static readonly byte[] _tickNumberTagBytesPacked = { 0xFE, 0x01 };
		private char[] _tickNumberTagCharsPacked = Encoding.UTF8.GetChars(_tickNumberTagBytesPacked);
		private char[] _viewOriginXTagChars = TAG_VIEW_ORIGIN_X.ToCharArray();
		private static readonly byte[] _viewOriginXTagBytesPacked = { 0xFE, 0x02 };
		private char[] _viewOriginXTagCharsPacked = Encoding.UTF8.GetChars(_viewOriginXTagBytesPacked);
		private char[] _viewOriginYTagChars = TAG_VIEW_ORIGIN_Y.ToCharArray();
		private static readonly byte[] _viewOriginYTagBytesPacked = { 0xFE, 0x03 };
		private char[] _viewOriginYTagCharsPacked = Encoding.UTF8.GetChars(_viewOriginYTagBytesPacked);
		private char[] _viewScaleTagChars = TAG_VIEW_SCALE.ToCharArray();
		private static readonly byte[] _viewScaleTagBytesPacked = { 0xFE, 0x04 };
		private char[] _viewScaleTagCharsPacked = Encoding.UTF8.GetChars(_viewScaleTagBytesPacked);

		/// <summary>
		/// Starts at 1 so a reader gets a scale of 1 before any update has matched a stored tick
		/// record.
		/// </summary>
		private float _lastViewPortScale = 1f;

		public float lastViewPortScale
		{
			get
			{
				return _lastViewPortScale;
			}
		}

		public void SetUpdateInfoManager(PsGameFieldUpdateInfoManager manager)
		{
			_updateInfoManager = manager;
		}

		protected override void DoParseNewByteArray(ref char[] charArray, int curDataLength, bool isPacked)
		{
			int tick = 0;
			bool wasParsed = false;
		
			char[] tagChars = !isPacked ? _tickNumberTagChars : _tickNumberTagCharsPacked;
			int start;
			int end;
			// The start index returned by each tag search is the position where the following
			// number parse begins.
			PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out start, out end);
			PsCaParserHelpers.ParseInt(ref charArray, curDataLength, start, out tick, out wasParsed);
			// For a tick with no stored record, every record and lastViewPortScale stay unchanged,
			// and the view fields of the message are never read.
			PsUpdateGameZoneInfo info = _updateInfoManager.InfoForTickNumber(tick);
			if (info != null)
			{
				tagChars = !isPacked ? _viewOriginXTagChars : _viewOriginXTagCharsPacked;
				PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out start, out end);
				float viewOriginX;
				PsCaParserHelpers.ParseFloat(ref charArray, curDataLength, start, out viewOriginX, out wasParsed);
				info.viewOriginX = viewOriginX;
			
				tagChars = !isPacked ? _viewOriginYTagChars : _viewOriginYTagCharsPacked;
				PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out start, out end);
				float viewOriginY;
				PsCaParserHelpers.ParseFloat(ref charArray, curDataLength, start, out viewOriginY, out wasParsed);
				info.viewOriginY = viewOriginY;
			
				tagChars = !isPacked ? _viewScaleTagChars : _viewScaleTagCharsPacked;
				PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref tagChars, out start, out end);
				float viewScale;
				PsCaParserHelpers.ParseFloat(ref charArray, curDataLength, start, out viewScale, out wasParsed);
				info.viewScale = viewScale;

				_lastViewPortScale = info.viewScale;
			}
		}
	}
}
