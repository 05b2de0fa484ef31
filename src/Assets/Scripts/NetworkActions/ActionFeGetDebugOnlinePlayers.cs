/*
 * Debug request for the current user sessions. It carries no fields and matches a reply only when
 * the reply's name equals CFEServerActionDebugGetUserSessions.
 */
using Belvatix;
using Belvatix.Network;

namespace ValbeZo
{
  class ActionFeGetDebugOnlinePlayers : SpAction
  {
    public static readonly string ExpectedReply = "CFEServerActionDebugGetUserSessions";

    public override string expectedReply
    {
      get { return ExpectedReply; }
    }


    public ActionFeGetDebugOnlinePlayers() : base("CClientActionDebugGetUserSessions", true)
    {
    }

    public override bool IsExpectedReply(SpAction reply)
    {
      return reply.name == ExpectedReply;
    }
  }
}
