/*
 * Client statistics request whose payload is a single sDataTypes string. Its reply is recognised
 * by an exact name match against CFEServerActionGetClientStats.
 */
using Belvatix;
using Belvatix.Network;

namespace ValbeZo
{
    internal class ActionsFeGetClientStats : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetClientStats";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionsFeGetClientStats(string configurationsToReceive)
            : base("CClientActionGetClientStats", false)
        {
            data.Add<string>("sDataTypes", "0");
        }

        /// <summary>
        /// A null reply throws NullReferenceException when its name is read.
        /// </summary>
        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
