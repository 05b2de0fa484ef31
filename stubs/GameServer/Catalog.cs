// Stand-in for the game's servers: the game and shop configuration (3 fish, VIP, coin packs) that the front-end sends.
using System;
using System.Collections.Generic;
using Belvatix;

namespace GameServer
{
    /// <summary>Resource types and configuration types, numbered as the client numbers them (PsGameTypes.cs).</summary>
    static class Res
    {
        public const int Ship = (int)ValbeZo.ResourceType.SHIP, Vip = (int)ValbeZo.ResourceType.VIP, Coins = (int)ValbeZo.ResourceType.MONEY_PREMIUM, RealMoney = (int)ValbeZo.ResourceType.MONEY_REAL, CoinId = (int)ValbeZo.ResourceType.COIN_ID;
        public const int ConfShips = 0, ConfVips = 1, ConfStatistics = 2, ConfResources = 3;
    }

    /// <summary>A shop slot: what it costs and what it gives.</summary>
    class Slot
    {
        public int Id, ShopType, PriceType, Price, ItemType, Quantity, ItemId;
        public string ProductKey;   // store product key, for the slots paid with real money
    }

    /// <summary>A fish (a "ship" for the servers).</summary>
    class FishDef
    {
        public int Id, FakeMass, FakeSpeed, FakeGlue, MaxFuel, InitialMass;
        public string Name;
        public string[] Boosts;
    }

    static class Catalog
    {
        public const int StartCoins = 500;
        public const int PingInterval = 2, RangeReportInterval = 10, GamesBeforeRename = 3, TimeToShowAds = 300;
        public static readonly int[] PingRanges = { 50, 100, 200, -1 };
        public static readonly int[] StorePlatforms = { 8, 10, 11 };   // iOS, Android, Editor (SpPlatform.Type)

        public static readonly FishDef[] Fish =
        {
            new FishDef { Id = 1, Name = "Piranha", FakeMass = 40, FakeSpeed = 80, FakeGlue = 50, MaxFuel = 100, InitialMass = 100, Boosts = new[] { "CShipBoostAccelerator" } },
            new FishDef { Id = 2, Name = "Shark", FakeMass = 60, FakeSpeed = 65, FakeGlue = 60, MaxFuel = 120, InitialMass = 120, Boosts = new[] { "CShipBoostAccelerator", "CShipBoostMagnetism" } },
            new FishDef { Id = 3, Name = "Catfish", FakeMass = 80, FakeSpeed = 55, FakeGlue = 70, MaxFuel = 150, InitialMass = 140, Boosts = new[] { "CShipBoostInvisibility", "CShipBoostElectricShock" } },
        };

        public static readonly Slot[] Slots =
        {
            new Slot { Id = 1, ShopType = Res.Ship, PriceType = Res.Coins, Price = 0, ItemType = Res.Ship, Quantity = 1, ItemId = 1 },
            new Slot { Id = 2, ShopType = Res.Ship, PriceType = Res.Coins, Price = 300, ItemType = Res.Ship, Quantity = 1, ItemId = 2 },
            new Slot { Id = 3, ShopType = Res.Ship, PriceType = Res.RealMoney, Price = 199, ItemType = Res.Ship, Quantity = 1, ItemId = 3, ProductKey = "com.example.game.fish3" },
            new Slot { Id = 1, ShopType = Res.Vip, PriceType = Res.Coins, Price = 100, ItemType = Res.Vip, Quantity = 86400, ItemId = 1 },
            new Slot { Id = 2, ShopType = Res.Vip, PriceType = Res.Coins, Price = 500, ItemType = Res.Vip, Quantity = 7 * 86400, ItemId = 2 },
            new Slot { Id = 3, ShopType = Res.Vip, PriceType = Res.Coins, Price = 1500, ItemType = Res.Vip, Quantity = 30 * 86400, ItemId = 3 },
            new Slot { Id = 1, ShopType = Res.Coins, PriceType = Res.RealMoney, Price = 99, ItemType = Res.Coins, Quantity = 500, ItemId = 1, ProductKey = "com.example.game.coins500" },
            new Slot { Id = 2, ShopType = Res.Coins, PriceType = Res.RealMoney, Price = 499, ItemType = Res.Coins, Quantity = 3000, ItemId = 2, ProductKey = "com.example.game.coins3000" },
            new Slot { Id = 3, ShopType = Res.Coins, PriceType = Res.RealMoney, Price = 999, ItemType = Res.Coins, Quantity = 10000, ItemId = 3, ProductKey = "com.example.game.coins10000" },
        };

        public static FishDef FishById(int id)
        {
            return Array.Find(Fish, f => f.Id == id);
        }

        /// <summary>A slot by the type of what it gives and its id (ids count from 1 in each shop, as the client's icons do).</summary>
        public static Slot SlotById(int shopType, int id)
        {
            return Array.Find(Slots, s => s.ItemType == shopType && s.Id == id);
        }

