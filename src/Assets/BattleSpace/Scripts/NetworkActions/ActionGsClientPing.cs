/*
 * Ping action that sends the client's averaged ping as fPing and accepts only a reply named
 * CGSServerActionPing.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionGsClientPing : SpAction
    {
        public static readonly string ExpectedReply = "CGSServerActionPing";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsClientPing(float averagePing) : base("CRoomActionPing", true)
        {
            // The float goes out as passed, with no rounding or range check.
            data.Add<float>("fPing", averagePing);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
