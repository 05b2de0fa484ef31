/*
 * Runs the first login screen. It fades a splash logo in and out, then loads the remote entry
 * point, then starts a frontend session that ends in an auth result. An AlreadyLoggedIn result
 * arms a countdown that DoUpdate runs down before it logs in again. A new profile leads to the
 * name-entry screen, and success leads to the game-configuration screen.
 */
namespace ValbeZo
{
	using Belvatix.Debug;
	using Belvatix.Global;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	internal class PsScreenStarCrushLogin : PsUiScreen
	{
		private bool _needEnterName;

		[SerializeField] private Image _blackScreen;
		[SerializeField] private Image _splash;
		[SerializeField] private Sprite _logoWideScreen;

		[SerializeField, SpStringList("EditorConfigs/server_list.txt", "Server", "Selected Server url")]
		private string _remoteHostEntryPoint = "203.0.113.10/PS_EntryPoint.xml";

		[SerializeField]
		private float _reloginWaitTime = 3;
		/// <summary>
		/// Negative means no relogin is pending. A positive value is the number of seconds left
		/// before DoUpdate retries the login.
		/// </summary>
		private float _reloginCurWaitTime = -1f;

		public override Type type
		{
			get { return Type.Login; }
		}

		protected override void DoAwake()
		{
			SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.SetMenuScreenResolution();

			SpScriptSingleton<PsUiController>.sharedInstance.ShowBattleBackgroundInMenu();

			StartCoroutine(CoShowLogo());
		}

		protected override void DoUpdate()
		{
			// Counts down only while a retry is armed. For example, with _reloginWaitTime 3 the
			// login is sent on the first frame after about 3 seconds of deltaTime. The value is
			// then reset to -1 so the retry fires once.
			if (_reloginCurWaitTime > 0f)
			{
				_reloginCurWaitTime -= Time.deltaTime;
				if (_reloginCurWaitTime <= 0f)
				{
					_reloginCurWaitTime = -1f;
					// The auth handler unsubscribes itself on each result, so it must be
					// subscribed again before each login attempt.
					SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_auth_result", OnAuthorizationResultRecieved);
					SpScriptSingleton<PsSessionController>.sharedInstance.frontend.Login(DeviceGuid, GuidType);
				}
			}
		}

		private string DeviceGuid
		{
			get { return SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.userId; }
		}

		private string GuidType
		{
			get { return ((int)SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.platformType).ToString(); }
		}

		private void OnLoadingEntryPointComplete(SpEventParam param)
		{
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_get_entrypoint_complete", OnLoadingEntryPointComplete, true);

			// Without supported servers nothing further happens here: no session is started and
			// the screen stays as it is.
			if (SpScriptSingleton<PsStartGameManager>.sharedInstance.hasSupportedServers)
			{
				// Subscribes before the session is started so that the auth result reaches this
				// screen.
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_auth_result", OnAuthorizationResultRecieved);

				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_get_platform_type", false);

				string userId = SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.userId;
				string guidType = ((int)SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.platformType).ToString();

				SpScriptSingleton<PsSessionController>.sharedInstance.StartSessionFrontend(userId, guidType, PsSessionFrontend.StartSessionType.Login);
			}
		}

		private void OnAuthorizationResultRecieved(SpEventParam param)
		{
			// Unsubscribes first, so each login attempt is handled once. A retry has to subscribe
			// again.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_auth_result", OnAuthorizationResultRecieved, true);
			AuthResult result = param.GetValue<AuthResult>("auth_result");

			switch (result)
			{
				case AuthResult.AlreadyLoggedIn:
					// Arms the countdown in DoUpdate instead of logging in again at once.
					_reloginCurWaitTime = _reloginWaitTime;
					break;
				case AuthResult.CreateProfile:
					SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(Type.EnterName);
					break;
				case AuthResult.Success:
					SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.UpdateLocalCustomData();
					SpScriptSingleton<PsSessionController>.sharedInstance.frontend.clientSessionGuid = param.GetValue<string>("guid");
					SpScriptSingleton<PsUiController>.sharedInstance.ReplacePeekScreenWithType(Type.ReceiveGameConfiguration);
					break;
				default:
					SpDebug.Assert(false, "unhandled auth result - " + result);
					break;
			}
		}

		private IEnumerator CoShowLogo()
		{
			// A 1920x1080 screen gives 1.78, which is above 1.35, so it gets the widescreen logo.
			// A 1024x768 screen gives 1.33 and keeps the default sprite.
			float scrAspectRatio = (float)Screen.width / (float)Screen.height;

			if (scrAspectRatio > 1.35f)
			{
				_splash.sprite = _logoWideScreen;
			}

			_splash.color = new Color(1f, 1f, 1f, 0f);

			float curAlpha = 0.0f;

			// Alpha grows by deltaTime per frame and is clamped at 1, so the fade-in takes about
			// one second.
			while (curAlpha < 1.0f)
			{
				curAlpha += Time.deltaTime;

				if (curAlpha > 1.0f)
				{
					curAlpha = 1.0f;
				}

				_splash.color = new Color(1f, 1f, 1f, curAlpha);
				yield return null;
			}

			yield return new WaitForSeconds(1f);

			// Hiding the black screen uncovers what lies behind it while the logo cross-fades out
			// over one second, with ignoreTimeScale set to true.
			_blackScreen.gameObject.SetActive(false);
			_splash.CrossFadeAlpha(0f, 1f, true);

			yield return new WaitForSeconds(1f);

			// The entry point is requested only after the splash sequence, about three seconds in
			// all.
			SpScriptSingleton<PsStartGameManager>.sharedInstance.SetupNewEntryPointAddress(_remoteHostEntryPoint);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_get_entrypoint_complete", OnLoadingEntryPointComplete);
		}
	}
}
