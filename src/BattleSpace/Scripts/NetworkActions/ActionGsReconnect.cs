/*
 * Game-server reconnect request carrying the session guid. It sends the same request name as
 * ActionFeReconnect and is distinguished only by accepting CGSServerActionReconnect.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionGsReconnect : SpAction
    {
        public static readonly string ExpectedReply = "CGSServerActionReconnect";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsReconnect(string sessionGuid) : base("CClientActionReconnect", true)
        {
            data.Add<string>("sSessionGuid", sessionGuid);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
