/*
 * Game configuration request that encodes any number of ConfType values as one string of their
 * integer values under sConfTypes.
 */
using Belvatix.Network;
using UnityEngine;
using System.Text;

 
  
namespace ValbeZo
{
    internal class ActionsFeGetGameConfiguration : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetGameConf";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionsFeGetGameConfiguration(params ConfType[] types)
            : base("CClientActionGetGameConf", true)
        {
            StringBuilder str = new StringBuilder();
            // Each value is followed by a semicolon, so types with values 2 and 5 give "2;5;". A
            // call with no arguments sends an empty string.
            foreach (ConfType type in types)
            {
                str.Append(((int)type) + ";");
            }

            data.Add<string>("sConfTypes", str.ToString());
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
