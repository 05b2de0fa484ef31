/*
 * Start-game request that sends a session guid, a fixed game type of 0 and the UDP flag. A friend
 * code is added only when one is supplied.
 */
using Belvatix.Network;
using UnityEngine;

namespace ValbeZo
{
    class ActionGsStartGame : SpAction
    {
        public static readonly string ExpectedReply = "CGSServerActionStartGame";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsStartGame(string roomGuid, string clientGuid, bool isNeedUdpSupport, string friendCode) : base("CClientActionStartGame", false)
        {
            data.Add<string>("sSessionGuid", clientGuid);
            data.Add<int>("iGameType",  0);
            data.Add<bool>("bUDPSupport", isNeedUdpSupport);
            // Only an empty string omits sFriendCode. A null friendCode is not equal to
            // string.Empty, so it is still added.
            if (friendCode != string.Empty)
            {
                data.Add<string>("sFriendCode", friendCode);
            }
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
