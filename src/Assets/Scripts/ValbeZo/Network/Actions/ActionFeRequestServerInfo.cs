/*
 * Server-info request with no payload, sent as CClientActionGetServerInfo; IsExpectedReply accepts
 * a reply only when its name is exactly CFEServerActionGetServerInfo.
 */
using Belvatix.Network;

namespace ValbeZo
{
	public class ActionFeRequestServerInfo : SpAction
	{
		#region expectedReply

		public static readonly string ExpectedReply = "CFEServerActionGetServerInfo";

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

		public ActionFeRequestServerInfo() : base("CClientActionGetServerInfo", true)
		{
		}

		#endregion // Ctor
	}
}
