/*
 * Shows the shop for one resource type. It builds one item view per configured slot and runs the
 * purchase flow for a clicked item. A purchase spends the price from the local profile and then
 * asks, through events, for the frontend to carry out the buy. One purchase can be in flight at a
 * time, tracked by _curBuyShopItem, and four result events end it. If a player cannot afford a
 * slot, the shop is rebuilt for the missing currency, scrolled to a slot that covers the
 * shortfall. VIP shops use their own layout and refresh it when the profile updates.
 */
namespace ValbeZo
{
	using Belvatix.Audio;
	using Belvatix.Debug;
	using Belvatix.Global;
	using Belvatix.Network;
	using Belvatix.Platform;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	internal class PsScreenShop : PsUiScreen
	{
		[SerializeField] private PsShopItem _shopItemPrefab;

		[SerializeField]
		private Vector2 _vipScale = new Vector2(0.8f, 0.8f);

		[SerializeField]
		private Vector2 _coinScale = new Vector2(1.0f, 1.0f);

		private ResourceType _shopType;

		[SerializeField] private Transform _itemsParent;

		/// <summary>
		/// Supplied by Init. It is redrawn after resources are spent or added.
		/// </summary>
		private PsHeaderView _headerView;
		/// <summary>
		/// Non-null while a purchase is waiting for its result event. TryBuy ignores clicks until
		/// it is cleared.
		/// </summary>
		private PsShopItem _curBuyShopItem;
		/// <summary>
		/// Set once any purchase succeeds. Going back then asks the profile manager to refresh the
		/// profile.
		/// </summary>
		private bool _isNeedUpdateProfile;

		[SerializeField] private UnityEngine.UI.Text _shopTitle;
		[SerializeField] private ScrollRect _scrollRect;

		[SerializeField]
		private GameObject _vipPanel;

		[SerializeField]
		private PsVipTimer _vipTimer;

		[SerializeField]
		private RectTransform _itemsRectTransform;

		[SerializeField]
		private GameObject _vipForever;

		[SerializeField]
		private float _vipOffsetYMax = -110.0f;

		[SerializeField]
		private float _vipOffsetYMin = -50.0f;

		[SerializeField]
		private float _coinOffsetYMax = -60.0f;

		[SerializeField]
		private float _coinOffsetYMin = 0.0f;

		[SerializeField]
		private Text _coinsCount;

		[SerializeField] private Scrollbar _scrollbar;

		private Action _onShopExit;

		/// <summary>
		/// Item views in slot order. The list index equals the slot index passed to each item's
		/// Init and used for scrolling.
		/// </summary>
		private List<PsShopItem> _items = new List<PsShopItem>();

		public override Type type
		{
			get { return Type.Shop; }
		}

		protected override void DoOnDidEnterForeground()
		{
			// The coin label and the profile-update subscription are set up each time the screen
			// comes to the foreground. DoOnDidEnterBackground removes the subscription again.
			_coinsCount.text = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.coinCount.ToString();
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_profile_updated", OnProfileUpdated);

			for (int i = 0; i < _items.Count; i++)
			{
				_items[i].ButtonSetInteractable();
			}
		}

		protected override void DoOnDidEnterBackground()
		{
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_profile_updated", OnProfileUpdated, true);
		}

		/// <summary>
		/// Can be called again on a live screen: TryBuy calls it to switch to the shop of a missing
		/// currency. CreateShopItems destroys the old views first. coinsNeedCount is used only when
		/// shopType is MONEY_PREMIUM.
		/// </summary>
		public void Init(ResourceType shopType, PsHeaderView headerView, Action onShopExit, int coinsNeedCount = 0)
		{
			_shopType = shopType;
			// The key is built from the enum name; for example, ResourceType.VIP gives
			// "shop_title_VIP".
			SetTitle("shop_title_" + _shopType);
			_headerView = headerView;
			_onShopExit = onShopExit;

			// VIP and other shops differ in the vertical offsets of the item area, the item scale
			// and whether the scrollbar is shown. Both branches set every one of these, so a
			// reused screen does not keep the other layout.
			if (_shopType == ResourceType.VIP)
			{
				SetUpVip();
				_itemsRectTransform.offsetMax = new Vector2(_itemsRectTransform.offsetMax.x, _vipOffsetYMax);
				_itemsRectTransform.offsetMin = new Vector2(_itemsRectTransform.offsetMin.x, _vipOffsetYMin);
				_itemsParent.localScale = new Vector3(_vipScale.x, _vipScale.y, 1.0f);
				_scrollbar.gameObject.SetActive(false);
			}
			else
			{
				_vipPanel.SetActive(false);
				_vipForever.SetActive(false);
				_itemsRectTransform.offsetMax = new Vector2(_itemsRectTransform.offsetMax.x, _coinOffsetYMax);
				_itemsRectTransform.offsetMin = new Vector2(_itemsRectTransform.offsetMin.x, _coinOffsetYMin);
				_itemsParent.localScale = new Vector3(_coinScale.x, _coinScale.y, 1.0f);
				_scrollbar.gameObject.SetActive(true);
			}

			CreateShopItems();

			if (_shopType == ResourceType.MONEY_PREMIUM)
			{
				StartCoroutine(CoSetUpScrollRectPosition(coinsNeedCount));
			}
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_show_shop_type", "shopType", shopType);
		}

		public void SetTitle(string title_key)
		{
			_shopTitle.text = SpScriptSingleton<PsLocalization>.sharedInstance[title_key];
		}

		protected override void DoPressBackBtn()
		{
			SpCommonAudioManager.PlayBtnClick();

			// The refresh is requested before this screen is popped. The exit callback runs after
			// it is popped.
			if (_isNeedUpdateProfile)
			{
				SpScriptSingleton<PsProfileManager>.sharedInstance.NeedUpdateProfile();
			}

			SpScriptSingleton<PsUiController>.sharedInstance.PopScreen();

			if (_onShopExit != null)
			{
				_onShopExit();
			}
		}

		private void CreateShopItems()
		{
			// Clears the views of a previous Init before building new ones.
			for (int i = 0; i < _items.Count; i++)
			{
				Destroy(_items[i].gameObject);
			}

			_items.Clear();

			List<PsShopSlot> slots = SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(_shopType);

			for (int i = 0; i < slots.Count; i++)
			{
				// Each item is told its own index, and it reports that index back through
				// OnShopSlotSelect.
				PsShopItem shopItem = Instantiate(_shopItemPrefab.gameObject).GetComponent<PsShopItem>();
				shopItem.transform.SetParent(_itemsParent);
				shopItem.transform.localScale = Vector3.one;
				shopItem.Init(slots[i], OnShopSlotClick, i, OnShopSlotSelect);
				_items.Add(shopItem);
			}

			// Selecting the first item requires GetSlots to return at least one slot for this shop
			// type.
			_items[0].OnSelect();
		}

		private void OnShopSlotSelect(int index)
		{
			// Stops any scroll animation still running, so two animations never fight over the
			// position. This also stops a pending CoSetUpScrollRectPosition.
			StopAllCoroutines();
			// Maps the index onto 0..1. For example, with 5 items, index 3 gives 3/4 = 0.75.
			// Mathf.Max keeps the divisor at least 1 when there is only one item.
			StartCoroutine(CoMoveScrollRect((float)index / Mathf.Max(1, _items.Count - 1)));
		}

		private IEnumerator CoMoveScrollRect(float newNormalizedPos)
		{
			while (Mathf.Abs(_scrollRect.horizontalNormalizedPosition - newNormalizedPos) > 0.001f)
			{
				// Each frame covers deltaTime*3 of the remaining distance, so the motion eases
				// out. It stops within 0.001 of the target.
				_scrollRect.horizontalNormalizedPosition = Mathf.Lerp(_scrollRect.normalizedPosition.x, newNormalizedPos, Time.deltaTime * 3);
				yield return null;
			}
		}

		private IEnumerator CoSetUpScrollRectPosition(int coinsNeedCount)
		{
			// Runs one frame after Init has returned, once the new item views exist.
			yield return null;

			if (coinsNeedCount > 0)
			{
				int index = 0;

				// Finds the first slot that adds at least the missing amount, or else the last
				// slot. For example, slots adding 100, 500 and 1200 with 700 needed give index 2.
				// With 5000 needed the loop ends on the last index, which is also 2.
				for (int i = 0; i < _items.Count; i++)
				{
					if (_items[i].slot.addQuantity >= coinsNeedCount)
					{
						index = i;
						break;
					}

					index = i;
				}

				_scrollRect.horizontalNormalizedPosition = ((float)index) / Mathf.Max(1, _items.Count - 1);
				_items[index].OnSelect();
			}
			else
			{
				_scrollRect.horizontalNormalizedPosition = 0;
			}
		}

		private void OnShopSlotClick(PsShopItem shopItem)
		{
			SpCommonAudioManager.PlayBtnClick();
			TryBuy(shopItem);
		}

		private void TryBuy(PsShopItem shopItem)
		{
			if (_curBuyShopItem == null)
			{
				// The slot price is cast to uint for TrySpendRes and AddRes. The same value is
				// passed to Init as the amount still needed.
				uint priceResCount = (uint)shopItem.slot.priceResCount;

				// The price is taken from the local profile before the frontend is asked to carry
				// out the buy.
				if (SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.TrySpendRes(shopItem.slot.priceResType, priceResCount))
				{
					// A real-money slot goes on only when the platform purchase manager reports
					// purchases as available. Other currencies always go on.
					if (SpScriptSingleton<SpPlatformManager>.sharedInstance.currPurchaseManager.isPurchasesAvailable || shopItem.slot.priceResType != ResourceType.MONEY_REAL)
					{
						_curBuyShopItem = shopItem;
						_headerView.UpdateUI();
						// Both buy replies share one handler. Cancel and fail have their own
						// handlers, and all three paths remove all four subscriptions through
						// UnsubscribeBuyEvents.
						SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_buy_shop_item", OnGotFeBuyShopItem);
						SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_buy_premium_shop_item", OnGotFeBuyShopItem);
						SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_real_money_purchase_cancel", OnRealMoneyPurchaseCancel);
						SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_real_money_purchase_fail", OnRealMoneyPurchaseFail);
						SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_buy_shop_item", "buyShopItem", shopItem.slot);
					}
					else if (SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType == SpPlatform.Type.tGuidType_WEBGLSTANDALONE)
					{
						SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.PurchasesUnavailableInWeb, true);
					}
					else
					{
						SpScriptSingleton<PsUiController>.sharedInstance.ShowMessagebox(
							SpScriptSingleton<PsLocalization>.sharedInstance["shop_bank_unavailable"],
							SpScriptSingleton<PsLocalization>.sharedInstance["shop_check_account_settings"],
							null);
					}
				}
				else
				{
					// The player cannot afford the slot, so the shop is rebuilt for the price
					// currency. For MONEY_PREMIUM it then scrolls to a slot covering the price.
					Init(shopItem.slot.priceResType, _headerView, _onShopExit, (int)priceResCount);
				}
			}
		}

