/*
 * Holds one user's profile, built from a JSON object or from an SpDataModel, with methods to apply
 * later server stats and track the avatar's download state. CompareTo orders users by rating,
 * highest first, and on equal rating puts users with isInstallGame set ahead.
 */
namespace ValbeZo {
	using UnityEngine;
	using Belvatix.Global;
	using Belvatix;

	class PsUserSettings : System.IComparable {

		public enum OnlineStatus {
			Offline,
			Idle,
			Busy
		}

		public enum AvatarDownloadStatus {
			NotLoad,
			Loading,
			Loaded,
			LoadFailed
		}

        public string itemId { get; private set; }
        public bool isInstallGame { get; private set; }
        public string avatarUrl { get; private set; }
		public string userName { get; private set; }
		public string accountUrl { get; private set; }
		public bool isThisPlayer { get; private set; }

		public string name { get; private set; }
		public int rating { get; private set; }
		public int level { get; private set; }
		public OnlineStatus onlineStatus { get; private set; }
		public int winCount { get; private set; }
		public int gameCount { get; private set; }
		public Sprite avatarSprite { get; private set; }
		public bool isInFriendsList { get; private set; }
		public AvatarDownloadStatus downloadStatus { get; private set; }

		/// <summary>
		/// Ids, links and flags come from the JSON keys. Stats start at defaults, and name stays
		/// empty until SetServerData.
		/// </summary>
		public PsUserSettings(JSONObject data) {
			isInFriendsList = false;
			downloadStatus = AvatarDownloadStatus.NotLoad;

			name = string.Empty;
			rating = 0;
			level = 0;
			onlineStatus = OnlineStatus.Offline;
			winCount = 0;
			gameCount = 0;
			avatarSprite = null;

			itemId = data["id"].str;
			userName = data["username"].str;
			avatarUrl = data["avatar_url"].str;
			accountUrl = data["account_url"].str;
			isInstallGame = data["is_in_game"].b;
			isThisPlayer = data["is_viewer"].b;
		}

        /// <summary>
        /// sName fills itemId, name and userName. isThisPlayer is set when it matches the current
        /// profile's name. Status is read from "iState" here and from "iStatus" in SetServerData.
        /// </summary>
        public PsUserSettings(SpDataModel dm) {
            downloadStatus = AvatarDownloadStatus.NotLoad;
            isInFriendsList = false;
            itemId = dm.Get<string>("sName");
            level = dm.Get<int>("iLevel");
            onlineStatus = (OnlineStatus)dm.Get<int>("iState");
            rating = dm.Get<int>("iRaiting");
            avatarSprite = null;

            isInstallGame = true;
            isThisPlayer = itemId == SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.name ? true : false;
            name = itemId;
            userName = itemId;
        }

		public override string ToString() {
			return "UserName: " + name + " id: " + itemId;
		}

		/// <summary>
		/// Overwrites only name and stats; itemId, userName and the flags are kept.
		/// </summary>
		public void SetServerData(SpDataModel data) {
			name = data.Get<string>("sName");
			level = data.Get<int>("iLevel");
			onlineStatus = (OnlineStatus)data.Get<int>("iStatus");
			winCount = data.Get<int>("iWinCount");
			gameCount = data.Get<int>("iGameCount");
			rating = data.Get<int>("iRaiting");
		}

		/// <summary>
		/// A null sprite clears avatarSprite but leaves downloadStatus as it was, such as Loading
		/// or LoadFailed.
		/// </summary>
		public void SetAvatarSprite(Sprite sprite) {
			avatarSprite = sprite;
			if (sprite != null) {
				downloadStatus = AvatarDownloadStatus.Loaded;
			}
		}

		public void SetAvatarDownloadStatusToLoading() {
			downloadStatus = AvatarDownloadStatus.Loading;
		}

		public void SetAvatarDownloadStatusToLoadFailed() {
			downloadStatus = AvatarDownloadStatus.LoadFailed;
		}

		public void SetIsInFriendsList() {
			isInFriendsList = true;
		}

		/// <summary>
		/// Returns 1 when the other user ranks higher. A user rated 900 compared with one rated
		/// 1200 gets 1 and sorts after it. A non-PsUserSettings argument throws
		/// InvalidCastException.
		/// </summary>
		public int CompareTo(object obj) {
			PsUserSettings toCompare = (PsUserSettings)obj;
			if (toCompare.rating > rating) {
				return 1;
			}
			if (toCompare.rating < rating) {
				return -1;
			}
			if (toCompare.isInstallGame && !isInstallGame) {
				return 1;
			}
			if (!toCompare.isInstallGame && isInstallGame) {
				return -1;
			}
			return 0;
		}
	}
}
