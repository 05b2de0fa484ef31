/*
 * Game invite that forwards four caller-supplied values unchanged: an action type, the opponent's
 * guid, a game type and a ship id.
 */
using Belvatix.Network;
using UnityEngine;
namespace ValbeZo
{
    class ActionFeGameInvite : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGameInvite";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeGameInvite(int iActionType, string sOpponentGuid, int iGameType, int iShipId) : base("CClientActionGameInvite", true)
        {
            // These codes are plain ints rather than enums, so this class does not restrict them
            // to any set of values.
            data.Add<int>("iActionType", iActionType);
            data.Add<string>("sOpponentGuid", sOpponentGuid);
            data.Add<int>("iGameType", iGameType);
            data.Add<int>("iShipId", iShipId);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
