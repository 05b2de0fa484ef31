/*
 * Premium purchase that sends receipt and transaction id strings alongside the same iShopType and
 * iSlotId fields the shop purchase uses.
 */
using Belvatix;
using Belvatix.Network;

namespace ValbeZo
{
    public class ActionFeBuyPremiumItem : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionBuyPremiumItem";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeBuyPremiumItem(ResourceType shopType, int itemId, string receipt, string transactionId)
            : base("CClientActionBuyPremiumItem", true)
        {
            data.Add<int>("iShopType", (int) shopType);
            data.Add<int>("iSlotId", itemId);
            // The receipt and transaction id are passed through unchanged. Nothing here validates,
            // trims or rejects them, including null values.
            data.Add<string>("sReceipt", receipt);
            data.Add<string>("sTransactionId", transactionId);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
