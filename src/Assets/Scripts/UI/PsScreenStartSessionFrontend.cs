/*
 * Starts a frontend login session as soon as the screen awakes and acts on the auth result.
 * AlreadyLoggedIn retries the login after one second. CreateProfile moves to the name-entry
 * screen. Success stores the session guid and moves to the game-configuration screen. The auth
 * handler removes itself on each result, so every new login attempt subscribes again first.
 */
namespace ValbeZo
{
	using Belvatix.Debug;
	using Belvatix.Global;
	using System.Collections;
	using UnityEngine;

	internal class PsScreenStartSessionFrontend : PsUiScreen
	{
		public override Type type
		{
			get { return Type.StartSessionFrontend; }
		}

		private string DeviceGuid
		{
			get { return SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.userId; }
		}

		private string GuidType
		{
			get { return ((int)SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.platformType).ToString(); }
		}

		protected override void DoAwake()
		{
			// Subscribes before the session is started so that the first auth result is received.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_auth_result", OnAuthorizationResultRecieved);
			string userId = SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.userId;
			string guidType = ((int)SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.platformType).ToString();

			SpScriptSingleton<PsSessionController>.sharedInstance.StartSessionFrontend(userId, guidType, PsSessionFrontend.StartSessionType.Login);
		}

		private void OnAuthorizationResultRecieved(SpEventParam param)
		{
			// Unsubscribes first, so each result is handled once per attempt.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_auth_result", OnAuthorizationResultRecieved, true);
			AuthResult result = param.GetValue<AuthResult>("auth_result");

			switch (result)
			{
				case AuthResult.AlreadyLoggedIn:
					StartCoroutine(TryToLoginAfterDelayCoroutine(1));
					break;
				case AuthResult.CreateProfile:
					SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(Type.EnterName);
					break;
				case AuthResult.Success:
					SpScriptSingleton<PsSessionController>.sharedInstance.frontend.clientSessionGuid = param.GetValue<string>("guid");
					SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(Type.ReceiveGameConfiguration);
					break;
				default:
					SpDebug.Assert(false, "unhandled auth result - " + result);
					break;
			}
		}

		private void OnProfileCreateCallback(SpEventParam param)
		{
			// After the profile-creation result, switches to listening for auth and logs in with
			// the same device guid and platform type.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_create_profile_result", OnProfileCreateCallback, true);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_auth_result", OnAuthorizationResultRecieved);

			SpScriptSingleton<PsSessionController>.sharedInstance.frontend.Login(DeviceGuid, GuidType);
		}

		/// <summary>
		/// Waits delay seconds, then subscribes for the auth result and sends the login again.
		/// </summary>
		private IEnumerator TryToLoginAfterDelayCoroutine(float delay)
		{
			yield return new WaitForSeconds(delay);

			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_auth_result", OnAuthorizationResultRecieved);

			SpScriptSingleton<PsSessionController>.sharedInstance.frontend.Login(DeviceGuid, GuidType);
		}
	}
}
