/*
 * Runs real-money purchases through a base class whose public methods each forward to an
 * overridable Do hook, with a web variant that buys through the hosting page. The base remembers
 * the slot passed to PurchaseItem until success, cancel or failure clears it. On success the base
 * asks the game to validate the receipt through on_need_fe_validate_purchase. The web variant
 * keeps its own copy of the slot, so its analytics events can still read it after the base copy is
 * cleared. It also tracks whether payment was reported before the payment window closed.
 */
using System;
using UnityEngine;
using Belvatix.Audio;
using Belvatix.Global;

namespace Belvatix.Platform
{
    using Debug = UnityEngine.Debug;

    class SpPmWeb : SpPurchaseManager
    {
        /// <summary>
        /// Set when the page reports a successful payment, so a later window close is not treated
        /// as a cancel. It is reset when a WebGL purchase starts.
        /// </summary>
        bool _waitPaymentEvent;
        ValbeZo.PsShopSlot _shopSlot;
        /// <summary>
        /// Does not call the base, so purchases are marked unavailable only for WebGL standalone.
        /// On any other platform the flag keeps whatever value it already had, which is false for a
        /// new instance.
        /// </summary>
        protected override void DoInit()
        {
            if(SpPlatformManager.sharedInstance.platformType == SpPlatform.Type.tGuidType_WEBGLSTANDALONE){
                isPurchasesAvailable = false;
            }
        }
        /// <summary>
        /// WebGL standalone sends the guid and the price count; every other platform sends only the
        /// slot id.
        /// </summary>
        protected override void DoPurchaseItemId(ValbeZo.PsShopSlot shopSlot, string guid = "")
        {
            _shopSlot = shopSlot;
            if(SpPlatformManager.sharedInstance.platformType == SpPlatform.Type.tGuidType_WEBGLSTANDALONE){
                _waitPaymentEvent = false;
                Debug.Log("BuyShopItem " + guid + " " + shopSlot.priceResCount);
                Application.ExternalCall("BuyShopItem", guid, shopSlot.priceResCount);
            }else{
                Application.ExternalCall("BuyShopItem", shopSlot.slotId);
            }

        }
        protected override void DoPurchaseSucess(string receipt, string definitionId, string transactionId)
        {
            Debug.Log("DoPurchaseSucess");
            // Skips the base handler, so no validation event is sent from here. Only the base slot
            // is cleared, and _shopSlot stays available for the validation analytics.
            shopSlot = null;
        }
        protected override void DoPurchaseCancel()
        {
            SpScriptSingleton<SpServerResponseWaiter>.sharedInstance.RequestHideDelayVisualization();
            // The base clears only its own slot, so _shopSlot is still available for the analytics
            // event below.
            base.DoPurchaseCancel();
            Debug.Log("Web DoPurchaseCancel PaymentUserCloseWindow");
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_real_money_purchase_cancel", 
                    "analytics_shop_slot", _shopSlot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS),
                    "analytics_purchase_failure_reason", "PaymentUserCloseWindow"
                );
        }
        protected override void DoPurchaseFail()
        {
            SpScriptSingleton<SpServerResponseWaiter>.sharedInstance.RequestHideDelayVisualization();
            base.DoPurchaseFail();
        }
        protected override void DoPaymentSuccess()
        {
            _waitPaymentEvent = true;
        }

        /// <summary>
        /// Closing the window without a prior payment success counts as a cancel; after a success
        /// it does nothing.
        /// </summary>
        protected override void DoPaymentWindowClosed()
        {
            if(!_waitPaymentEvent){
                DoPurchaseCancel();
            }
        }

        protected override void DoPaymentValidationSuccess() {
            Debug.Log("Web DoPaymentValidationSuccess");
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_real_money_purchase_success",
                "analytics_shop_slot", _shopSlot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS),
                "analytics_iso_currency_code", "USD",
                "analytics_localized_price", _shopSlot.priceResCount.ToString(),
                "count", _shopSlot.addQuantity
            );
        }

        protected override void DoPaymentValidationFail()
        {
            Debug.Log("Web DoPaymentValidationFail");
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_real_money_purchase_cancel",
                "analytics_shop_slot", _shopSlot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS),
                "analytics_purchase_failure_reason", "PaymentServerValidationFail"
            );
        }

    }

    abstract class SpPurchaseManager
    {
        protected ValbeZo.PsShopSlot shopSlot
        {
            get;
            set;
        }
        public bool isPurchasesAvailable
        {
            get;
            protected set;
        }
        protected SpPurchaseManager() { }

        public void Init()
        {
            DoInit();
        }

        /// <summary>
        /// Stores the slot before the hook runs, so DoPurchaseSucess can later read its resource
        /// type and id.
        /// </summary>
        public void PurchaseItem(ValbeZo.PsShopSlot shopSlot, string guid)
        {
            this.shopSlot = shopSlot;
            DoPurchaseItemId(shopSlot, guid);
        }

        public void RestorePurchases()
        {
            DoRestorePurchases();
        }

        public void PurchaseSucess(string receipt, string definitionId = "", string transactionId = "") {
            DoPurchaseSucess(receipt, definitionId, transactionId);
        }

        public void PurchaseCancel() {
            DoPurchaseCancel();
        }

        public void PurchaseFail() {
            DoPurchaseFail();
        }

        public void PaymentSuccess()
        {
            DoPaymentSuccess();
        }
        public void PaymentWindowClosed()
        {
            DoPaymentWindowClosed();
        }

        public void PaymentValidationSuccess()
        {
            DoPaymentValidationSuccess();
        }

        public void PaymentValidationFail()
        {
            DoPaymentValidationFail();
        }

        protected virtual void DoInit()
        {
            isPurchasesAvailable = true;
        }
        protected virtual void DoRestorePurchases()
        {
            Debug.Log("restore purchases is not implemented for current platform");
        }
        /// <summary>
        /// Sends the resource type, slot id, receipt and transaction id for validation, then clears
        /// the slot. shopSlot must still be set, because a success without a preceding PurchaseItem
        /// dereferences null.
        /// </summary>
        protected virtual void DoPurchaseSucess(string receipt, string definitionId, string transactionId)
        {
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_validate_purchase",
                "resource_type", shopSlot.addResType,
                "buyShopSlotId", shopSlot.slotId,
                "buyPurchaseParameters", receipt,
                "transactionId", transactionId
            );
            shopSlot = null;
        }
        protected virtual void DoPurchaseCancel() {
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_real_money_purchase_cancel", false);
            shopSlot = null;
        }

        protected virtual void DoPurchaseFail() {
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_real_money_purchase_fail", false);
            shopSlot = null;
        }

        protected virtual void DoPaymentSuccess()
        {
        }

        protected virtual void DoPaymentWindowClosed()
        {
        }

        protected virtual void DoPaymentValidationSuccess() { }

        protected virtual void DoPaymentValidationFail() { }

        protected abstract void DoPurchaseItemId(ValbeZo.PsShopSlot shopSlot, string guid = "");
    }


}
