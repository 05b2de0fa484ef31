/*
 * A click builds a login action whose "LoginSet" data holds a one-element list with a "Login" data
 * model of fixed form fields, then logs the action to the console.
 */
using Belvatix;
using Belvatix.Network;
using System.Collections.Generic;
using UnityEngine;

using ValbeZo;

class TestDataModel : SpTestBtnAction
{
	protected override void DoBtnClick ()
	{
		SpAction action = new ActionFeLogin();

		List<SpDataModel> set = new List<SpDataModel>(); 

		SpDataModel profile = new SpDataModel("Login");
		//params - login form
		profile.Add <string>("iType", "1");
		profile.Add <string>("sDeviceGuid", "blablabla");
		profile.Add <string>("sSmth", "1");

		set.Add (profile);

		action.data.Add <List<SpDataModel>> ("LoginSet", set);
		Debug.Log (action);
	}
}
