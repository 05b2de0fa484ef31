
/*
 * Keeps the client's score, maxScore and secondsFromStart, read from the "<iScore ", "<iMaxScore "
 * and "<iTime " sections. The parser raises an isUpdated flag after each buffer, and a reader
 * clears it with MarkProcessed once it has used the values.
 */
namespace ValbeZo {
	/// <summary>
	/// isUpdated has a private setter, so it changes only through MarkUpdated and MarkProcessed.
	/// </summary>
	class PsClientGameRoomStatus {
		public int score { get; set; }
		public int maxScore { get; set; }
		public int secondsFromStart { get; set; }
		public bool isUpdated { get; private set; }
		
		public void MarkUpdated() {
			isUpdated = true;
		}
		
		public void MarkProcessed() {
			isUpdated = false;
		}
	}
	
	class PsCaParserUpdateClientStatus : PsCharArrayParser {
		private const string TAG_SCORE = "<iScore ";
		private const string TAG_MAX_SCORE = "<iMaxScore ";
		private const string TAG_SECONDS_FROM_START = "<iTime ";
		
		private char[] _scoreTagChars = TAG_SCORE.ToCharArray();
		private char[] _maxScoreTagChars = TAG_MAX_SCORE.ToCharArray();
		private char[] _secondsFromStartTagChars = TAG_SECONDS_FROM_START.ToCharArray();
		
		private PsClientGameRoomStatus _curClientStatus = new PsClientGameRoomStatus();

		public PsCaParserUpdateClientStatus() : base() {
		}
		
		public PsClientGameRoomStatus curGameRoomStatus {
			get {
				return _curClientStatus;
			}
		}
        
        /// <summary>
        /// A missing tag gives startIndex -1, so ParseInt reports nothing parsed and that field
        /// keeps its previous value. The status is marked updated after every parse, even when no
        /// field changed.
        /// </summary>
        protected override void DoParseNewByteArray(ref char[] charArray, int curDataLength, bool isPacked) {
			int intRes; 
			int startIndex, endIndex;
			bool wasParsed;
			
			ValbeZo.PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref _scoreTagChars, out startIndex, out endIndex);
			ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, startIndex, out intRes, out wasParsed);
			if (wasParsed) {
				_curClientStatus.score = intRes;
			}
			
			ValbeZo.PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref _maxScoreTagChars, out startIndex, out endIndex);
			ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, startIndex, out intRes, out wasParsed);
			if (wasParsed) {
				_curClientStatus.maxScore = intRes;
			}
			
			ValbeZo.PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref _secondsFromStartTagChars, out startIndex, out endIndex);
			ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, startIndex, out intRes, out wasParsed);
			if (wasParsed) {
				_curClientStatus.secondsFromStart = intRes;
			}
			
			_curClientStatus.MarkUpdated();
		}
	}
}
