/*
 * Editor purchase manager. Every purchase request reports success at once, with empty receipt,
 * product and transaction strings.
 */
using ValbeZo;

namespace Belvatix.Platform
{
    class SpPmEditor : SpPurchaseManager
    {
        public SpPmEditor()
        {
        }

        protected override void DoPurchaseItemId(PsShopSlot shopSlot, string guid = "")
        {
            PurchaseSucess(string.Empty, string.Empty, string.Empty);
        }
    }
}
