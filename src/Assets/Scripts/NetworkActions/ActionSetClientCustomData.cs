/*
 * Stores custom data by sending the given string under sCustomData and matching the reply by exact
 * name.
 */
using Belvatix.Network;

namespace ValbeZo
{
    public class ActionSetClientCustomData : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionSetCustomData";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionSetClientCustomData(string customDataString) : base("CClientActionSetCustomData", false)
        {
            // The generic argument is inferred from the string, so this call is the same as
            // Add<string>, the form the other actions use.
            data.Add("sCustomData",customDataString);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