		private void TryPlayPurchaseCompleteSound()
		{
			string soundName = null;

			// Only the MONEY_PREMIUM and VIP shops have a completion sound; other types stay
			// silent.
			switch (_shopType)
			{
				case ResourceType.MONEY_PREMIUM:
					soundName = "purchase_complete_coins";
					break;
				case ResourceType.VIP:
					soundName = "purchase_complete_vip";
					break;
			}

			if (soundName != null)
			{
				SpScriptSingleton<SpCommonAudioManager>.sharedInstance.Play(soundName);
			}
		}

		private void OnGotFeBuyShopItem(SpEventParam param)
		{
			UnsubscribeBuyEvents();
			SpAction action = param.GetValue<SpAction>("reply");
			SpDebug.Assert(action != null, "cannot find action as event param");

			// A non-real-money purchase counts as done once the reply arrives. A real-money
			// purchase also needs "bSuccess" to be true in the reply data.
			if (_curBuyShopItem.slot.priceResType != ResourceType.MONEY_REAL || (_curBuyShopItem.slot.priceResType == ResourceType.MONEY_REAL && action.data.Get<bool>("bSuccess")))
			{
				TryPlayPurchaseCompleteSound();
				// The bought resource is added locally and the header is redrawn. The server-side
				// profile is refreshed later through NeedUpdateProfile.
				SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.AddRes(_curBuyShopItem.slot.addResType, (uint)_curBuyShopItem.slot.addQuantity);
				_headerView.UpdateUI();
				_isNeedUpdateProfile = true;

				PsScreenBuyConfirm buyConfirmScreen = (PsScreenBuyConfirm)SpScriptSingleton<PsUiController>.sharedInstance.PushScreenType(Type.BuyConfirm, false);

				//Прокидываем данные в скрин
				buyConfirmScreen.Setup(
					_curBuyShopItem.vipText,
					_curBuyShopItem.logo,
					_curBuyShopItem.slot.addQuantity,
					_curBuyShopItem.addResIconSprite,
					OnBuyConfirmOk
				);

				if (_curBuyShopItem.slot.addResType == ResourceType.VIP)
				{
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_spend_coins",
						"analytics_spend_coins",
						"purchase_vip:" + _curBuyShopItem.slot.slotId,
						"count", _curBuyShopItem.slot.priceResCount);
				}

				if (_curBuyShopItem.slot.priceResType == ResourceType.MONEY_REAL)
				{
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_get_coins",
						"analytics_get_coins",
						"get_coins:" + _curBuyShopItem.slot.slotId,
						"count", _curBuyShopItem.slot.priceResCount);
				}


