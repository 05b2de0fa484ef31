/*
 * Request for the rating position that sends no fields. Its reply check is an ordinal,
 * case-sensitive comparison of the reply name with CFEServerActionGetRatingPos.
 */
using Belvatix.Network;

namespace ValbeZo
{
    public class ActionFeGetRatingPos : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetRatingPos";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeGetRatingPos()
            : base("CClientActionGetRatingPos", true)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
