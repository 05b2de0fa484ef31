using System;
using System.Collections.Generic;
using Belvatix.Network;
using Belvatix.Platform;
using UnityEngine;

namespace ValbeZo
{
	internal class ActionFeLogin : SpAction
	{
		#region Enums

		/// <summary>
		/// AddGuid sends these as names via ToString, so renaming a member changes what the server
		/// receives. The numeric values are not sent there.
		/// </summary>
		public enum GuidType
		{
			PC, // 0
			VK,
			FB,
			KONGREGATE,
			MAILRU,
			ODNOKLASSNIKI,

			WEBSTANDALONE, // 6
			WEBGLSTANDALONE,
			IOS,
			APPLETV,
			ANDROID,
			EDITOR,
			IOS_GAMECENTER,
			ANDROID_PLAYSTORE
		}

		#endregion // Enums

		#region ExpectedReply

		public static readonly string ExpectedReply = "CFEServerActionLogin";

		public override string expectedReply
		{
			get { return ExpectedReply; }
		}

		public override bool IsExpectedReply(SpAction reply)
		{
			return reply.name == ExpectedReply;
		}

		#endregion // ExpectedReply

		#region Fields

		//order of a keys matters (try changing - server will tell you)
		private List<Belvatix.SpDataModel> _guidList;

		#endregion // Fields

		#region Ctors

		public ActionFeLogin() : base("CClientActionLogin", true)
		{
			// Only this constructor creates _guidList, which AddGuid and PackAllLogins need.
			_guidList = new List<Belvatix.SpDataModel> ();
		}

		/// <summary>
		/// Ctor for GUID logic start actions
		/// </summary>
		/// <param name="deviceGuid">Уникальный GUID устройства</param>
		/// <param name="guidType">Тип GUID'а</param>
		/// <param name="platformType">Платформа клиента</param>
		/// <param name="authKey">Ключ авторизации</param>
		public ActionFeLogin(string deviceGuid, string guidType, SpPlatform.Type platformType, string authKey)
			: base("CClientActionLogin", true)
		{
			// platformType is accepted but not written into data.
			data.Add ("sDeviceGuid", deviceGuid);
			data.Add ("iGuidType", guidType);
			data.Add ("sAuthKey", authKey);
		}

		#endregion // Ctors

		#region Public Methods

		public void AddGuid(ActionFeLogin.GuidType t, string guid, string additionalKey = null, string additionalVal = null)
		{
			// Sends the enum name: GuidType.VK becomes "VK", not 1.
			AddGuid (t.ToString (), guid, additionalKey, additionalVal);
		}

		public void AddGuid(string guidType, string guid, string additionalKey = null, string additionalVal = null)
		{
			//all those things can be done in server/belvatix/actions/fe/login/FeActionLogin.java
			// but they do as is, so i want that all will be done with support
			// temporary it is easier to make in this way
			var data = new Belvatix.SpDataModel("Guid");
			data.Add ("iType", guidType);
			data.Add ("sGuid", guid);

			// The extra pair is added only when both key and value are non-null.
			if (additionalKey != null && additionalVal != null)
			{
				data.Add (additionalKey, additionalVal);
			}

			_guidList.Add (data);
		}

		public void PackAllLogins()
		{
			// Entries from AddGuid reach the request data only through this call, under "GuidSet".
			data.Add ("GuidSet", _guidList);
		}

		#endregion // Public Methods
	}
}
