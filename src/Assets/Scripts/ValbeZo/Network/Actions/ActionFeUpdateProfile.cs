using Belvatix.Network;

namespace ValbeZo
{
	/// <summary>
	/// Each constructor fills a different field set, so one request changes either name and locale,
	/// or the VIP show time.
	/// </summary>
	internal class ActionFeUpdateProfile : SpAction
	{
		#region Ctors
		/// <summary>
		/// Ctor for name/locale changing logic
		/// </summary>
		/// <param name="newPlayerName">New player name.</param>
		/// <param name="locale">Locale.</param>
		public ActionFeUpdateProfile(string newPlayerName, string locale) : base ("CClientActionUpdateProfile", false)
		{
			data.Add ("sName", newPlayerName);
			data.Add ("sLocale", locale);
		}

		/// <summary>
		/// Ctor for vip logic
		/// </summary>
		/// <param name="vipWindowShowTime">VIP window show time</param>
		public ActionFeUpdateProfile(int vipWindowShowTime) : base ("CClientActionUpdateProfile", false)
		{
			// Sent as an int, unlike the string fields of the other constructor.
			data.Add ("iVipWindowShowTime", vipWindowShowTime);
		}
		#endregion // Ctors

		#region expectedReply

		public static readonly string ExpectedReply = "CFEServerActionUpdateProfile";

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
