/*
 * Shop configuration request. It turns any number of ResourceType values into one string of their
 * integer values, each followed by a semicolon, and sends it under sDataTypes.
 */
using System.Text;
using Belvatix.Network;
using UnityEngine;

namespace ValbeZo
{
    internal class ActionsFeGetShopConfiguration : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetShopConf";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionsFeGetShopConfiguration(params ResourceType[] shopTypes)
            : base("CClientActionGetShopConf", false)
        {
            StringBuilder str = new StringBuilder();
            // Types with values 1 and 3 give "1;3;", and no arguments give an empty string.
            // Duplicates are kept, in call order.
            foreach (ResourceType shopType in shopTypes)
            {
                str.Append(((int)shopType) + ";");
            }
            data.Add<string>("sDataTypes", str.ToString());
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
