/*
 * Game-finished message with no payload, sent as CClientActionGameFinished; IsExpectedReply
 * accepts a reply only when its name is exactly CFEServerActionGameFinished.
 */
using UnityEngine;
using Belvatix.Network;

namespace ValbeZo
{
	internal class ActionFeFinishGame : SpAction
	{
		#region Ctors

		public ActionFeFinishGame() : base ("CClientActionGameFinished", false)
		{
		}

		#endregion // Ctors

		#region expectedReply

		public static readonly string ExpectedReply = "CFEServerActionGameFinished";

		public override string expectedReply
		{
			get { return ExpectedReply; }
		}

		public override bool IsExpectedReply(SpAction reply)
		{
			return reply.name == ExpectedReply;
		}

		#endregion // expectedReply
	}
}