        /// <summary>The ints of a "0;1;2;" list, in its order.</summary>
        public static List<int> Ints(string list)
        {
            List<int> values = new List<int>();
            foreach (string part in list.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int value;
                if (int.TryParse(part.Trim(), out value))
                {
                    values.Add(value);
                }
            }
            return values;
        }

        /// <summary>CFEServerActionGetGameConf: one DataType item per asked ConfType, in the asked order.</summary>
        public static Msg GameConf(string confTypes)
        {
            List<SpDataModel> items = new List<SpDataModel>();
            foreach (int type in Ints(confTypes))
            {
                SpDataModel item = new SpDataModel("DataType");
                item.Add("iType", type);
                if (type == Res.ConfShips)
                {
                    List<SpDataModel> ships = new List<SpDataModel>();
                    foreach (FishDef fish in Fish)
                    {
                        SpDataModel ship = new SpDataModel("Ship");
                        ship.Add("iId", fish.Id);
                        ship.Add("iFakeInitialMass", fish.FakeMass);
                        ship.Add("iFakeInitialSpeed", fish.FakeSpeed);
                        ship.Add("iFakeInitialGlueSpeed", fish.FakeGlue);
                        ship.Add("iMaxFuel", fish.MaxFuel);
                        List<SpDataModel> boosts = new List<SpDataModel>();
                        foreach (string boost in fish.Boosts)
                        {
                            SpDataModel model = new SpDataModel("Boost");
                            model.Add("sClassName", boost);
                            boosts.Add(model);
                        }
                        ship.Add("BoostSet", boosts);
                        ships.Add(ship);
                    }
                    item.Add("ShipSet", ships);
                }
                else if (type == Res.ConfVips)
                {
                    List<SpDataModel> vips = new List<SpDataModel>();
                    foreach (Slot slot in Slots)
                    {
                        if (slot.ItemType == Res.Vip)
                        {
                            SpDataModel vip = new SpDataModel("Vip");
                            vip.Add("iId", slot.ItemId);
                            vip.Add("iDuration", slot.Quantity);
                            vips.Add(vip);
                        }
                    }
                    item.Add("VipSet", vips);
                }
                else if (type == Res.ConfStatistics)
                {
                    item.Add("iPingInterval", PingInterval);
                    item.Add("iRangeReportInterval", RangeReportInterval);
                    List<SpDataModel> ranges = new List<SpDataModel>();
                    for (int i = 0; i < PingRanges.Length; i++)
                    {
                        SpDataModel range = new SpDataModel("Range");
                        range.Add("iOrder", i + 1);
                        range.Add("iTime", PingRanges[i]);
                        ranges.Add(range);
                    }
                    item.Add("RangeSet", ranges);
                }
                else if (type == Res.ConfResources)
                {
                    item.Add("iNumberGamesShowWindowRename", GamesBeforeRename);
                    item.Add("iTimeToShowAds", TimeToShowAds);
                }
                items.Add(item);
            }
            return new Msg("CFEServerActionGetGameConf").With("DataTypeSet", items);
        }

        /// <summary>CFEServerActionGetShopConf: one DataType item per asked ResourceType with its SlotSet.</summary>
        public static Msg ShopConf(string dataTypes)
        {
            List<SpDataModel> items = new List<SpDataModel>();
            foreach (int type in Ints(dataTypes))
            {
                List<SpDataModel> slots = new List<SpDataModel>();
                foreach (Slot slot in Slots)
                {
                    if (slot.ShopType == type)
                    {
                        slots.Add(SlotModel(slot));
                    }
                }
                SpDataModel item = new SpDataModel("DataType");
                item.Add("iType", type);
                item.Add("SlotSet", slots);
                items.Add(item);
            }
            return new Msg("CFEServerActionGetShopConf").With("DataTypeSet", items);
        }

        private static SpDataModel SlotModel(Slot slot)
        {
            SpDataModel model = new SpDataModel("Slot");
            model.Add("iId", slot.Id);
            SpDataModel price = new SpDataModel("Price");
            price.Add("iResourceType", slot.PriceType);
            price.Add("iQuantity", slot.Price);
            model.Add("Price", price);
            SpDataModel item = new SpDataModel("Item");
            item.Add("iResourceType", slot.ItemType);
            item.Add("iQuantity", slot.Quantity);
            item.Add("iId", slot.ItemId);
            model.Add("Item", item);
            if (slot.ProductKey != null)
            {
                List<SpDataModel> keys = new List<SpDataModel>();
                foreach (int platform in StorePlatforms)
                {
                    SpDataModel key = new SpDataModel("Keyname");
                    key.Add("iGuidType", platform);
                    key.Add("sValue", slot.ProductKey);
                    keys.Add(key);
                }
                model.Add("KeynameSet", keys);
            }
            return model;
        }
    }
}
