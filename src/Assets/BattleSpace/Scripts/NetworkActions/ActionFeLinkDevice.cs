/*
 * Two device-linking requests. ActionFeGetLinkDeviceCode sends no fields, and ActionFeLinkDevice
 * sends the given code under sLinkCode. Each accepts a reply only when the reply's name exactly
 * equals its own ExpectedReply string, which its expectedReply property also returns.
 */
using Belvatix.Network;

namespace ValbeZo
{
    class ActionFeGetLinkDeviceCode : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionLinkDeviceOld";

        public override string expectedReply   
        {
            get { return ExpectedReply; }
        }

        public ActionFeGetLinkDeviceCode() : base("CClientActionLinkDeviceOld", true)
        {
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
		
	class ActionFeLinkDevice : SpAction
	{
		public static readonly string ExpectedReply = "CFEServerActionLinkDeviceNew";

		public override string expectedReply   
		{
			get { return ExpectedReply; }
		}
		
		public ActionFeLinkDevice(string code) : base("CClientActionLinkDeviceNew", true)
		{
			// The code is passed through as given, and no check for null or empty is made here.
			data.Add<string>("sLinkCode", code);
		}

		public override bool IsExpectedReply(SpAction reply)
		{
			return reply.name == ExpectedReply;
		}
		
		/// <summary>
		/// The explicit values 0 to 3 fix each member's integer, so reordering the members does not
		/// change what any number means.
		/// </summary>
		public enum ErrorType
		{
			SUCCESS = 0, //0 - success
			CODE_EXPIRED = 1,//1 - Error. Link Code expired
			CODE_INVALID = 2,//2 - Error. Link Code invalid
			ALREADY_LINKED = 3,//3 - Error. This device already linked
		}
	}
}
