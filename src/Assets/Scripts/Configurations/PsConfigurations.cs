/*
 * Holds the game's parsed configuration: fish stat configs, shop slots grouped by resource type, a
 * user rating table and a games-count setting. Loading code fills it through the Add, Update and
 * Set methods and reads it back through the Get methods, while the Clear methods reset the fish
 * list or the shop slots. AddShopSlot picks the slot subclass from the resource type, so the SHIP
 * list holds only PsFishShopSlot entries; UnlockFish and RecalculateOpenedFishCount rely on this
 * when they cast. Slots whose MinVersion is above the app's protocol version are dropped at load
 * time. The opened-fish count and its string are cached and recomputed on each SHIP slot add and
 * each unlock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belvatix.Global;
using Belvatix;
using Belvatix.Debug;
using Belvatix.Platform;

namespace ValbeZo
{


    internal class PsConfigurations : SpScriptGlob<PsConfigurations>
    {
        public int openedFishCount
        {
            get
            {
                return _openedFishCount;
            }
        }

        public string openedFishCountString
        {
            get
            {
                return _openedFishCountString;
            }
        }

        /// <summary>
        /// Set only through SetShowEnterNameAfterGamesCount and stays 0 until that is called.
        /// </summary>
        public int showEnterNameAfterGamesCount
        {
            get;
            private set;
        }

        private List<PsFishConfig> fishes = new List<PsFishConfig>();
        /// <summary>
        /// Shop slots keyed by resource type. A key exists only after a slot of that type was
        /// added, so GetSlots, GetShopSlot and UnlockFish throw KeyNotFoundException for a type
        /// never added, including after ClearShopSlots.
        /// </summary>
        private Dictionary<ResourceType, List<PsShopSlot>> _slots = new Dictionary<ResourceType, List<PsShopSlot>>();

        private PsUsersRatingTable _userRatingTable;
        
        private string _openedFishCountString = string.Empty;
        private int _openedFishCount;

        public void AddShopSlot(ResourceType shopType, SpDataModel data)
        {
            bool needIgnoreSlot = false;

            // Slots without MinVersion are always kept. A slot with it is kept unless the app's
            // protocol version is lower.
            if (data.Contains("MinVersion"))
                needIgnoreSlot = CheckNeedIgnoreSlotByMinVersion(data.Get<string>("MinVersion"));

            if (!needIgnoreSlot)
            {
                if (!_slots.ContainsKey(shopType))
                    _slots.Add(shopType, new List<PsShopSlot>());

                PsShopSlot slot = null;

                switch (shopType)
                {
                    case ResourceType.SHIP:
                        slot = new PsFishShopSlot(data);
                        // The unlocked fish are recounted before the new slot is appended. A
                        // freshly built fish slot starts locked, so adding it would not change the
                        // count.
                        RecalculateOpenedFishCount();
                        break;
                    case ResourceType.MONEY_PREMIUM:
                        slot = new PsShopSlot(data);
                        break;
                    case ResourceType.VIP:
                        slot = new PsVipShopSlot(data);
                        break;
                    // Any other type is logged and no slot is stored, though the empty list for
                    // that type has already been created above.
                    default:
                        UnityEngine.Debug.LogWarning("Undefined shop type " + shopType);
                        return;
                }

                _slots[shopType].Add(slot);
            }
        }


        public PsShopSlot GetShopSlot(ResourceType shopType, int slotId)
        {
            // Returns the first slot with the matching id, or null when none matches.
            return _slots[shopType].Find((PsShopSlot slot) => { return slot.slotId == slotId; });
        }

        public List<PsShopSlot> GetSlots(ResourceType shopType)
        {
            return _slots[shopType];
        }

        public void ClearShopSlots()
        {
            // The dictionary is replaced rather than cleared, so lists returned earlier by
            // GetSlots keep their old contents.
            _slots = new Dictionary<ResourceType, List<PsShopSlot>>();
        }

        public void AddFishConfig(PsFishConfig fishConfig)
        {
            fishes.Add(fishConfig);
        }

        public void SetShowEnterNameAfterGamesCount(int count)
        {
            showEnterNameAfterGamesCount = count;
        }


        public void ClearFishConfigs()
        {
            fishes.Clear();
        }

        public PsFishConfig GetConfigForShipWithId(int id)
        {
            // Returns the first config with the matching id, or null.
            return fishes.Find((PsFishConfig ship) => { return ship.id == id; });
        }

        public void UnlockFish(int fishId)
        {
            // The unlock event is sent before the slot state changes and before the count is
            // refreshed. It is sent even if no slot has that ship id.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_unlock_fish", "fish_id", fishId);

            List<PsShopSlot> fishes = _slots[ResourceType.SHIP];
            for (int i = 0; i < fishes.Count; i++)
            {
                // The cast holds because AddShopSlot only stores PsFishShopSlot under SHIP. Only
                // the first slot with this ship id is unlocked.
                if (((PsFishShopSlot)fishes[i]).shipId == fishId)
                {
                    ((PsFishShopSlot)fishes[i]).Unlock();
                    break;
                }
            }

            RecalculateOpenedFishCount();
        }

        public void UpdateUserRatingTable(SpDataModel data)
        {
            _userRatingTable = new PsUsersRatingTable(data);
        }

        public List<PsUsersRatingTable.PlayerInfo> GetUserRatingTable(PsUsersRatingTable.RatingType ratingType, out int playerPlace)
        {
            List<PsUsersRatingTable.PlayerInfo> pInfoList = null;
            // With no table loaded, callers get a null list and a place of 1000. Otherwise the
            // table sets both.
            playerPlace = 1000;

            if (_userRatingTable == null)
                SpDebug.Log("configuration", "User Rating Table don't exist");
            else
                pInfoList = _userRatingTable.GetRatingListForType(ratingType, out playerPlace);

            return pInfoList;
        }

        /// <summary>
        /// Compares the dot-separated numeric parts left to right and returns true when the app
        /// version is lower. Example: app 1.2.3 against minimum 1.3.0 ties on 1, then 2 &lt; 3
        /// gives true. App 2.0.0 against 1.5.9 stops at 2 &gt; 1 with false. Equal versions give
        /// false, and versions with a different number of parts are never ignored.
        /// </summary>
        private bool CheckNeedIgnoreSlotByMinVersion(string minVersion)
        {
            //Get client protocol version
            string appVersion = SpScriptSingleton<PsGlobalData>.sharedInstance.appData.appProtocolVersion;

            //Parse
            string[] appVersionValues = appVersion.Split('.');
            string[] minVersionValues = minVersion.Split('.');

            bool check = false;

            if (appVersionValues.Length == minVersionValues.Length)
            {
                for (int i = 0; i < appVersionValues.Length; i++)
                {
                    int appVersionValue = int.Parse(appVersionValues[i]);
                    int minVersionValue = int.Parse(minVersionValues[i]);

                    if (appVersionValue < minVersionValue)
                    {
                        check |= true;
                        break;
                    }

                    if (appVersionValue > minVersionValue)
                        break;
                }
            }

            return check;
        }

        /// <summary>
        /// Counts the unlocked fish slots and keeps the string copy in step with the number.
        /// </summary>
        private void RecalculateOpenedFishCount()
        {
            List<PsShopSlot> fishes = _slots[ResourceType.SHIP];

            _openedFishCount = 0;
            for (int i = 0; i < fishes.Count; i++)
            {
                if (((PsFishShopSlot)fishes[i]).isUnlocked)
                    _openedFishCount++;
            }

            _openedFishCountString = _openedFishCount.ToString();
        }
    }

    /// <summary>
    /// Fish stats read from one configuration record. InitWithConfiguration must run before the
    /// properties hold values.
    /// </summary>
    internal class PsFishConfig
    {
        public enum Rarity
        {
            common,
            rare,
            epic
        }

        public int id { get; private set; }
        public int initialMass { get; private set; }
        public int initialSpeed { get; private set; }
        public int initialGlueSpeed { get; private set; }
        public int maxFuel { get; private set; }

        public List<string> boostClassNames { get; private set; }

        public void InitWithConfiguration(SpDataModel configuration)
        {
            ParseParameters(configuration);
        }

        private void ParseParameters(SpDataModel configuration)
        {
            id = configuration.Get<int>("iId");

            initialMass = configuration.Get<int>("iFakeInitialMass");
            initialSpeed = configuration.Get<int>("iFakeInitialSpeed");
            initialGlueSpeed = configuration.Get<int>("iFakeInitialGlueSpeed");
            maxFuel = configuration.Get<int>("iMaxFuel");

            // skills
            IList<SpDataModel> fishBoosts = configuration.GetList("BoostSet");
            // boostClassNames stays null when BoostSet is missing or empty, so readers have to
            // handle null.
            if (fishBoosts != null && fishBoosts.Count > 0)
            {
                boostClassNames = new List<string>(fishBoosts.Count);
                for (int i = 0; i < fishBoosts.Count; i++)
                {
                    boostClassNames.Add(fishBoosts[i].Get<string>("sClassName"));
                }
            }
        }
    }

    /// <summary>
    /// One shop offer: what it costs, what it grants, and the in-app purchase key name for each
    /// platform.
    /// </summary>
    internal class PsShopSlot
    {
        public int slotId { get; private set; }

        public ResourceType priceResType { get; private set; }
        public int priceResCount { get; private set; }

        public ResourceType addResType { get; private set; }
        public int addQuantity { get; private set; }
        public string localizedPriceString { get; private set; }

        protected Dictionary<SpPlatform.Type, string> _platformInAPKeynames;

        public PsShopSlot(SpDataModel data)
        {
            slotId = data.Get<int>("iId");

            SpDataModel priceData = data.Get<SpDataModel>("Price");
            priceResCount = priceData.Get<int>("iQuantity");
            priceResType = (ResourceType)priceData.Get<int>("iResourceType");

            SpDataModel itemData = data.Get<SpDataModel>("Item");
            addResType = (ResourceType)itemData.Get<int>("iResourceType");
            addQuantity = itemData.Get<int>("iQuantity");

            // The key map exists only when KeynameSet is present. A repeated iGuidType in the set
            // makes Dictionary.Add throw.
            if (data.Contains("KeynameSet"))
            {
                _platformInAPKeynames = new Dictionary<SpPlatform.Type, string>();
                IList<SpDataModel> platformsData = data.GetList("KeynameSet");
                for (int i = 0; i < platformsData.Count; i++)
                {
                    _platformInAPKeynames.Add((SpPlatform.Type)(platformsData[i].Get<int>("iGuidType")),
                        platformsData[i].Get<string>("sValue"));
                }
            }

            // Real-money prices are stored in hundredths, so 199 becomes "1.99$". Other price
            // types leave the string null until SetLocalizedPriceString is called.
            if (priceResType == ResourceType.MONEY_REAL)
                localizedPriceString = (((float)priceResCount) / 100f) + "$";
        }

        public string GetPlatformKey(SpPlatform.Type type)
        {
            string keyName = string.Empty;

            // With no key map the result is string.Empty. A map that lacks the platform makes
            // TryGetValue reset keyName to null, so callers can get either value, and both cases
            // are logged.
            if (_platformInAPKeynames == null ||
                !_platformInAPKeynames.TryGetValue(type, out keyName))
            {
                UnityEngine.Debug.LogWarning(addResType + " id:" + slotId + " Haven't key for " + type);
            }

            return keyName;
        }

        public void SetLocalizedPriceString(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }
    }

    internal class PsFishShopSlot : PsShopSlot
    {
        public int shipId { get; private set; }
        public bool isUnlocked { get; private set; }

        public PsFishShopSlot(SpDataModel data) : base(data)
        {
            isUnlocked = false;
            // The ship id is the Item record's iId, while slotId comes from the slot's own iId.
            shipId = data.Get<SpDataModel>("Item").Get<int>("iId");

            // Builds a new key map from KeynameSet, replacing the one the base constructor created
            // from the same data.
            if (data.Contains("KeynameSet"))
            {
                _platformInAPKeynames = new Dictionary<SpPlatform.Type, string>();
                IList<SpDataModel> platformsData = data.GetList("KeynameSet");
                for (int i = 0; i < platformsData.Count; i++)
                {
                    _platformInAPKeynames.Add((SpPlatform.Type)(platformsData[i].Get<int>("iGuidType")),
                        platformsData[i].Get<string>("sValue"));
                }
            }
        }

        public void Unlock()
        {
            isUnlocked = true;
        }
    }

    internal class PsVipShopSlot : PsShopSlot
    {
        public int vipId { get; private set; }

        public PsVipShopSlot(SpDataModel data) : base(data)
        {
            // vipId is the Item record's iId, separate from the slot's own id.
            SpDataModel itemData = data.Get<SpDataModel>("Item");
            vipId = itemData.Get<int>("iId");
        }
    }
}
