/*
 * Game-finished notice with no payload whose expected reply name is NO_RESPONCE. IsExpectedReply
 * is true only for a reply carrying exactly that name.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionGsClientFinishedGame : SpAction
    {
        public static readonly string ExpectedReply = "NO_RESPONCE";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsClientFinishedGame() : base("CRoomActionGameFinished", false)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
