/*
 * Rating request with no payload. It matches only a reply whose name equals
 * CFEServerActionGetRating exactly, so a longer name such as CFEServerActionGetRatingPos does not
 * match.
 */
using Belvatix.Network;

namespace ValbeZo
{
    public class ActionFeGetRating : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetRating";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeGetRating()
            : base("CClientActionGetRating", true)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
