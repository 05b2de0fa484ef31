/*
 * Keeps a horizontal row of friend entries and rebuilds it each time the dispatcher reports a
 * player status change. Entering the foreground subscribes to status and invite events, requests
 * player info and checks for a pending invite. Entering the background drops both subscriptions.
 * Each rebuild destroys the entries tracked in _friendList, adds one item per listed friend in
 * rating order, pads with add-slot items up to seven, then resets the scroll on the next frame.
 */
using Belvatix;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix.Network;
using Belvatix.Platform;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
	internal class PsScreenFriendsList : PsUiScreen
	{
		[SerializeField]
		private PsFriendItem _friendPrefab;

		[SerializeField]
		private PsFriendItemAdd _friendAddPrefab;

		[SerializeField]
		private Transform _friendListParent;

		[SerializeField]
		private ScrollRect _friendsScrollRect;

		/// <summary>
		/// Holds every spawned row object, friends and add slots alike, so ClearFriendList can
		/// destroy them before the next rebuild.
		/// </summary>
		private List<GameObject> _friendList = new List<GameObject>();

		public override PsUiScreen.Type type => PsUiScreen.Type.FriendsList;

		protected override void DoOnDidEnterForeground()
		{
			// These subscriptions are paired with the Unsubscribe calls in DoOnDidEnterBackground,
			// so the list only rebuilds while this screen is in the foreground.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_players_status_changed", OnPlayersStatusChanged);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_have_invite_to_start_game", OnHaveInviteToStartGame);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_get_players_info", false);
			CheckInviteToStartGame();
		}

		protected override void DoOnDidEnterBackground()
		{
			// Checks hasInstance before touching sharedInstance, because leaving the foreground
			// can happen after the dispatcher singleton is gone.
			if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
			{
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_players_status_changed", OnPlayersStatusChanged, true);
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_have_invite_to_start_game", OnHaveInviteToStartGame, true);
			}
		}

		protected override void DoPressBackBtn()
		{
			SpScriptSingleton<PsUiController>.sharedInstance.PopScreen();
		}

		public void OnClickBtnInviteFriends()
		{
			UnityEngine.Debug.Log("OnClickBtnInviteFriends");
			SpScriptSingleton<SpPlatformManager>.sharedInstance.InviteFriends();
		}

		private void OnFriendClick(PsUserSettings settings)
		{
			// A friend who has the game gets an invite event carrying their whole settings. Anyone
			// else gets a platform invite addressed by itemId.
			if (settings.isInstallGame)
			{
				UnityEngine.Debug.Log("OnFriendClick - isInstallGame == true " + settings.itemId);
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_send_invite_to_friend", "inviteToFriend", settings);
			}
			else
			{
				UnityEngine.Debug.Log("OnFriendClick - Invite friend " + settings.itemId);
				SpScriptSingleton<SpPlatformManager>.sharedInstance.InviteTargetFriend(settings.itemId);
			}
		}

		private void OnFriendAddClick()
		{
		}

		private void OnFrontendStartGameReceived(SpEventParam param)
		{
			// The handler removes itself first, so one subscription handles exactly one reply.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_start_game", OnFrontendStartGameReceived, true);
			SpAction value = param.GetValue<SpAction>("reply");
			UnityEngine.Debug.Log(value.data.ToString());
			// The reply's integer iResult is cast to StartGameResult. A value with no case falls
			// to the default assert.
			StartGameResult startGameResult = (StartGameResult)value.data.Get<int>("iResult");
			switch (startGameResult)
			{
			default:
			{
				SpDebug.Assert(false, "unhandled start game result - " + startGameResult);
				break;
			}
			case StartGameResult.Success:
			{
				string ip = value.data.Get<string>("sIp");
				int port = value.data.Get<int>("iPort");
				string roomId = "roomGuid";
				break;
			}
			case StartGameResult.ErrorNoGameRoomsAvailable:
			{
				string title = "no_rooms_available_title";
				string message = "no_rooms_available_msg";
				SpScriptSingleton<PsUiController>.sharedInstance.ShowMessagebox(title, message, null);
				break;
			}
			}
		}

		private void OnHaveInviteToStartGame(SpEventParam param)
		{
			CheckInviteToStartGame();
		}

		private void CheckInviteToStartGame()
		{
			// Does nothing when no invite is pending, that is, when the call returns null.
			SpDataModel inviteToStartGame = SpScriptSingleton<PsEventManager>.sharedInstance.GetInviteToStartGame(false);
			if (inviteToStartGame != null)
			{
				string deviceGuid = inviteToStartGame.Get<string>("sDeviceGuid");
				int arenaType = inviteToStartGame.Get<int>("iArenaType");
				PsUserSettings friend = SpScriptSingleton<PsUsersLibrary>.sharedInstance.GetFriend(deviceGuid);
				UnityEngine.Debug.Log((friend == null) + " " + deviceGuid);
			}
		}

		private void OnPlayersStatusChanged(SpEventParam param)
		{
			ClearFriendList();
			UnityEngine.Debug.Log("OnPlayersStatusChanged");
			// place starts at 1 and rises once per friend, so after the loop place - 1 is the
			// friend count.
			int place = 1;
			foreach (PsUserSettings item in SpScriptSingleton<PsUsersLibrary>.sharedInstance.GetSortedByRatingsList())
			{
				if (item.isInFriendsList)
				{
					PsFriendItem friendItem = UnityEngine.Object.Instantiate(_friendPrefab.gameObject).GetComponent<PsFriendItem>();
					friendItem.transform.SetParent(_friendListParent);
					friendItem.transform.localScale = UnityEngine.Vector3.one;
					// place++ passes the current rank, starting at 1, and then advances it.
					friendItem.Init(item, OnFriendClick, place++);
					_friendList.Add(friendItem.gameObject);
				}
			}
			// Pads the row to seven entries. With 3 friends place ends at 4, giving 7 - 3 = 4 add
			// slots. With 9 friends the result is -2 and no slots are added.
			int emptySlots = 7 - (place - 1);
			if (emptySlots > 0)
			{
				for (int i = 0; i < emptySlots; i++)
				{
					PsFriendItemAdd addItem = UnityEngine.Object.Instantiate(_friendAddPrefab.gameObject).GetComponent<PsFriendItemAdd>();
					addItem.transform.SetParent(_friendListParent);
					addItem.transform.localScale = UnityEngine.Vector3.one;
					addItem.Init(OnFriendAddClick);
					_friendList.Add(addItem.gameObject);
				}
			}
			StartCoroutine(CoSetFriendlistToStart());
		}

		/// <summary>
		/// Destroy only takes effect at the end of the frame, but the list is cleared at once, so a
		/// rebuild in the same frame starts empty.
		/// </summary>
		private void ClearFriendList()
		{
			if (_friendList != null)
			{
				foreach (GameObject friend in _friendList)
				{
					UnityEngine.Object.Destroy(friend);
				}
				_friendList.Clear();
			}
		}

		private IEnumerator CoSetFriendlistToStart()
		{
			// Waits one frame so the newly added children are laid out before the scroll is set to
			// 0, its left end.
			yield return null;
			_friendsScrollRect.horizontalNormalizedPosition = 0f;
		}
	}
}
