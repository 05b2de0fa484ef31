/*
 * Adds the modification sections of a tick's update to that tick's record and keeps a running map
 * of blob emotions. The tick number picks the record from the update info manager. When a record
 * exists, modified blobs, modified plankton and coop team players are appended after the entries
 * it already counts, and its top player info object is overwritten. Emotions are parsed whether or
 * not a record was found and go into a dictionary that lasts across buffers until ResetEmotions.
 * Each section is found by its plain-text tag or, when isPacked is set, by a short packed tag.
 */
using UnityEngine;

using Belvatix;



namespace ValbeZo {
	class PsCaParserUpdateGameZoneMod : PsCharArrayParser {
		private const string TAG_TICK_NUMBER = "<iTickNumber ";
		private const string TAG_BLOBS_MODIFIED = "<sBlobsModified ";
		private const string TAG_PLANKTON_MODIFIED = "<sModified ";
		private const string TAG_BLOB_EMOTIONS = "<sEmotions ";
		private const string TAG_COOP_TEAM = "<sCoopTeam ";
		private const string TAG_TOP_PLAYER_INFO = "<sTopPlayerInfo ";
		
		private char[] _tickNumberTagChars = TAG_TICK_NUMBER.ToCharArray();
		/// <summary>
		/// The static byte arrays declared below are already set when this decodes them as UTF-8,
		/// because static initialization runs before any instance is built.
		/// </summary>
		private char[] _tickNumberTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_tickNumberTagBytesPacked);
		
