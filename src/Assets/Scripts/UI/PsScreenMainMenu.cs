/*
 * Runs the main menu screen: it fills a swipe carousel with one item per ship shop slot, shows the
 * selected fish's parameters or abilities, and turns the play button into either a start-battle
 * action or an unlock/buy action. DoStart builds the items and subscribes to language and
 * slot-unlock events. The foreground and background handlers add and remove the profile-update
 * subscription and re-sync the VIP state and the play button. The carousel callback stores the
 * selection in _currAngarElement, which play, play-with-friends and buying all read. A purchase
 * subscribes to result events for one request and unsubscribes once a result is accepted or the
 * purchase is cancelled or fails.
 */
using UnityEngine;
using UnityEngine.UI;
using Belvatix;
using Belvatix.Global;
using Belvatix.Audio;
using Belvatix.Platform;
using Belvatix.Debug;
using Belvatix.Network;

namespace ValbeZo
{
	class PsScreenMainMenu : PsUiScreen
	{
		public override Type type
		{
			get { return Type.MainMenu; }
		}

		[SerializeField] private Button _playButton;
		[SerializeField] private Text _playButtonText;
		[SerializeField] private Button _playWithFriendsButton;
	
		[SerializeField] private Text _hostText;
		[SerializeField] private PsSwipeSelectFish _swipeSelectFish;
		[SerializeField] private PsAngarElement _fishItemPrefab;
		[SerializeField] private PsHeaderView _headerView;
		[SerializeField] private PsFishParam _fishParams;
		[SerializeField] private PsFishAbilities _fishAbilities;
		/// <summary>
		/// True only when the selected slot is unlocked. It is set solely in SetUpPlayButton and
		/// decides whether OnBtnClickPlay starts a battle or calls TryBuyFish.
		/// </summary>
		private bool _isCanPlay;

		/// <summary>
		/// Holds the carousel selection and is null until OnChangeElement first runs.
		/// OnBtnClickPlayWithFriends, OnStartBattle and TryBuyFish read its shopSlot directly, so
		/// they assume a selection exists.
		/// </summary>
		private PsAngarElement _currAngarElement;

        [SerializeField] private PsPriceController _priceController;

        [SerializeField] private GameObject _vipGO;
		[SerializeField] private GameObject _vipToggle;

		[SerializeField] private ParticleSystem _buyFishParticles;
		/// <summary>
		/// Returns the current label, which SetUpPlayButton switches between the localized play and
		/// unlock strings.
		/// </summary>
		public string playButtonText
		{
			get { return _playButtonText.text; }
		}

		public PsHeaderView headerView
		{
			get { return _headerView; }
		}

		protected override void DoStart()
		{
			// The host and frame-rate label is built on every start but is made visible only when
			// the current profile has cheats enabled.
			_hostText.text = string.Format("Host: {0}, Frame rate: {1}", 
				SpScriptSingleton<PsStartGameManager>.sharedInstance.curServerHostDomain,
				Application.targetFrameRate);
			
			_hostText.gameObject.SetActive(SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.cheatsEnabled);
			ShowFishInfo();

            // CreateItems adds all items to the carousel first, then initializes it with
            // OnChangeElement as the selection callback and restores the last selected fish.
            CreateItems();
			SpScriptSingleton<PsUiController>.sharedInstance.StartFlyCameraOverWorld();
			SpScriptSingleton<SpCommonAudioManager>.sharedInstance.Play("ambient_menu");
			
			// These two subscriptions last for the screen's lifetime and are removed in
			// DoOnDestroy.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_change_language", OnChangeLanguage);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_slot_unlocked", OnSlotUnlocked);
		}

		protected override void DoOnDestroy()
		{
			// The dispatcher singleton may already be gone during teardown, so unsubscribing
			// happens only while it exists.
			if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
			{
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_change_language", OnChangeLanguage);
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_slot_unlocked", OnSlotUnlocked);
			}
		}

		protected override void DoOnDidEnterBackground()
		{
			// Stops coroutines and swiping, and drops the profile-update subscription that
			// DoOnDidEnterForeground adds, so the subscribe and unsubscribe calls stay paired
			// across background cycles.
			StopAllCoroutines();
			_swipeSelectFish.enabled = false;
			if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
			{
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_profile_updated", OnProfileUpdated);
			}
		}

		protected override void DoOnDidEnterForeground()
		{
			_swipeSelectFish.enabled = true;
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_profile_updated", OnProfileUpdated);
			_headerView.UpdateUI();
			SetUpVip();
			// The play button is refreshed only once the carousel has reported a selection.
			if(_currAngarElement != null)
			{
				SetUpPlayButton(_currAngarElement);
			}
            SpScriptSingleton<PsClientActivityHandler>.sharedInstance.BeginHandleClientActivity();
        }