				// Clearing here ends the purchase, so the next click is accepted.
				_curBuyShopItem = null;
			}

			// Reached with a non-null item only when the branch above was skipped, which means a
			// real-money buy whose reply reported failure. Clearing the item lets the player try
			// again.
			if (_curBuyShopItem != null && _curBuyShopItem.slot.priceResType == ResourceType.MONEY_REAL && !action.data.Get<bool>("bSuccess"))
			{
				_curBuyShopItem = null;
			}
		}

		private void OnBuyConfirmOk()
		{
			SpScriptSingleton<PsProfileManager>.sharedInstance.NeedUpdateProfile();
		}

		private void OnProfileUpdated(SpEventParam param)
		{
			if (_shopType == ResourceType.VIP)
			{
				// VIP status may have changed, so the timer and layout are refreshed.
				SetUpVip();

				if (SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.isVip)
				{
					SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.SetWasVip(true);
				}
			}

			_coinsCount.text = SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.coinCount.ToString();
		}

		private void SetUpVip()
		{
			_vipTimer.SetUpVip("shop_vip_timer", "shop_endless_vip");

			// Endless VIP hides the list of items and shows the permanent-VIP panel in its place.
			if (SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.isEndlessVip)
			{
				_vipForever.SetActive(true);
				_itemsRectTransform.gameObject.SetActive(false);
			}
			else
			{
				_vipForever.SetActive(false);
				_itemsRectTransform.gameObject.SetActive(true);
			}
		}

		private void OnRealMoneyPurchaseCancel(SpEventParam param)
		{
			UnsubscribeBuyEvents();
			_curBuyShopItem = null;
		}

		private void OnRealMoneyPurchaseFail(SpEventParam param)
		{
			UnsubscribeBuyEvents();
			_curBuyShopItem = null;
		}

		/// <summary>
		/// Removes all four buy subscriptions together, whichever result arrived first.
		/// </summary>
		private void UnsubscribeBuyEvents()
		{
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_buy_shop_item", OnGotFeBuyShopItem, true);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_buy_premium_shop_item", OnGotFeBuyShopItem, true);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_real_money_purchase_cancel", OnRealMoneyPurchaseCancel, true);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_real_money_purchase_fail", OnRealMoneyPurchaseFail, true);
		}
	}
}