		private char[] _blobsModifiedTagChars = TAG_BLOBS_MODIFIED.ToCharArray();
		private char[] _blobsModifiedTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_blobsModifiedTagBytesPacked);
		
		private char[] _planktonModifiedTagChars = TAG_PLANKTON_MODIFIED.ToCharArray();
		private char[] _planktonModifiedTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_planktonModifiedTagBytesPacked);
		
		private char[] _blobEmotionsTagChars = TAG_BLOB_EMOTIONS.ToCharArray();
		private char[] _blobEmotionsTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_blobEmotionsTagBytesPacked);
		
		private char[] _coopTeamTagChars = TAG_COOP_TEAM.ToCharArray();
		private char[] _coopTeamTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_coopTeamTagBytesPacked);

		private char[] _topPlayerInfoTagChars = TAG_TOP_PLAYER_INFO.ToCharArray();
		private char[] _topPlayerInfoTagCharsPacked = System.Text.Encoding.UTF8.GetChars(_topPlayerInfoTagBytesPacked);
		
		private PsGameFieldUpdateInfoManager _updateInfoManager;
		
		private bool _wasDumped;
		
		/// <summary>
		/// Maps a blob id to its latest emotion. Parsing only adds or overwrites entries, and only
		/// ResetEmotions removes them.
		/// </summary>
		SpDictionary<int, BlobEmotion> _curEmotios = new SpDictionary<int, BlobEmotion>();

		public PsCaParserUpdateGameZoneMod() : base() {
		}
		
		/// <summary>
		/// Returns the live dictionary rather than a copy, so holders see later parses.
		/// </summary>
		public SpDictionary<int, BlobEmotion> curEmotions {
			get {
				return _curEmotios;
			}
		}
		
		private static readonly byte[] _tickNumberTagBytesPacked = { 254, 7 };
		private static readonly byte[] _blobsModifiedTagBytesPacked = { 254, 13 };
		private static readonly byte[] _planktonModifiedTagBytesPacked = { 254, 17 };
		private static readonly byte[] _blobEmotionsTagBytesPacked = { 254, 20 };
		private static readonly byte[] _coopTeamTagBytesPacked = { 254, 21 };
		private static readonly byte[] _topPlayerInfoTagBytesPacked = { 254, 22 };

		public void SetUpdateInfoManager(PsGameFieldUpdateInfoManager manager) {
			_updateInfoManager = manager;
		}

		public void ResetEmotions() {
			_curEmotios.Clear();
		}
        
        protected override void DoParseNewByteArray(ref char[] charArray, int curDataLength, bool isPacked) {
			int intRes; 
			bool wasParsed;
			int startIndex, endIndex;
			char[] tagToFind = isPacked ? _tickNumberTagCharsPacked : _tickNumberTagChars;
            ValbeZo.PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref tagToFind, out startIndex, out endIndex);
            ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, startIndex, out intRes, out wasParsed);
			
			// Unlike the added/removed parser, there is no fallback tick here. With no record for
			// this tick, none of the per-tick sections are read.
			PsUpdateGameZoneInfo infoToSave = _updateInfoManager.InfoForTickNumber(intRes, true, true);
			
			if (infoToSave != null) {
				int curBlobsModifiedCount = infoToSave.blobsModifiedCount;
				tagToFind = isPacked ? _blobsModifiedTagCharsPacked : _blobsModifiedTagChars;
				ValbeZo.PsCaParserHelpers.ParseBlobsInfo(ref charArray, curDataLength, ref tagToFind, infoToSave.blobsModified, ref curBlobsModifiedCount);
				infoToSave.blobsModifiedCount = curBlobsModifiedCount;
				
				int curPlanktonModifiedCount = infoToSave.planktonModifiedCount;
				tagToFind = isPacked ? _planktonModifiedTagCharsPacked : _planktonModifiedTagChars;
				ValbeZo.PsCaParserHelpers.ParsePlanktonInfo(ref charArray, curDataLength, ref tagToFind, infoToSave.planktonModified, ref curPlanktonModifiedCount);
				infoToSave.planktonModifiedCount = curPlanktonModifiedCount;
				 
				// Same append pattern: the count is the first free slot and comes back advanced by
				// the number of records read.
				int curCoopTeamPlayerInfosCount = infoToSave.coopTeamPlayerInfosCount;
				tagToFind = isPacked ? _coopTeamTagCharsPacked : _coopTeamTagChars;
				ValbeZo.PsCaParserHelpers.ParseCoopTeamPlayerInfos(ref charArray, curDataLength, ref tagToFind, infoToSave.coopTeamPlayerInfos, ref curCoopTeamPlayerInfosCount);
				infoToSave.coopTeamPlayerInfosCount = curCoopTeamPlayerInfosCount;

				tagToFind = isPacked ? _topPlayerInfoTagCharsPacked : _topPlayerInfoTagChars;
				// No count is kept here, because top player data goes into the record's single
				// info object.
				ValbeZo.PsCaParserHelpers.ParseTopPlayerInfo(ref charArray, curDataLength, ref tagToFind, infoToSave.topPlayerInfo);
			}
			
            // This call sits outside the null check, so emotions are updated even for a tick that
            // has no record.
            ParseEmotionsInfo(ref charArray, curDataLength, isPacked);
		}
		
		/// <summary>
		/// Walks '#'-separated pairs of blob id and emotion number from the emotions section. A
		/// later pair for the same id overwrites the earlier one, and an absent id or value reads
		/// as 0.
		/// </summary>
		void ParseEmotionsInfo(ref char[] charArray, int curDataLength, bool isPacked) {
			int startIndex, endIndex;
			char[] tagToFind = isPacked ? _blobEmotionsTagCharsPacked : _blobEmotionsTagChars;
            ValbeZo.PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref tagToFind, out startIndex, out endIndex);

			int curCharIndex = startIndex;
			while (curCharIndex < endIndex) {
				int entryStart = curCharIndex;
				int intRes;
				bool boolRes; 
				bool wasParsed;
				
				//parsing init values
				curCharIndex = ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, curCharIndex, out intRes, out wasParsed);
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, ';');
				int blobId = intRes;
				
				curCharIndex = ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, curCharIndex, out intRes, out wasParsed);
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, ';');
				// The integer is cast to BlobEmotion as it is, without checking that it names a
				// defined member.
				BlobEmotion emotion = (BlobEmotion) intRes;
				_curEmotios[blobId] = emotion;
				// A pair that consumed nothing jumps to the next '#', so each pass moves forward.
				if (curCharIndex == entryStart) {
					curCharIndex = ValbeZo.PsCaParserHelpers.FindNextChar(ref charArray, curDataLength, curCharIndex, '#');
				}
				
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, '#');
			}
		}
	}
}