		protected override void DoPressBackBtn()
		{
			SpCommonAudioManager.PlayBtnClick();
			// Back offers the exit dialog only when this screen is on top of the stack; otherwise
			// it just plays the click.
			if (SpScriptSingleton<PsUiController>.sharedInstance.TopScreenIs(Type.MainMenu))
			{
				PsScreenExitFromGameOnAndroid screen = (PsScreenExitFromGameOnAndroid)SpScriptSingleton<PsUiController>.sharedInstance
					.PushScreenType(Type.ExitFromGameOnAndroid, false);
				screen.Setup(OnNeedExit, null);
			}
		}

		private void OnNeedExit()
		{
			Application.Quit();
		} 

		public void OnBtnClickTest()
		{
			SpCommonAudioManager.PlayBtnClick();
		}

		public void OnBtnClickPlay()
		{
			SpCommonAudioManager.PlayBtnClick();
			// A locked fish leads to TryBuyFish. For an unlocked fish, the checks run in order:
			// first the name prompt, which appears when numGames equals the configured count (for
			// example 3 and 3) and the name was never changed, so on game 4 it is skipped. Next
			// comes the renewal offer when the wasVip flag is set but the profile is not VIP. Then
			// comes the VIP offer when the profile is not VIP and vipWindowsShowTime is at most 0.
			// If none applies, the battle starts.
			if (_isCanPlay)
			{
				if (SpScriptSingleton<PsConfigurations>.sharedInstance.showEnterNameAfterGamesCount == SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.numGames
					&& !SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.GetChangeName())
				{
					PsScreenEnterName screen = (PsScreenEnterName)SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(Type.EnterName);
					screen.SetGoToBattleAfterEnterName();
				}
				else if(!SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.isVip 
					&& SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.GetWasVip())
				{
					// The flag is cleared before the shop opens, so the renewal offer appears once
					// and later presses fall through to the next checks.
					SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.SetWasVip(false);
					PsScreenShop screenShop = (PsScreenShop)SpScriptSingleton<PsUiController>.sharedInstance
						.PushScreenType(Type.Shop, true);
					
					// Passing OnStartBattle as the shop callback lets the battle follow the VIP
					// offer instead of being lost.
					screenShop.Init(ResourceType.VIP, _headerView, OnStartBattle);
					screenShop.SetTitle("shop_vip_want_update");
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_show_vip_window_by_timer", false);
				}
				else if (!SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.isVip 
					 && SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.vipWindowsShowTime <= 0)
				{
					PsScreenShop screenShop = (PsScreenShop)SpScriptSingleton<PsUiController>.sharedInstance
						.PushScreenType(Type.Shop, true);

					screenShop.Init(ResourceType.VIP, _headerView, OnStartBattle);
					screenShop.SetTitle("shop_vip_want_buy");
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_show_vip_window_by_timer", false);
				}
				else
				{
					OnStartBattle();
				}
			}
			else
			{
				TryBuyFish();
            }
		}

		public void OnBtnClickPlayWithFriends()
		{
			SpCommonAudioManager.PlayBtnClick();
			
			var screen = (PsScreenPlayWithFriend)SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.PlayWithFriend, true);
			// Passes the selected fish's shipId, so a selection must already exist.
			screen.Init(_currAngarElement.shopSlot.shipId);
		}

		public void OnBtnClickChangeName()
		{
			SpCommonAudioManager.PlayBtnClick();
			SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(Type.EnterName);
		}

