/*
 * Deferred-message request that sends no fields. It accepts only a reply named exactly
 * CFEServerActionGetDeferredMessage.
 */
using Belvatix.Network;

namespace ValbeZo
{
    internal class ActionsFeGetDefferedMessage : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetDeferredMessage";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionsFeGetDefferedMessage() : base("CClientActionGetDeferredMessage", false)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
