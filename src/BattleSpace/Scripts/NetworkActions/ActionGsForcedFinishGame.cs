/*
 * Forced-finish action with no payload. Its expected reply is the name NO_RESPONCE, so only a
 * reply carrying exactly that name passes IsExpectedReply.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionGsForcedFinishGame : SpAction
    {
        public static readonly string ExpectedReply = "NO_RESPONCE";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsForcedFinishGame() : base("CRoomActionForcedFinishGame", false)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