		public void OnBtnClickOptions()
		{
			SpCommonAudioManager.PlayBtnClick();

			SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.Options, true);
		}

		public void OnBtnClickRatings()
		{
			SpCommonAudioManager.PlayBtnClick();
			
			SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.Ratings, true);
		}

		public void OnBtnClickFriends()
		{
			SpCommonAudioManager.PlayBtnClick();

			SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.FriendsList, true);
		}

		public void OnBtnClickAchievements()
		{
			SpCommonAudioManager.PlayBtnClick();
		}

		public void OnBtnClickVip()
		{
			SpCommonAudioManager.PlayBtnClick();
			
			var screenShop = (PsScreenShop)SpScriptSingleton<PsUiController>.sharedInstance
				.PushScreenType(Type.Shop, true);

			// The null callback means closing this shop does not start a battle, unlike the VIP
			// offers opened from the play button.
			screenShop.Init(ResourceType.VIP, _headerView, null);
		}

		public void OnBtnClickShowFishAbilities()
		{
			SpCommonAudioManager.PlayBtnClick();

			_fishParams.gameObject.SetActive(false);
			_fishAbilities.gameObject.SetActive(true);
		}

		public void OnBtnClickShowFishInfo()
		{
			SpCommonAudioManager.PlayBtnClick();

			ShowFishInfo();
		}

		public void OnBtnClickHowToPlay()
		{
			SpCommonAudioManager.PlayBtnClick();

			SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.HowToPlay, true);
		}

		public void OnBtnClickTestSound()
		{
			SpScriptSingleton<SpCommonAudioManager>.sharedInstance.Play("character_swipe");
		}

		private void OnStartBattle()
		{
			// Replaces the top screen rather than pushing, so the menu is not left underneath the
			// room-entry screen; it enters with the selected ship's id.
			var screen = (PsScreenEnterToGameRoom)SpScriptSingleton<PsUiController>.sharedInstance
					.ReplacePeekScreenWithType(Type.EnterToGameRoom);

			screen.Enter(_currAngarElement.shopSlot.shipId, string.Empty);
		}

		private void SetUpVip()
		{
			// Gives the header OnTimerEnded so the VIP toggle is re-synced when the header's timer
			// fires, then shows the toggle only for VIP profiles.
			_headerView.SetUpVip(OnTimerEnded);
			_vipToggle.SetActive(SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.isVip);
			_headerView.UpdateUI();
		}
		
		private void OnTimerEnded()
		{
			_vipToggle.SetActive(SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.isVip);
		}
		
		private void CreateItems()
		{
			// Creates one carousel item per SHIP slot in configuration order, and does this before
			// the carousel is initialized.
			SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.SHIP).ForEach(CreateItem);
			_swipeSelectFish.Init(OnChangeElement);
			_swipeSelectFish.SetIndexToLastSelectedFish();
		}

		private void ShowFishInfo()
		{
			_fishParams.gameObject.SetActive(true);
			_fishAbilities.gameObject.SetActive(false);
		}

		private void OnChangeElement(PsAngarElement from, PsAngarElement to, float moveTime)
		{
			_currAngarElement = to;
			// Each panel hides over half the swipe time; its completion callback then halves the
			// time it is handed for the show. For example, a 0.6 s swipe gives a 0.3 s hide.
			_fishParams.HideParams(to.fishConfig, moveTime / 2, OnHideFishParamElementComplete);
			_fishAbilities.HideParams(to.fishConfig, moveTime / 2, OnHideFishAbilitiesElementComplete);
			SetUpPlayButton(to);
		}

		private void OnHideFishParamElementComplete(PsFishConfig to, float moveTime)
		{
			_fishParams.ShowParams(to, moveTime / 2);
		}

		private  void OnHideFishAbilitiesElementComplete(PsFishConfig to, float moveTime)
		{
			_fishAbilities.ShowParams(to, moveTime / 2);
		}

		private void SetUpPlayButton(PsAngarElement angarElement)
		{
			_playButton.enabled = false;
			_playButton.interactable = false;
            _playButton.enabled = true;
			_playButton.interactable = true;

			_playWithFriendsButton.enabled = false;
			_playWithFriendsButton.interactable = false;
			_playWithFriendsButton.enabled = true;
			_playWithFriendsButton.interactable = true;


			// Unlocked slots show the play text, hide the price, show the VIP block and allow
			// play-with-friends. Locked slots show the unlock text, initialize the price
			// controller with the slot, hide the VIP block and block play-with-friends.
			if (angarElement.shopSlot.isUnlocked)
			{
				_playButtonText.text = SpScriptSingleton<PsLocalization>.sharedInstance["main_menu_btn_play"];
				_isCanPlay = true;
				_priceController.gameObject.SetActive(false);
				_vipGO.SetActive(true);
				_playWithFriendsButton.interactable = true;
			}
			else
			{
				_playButtonText.text = SpScriptSingleton<PsLocalization>.sharedInstance["main_menu_btn_unlock"];
				_isCanPlay = false;
				_priceController.gameObject.SetActive(true);
                _priceController.Init(angarElement.shopSlot);
				_vipGO.SetActive(false);
				_playWithFriendsButton.interactable = false;
			}
		}

		private void CreateItem(PsShopSlot settings)
		{
			PsAngarElement angarElement = Instantiate(_fishItemPrefab.gameObject).GetComponent<PsAngarElement>();
			// The cast requires every SHIP slot to be a PsFishShopSlot; any other type throws
			// InvalidCastException here.
			angarElement.Init(this, (PsFishShopSlot)settings);
			_swipeSelectFish.AddItem(angarElement);
		}

        private void TryBuyFish()
		{
			uint price = (uint)_currAngarElement.shopSlot.priceResCount;
			// The price is spent on the local profile first. If the profile cannot afford it, the
			// shop opens for that resource with the price as the requested count.
			bool spendSuccess = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.TrySpendRes(_currAngarElement.shopSlot.priceResType, price);

			if (spendSuccess)
			{
				// The server purchase proceeds when store purchases are available or the price is
				// not real money. Otherwise WebGL gets a dedicated screen and other platforms get
				// a localized message box.
				if (SpScriptSingleton<SpPlatformManager>.sharedInstance.currPurchaseManager.isPurchasesAvailable
				    || _currAngarElement.shopSlot.priceResType != ResourceType.MONEY_REAL)
				{
					Debug.LogWarning("spend success");
					_headerView.UpdateUI();

					// Subscribing before Send means a reply dispatched during Send is still
					// handled. Both reply events go to OnGotFeBuyShopItem, while cancel and fail
					// only unsubscribe and hide the waiting indicator.
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_buy_shop_item", OnGotFeBuyShopItem);
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_buy_premium_shop_item", OnGotFeBuyShopItem);
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_real_money_purchase_cancel", UnsubscribeBuyEvents);
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_real_money_purchase_fail", UnsubscribeBuyEvents);

					SpScriptSingleton<SpServerResponseWaiter>.sharedInstance.RequestShowDelayVisualization();

					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_buy_shop_item", "buyShopItem", _currAngarElement.shopSlot);
				}
				else if (SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType == SpPlatform.Type.tGuidType_WEBGLSTANDALONE)
				{
					SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.PurchasesUnavailableInWeb, true);
				}
				else
				{
					SpScriptSingleton<PsUiController>.sharedInstance.ShowMessagebox(SpScriptSingleton<PsLocalization>.sharedInstance["shop_bank_unavailable"],
						SpScriptSingleton<PsLocalization>.sharedInstance["shop_check_account_settings"]);
				}
			}
			else
			{
				GoToShop(_currAngarElement.shopSlot.priceResType, (int)price);
			}
		}

		private void OnGotFeBuyShopItem(SpEventParam param)
		{
			// The server action is expected under the "reply" key; its data carries bSuccess for
			// real-money purchases.
			SpAction reply = param.GetValue<SpAction>("reply");
			SpDebug.Assert(reply != null, "cannot find action as event param");

			// A non-real-money purchase is accepted on any reply, but a real-money one only when
			// bSuccess is true. An unaccepted reply leaves the subscriptions and the waiting
			// indicator in place until cancel or fail arrives.
			if (_currAngarElement.shopSlot.priceResType != ResourceType.MONEY_REAL
				|| (_currAngarElement.shopSlot.priceResType == ResourceType.MONEY_REAL && reply.data.Get<bool>("bSuccess")))
			{
				UnsubscribeBuyEvents(param);

				Debug.Log("OnGotFeBuy Fish: " + (FishType)_currAngarElement.shopSlot.shipId);

				// Unlocks the slot locally, animates it and refreshes the button so it becomes
				// play. It then plays particles and reports the fish type and price count to
				// analytics.
				_currAngarElement.shopSlot.Unlock();
				_currAngarElement.PlayUnlockAnim();
				SetUpPlayButton(_currAngarElement);
				_buyFishParticles.Play();
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_spend_coins", "analytics_spend_coins",
					"purchase_fish:" + (FishType)_currAngarElement.shopSlot.shipId, "count", _currAngarElement.shopSlot.priceResCount);
			}
		}

		private void UnsubscribeBuyEvents(SpEventParam param)
		{
			// Removes all four subscriptions added in TryBuyFish, so a later purchase does not
			// receive duplicate callbacks.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_buy_shop_item", OnGotFeBuyShopItem);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_buy_premium_shop_item", OnGotFeBuyShopItem);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_real_money_purchase_cancel", UnsubscribeBuyEvents);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_real_money_purchase_fail", UnsubscribeBuyEvents);

			// Pairs with RequestShowDelayVisualization in TryBuyFish.
			SpScriptSingleton<SpServerResponseWaiter>.sharedInstance.RequestHideDelayVisualization();
		}

		private void OnChangeLanguage(SpEventParam param)
		{
			// Both panels redraw the fish name so the new language appears without changing the
			// selection.
			_fishParams.SetFishName();
			_fishAbilities.SetFishName();
		}

		private void OnSlotUnlocked(SpEventParam param)
		{
			// An unlock from elsewhere can change the selected slot's state, so the play button is
			// rebuilt from it when a selection exists.
			if (_currAngarElement != null)
			{
				SetUpPlayButton(_currAngarElement);
			}
		}

		private void OnProfileUpdated(SpEventParam param)
		{
			SetUpVip();
		}
		
		private void GoToShop(ResourceType shopType, int priceCount)
		{
			SpCommonAudioManager.PlayBtnClick();

			var screenShop = (PsScreenShop)SpScriptSingleton<PsUiController>.sharedInstance
				.PushScreenType(Type.Shop, true);

			// Opens the shop for the missing resource type and passes the price as the last
			// argument, with no callback, so nothing resumes after the shop closes.
			screenShop.Init(shopType, _headerView, null ,priceCount);
		}
	}
}
