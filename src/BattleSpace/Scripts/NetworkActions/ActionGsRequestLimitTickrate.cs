/*
 * Asks for a tick-rate limit by sending the requested maximum under iMaxTickRate. The value is
 * forwarded unchecked, so zero or negative numbers go out as given.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionGsRequestLimitTickrate : SpAction
    {
        public static readonly string ExpectedReply = "NO_RESPONCE";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsRequestLimitTickrate(int limitToRequest) : base("CRoomActionLimitTickRate", false)
        {
            data.Add<int>("iMaxTickRate", limitToRequest);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
