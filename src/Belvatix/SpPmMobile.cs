/*
 * Connects the game's shop slots to Unity IAP. DoInit registers premium-currency slots as
 * consumables and real-money ship slots as non-consumables. The product id is always the slot's
 * iOS key, mapped to App Store and Google Play ids. Unity IAP then calls OnInitialized, which
 * stores the controller, copies localized prices into matching slots, and marks purchases
 * available. A purchase starts with InitiatePurchase. ProcessPurchase saves the product and passes
 * its receipt to PurchaseSucess. DoPurchaseSucess sends the receipt for server validation, and the
 * validation result handlers read the product saved earlier. Every lookup back from a product to a
 * slot compares the product id with the slot's iOS key.
 */
using System;
using Belvatix.Debug;
using Belvatix.Global;
using ValbeZo;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Belvatix.Platform
{
    class SpPmMobile : SpPurchaseManager, IStoreListener
    {
        /// <summary>
        /// Static, so every instance shares one store controller and extension provider. Once one
        /// instance initializes, DoInit on any instance returns early.
        /// </summary>
        private static IStoreController _storeController; 
        private static IExtensionProvider _storeExtensionProvider;

        /// <summary>
        /// The product from the most recent ProcessPurchase call. The validation success and
        /// failure handlers read its id and metadata, so they require a purchase to have been
        /// processed first.
        /// </summary>
        private Product _product;

        public SpPmMobile()
        {
        }

        protected override void DoInit()
        {
            if (IsInitialized()){
                SpDebug.Log("IAp","Already initialized");
                return;
            }

            SpDebug.Log("IAp","Do init");


            // Collects the product catalog. Nothing contacts the store until
            // UnityPurchasing.Initialize runs below.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            var slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.MONEY_PREMIUM);

            for(int i = 0; i < slots.Count; i++)
            {
                PsShopSlot slot = slots[i];
                // The iOS key is used as the cross-store product id, so every other lookup must
                // also use the iOS key, not the current platform's key.
                builder.AddProduct(slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS), ProductType.Consumable, new IDs(){
                    { slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS), "AppleAppStore" },
                    { slot.GetPlatformKey(SpPlatform.Type.tGuidType_ANDROID), "GooglePlay" }
                });
                SpDebug.Log("IAp", "AddProduct " + slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) + "  PlatformKey " + slot.GetPlatformKey(Belvatix.Global.SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType));
            }

            slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.SHIP);

            for(int i = 0; i < slots.Count; i++)
            {
                PsShopSlot slot = slots[i];
                // Only ship slots priced in real money are store products. Other ship slots are
                // left out of the catalog.
                if (slot.priceResType == ResourceType.MONEY_REAL){
                    builder.AddProduct(slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS), ProductType.NonConsumable, new IDs(){
                        { slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS), "AppleAppStore" },
                        { slot.GetPlatformKey(SpPlatform.Type.tGuidType_ANDROID), "GooglePlay" }
                    });
                    SpDebug.Log("IAp", "AddProduct " + slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) + "  PlatformKey " + slot.GetPlatformKey(Belvatix.Global.SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType));
                }
            }

            SpDebug.Log("IAp","Try initialize");
            // Asynchronous. The outcome arrives through OnInitialized or OnInitializeFailed, and
            // until OnInitialized runs, IsInitialized stays false.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Looks up the product by the slot's iOS key and ignores guid. On every failure path here
        /// the problem is only logged: exceptions are not rethrown and PurchaseFail is not called.
        /// </summary>
        protected override void DoPurchaseItemId(PsShopSlot shopSlot, string guid = "")
        {
            try{
                if (IsInitialized())
                {
                    Product product = _storeController.products.WithID(shopSlot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS));

                    if (product != null && product.availableToPurchase)
                    {
                        SpDebug.Log("IAp", string.Format ("Purchasing product asychronously: '{0}'", product.definition.id));
                        // The result arrives later through ProcessPurchase or OnPurchaseFailed.
                        _storeController.InitiatePurchase (product);
                    }
                    else
                    {
                        SpDebug.Log("IAp", "BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    }
                }
                else
                {
                    SpDebug.Log("IAp","BuyProductID FAIL. Not initialized.");
                }
            }catch(Exception ex)
            {
                SpDebug.Log("IAp","BuyProductID: FAIL. Exception during purchase. " + ex);
            }
        }

        protected override void DoRestorePurchases()
        {
            if (!IsInitialized())
            {
                SpDebug.Log("IAp","RestorePurchases FAIL. Not initialized.");
                return;
            }

            // Transaction restore runs only on the iPhone and macOS players. Everywhere else the
            // request is only logged.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                SpDebug.Log("IAp","RestorePurchases started ...");

                var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
                // The callback only logs the result. Restored purchases are delivered to
                // ProcessPurchase like new ones.
                apple.RestoreTransactions((result) => {
                    SpDebug.Log("IAp","RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            else
            {
                SpDebug.Log("IAp","RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// Sends the receipt for server validation. The slot comes from the inherited shopSlot when
        /// one is pending; otherwise it is found from the product id.
        /// </summary>
        protected override void DoPurchaseSucess(string receipt, string definitionId, string transactionId)
        {
            // send event for processing purchase on server end
            SpDebug.Log("IAp", "DoPurchaseSucess " + receipt + " " + definitionId + " " + transactionId);

            if (shopSlot != null)
            {
                SpDebug.Log("IAp", "DoPurchaseSucess shopSlot != null");
                Belvatix.Global.SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_validate_purchase", "resource_type", shopSlot.addResType,
                    "buyShopSlotId", shopSlot.slotId, "buyPurchaseParameters", receipt, "transactionId", transactionId);
                // Cleared so that a later purchase does not reuse this slot.
                shopSlot = null;
            }
            else
            {

                SpDebug.Log("IAp", "DoPurchaseSucess shopSlot == null");

                // No slot is pending, so the slot is found by matching the product id against each
                // iOS key. The first match in each list sends one validation event.
                var slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.MONEY_PREMIUM);

                for(int i = 0; i < slots.Count; i++)
                {
                    PsShopSlot slot = slots[i];
                    if (slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) == definitionId)
                    {
                        Belvatix.Global.SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_validate_purchase", "resource_type", slot.addResType,
                        "buyShopSlotId", slot.slotId, "buyPurchaseParameters", receipt, "transactionId", transactionId);
                        break;
                    }
                }

                slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.SHIP);

                for(int i = 0; i < slots.Count; i++)
                {
                    PsShopSlot slot = slots[i];
                    if (slot.priceResType == ResourceType.MONEY_REAL && slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) == definitionId)
                    {
                        Belvatix.Global.SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_validate_purchase", "resource_type", slot.addResType,
                        "buyShopSlotId", slot.slotId, "buyPurchaseParameters", receipt, "transactionId", transactionId);
                        break;
                    }
                }
            }
        }

        protected override void DoPaymentValidationSuccess ()
        {
            // Clears the store's transaction log, then finds the slot for the saved product.
            UnityEngine.Purchasing.UnityPurchasing.ClearTransactionLog();
            SpDebug.Log ("IAp", "PaymentValidationSuccess id:" + _product.definition.id);

            PsShopSlot slotPremiumCurrency = null;
            var slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.MONEY_PREMIUM);

            for(int i = 0; i < slots.Count; i++)
            {
                PsShopSlot slot = slots[i];
                if (slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) == _product.definition.id)
                {
                    slotPremiumCurrency = slot;
                    break;
                }
            }

            // The ship search runs after the premium search and overwrites the result, so a ship
            // slot wins if both lists match the id.
            slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.SHIP);

            for(int i = 0; i < slots.Count; i++)
            {
                PsShopSlot slot = slots[i];
                if (slot.priceResType == ResourceType.MONEY_REAL && slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) == _product.definition.id)
                {
                    slotPremiumCurrency = slot;
                    break;
                }
            }


            if (slotPremiumCurrency != null) {
                // Only fish slots are unlocked here. For every matched slot the purchase is
                // reported to analytics with the store's currency and localized price.
                if(slotPremiumCurrency is PsFishShopSlot){
                    ((PsFishShopSlot)slotPremiumCurrency).Unlock();
                    Belvatix.Global.SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_slot_unlocked", false);
                }
                Belvatix.Global.SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_real_money_purchase_success", "analytics_shop_slot", _product.definition.id, "analytics_iso_currency_code",
                    _product.metadata.isoCurrencyCode, "analytics_localized_price", _product.metadata.localizedPrice.ToString(), "count", slotPremiumCurrency.addQuantity);
            } else {
                SpDebug.Log("IAp", "ShopSlot not found!");
            }
        }

        protected override void DoPaymentValidationFail ()
        {
            // Reports the saved product as cancelled, then runs the shared failure path.
            Belvatix.Global.SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_real_money_purchase_cancel", "analytics_shop_slot", _product.definition.id, "analytics_purchase_failure_reason", "PaymentServerValidationFail");
            PurchaseFail();
        }

        private  bool IsInitialized()
        {
            // Both references are set together in OnInitialized, so checking both matches that
            // single assignment point.
            return _storeController != null && _storeExtensionProvider != null;
        }

        #region IStoreListener
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            SpDebug.Log("IAp","OnInitialized: PASS");
            _storeController = controller;
            _storeExtensionProvider = extensions;

            // Refreshes the Apple app receipt. On success the receipt is logged, and the failure
            // callback does nothing.
            extensions.GetExtension<IAppleExtensions>().RefreshAppReceipt(
                (receipt) => { SpDebug.Log("IAp", "Refresh App receipt " + receipt); },
                () => { }
            );

            // For each store product, copies the localized price string into the matching premium
            // slot and the matching real-money ship slot, stopping at the first match in each
            // list.
            foreach (Product item in controller.products.all)
            {
                SpDebug.Log("IAp", "definition.id "  + item.definition.id + " storeSpecificId " + item.definition.storeSpecificId + " type " + item.definition.type);
                SpDebug.Log("IAp", "metadata.localizedTitle "  + item.metadata.localizedTitle + " isoCurrencyCode " + item.metadata.isoCurrencyCode + " localizedDescription " + item.metadata.localizedDescription + " localizedPrice " + item.metadata.localizedPrice + " localizedPriceString " + item.metadata.localizedPriceString);

                var slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.MONEY_PREMIUM);

                for(int i = 0; i < slots.Count; i++)
                {
                    PsShopSlot slot = slots[i];
                    if (slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) == item.definition.id)
                    {
                        slot.SetLocalizedPriceString(item.metadata.localizedPriceString);
                        break;
                    }
                }

                slots = Belvatix.Global.SpScriptSingleton<PsConfigurations>.sharedInstance.GetSlots(ResourceType.SHIP);

                for(int i = 0; i < slots.Count; i++)
                {
                    PsShopSlot slot = slots[i];
                    if (slot.priceResType == ResourceType.MONEY_REAL && slot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS) == item.definition.id)
                    {
                        slot.SetLocalizedPriceString(item.metadata.localizedPriceString);
                        break;
                    }
                }
            }
            // Set only after the prices are filled in, so the shop can show store prices as soon
            // as purchases are available.
            isPurchasesAvailable = true;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            SpDebug.Log("IAp","OnInitializeFailed InitializationFailureReason:"+error);
            // Store references stay null, so later calls keep taking their not-initialized paths.
            isPurchasesAvailable = false;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            SpDebug.Log("IAp", "transactionID "  + args.purchasedProduct.transactionID + " definition.id " + args.purchasedProduct.definition.id + " storeSpecificId " + args.purchasedProduct.definition.storeSpecificId + " type " + args.purchasedProduct.definition.type + " hasReceipt " + args.purchasedProduct.hasReceipt + " receipt " + args.purchasedProduct.receipt);
            SpDebug.Log("IAp", "metadata.localizedTitle "  + args.purchasedProduct.metadata.localizedTitle + " isoCurrencyCode " + args.purchasedProduct.metadata.isoCurrencyCode + " localizedDescription " + args.purchasedProduct.metadata.localizedDescription + " localizedPrice " + args.purchasedProduct.metadata.localizedPrice + " localizedPriceString " + args.purchasedProduct.metadata.localizedPriceString  );
            // Saved for DoPaymentValidationSuccess and DoPaymentValidationFail, which run after
            // the server answers.
            this._product = args.purchasedProduct;
            PurchaseSucess(args.purchasedProduct.receipt, args.purchasedProduct.definition.id, args.purchasedProduct.transactionID);

            // Complete tells Unity IAP the transaction is finished now, before server validation,
            // so the store will not deliver it again.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            SpDebug.Log("IAp",string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
            // Reports the cancellation with the store's reason text, then runs the shared failure
            // path.
            Belvatix.Global.SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_real_money_purchase_cancel", "analytics_shop_slot", product.definition.id, "analytics_purchase_failure_reason", failureReason.ToString());
            PurchaseFail();
        }
        #endregion
    }
}
