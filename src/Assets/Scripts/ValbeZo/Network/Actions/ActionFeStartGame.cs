/*
 * Start-game request. The constructor fills the payload with a fixed game type "0", the ship id
 * and, when given, a friend code; a reply is matched by its name.
 */
using UnityEngine;
using Belvatix.Network;

namespace ValbeZo
{
	internal class ActionFeStartGame : SpAction
	{
		#region Enums

		public enum Result
		{
			NoBottles,
			WrongData,
			Success,
			Error
		}

		#endregion // Enums

		#region Ctor

		public ActionFeStartGame(int shipType, string friendCode) : base("CClientActionStartGame", false)
		{
			data.Add ( "iGameType", "0");
			data.Add ("iShipId", shipType);

			// An empty friendCode leaves out the sFriendCode key entirely instead of sending an
			// empty value.
			if (friendCode != string.Empty)
			{
				data.Add ("sFriendCode", friendCode);
			}
		}

		#endregion // Ctor

		#region expectedReply

		public static readonly string ExpectedReply = "CFEServerActionStartGame";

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
