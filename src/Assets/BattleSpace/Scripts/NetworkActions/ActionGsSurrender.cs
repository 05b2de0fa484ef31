/*
 * Surrender action with no payload. The reply it matches, by exact name, is the game-result
 * message rather than a surrender-specific one.
 */
using Belvatix.Network;

namespace ValbeZo
{
	class ActionGsSurrender : SpAction
	{
		public static readonly string ExpectedReply = "CGSServerActionGetGameResult";

		public override string expectedReply
		{
			get { return ExpectedReply; }
		}

		public ActionGsSurrender() : base("CVSRoomActionSurrender", true)
		{
		}

		public override bool IsExpectedReply(SpAction reply)
		{
			return reply.name == ExpectedReply;
		}
	}
}
