/*
 * Ping request sent as CClientActionPing; a reply counts as its answer only when the reply's name
 * equals CServerActionPing exactly.
 */
namespace Belvatix.Network
{
	public class ActionPing : SpAction
	{
		#region expectedReply

		public static readonly string ExpectedReply = "CServerActionPing";

		public override string expectedReply
		{
			get { return ExpectedReply; }
		}

		public override bool IsExpectedReply(SpAction reply)
		{
			return reply.name == ExpectedReply;
		}

		#endregion // expectedReply

		#region Ctor

		public ActionPing() : base("CClientActionPing", false)
		{
		}

		#endregion // Ctor
	}
}
