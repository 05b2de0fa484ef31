/*
 * Shows the result of a finished match. InitAfterGameEnd shows a loading state, requests the
 * result from the server and waits for the reply. InitDeferedMessage takes result data that is
 * already available. Both paths pass the data to ParseParam and ask the profile manager for an
 * update. Back and the VIP shop button both run the stored callback, swap this screen for the main
 * menu and restore the menu resolution, background and fly camera. The shop path then opens the
 * VIP shop.
 */
using Belvatix;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix.Network;
using Belvatix.Platform;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ValbeZo
{
	internal class PsScreenGameEnd : PsUiScreen
	{
		[SerializeField]
		private Text _killerName;

		[SerializeField]
		private Text _ratingLabel;

		[SerializeField]
		private Text _timeLabel;

		[SerializeField]
		private Text _scoreLabel;

		[SerializeField]
		private Text _noVipLabel;

		[SerializeField]
		private Image _noVipCross;

		[SerializeField]
		private Text _moneyLabel;

		[SerializeField]
		private Image _moneyIcon;

		[SerializeField]
		private Text _vipLabel;

		[SerializeField]
		private Text _moneyVipLabel;

		[SerializeField]
		private Image _vipMoneyIcon;

		[SerializeField]
		private Button _buyVipButton;

		[SerializeField]
		private GameObject _resultContaier;

		[SerializeField]
		private Button _okButton;

		[SerializeField]
		private Text _title;

		[SerializeField]
		private GameObject _loadingAnimation;

		/// <summary>
		/// Set by InitAfterGameEnd. InitDeferedMessage sets it to null, so leaving from that path
		/// runs no extra callback.
		/// </summary>
		private Action _onOkClickedAction;

		[SerializeField]
		private Color _grayColor = Color.gray;

		public override PsUiScreen.Type type => PsUiScreen.Type.GameEnd;

		protected override void DoAwake()
		{
			SpScriptSingleton<Belvatix.Audio.SpCommonAudioManager>.sharedInstance.Play("game_end");
		}

		protected override void DoOnDestroy()
		{
			if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
			{
				// Removes the reply subscription made in InitAfterGameEnd, so a reply that arrives
				// after this screen is destroyed is not delivered to it.
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_get_fe_finish_game", OnServerEndGameReceived, true);
			}
		}

		public void InitAfterGameEnd(Action onOkClickedAction)
		{
			// The results panel stays hidden behind the loading animation until
			// OnServerEndGameReceived processes the reply.
			_loadingAnimation.gameObject.SetActive(value: true);
			_onOkClickedAction = onOkClickedAction;
			_resultContaier.SetActive(value: false);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_finish_game", false);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_get_fe_finish_game", OnServerEndGameReceived);
		}

		public void InitDeferedMessage(SpDataModel data)
		{
			_loadingAnimation.gameObject.SetActive(value: false);
			_onOkClickedAction = null;
			_resultContaier.SetActive(value: true);
			_title.text = SpScriptSingleton<PsLocalization>.sharedInstance["game_end_title"];
			ParseParam(data);
			SpScriptSingleton<PsProfileManager>.sharedInstance.NeedUpdateProfile();
		}

		private void OnServerEndGameReceived(SpEventParam param)
		{
			_loadingAnimation.gameObject.SetActive(value: false);
			_resultContaier.SetActive(value: true);
			// The result data is the data field of the SpAction stored under "reply".
			SpAction value = param.GetValue<SpAction>("reply");
			_title.text = SpScriptSingleton<PsLocalization>.sharedInstance["game_end_title"];
			ParseParam(value.data);
			SpScriptSingleton<PsProfileManager>.sharedInstance.NeedUpdateProfile();
		}

		protected override void DoPressBackBtn()
		{
			if (_onOkClickedAction != null)
			{
				_onOkClickedAction();
			}
			Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();
			// Replaces the top screen with the main menu instead of pushing onto it, so this
			// screen leaves the stack.
			SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(PsUiScreen.Type.MainMenu);
			SpScriptSingleton<SpPlatformManager>.sharedInstance.SetMenuScreenResolution();
			SpScriptSingleton<PsUiController>.sharedInstance.ShowBattleBackgroundInMenu();
			SpScriptSingleton<PsUiController>.sharedInstance.StartFlyCameraOverWorld();
		}

		public void OnGoToVipShop()
		{
			if (_onOkClickedAction != null)
			{
				_onOkClickedAction();
			}
			Belvatix.Audio.SpCommonAudioManager.PlayBtnClick();
			// The returned main menu screen is kept so its header view can be handed to the shop.
			PsScreenMainMenu mainMenu = (PsScreenMainMenu)SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(PsUiScreen.Type.MainMenu);
			SpScriptSingleton<SpPlatformManager>.sharedInstance.SetMenuScreenResolution();
			SpScriptSingleton<PsUiController>.sharedInstance.ShowBattleBackgroundInMenu();
			SpScriptSingleton<PsUiController>.sharedInstance.StartFlyCameraOverWorld();
			PsScreenShop shop = (PsScreenShop)SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(PsUiScreen.Type.Shop, true);
			shop.Init(ResourceType.VIP, mainMenu.headerView, null, 0);
		}

		private void ParseParam(SpDataModel data)
		{
			_killerName.text = data.Get<string>("sKiller");
			// An empty killer name is shown as "---".
			if (_killerName.text == string.Empty)
			{
				_killerName.text = "---";
			}
			SpDataModel stats = data.Get<SpDataModel>("Stats");
			SpDataModel awards = data.Get<SpDataModel>("Awards");
			bool isVip = data.Get<bool>("bVip");
			_scoreLabel.text = stats.Get<int>("iScore").ToString();
			int time = stats.Get<int>("iTime");
			// Splits the total seconds, so 125 gives 2 and 5, shown as "2:05". D2 pads the seconds
			// to two digits.
			int minutes = time / 60;
			int seconds = time % 60;
			_timeLabel.text = $"{minutes}:{seconds:D2}";
			_ratingLabel.text = awards.Get<string>("iRating");
			// The same iRating field is read again as an int, for the battle-finished event.
			int rating = awards.Get<int>("iRating");
			SpDataModel resource = awards["Resource"];
			int money = resource.Get<int>("iQuantity");
			SpDataModel resourceVip = awards["ResourceVip"];
			int moneyVip = resourceVip.Get<int>("iQuantity");
			int count = 0;
			// Both amounts are always displayed. The column that does not apply is greyed out, and
			// count takes the amount actually credited. For a VIP that is moneyVip and the buy
			// button is hidden. Otherwise it is money and the button is shown.
			if (isVip)
			{
				_noVipLabel.color = _grayColor;
				_noVipCross.color = _grayColor;
				_moneyLabel.color = _grayColor;
				_moneyIcon.color = _grayColor;
				count = moneyVip;
				_buyVipButton.gameObject.SetActive(value: false);
			}
			else
			{
				_vipLabel.color = _grayColor;
				_moneyVipLabel.color = _grayColor;
				_vipMoneyIcon.color = _grayColor;
				count = money;
				_buyVipButton.gameObject.SetActive(value: true);
			}
			_moneyLabel.text = money.ToString();
			_moneyVipLabel.text = moneyVip.ToString();
			// Both events report the credited count. The second also carries the match time in
			// seconds and the integer rating.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_get_coins", "analytics_get_coins", "win_coins", "count", count);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_battle_finished", "resource_type", ResourceType.MONEY_REAL, "count", count, "time_seconds", stats.Get<int>("iTime"), "rating", rating);
		}
	}
}
