using Belvatix.Network;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValbeZo
{
	/// <summary>
	/// Profile creation request. A reply matches only when its name equals ExpectedReply.
	/// </summary>
	internal class ActionFeCreateProfile : SpAction
	{
		#region Enums

		public enum Result
		{
			AlreadyCreated,
			WrongData,
			Success,
			Error
		}

		#endregion
		#region Ctors

		//dont know, is it really needed to have ctor with nickname
		//can be extended by new Ctors if needed
		public ActionFeCreateProfile(string name) : base("CClientActionCreateProfile", true)
		{
			data.Add ("sName", name);
			// Only this constructor creates _guidList, so AddGuid and PackAllLogins work only on
			// instances built with it.
			_guidList = new List<Belvatix.SpDataModel> ();
		}

		/// <summary>
		/// Ctor for GUID logic создание
		/// </summary>
		/// <param name="deviceGuid">Уникальный GUID устройства</param>
		/// <param name="guidType">Тип GUID'а</param>
		/// <param name="authKey">Ключ авторизации</param>
		/// <param name="locale">Locale.</param>
		public ActionFeCreateProfile(string deviceGuid, string guidType, string authKey, string locale) : base("CClientActionCreateProfile", true)
		{
			data.Add ("sDeviceGuid", deviceGuid);
			data.Add ("iGuidType", guidType);
			data.Add ("sAuthKey", authKey);
			data.Add ("sLocale", locale);
		}

		#endregion // Ctors

		#region expectedReply

		public static readonly string ExpectedReply = "CFEServerActionCreateProfile";

		public override string expectedReply
		{
			get { return ExpectedReply; }
		}

		public override bool IsExpectedReply(SpAction reply)
		{
			return reply.name == ExpectedReply;
		}

		#endregion // expectedReply

		#region Public Methods

		private List<Belvatix.SpDataModel> _guidList;

		/// <summary>
		/// Each call appends one "Guid" entry. The extra pair is added only when both key and value
		/// are non-null.
		/// </summary>
		public void AddGuid(string guidType, string guid, string additionalKey = null, string additionalVal = null)
		{
			//all those things can be done in server/belvatix/actions/fe/login/FeActionLogin.java
			// but they do as is, so i want that all will be done with support
			// temporary it is easier to make in this way
			var data = new Belvatix.SpDataModel("Guid");
			data.Add ("iType", guidType);
			data.Add ("sGuid", guid);
			if (additionalKey != null && additionalVal != null)
			{
				data.Add (additionalKey, additionalVal);
			}
			_guidList.Add (data);
		}

		public void PackAllLogins()
		{
			// Adds _guidList under "GuidSet". Entries from AddGuid reach the request data only
			// through this call.
			data.Add ("GuidSet", _guidList);
		}

		public void AddLocale(string locale)
		{
			data.Add ("sLocale", locale);
		}

		#endregion // Public Methods
	}
}
