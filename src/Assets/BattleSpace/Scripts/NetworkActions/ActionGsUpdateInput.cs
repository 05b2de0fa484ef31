/*
 * Input update that carries the move vector's two components and two button states as four
 * separate fields.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionGsUpdateInput : SpAction
    {
        public static readonly string ExpectedReply = "CGSServerActionUpdateInput";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionGsUpdateInput(float moveVectorX, float moveVectorY, bool fireButton, bool attackButton) : base("CRoomActionUpdateInput", false)
        {
            // X and Y are sent exactly as passed, with no normalising or clamping here, so the
            // caller owns the vector's range.
            data.Add<float>("fMoveVectorX", moveVectorX);
            data.Add<float>("fMoveVectorY", moveVectorY);
            data.Add<bool>("bFireBtnPrsd", fireButton);
            data.Add<bool>("bAttackBtnPrsd", attackButton);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
