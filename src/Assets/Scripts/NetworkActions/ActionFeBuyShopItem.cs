/*
 * Shop purchase that sends the shop type cast to its integer value under iShopType and the item id
 * under iSlotId.
 */
using Belvatix;
using Belvatix.Network;

namespace ValbeZo
{
    public class ActionFeBuyShopItem : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionBuyShopItem";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeBuyShopItem(ResourceType shopType, int itemId)
            : base("CClientActionBuyShopItem", true)
        {
            data.Add<int>("iShopType", (int) shopType);
            data.Add<int>("iSlotId", itemId);
        }

        /// <summary>
        /// Only a reply named CFEServerActionBuyShopItem matches, so replies to premium or web
        /// purchases are never taken for this one.
        /// </summary>
        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
