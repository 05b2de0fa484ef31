/*
 * Rebuilds the leaderboard list from the "<sLeaders " section each time a buffer is parsed. Each
 * '#'-separated record gives a player id, score, place and VIP flag. The name is looked up in the
 * player dictionary, and an entry is marked as this client's when its id equals the id given to
 * SetClientId. SetupLeaderboardInfo must be called before any parse, because the list and the
 * dictionary it supplies are used directly.
 */
using UnityEngine;

using System.Collections.Generic;

using Belvatix;

using static ValbeZo.StarCrushGameFieldManager;

namespace ValbeZo {
	class PsCaParserLeaders : PsCharArrayParser {
		private const string TAG_LEADERS = "<sLeaders ";
		private List<LeaderBoardPlayerInfo> _listToSave;
		private SpDictionary<int, PlayerInfo> _playerInfo;
		private char[] _leadersTagChars = TAG_LEADERS.ToCharArray();
		
		int _clientId = -1;

		public PsCaParserLeaders() : base() {
		}
		
		public void SetupLeaderboardInfo(List<LeaderBoardPlayerInfo> leaderboardInfos, SpDictionary<int, PlayerInfo> playerInfos) {
			_listToSave = leaderboardInfos;
			_playerInfo = playerInfos;
		}
		
		public void SetClientId(int id) {
			_clientId = id;
		}
        
        protected override void DoParseNewByteArray(ref char[] charArray, int curDataLength, bool isPacked) {
			int startIndex, endIndex;
            ValbeZo.PsCaParserHelpers.FindInfoIndexesForTag(ref charArray, curDataLength, ref _leadersTagChars, out startIndex, out endIndex);
			
			// The list is cleared on every parse, so a buffer without this section leaves the
			// leaderboard empty.
			_listToSave.Clear();
			
			int curCharIndex = startIndex;
			while (curCharIndex < endIndex) {
				int intRes;
				bool boolRes; 
				bool wasParsed;
				
				curCharIndex = ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, curCharIndex, out intRes, out wasParsed);
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, ';');
				int playerIdVal = intRes;
				
				curCharIndex = ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, curCharIndex, out intRes, out wasParsed);
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, ';');
				int scoreVal = intRes;
				
				curCharIndex = ValbeZo.PsCaParserHelpers.ParseInt(ref charArray, curDataLength, curCharIndex, out intRes, out wasParsed);
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, ';');
				int placeVal = intRes;
				
				curCharIndex = ValbeZo.PsCaParserHelpers.ParseBool(ref charArray, curDataLength, curCharIndex, out boolRes, out wasParsed);
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, ';');
				bool isVip = boolRes;
				
				
				string playerName = string.Empty;
				
				// An id missing from the dictionary gets an empty name instead of a lookup
				// failure.
				if (_playerInfo.ContainsKey(playerIdVal)) {
					playerName = _playerInfo[playerIdVal].name;
				}
				
				bool isThisClient = playerIdVal == _clientId;
				
				LeaderBoardPlayerInfo newInfo = new LeaderBoardPlayerInfo(playerIdVal, playerName, scoreVal, isThisClient, placeVal, isVip);
				_listToSave.Add(newInfo);
				
				// Seeking the next '#' drops any fields after the VIP flag and keeps the loop
				// advancing when a record reads nothing.
				curCharIndex = ValbeZo.PsCaParserHelpers.FindNextChar(ref charArray, curDataLength, curCharIndex, '#');
				curCharIndex = ValbeZo.PsCaParserHelpers.SkipAllSeparatorChars(ref charArray, curDataLength, curCharIndex, '#');
			}
		}
	}
}
