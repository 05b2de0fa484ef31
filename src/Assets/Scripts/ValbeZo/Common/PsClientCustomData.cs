/*
 * Keeps a few per-user flags and the last used fish, and syncs them with a server through
 * dispatcher events. The constructor subscribes to the load reply, which replaces every value from
 * JSON and marks the data synced. Each setter saves only on a real change, serializing all values
 * and then waiting for a save reply. isSynced stays false from a load request or a save until the
 * matching reply arrives, and Reset clears it without touching the values.
 */
using UnityEngine;
using Belvatix.Global;
using Belvatix.Network;

namespace ValbeZo {
	internal class PsClientCustomData {
		const string KEY_CHANGE_FISH = "change_fish";
		const string KEY_WAS_VIP = "was_vip";
		const string KEY_CHANGE_NAME = "change_name";
		const string KEY_WAS_PREMIUM_PURCHASE = "was_premium_purchase";

		bool _wasVip = false;
        bool _changeName = false;
        bool _wasPremiumPurchase = false;
		FishType _fishType = FishType.None;

		/// <summary>
		/// False while a load or save is outstanding; only the two reply handlers set it back to
		/// true.
		/// </summary>
		bool _isSynced = false;
		public bool isSynced {
			get {
				return _isSynced;
			}
		}

		/// <summary>
		/// Called after a load reply has been applied, if it is set.
		/// </summary>
		System.Action _onGotClientCustomDataAction = null;

		public PsClientCustomData() {
			SpEventDispatcher.sharedInstance.Subscribe("on_got_client_custom_data", OnGotClientCustomData);
		}

		/// <summary>
		/// Only requests a load; the values change later, when OnGotClientCustomData handles the
		/// reply.
		/// </summary>
		public void UpdateLocalCustomData() {
			_isSynced = false;
			SpEventDispatcher.sharedInstance.Send("on_need_update_client_custom_data", false);
		}

		public void SetChangeFish(FishType fishType) {
			if (_fishType != fishType) {
				_fishType = fishType;
				SaveCustomData();
			}
		}

		public FishType GetLastUsedFish() {
			return _fishType;
		}

        public void SetWasVip(bool wasVip) {
            if (_wasVip != wasVip) {
                _wasVip = wasVip;
                SaveCustomData();
            }
        }

        public void SetWasPremiumPurchase(bool wasPremiumPurchase) {
            // One-way: once true it cannot be cleared through this setter, only by a later load
            // whose JSON lacks the key or holds false.
            if (_wasPremiumPurchase == false && wasPremiumPurchase) {
                _wasPremiumPurchase = wasPremiumPurchase;
                SaveCustomData();
            }
        }

        public bool GetWasVip() {
            return _wasVip;
        }

        public bool GetWasPremiumPurchase() {
            return _wasPremiumPurchase;
        }

		public void SetChangeName(bool changeName) {
			if (_changeName != changeName) {
				_changeName = changeName;
				SaveCustomData();
			}
		}

		public bool GetChangeName() {
			return _changeName;
		}

        public void Reset() {
	        _isSynced = false;
        }

		void SaveCustomData() {
			_isSynced = false;
			// Subscribes to the save reply on each save; the reply handler unsubscribes itself
			// after it runs.
			SpEventDispatcher.sharedInstance.Subscribe("on_got_save_client_custom_data_saved", OnGotSaveClientCustomDataResult);
			SpEventDispatcher.sharedInstance.Send("on_need_save_client_custom_data", 
				"client_custom_data", SerializedCustomData());
		}

		void OnGotClientCustomData(SpEventParam param) {
			SpAction action = param.GetValue<SpAction>("reply");
			// A reply without sCustomData is ignored, which leaves isSynced false and the current
			// values in place.
			if (action.data.Contains("sCustomData")) {
                string customDataString = action.data.Get<string>("sCustomData");
                DeserealizeCustomData(customDataString);
                _isSynced = true;
                if (_onGotClientCustomDataAction != null)
                    _onGotClientCustomDataAction();
                LogMessage("local custom data updated");
            }
		}

        void OnGotSaveClientCustomDataResult(SpEventParam param) {
			SpEventDispatcher.sharedInstance.Unsubscribe("on_got_save_client_custom_data_saved", 
				OnGotSaveClientCustomDataResult, true);

			_isSynced = true;

			LogMessage("cloud custom data updated");
		}

		string SerializedCustomData() {
			JSONObject jsonObj = new JSONObject(JSONObject.Type.OBJECT);

			// All four values are written on every save, so a change to one flag still sends the
			// full set.
			SaveFishType(ref jsonObj);
			SaveWasVip(ref jsonObj);
			SaveChangeName(ref jsonObj);
            SaveWasPremiumPurchase(ref jsonObj);

			Debug.Log(jsonObj.ToString());

			return jsonObj.ToString();
		}

		void SaveFishType(ref JSONObject resultObj) {
			resultObj.AddField(KEY_CHANGE_FISH, (int)_fishType);
		}

		void SaveWasVip(ref JSONObject resultObj) {
			resultObj.AddField(KEY_WAS_VIP, _wasVip);
		}

        void SaveWasPremiumPurchase(ref JSONObject resultObj) {
            resultObj.AddField(KEY_WAS_PREMIUM_PURCHASE, _wasPremiumPurchase);
        }

		void SaveChangeName(ref JSONObject resultObj) {
			resultObj.AddField(KEY_CHANGE_NAME, _changeName);
		}

		void DeserealizeCustomData(string customDataString) {
			JSONObject jsonObj = new JSONObject(customDataString, -2, false, false);

			// Each TryParse first resets its field to the default, so a key missing from the
			// stored JSON yields the default instead of keeping the previous value.
			TryParseFishType(jsonObj);
			TryParseWasVip(jsonObj);
			TryParseChangeName(jsonObj);
            TryParseWasPremiumPurchase(jsonObj);
        }

		void TryParseFishType(JSONObject obj) {
			_fishType = FishType.None;
			if (obj.HasField(KEY_CHANGE_FISH)) {
				JSONObject fishObj = obj[KEY_CHANGE_FISH];
				// The stored number is cast to int and then to FishType, matching the int that
				// SaveFishType writes.
				_fishType = (FishType)(int)fishObj.n;
			}
		}

		void TryParseWasVip(JSONObject obj) {
			_wasVip = false;
			if (obj.HasField(KEY_WAS_VIP)) {
				JSONObject vipObj = obj[KEY_WAS_VIP];
				_wasVip = vipObj.b;
			}
		}

        void TryParseWasPremiumPurchase(JSONObject obj) {
			_wasPremiumPurchase = false;
            if (obj.HasField(KEY_WAS_PREMIUM_PURCHASE)) {
                JSONObject wasPremiumPurchase = obj[KEY_WAS_PREMIUM_PURCHASE];
                _wasPremiumPurchase = wasPremiumPurchase.b;
            }
        }

		void TryParseChangeName(JSONObject obj) {
			_changeName = false;
			if (obj.HasField(KEY_CHANGE_NAME)) {
				JSONObject changeNameObj = obj[KEY_CHANGE_NAME];
				_changeName = changeNameObj.b;
			}
		}

		void LogMessage(string message) {
			Belvatix.Debug.SpDebug.Log("client_custom_data", message);
		}
	}
}
