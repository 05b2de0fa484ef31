namespace ValbeZo {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Belvatix;
	using Belvatix.Debug;
	using Belvatix.Global;

	/// <summary>
	/// The player's friends: from the web page's friend list and from the front-end's players' info,
	/// by id; avatars are downloaded on request.
	/// </summary>
	class PsUsersLibrary : SpScriptSingleton<PsUsersLibrary> {
		/// <summary>
		/// Keyed by user id; a later entry with the same id replaces the earlier one.
		/// </summary>
		Dictionary<string, PsUserSettings> _users = new Dictionary<string, PsUserSettings>();

		/// <summary>The web page's friends: a JSON list of users (id, username, avatar_url, account_url, is_in_game, is_viewer); the viewer is listed among them.</summary>
		public void ParseWebPageData(string jsonFriendList) {
			JSONObject json = new JSONObject(jsonFriendList);
			foreach (JSONObject item in json.list) {
				PsUserSettings user = new PsUserSettings(item);
				user.SetIsInFriendsList();
				// A user repeated in the list, or already added from debug data, is overwritten by
				// the newest entry.
				_users[user.itemId] = user;
			}
			SpEventDispatcher.sharedInstance.Send("on_players_status_changed", false);
		}

		/// <summary>The front-end's players' info: PlayerSet of sGuid with sName, iLevel, iStatus, iWinCount, iGameCount, iRaiting.</summary>
		public void ParseServerData(SpDataModel data) {
			foreach (SpDataModel player in data.GetList("PlayerSet")) {
				PsUserSettings user;
				// Only users already known by id get server data; players with an unknown sGuid
				// are dropped.
				if (_users.TryGetValue(player.Get<string>("sGuid"), out user)) {
					user.SetServerData(player);
				}
			}
			SpEventDispatcher.sharedInstance.Send("on_players_status_changed", false);
		}

		/// <summary>The players online (a debug request): PlayerSet of sName, iLevel, iState, iRaiting.</summary>
		public void DebugParseOnlinePlayersData(SpDataModel data) {
			foreach (SpDataModel player in data.GetList("PlayerSet")) {
				PsUserSettings user = new PsUserSettings(player);
				user.SetIsInFriendsList();
				_users[user.itemId] = user;
			}
			SpEventDispatcher.sharedInstance.Send("on_players_status_changed", false);
		}

		public List<string> GetInGameFriendGuids() {
			List<string> guids = new List<string>();
			foreach (PsUserSettings user in _users.Values) {
				if (user.isInstallGame && user.isInFriendsList) {
					guids.Add(user.itemId);
				}
			}
			return guids;
		}

		public PsUserSettings GetFriend(string guid) {
			PsUserSettings user;
			_users.TryGetValue(guid, out user);
			return user;
		}

		public List<PsUserSettings> GetSortedByRatingsList() {
			List<PsUserSettings> list = new List<PsUserSettings>(_users.Values);
			// The order comes from PsUserSettings' own comparison, since List.Sort() with no
			// comparer uses it.
			list.Sort();
			return list;
		}

		public void RequestForAvatar(PsUserSettings user, Action<Sprite> onComplete, Action onFail) {
			// A second request during a download returns at once and neither callback of that
			// request is ever called.
			if (user.downloadStatus == PsUserSettings.AvatarDownloadStatus.Loading) {
				return;
			}
			user.SetAvatarDownloadStatusToLoading();
			CoroutineCreator.StartCoroutine(CoDownloadAvatar(user, onComplete, onFail));
		}

		IEnumerator CoDownloadAvatar(PsUserSettings user, Action<Sprite> onComplete, Action onFail) {
			WWW www = new WWW(user.avatarUrl);
			yield return www;
			if (www.error != null) {
				SpDebug.Log("users_library", "avatar of " + user.itemId + " not loaded: " + www.error);
				www.Dispose();
				user.SetAvatarDownloadStatusToLoadFailed();
				if (onFail != null) {
					onFail();
				}
				yield break;
			}
			// LoadImage resizes the 1x1 texture to the image's own size, so the sprite rect below
			// covers the whole image.
			Texture2D texture = new Texture2D(1, 1) { name = user.avatarUrl };
			texture.LoadImage(www.bytes);
			www.Dispose();
			Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			user.SetAvatarSprite(sprite);
			if (onComplete != null) {
				onComplete(sprite);
			}
		}
	}
}
