/*
 * Drives the shop through simulated button presses and timed world runs, then checks the top
 * screen, label texts and the profile the server sends back. Press and Text come from LobbyTests,
 * and every test starts from a fresh login. The failed-purchase tests expect 500 coins, so that is
 * the starting balance they assume. Unlocking a fish leaves 200 (a price of 300), and VIP bought
 * with coins leaves 400 (a price of 100).
 */
using Belvatix.Global;
using Belvatix.Network;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using ValbeZo;
using Xunit;
using static Game.Tests.LobbyTests;

namespace Game.Tests
{
    /// <summary>Jobs 8, 9, 30: unlocking a fish, the shop, purchases with coins and with real money.</summary>
    public class ShopTests
    {
        /// <summary>Asks the front-end for the profile and waits for its answer.</summary>
        static PsPlayerProfile ServerProfile()
        {
            // The flag is captured by the handler below; the subscription must exist before the
            // update is requested, or a reply that arrives during the run would go unnoticed and
            // RunUntil would never finish.
            bool updated = false;
            SpEventDispatcher.sharedInstance.Subscribe("on_profile_updated", p => updated = true);
            PsProfileManager.sharedInstance.NeedUpdateProfile();
            GameWorld.RunUntil(() => updated);
            // The profile is read only after the update event, so it holds the server's values
            // rather than any local guess.
            return PsProfileManager.sharedInstance.currProfile;
        }

        /// <summary>
        /// Opens the VIP shop from the lobby and fails the test at once if another screen ends up
        /// on top after a tenth of a second.
        /// </summary>
        static void OpenVipShop()
        {
            Press("Vip/BtnVip");
            GameWorld.Run(0.1f);
            Assert.Equal(PsUiScreen.Type.Shop, GameWorld.Top.type);
        }

        /// <summary>
        /// The slot is an index into the PsShopItem components in child order. Press must report
        /// true, so a disabled or missing Buy button fails here rather than silently later.
        /// </summary>
        static void Buy(int slot)
        {
            Assert.True(GameWorld.Top.GetComponentsInChildren<PsShopItem>()[slot].transform.Find("BtnBuy").GetComponent<Button>().Press());
        }

        [Fact]
        public void UnlockingAFishWithEnoughCoinsPaysTheServerAndMakesItPlayable()
        {
            GameWorld.LogInNew();
            // One step right selects the next fish, which a new account has not unlocked, so the
            // play button offers Unlock instead of Play.
            Press("Fishes/ArrowRight");
            GameWorld.Run(0.5f);
            Assert.Equal("Unlock", Text("BtnPlay/Label"));
            Press("BtnPlay");
            // The label turns to Play only once the unlock has gone through, so waiting on it
            // orders the later profile check after the purchase.
            GameWorld.RunUntil(() => Text("BtnPlay/Label") == "Play");
            Assert.Equal(200, ServerProfile().coinCount);
            // The slot at index 1 of the SHIP list must now be unlocked in the shared
            // configuration as well as on screen.
            Assert.True(((PsFishShopSlot)PsConfigurations.sharedInstance.GetSlots(ResourceType.SHIP)[1]).isUnlocked);
        }

        [Fact]
        public void WithoutEnoughCoinsTheCoinShopOpensAtAPackThatCoversThePrice()
        {
            GameWorld.LogInNew();
            OpenVipShop();
            // The first purchase must reach the confirm dialog, and pressing OK spends coins so
            // that the balance falls below the next item's price.
            Buy(1);
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.BuyConfirm);
            Press("BtnOk");
            // Slot 2 now costs more than the coins left, so the coin shop appears in place of a
            // confirm dialog.
            Buy(2);
            GameWorld.Run(0.2f);
            Assert.Equal("Coins", Text("Title"));
            // The scroll view is read through a private field, and the halfway position is where
            // the test expects the pack that covers the price.
            Assert.Equal(0.5f, ((ScrollRect)GameWorld.GetField(GameWorld.Top, "_scrollRect")).horizontalNormalizedPosition);

