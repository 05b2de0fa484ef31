/*
 * Relays page-level callbacks to the rest of the game. Focus changes mute and restore the music.
 * JSON strings become dispatcher notifications or platform calls. Order and payment outcomes are
 * forwarded one-to-one to the current purchase manager.
 */
using Belvatix.Audio;
using Belvatix.Global;
using Belvatix.Platform;
using UnityEngine;

namespace ValbeZo {
	internal class PsWebPageEventsListener : SpScriptGlob<PsWebPageEventsListener> {
		float _volumeBefore;

		public PsWebPageEventsListener() {
		}

		void OnPageLostFocus() {
			// Saves the current music volume before muting to -80 so that OnPageFocused can
			// restore it. If focus arrives without an earlier loss, the field's default of 0 is
			// restored.
			_volumeBefore = SpCommonAudioManager.sharedInstance.musicVolume;
			SpCommonAudioManager.sharedInstance.SetMusicVolume(-80);
		}

		void OnPageFocused() {
			SpCommonAudioManager.sharedInstance.SetMusicVolume(_volumeBefore);
		}

		void GetInviteSenders(string jsonUsersId) {
			Debug.Log("Got UserInfo: " + jsonUsersId);

			// The raw string is parsed once, and listeners receive the parsed object under the
			// "jsonObject" key.
			JSONObject json = new JSONObject(jsonUsersId);
			SpEventDispatcher.sharedInstance.Send("on_got_invite_senders", "jsonObject", json);
		}

		void GetFriendList(string jsonFriendList) {
			Debug.Log("OnGotFriendList");

			SpPlatformManager.sharedInstance.currPlatform.OnGotFriendList(jsonFriendList);
		}

		void UpdateFriendList() {
			SpPlatformManager.sharedInstance.currPlatform.UpdateFriendList();
		}

		void OnOrderSuccess(string orderId) {
			// Only the order id is known here, so the other two arguments are passed empty.
			SpPlatformManager.sharedInstance.currPurchaseManager.PurchaseSucess(orderId, string.Empty, string.Empty);
		}

		void OnOrderFail() {
			SpPlatformManager.sharedInstance.currPurchaseManager.PurchaseFail();
		}

		void OnOrderCancel() {
			SpPlatformManager.sharedInstance.currPurchaseManager.PurchaseCancel();
		}

		void OnPaymentSuccess() {
			SpPlatformManager.sharedInstance.currPurchaseManager.PaymentSuccess();
		}

		void OnPaymentWindowClosed() {
			SpPlatformManager.sharedInstance.currPurchaseManager.PaymentWindowClosed();
		}

		void GetPageParams(string paramStr) {
			SpPlatformManager.sharedInstance.GetPageParams(paramStr);
		}

		void OnWebPageSizeChanged(string val) {
			SpPlatformManager.sharedInstance.OnWebPageSizeChanged(val);
		}
	}
}
