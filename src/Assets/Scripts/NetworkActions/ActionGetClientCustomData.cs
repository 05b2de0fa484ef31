/*
 * Request for the client's stored custom data that sends no payload. The reply is recognised only
 * by the exact name CFEServerActionGetCustomData.
 */
using Belvatix.Network;

namespace ValbeZo
{
    public class ActionGetClientCustomData : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetCustomData";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGetClientCustomData() : base("CClientActionGetCustomData", false)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