            Press("BtnBack");
            // After the slot-1 purchase the balance no longer covers the fish either, so Play is
            // expected to lead to the coin shop again.
            Press("Fishes/ArrowRight");
            GameWorld.Run(0.5f);
            Press("BtnPlay");
            GameWorld.Run(0.2f);
            Assert.Equal(PsUiScreen.Type.Shop, GameWorld.Top.type);
            Assert.Equal("Coins", Text("Title"));
        }

        [Fact]
        public void VipBoughtWithCoinsShowsBuyConfirmAndTheVipTimer()
        {
            GameWorld.LogInNew();
            OpenVipShop();
            Buy(0);
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.BuyConfirm);
            // The confirm dialog names the length of the purchase before anything is spent.
            Assert.Equal("VIP for 1 day", Text("VipText"));
            Press("BtnOk");
            // Waiting on isVip ties the next checks to the server's reply instead of to a fixed
            // delay.
            GameWorld.RunUntil(() => PsProfileManager.sharedInstance.currProfile.isVip);
            GameWorld.Run(0.1f);
            // The timer counts down from one day, so a run that has ticked past the hour may show
            // 23 instead of 24; either is accepted.
            Assert.Matches(@"^VIP 2[34]:\d\d:\d\d$", Text("VipPanel/VipTimer/Text"));
            Assert.Equal("400", Text("Coins"));
            Press("BtnBack");
            // After leaving the shop, the lobby header shows the same timer and the crown.
            Assert.Matches(@"^VIP 2[34]:\d\d:\d\d$", Text("Header/VipTimer/Text"));
            Assert.True(GameWorld.Top.transform.Find("Header/Crown").gameObject.activeSelf);
        }

        [Fact]
        public void RealMoneyWithTheUnpaidStoreFailsAndChangesNothing()
        {
            GameWorld.LogInNew();
            // Real-money buttons only work once the store reports purchases available, so pressing
            // earlier would test the wrong path.
            GameWorld.RunUntil(() => Belvatix.Platform.SpPlatformManager.sharedInstance.currPurchaseManager.isPurchasesAvailable);
            int failures = 0;
            SpEventDispatcher.sharedInstance.Subscribe("on_real_money_purchase_fail", p => failures++);
            Press("Header/BtnCoins");
            Buy(0);
            GameWorld.Run(0.2f);
            // With the store unpaid, slot 0 of the coin shop fails exactly once and leaves the
            // shop on top.
            Assert.Equal(1, failures);
            Assert.Equal(PsUiScreen.Type.Shop, GameWorld.Top.type);
            Press("BtnBack");

            // The fish to the left is unlocked with real money here, so Play goes through the
            // store and fails a second time.
            Press("Fishes/ArrowLeft");
            GameWorld.Run(0.5f);
            Press("BtnPlay");
            GameWorld.Run(0.2f);
            Assert.Equal(2, failures);
            Assert.Equal("Unlock", Text("BtnPlay/Label"));
            // Neither failure may reach the server, so the balance stays at the starting 500.
            Assert.Equal(500, ServerProfile().coinCount);
        }

        [Fact]
        public void PaidStoreReceiptIsRefusedByTheServersValidation()
        {
            GameWorld.LogInNew();
            GameWorld.RunUntil(() => Belvatix.Platform.SpPlatformManager.sharedInstance.currPurchaseManager.isPurchasesAvailable);
            SpAction validation = null;
            // Keeps the server's reply to the premium purchase so the test can read its success
            // flag.
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_buy_premium_shop_item", p => validation = p.GetValue<SpAction>("reply"));
            // The store is switched to report payments as made, and the finally block switches it
            // back even when the wait throws, so later tests still see an unpaid store.
            UnityPurchasing.SetPaidForTest(true);
            try
            {
                Press("Header/BtnCoins");
                Buy(0);
                GameWorld.RunUntil(() => validation != null);
            }
            finally
            {
                UnityPurchasing.SetPaidForTest(false);
            }
            // The store accepted the payment, but the server's validation refuses the receipt, so
            // no coins are added.
            Assert.False(validation.data.Get<bool>("bSuccess"));
            GameWorld.Run(0.2f);
            Assert.Equal(PsUiScreen.Type.Shop, GameWorld.Top.type);
            Assert.Equal(500, ServerProfile().coinCount);
        }
    }
}
