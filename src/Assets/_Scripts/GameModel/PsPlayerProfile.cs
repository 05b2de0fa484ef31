/*
 * Holds the current player's profile as reported by the server: name, stats, user tag, locale, VIP
 * timers, cheat flag and premium coin balance. ServerUpdateProfile overwrites these from a server
 * data model, switches localization to the profile locale and announces the game count. Coins
 * otherwise change only through TrySpendRes and AddRes. The VIP and VIP-window timers store
 * absolute deadlines on the Time.realtimeSinceStartup clock, and their getters return the seconds
 * left, clamped at zero. The last friend code is saved in PlayerPrefs under LastFriendCode and
 * read back in the constructor.
 */
using UnityEngine;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix;
using Belvatix.Network;
using System.Collections.Generic;
using System;


namespace ValbeZo
{
    class PsPlayerProfile
    {
		/// <summary>
		/// Deadlines in whole seconds of Time.realtimeSinceStartup, not durations.
		/// </summary>
		private int _vipTime;
		private int _vipWindowsShowTime;

		public PsPlayerProfile() {
			userTag = string.Empty;
			userCode = string.Empty;
			friendCode = PlayerPrefs.GetString("LastFriendCode", string.Empty);
		}

		public int coinCount { get; private set; }
		public string name { get; private set; }
		public int languageId { get; private set; }
		public int rating { get; private set; }
		public int numGames { get; private set; }
		public int numWins { get; private set; }
		public string locale { get; private set; }
		public bool needShowHelp { get; private set; }
		public string userTag { get; private set; } // userCode with some postfix
		public string userCode { get; private set; } // userCode from userTag with len = 5
		public string friendCode { get; private set; } // last entered friend code
		public string currCode { get; private set; }
		public bool isEndlessVip { get; private set; }
		/// <summary>
		/// True for endless VIP, or while the timed VIP still has seconds left.
		/// </summary>
		public bool isVip { get { return isEndlessVip || vipTime > 0; } }
		public int vipTime {
			get
			{
				// For example, a deadline of 1000 read at realtime 940.6 gives 1000 minus 940,
				// which is 60. Any read after 1000 gives 0.
				int ret = _vipTime - (int)Time.realtimeSinceStartup;
				if (ret < 0) {
					ret = 0;
				}
				return ret;
			}
			private set
			{
				_vipTime = value;
			}
		}
		
		public int vipWindowsShowTime {
			get
			{
				int ret = _vipWindowsShowTime - (int)Time.realtimeSinceStartup;
				if (ret < 0) {
					ret = 0;
				}
				return ret;
			}
			private set
			{
				_vipWindowsShowTime = value;
			}
		}

		public bool cheatsEnabled { get; private set; }

		public bool CheckHaveResource(ResourceType resType, uint count)
		{
			bool ret = false;
			switch (resType)
			{
				case ResourceType.MONEY_PREMIUM:
				// int minus uint is evaluated as long, so 5 coins checked against 10 gives -5 and
				// returns false. Resource types other than MONEY_PREMIUM always return false with
				// a warning.
				if (coinCount - count >= 0)
				{
					ret = true;
				}
				break;

				default:
				{
					Debug.LogWarning("Resource not checked " + resType);
				}
				break;
			}
			
			return ret;
		}

        public bool TrySpendRes(ResourceType resType, uint count)
        {
            // Spending is a negative change. It fails and leaves the balance untouched if the
            // balance would drop below zero.
            return TryChangeResource(resType, -((int)(count)));
        }

        public void AddRes(ResourceType resType, uint count)
        {
            // The success result is discarded.
            TryChangeResource(resType, (int)(count));
        }

        public void ServerUpdateProfile(SpDataModel data)
        {
            name = data.Get<string>("sName");          
            rating = data.Get<int>("iRating");
            numGames = data.Get<int>("iNumGames");
            string newUserTag = data.Get<string>("sUserTag");
            if (newUserTag != userTag)
            {
                userTag = newUserTag;
                // userCode is the first five characters of the tag and is recomputed only when the
                // tag changes. Remove(5) throws on a tag shorter than five characters.
                userCode = userTag.Remove(5);
                SpDebug.Log("Profile", "user tag - " + newUserTag + ", num games - " + numGames);
            }
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_battle_counts_updated", "count", numGames);
            numWins = data.Get<int>("iNumWins");
            int vipTime = data.Get<int>("iVipTime");
            locale = data.Get<string>("sLocale");
            SpScriptSingleton<PsLocalization>.sharedInstance.SetLanguage(locale);
            int vipWindowTime = data.Get<int>("iVipWindowShowTime");
            // bCheatsEnabled is optional and counts as false when absent.
            if (data.Contains("bCheatsEnabled"))
            {
                cheatsEnabled = data.Get<bool>("bCheatsEnabled");
            }
            else
            {
                cheatsEnabled = false;
            }
            // A negative iVipTime marks endless VIP. A positive value becomes a deadline, so 300
            // read at realtime 20 stores 320, while zero or a negative value stores 0.
            if (vipTime  < 0)
            {
                isEndlessVip = true;
            }
            if (vipTime > 0)
            {
                this.vipTime = (int)Time.realtimeSinceStartup + vipTime;
            }
            else
            {
                this.vipTime = 0;
            }
            this.vipWindowsShowTime = ((int)Time.realtimeSinceStartup + vipWindowTime);

            // Each ResourceSet entry overwrites the matching balance rather than adding to it.
            var resList = data.GetList("ResourceSet");
            foreach (var resElement in resList)
            {    
                int resCount = resElement.Get<int>("iQuantity");
                var resType = (ResourceType)resElement.Get<int>("iResourceType");
                SetResource(resType, resCount);
            }
        }

        public void SetLanguage(int languageId)
        {
            this.languageId = languageId;
        }
        public void SetNeedShowHelp(bool needShowHelp)
        {
            this.needShowHelp = needShowHelp;
        }
		public void SetFriendCode(string friendCode)
		{
			// The code is uppercased before comparing, so "ab12" and "AB12" count as the same.
			// PlayerPrefs is written only when the code changes.
			friendCode = friendCode.ToUpper();
			if (this.friendCode != friendCode) {
				PlayerPrefs.SetString("LastFriendCode", friendCode);
				this.friendCode = friendCode;
			}
		}
		public void SetCurrCode(string currCode) {
			this.currCode = currCode;
		}

        /// <summary>
        /// Applies a signed change to coins only if the result stays at zero or above. For example,
        /// 3 coins with a change of -5 would give -2, so it is rejected. MONEY_REAL always succeeds
        /// without touching any balance.
        /// </summary>
        bool TryChangeResource(ResourceType resType, int count)
        {
            bool ret = false;
            switch (resType)
            {
                case ResourceType.MONEY_PREMIUM:
                    if (coinCount + count >= 0)
                    {
                        coinCount += count;
                        ret = true;
                    }
                    break;

                case ResourceType.MONEY_REAL:// money spend manual on real payment
                    ret = true;
                    break;

                default:
                    UnityEngine.Debug.LogWarning("Undefined resource for spend: " + resType);
                    break;
            }

            return ret;
        }
        /// <summary>
        /// Replaces the balance with the server-sent count.
        /// </summary>
        void SetResource(ResourceType resType, int count)
        {
            switch (resType)
            {
                case ResourceType.MONEY_PREMIUM:
                    if (coinCount >= 0)
                    {
                        coinCount = count;
                    }
                    break;

                default:
                    UnityEngine.Debug.LogWarning("Undefined resource for set: " + resType);
                    break;
            }
        }
    }
}
