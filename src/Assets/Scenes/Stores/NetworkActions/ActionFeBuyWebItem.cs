/*
 * Web shop purchase that sends the shop type as an integer under iShopType and the item id under
 * iSlotId. It accepts only a reply named CFEServerActionBuyWebItem.
 */
using Belvatix.Network;

namespace ValbeZo
{
    public class ActionFeBuyWebItem : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionBuyWebItem";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeBuyWebItem(ResourceType shopType, int itemId)
            : base("CClientActionBuyWebItem", true)
        {
            // The enum is cast to int, so the value sent follows ResourceType's numbering.
            data.Add<int>("iShopType", (int)shopType);
            data.Add<int>("iSlotId", itemId);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
