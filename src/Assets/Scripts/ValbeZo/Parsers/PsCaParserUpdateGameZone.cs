/*
 * Fills the per-tick update record with the blobs and plankton added and removed in one buffer.
 * The tick number is read first and decides which record from the update info manager receives the
 * data. Each of the four sections is then appended after the entries that record already counts,
 * so several buffers for one tick build up a single record. Each section is found by its
 * plain-text tag or, when isPacked is set, by a short packed tag. SetUpdateInfoManager must be
 * called before parsing.
 */
using UnityEngine;



namespace ValbeZo {
	class PsCaParserUpdateGameZone : PsCharArrayParser {
		private const string TAG_TICK_NUMBER = "<iTickNumber ";
		private const string TAG_BLOBS_ADDED = "<sBlobsAdded ";
		private const string TAG_BLOBS_REMOVED = "<sBlobsRemoved ";
		private const string TAG_PLANKTON_ADDED = "<sAdded ";
		private const string TAG_PLANKTON_REMOVED = "<sRemoved ";
		
		private char[] _tickNumberTagChars = TAG_TICK_NUMBER.ToCharArray();
		/// <summary>
		/// These instance initializers can use the static byte arrays declared further down because
		/// static initialization runs before any instance is built. Each packed tag is those bytes
		/// decoded as UTF-8.
		/// </summary>
		private char[] _tickNumberTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_tickNumberTagBytesPacked);
		
		private char[] _blobsAddedTagChars = TAG_BLOBS_ADDED.ToCharArray();
		private char[] _blobsAddedTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_blobsAddedTagBytesPacked);
		
		private char[] _blobsRemovedTagChars = TAG_BLOBS_REMOVED.ToCharArray();
		private char[] _blobsRemovedTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_blobsRemovedTagBytesPacked);
		
		private char[] _planktonAddedTagChars = TAG_PLANKTON_ADDED.ToCharArray();
		private char[] _planktonAddedTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_planktonAddedTagBytesPacked);
		
		private char[] _planktonRemovedTagChars = TAG_PLANKTON_REMOVED.ToCharArray();
		private char[] _planktonRemovedTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_planktonRemovedTagBytesPacked);
		
		
		private bool _isNeedBlendUpdate;
		private PsUpdateGameZoneInfo _lastReturnedInfo;
		
		private PsGameFieldUpdateInfoManager _updateInfoManager;
		private PsCaParserUpdateViewPort _parserUpdateViewPort;

		private bool _wasDumped;

		public PsCaParserUpdateGameZone() : base() {
		}
		
		private static readonly byte[] _tickNumberTagBytesPacked = { 254, 6 };
		private static readonly byte[] _blobsAddedTagBytesPacked = { 254, 11 };
		private static readonly byte[] _blobsRemovedTagBytesPacked = { 254, 12 };
		private static readonly byte[] _planktonAddedTagBytesPacked = { 254, 15 };
		private static readonly byte[] _planktonRemovedTagBytesPacked = { 254, 16 };

		/// <summary>
		/// Sets a one-shot flag that is copied into the next parsed record and then cleared.
		/// </summary>
		public void MarkNextUpdateNeedBlend() {
			_isNeedBlendUpdate = true;
		}
		
		public void SetUpdateInfoManager(PsGameFieldUpdateInfoManager manager) {
			_updateInfoManager = manager;
		}
        
        protected override void DoParseNewByteArray(ref char[] charArray, int curDataLength, bool isPacked) {
			int intRes; 
			bool wasParsed;
			int startIndex, endIndex;
			char[] tagToFind = isPacked ? _tickNumberTagCharsPacked : _tickNumberTagChars;
            ValbeZo.PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref tagToFind, out startIndex, out endIndex);
            // If the tick tag is missing, ParseInt leaves intRes at 0, and 0 is then used as the
            // tick number.
            ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, startIndex, out intRes, out wasParsed);
			
			PsUpdateGameZoneInfo infoToSave = _updateInfoManager.InfoForTickNumber(intRes, true, true);
			
			// When the manager gives no record for the parsed tick, the data goes to the record
			// for the tick after the last one it returned.
			if (infoToSave == null) {
				int lastReturnedUpdateTickNumber = _updateInfoManager.lastReturnedUpdateTickNumber;
				
				infoToSave = _updateInfoManager.InfoForTickNumber(lastReturnedUpdateTickNumber + 1, true, true);
			}
			
			// The helper writes from slot count onward and hands back the advanced count. For
			// example, with 3 blobs already held and 2 records in the buffer, they land in slots 3
			// and 4 and the count becomes 5.
			int curBlobsAddedCount = infoToSave.blobsAddedCount;
			tagToFind = isPacked ? _blobsAddedTagCharsPacked : _blobsAddedTagChars;
            ValbeZo.PsCaParserHelpers.ParseBlobsInfo(ref charArray, curDataLength, ref tagToFind, infoToSave.blobsAdded, ref curBlobsAddedCount);
			infoToSave.blobsAddedCount = curBlobsAddedCount;
			
			int curBlobsRemovedCount = infoToSave.blobsRemovedCount;
			tagToFind = isPacked ? _blobsRemovedTagCharsPacked : _blobsRemovedTagChars;
            ValbeZo.PsCaParserHelpers.ParseBlobsInfo(ref charArray, curDataLength, ref tagToFind, infoToSave.blobsRemoved, ref curBlobsRemovedCount);
			infoToSave.blobsRemovedCount = curBlobsRemovedCount;
			
			int curPlanktonAddedCount = infoToSave.planktonAddedCount;
			tagToFind = isPacked ? _planktonAddedTagCharsPacked : _planktonAddedTagChars;
            ValbeZo.PsCaParserHelpers.ParsePlanktonInfo(ref charArray, curDataLength, ref tagToFind, infoToSave.planktonAdded, ref curPlanktonAddedCount);
			infoToSave.planktonAddedCount = curPlanktonAddedCount;
			
			int curPlanktonRemovedCount = infoToSave.planktonRemovedCount;
			tagToFind = isPacked ? _planktonRemovedTagCharsPacked : _planktonRemovedTagChars;
            ValbeZo.PsCaParserHelpers.ParsePlanktonInfo(ref charArray, curDataLength, ref tagToFind, infoToSave.planktonRemoved, ref curPlanktonRemovedCount);
			infoToSave.planktonRemovedCount = curPlanktonRemovedCount;
			
			// Clearing the flag right after copying it limits the blend to the one record parsed
			// after MarkNextUpdateNeedBlend.
			infoToSave.isNeedBlend = _isNeedBlendUpdate;
			_isNeedBlendUpdate = false;
		}
	}
}
