/*
 * Front-end reconnect request that carries the session guid under sSessionGuid.
 */
using Belvatix;
using Belvatix.Network;

namespace ValbeZo
{
    class ActionFeReconnect : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionReconnect";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeReconnect(string sessionGuid) : base("CClientActionReconnect", false)
        {
            data.Add<string>("sSessionGuid", sessionGuid);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            // ActionGsReconnect sends the same request name, so this reply name is what tells the
            // two apart.
            return reply.name == ExpectedReply;
        }
    }
}
