/*
 * Finish request that sends CRoomActionForcedFinishGame with no payload. It expects a reply named
 * NO_RESPONCE, matched by exact name.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionGsRequestFinishGame : SpAction
    {
        public static readonly string ExpectedReply = "NO_RESPONCE";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsRequestFinishGame() : base("CRoomActionForcedFinishGame", false)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
