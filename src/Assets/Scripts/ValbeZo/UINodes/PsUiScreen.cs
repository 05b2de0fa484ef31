/*
 * Base class for screens held on the controller's stack. The controller drives the lifecycle in a
 * fixed order: OnWillEnterForeground unlocks, ShowWithOrder activates the object, and
 * OnDidEnterForeground sets up buttons and announces the screen. Going back reverses this with a
 * lock, an optional Hide and OnDidEnterBackground. Subclasses supply type and react through the
 * Do* hooks.
 */
using System;
using Belvatix.Global;
using Belvatix.Audio;
using System.Linq;
using Belvatix.Debug;
using UnityEngine;
using UnityEngine.UI;
using Belvatix.Platform;

namespace ValbeZo
{
	/// <summary>
	/// A CanvasGroup is required because locking toggles its interactable flag.
	/// </summary>
	[RequireComponent (typeof (CanvasGroup))]
	internal abstract class PsUiScreen : PsUiNode
	{
		#region Enum Type

		public enum ScreenPlace
		{
			Screens,
			ResourcePanel,
			Windows,
			OverAll,
			OldUi
		}

		/// <summary>
		/// Member names are turned into screen ids by ToString, both in the on_show_screen event
		/// and in the controller's topScreenId, so renaming one changes those strings. None means
		/// no screen.
		/// </summary>
		public enum Type
		{
			Login,
			CreateProfile,
			MainMenu,
			GameRoom,
			Messagebox,
			Versus,
			SelectServer,
			GuestLogin,
			SelectBonusUnitType,
			ReceiveGameConfiguration,
			GameEnd,
			StartSessionFrontend,
			Options,
			EnterName,
			FriendsList,
			Shop,
			Ratings,
			FishInfo,
			Achievements,
			LinkDeviceToProfile,
			Credits,
			Help,
			ChangeLanguage,
			BuyConfirm,
			HowToPlay,

			ExitFromBattle,
			ExitFromGameOnAndroid,
			PurchasesUnavailableInWeb,
			EnterToGameRoom,
			PlayWithFriend,

			None
		}

		#endregion //Enum Type

		#region Fields

		[SerializeField] [SpScreenId] private string _screenId;

		[SerializeField] private ScreenPlace _screenPlace;

		private bool _isForeground;

		private System.Action<string> _onIdInit;

		private System.Action<string> _onIdUpdate;

	    #endregion //Fields

		#region PsUiScreen

		#region Properties

		public abstract Type type { get; }

		public ScreenPlace screenPlace
		{
			get { return _screenPlace; }
		}

		/// <summary>
		/// Override this if you don't need to use ids from list
		/// </summary>
		/// <value>The screen identifier.</value>
		public virtual string id
		{
			get
			{
				// A _screenId of CUSTOM marks a screen that must override id.
				SpDebug.Assert (!_screenId.Equals("CUSTOM"), "Need override id for this screen");
				return _screenId;
			}
		}

		public System.Action<string> onIdInit
		{
			get { return _onIdInit; }
			set { _onIdInit = value; }
		}

		public System.Action<string> onIdUpdate
		{
			get { return _onIdUpdate; }
			set { _onIdUpdate = value; }
		}
			
		protected bool isForeground
		{
			get { return _isForeground; }
		}

		//flag to check that this screen is closed. Other screen will in foreground after this.
		//user only for fbBtns framework or something else
		private bool _isVisibleFromNextScreen = true;
		/// <summary>
		/// True after ShowWithOrder and false after Hide; a screen covered by a message box keeps
		/// it true.
		/// </summary>
		protected bool isVisibleFromNextScreen
		{
			get { return _isVisibleFromNextScreen; }
		}

		protected virtual bool isNeedUseDefaultSetGlobalBackgroundLogic
		{
			get { return true; }
		}

		#endregion // Properties

		public void ShowWithOrder(int order)
		{
			_isVisibleFromNextScreen = true;

			BaseShowWithOrder (order);
			DoShowWithOrder (order);
		}

		public void Hide()
		{
			_isVisibleFromNextScreen = false;

			BaseHide ();
			DoHide ();
		}

		public void OnWillEnterForeground()
		{
            
			Unlock ();
			DoOnWillEnterForeground ();
		}

		public void OnDidEnterForeground()
		{
			_isForeground = true;

			var btns = GetComponentsInChildren<Button> (true);

			for (int i = 0; i < btns.Length; i++)
			{
				// Navigation is a struct, so it is copied, changed and assigned back. Turning it
				// off and clearing the highlighted trigger means buttons, inactive ones included,
				// get no automatic key navigation and fire no highlight animation trigger.
				var n = btns[i].navigation;
				n.mode = Navigation.Mode.None;
				btns[i].navigation = n;
				btns[i].animationTriggers.highlightedTrigger = string.Empty;
			}

			SpDebug.Log("Screen", type.ToString());

			DoOnDidEnterForeground ();
            
			// Sent after the subclass hook, with the type name as screen_id.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send ("on_show_screen", "screen_id", type.ToString ());
		}

		public void OnDidEnterForegroundSecondTime()
		{
			DoOnDidEnterForegroundSecondTime ();
		}

		public void OnWillEnterBackground()
		{
			Lock ();
			DoOnWillEnterBackground ();
		}

		public void OnDidEnterBackground()
		{
			_isForeground = false;

			DoOnDidEnterBackground ();
		}

		/// <summary>
		/// Starts at 1, so a new screen counts as locked until the first OnWillEnterForeground
		/// unlocks it. Interaction changes only at the 0/1 boundary: Lock, Lock, Unlock leaves it
		/// disabled, and a second Unlock enables it.
		/// </summary>
		private int _lockSemaphore = 1;

		public bool isLocked { get { return _lockSemaphore > 0; } }

		public void Lock()
		{
			if( _lockSemaphore == 0 )
				SetInteractionEnabled (false);

			_lockSemaphore ++;
		}

		public void Unlock()
		{
			SpDebug.Assert( _lockSemaphore > 0, "illegal attempt to unlock screen. it is already unlocked");
			
			_lockSemaphore --;
			if( _lockSemaphore == 0 )
				SetInteractionEnabled (true);
		}

		/// <summary>
		/// The on-screen back button takes the same path as Escape in PsUiNode.Update, with a click
		/// sound added.
		/// </summary>
		public void OnClickBtnBack()
		{
			SpCommonAudioManager.PlayBtnClick ();
			DoPressBackBtn ();
		}

		protected void TryNotifyIdInit(string initId)
		{
			if (onIdInit != null)
			{
				onIdInit (initId);
			}
		}

		protected void TryNotifyIdUpdate(string newId)
		{
			if (onIdUpdate != null)
			{
				onIdUpdate (newId);
			}
		}

		#region PsUiNode

		#region Virtual Methods

		protected override void Setup()
		{
			// On WebGL standalone and Apple TV the screen is pinned to a centred 1024 by 768 rect;
			// other platforms keep the template's layout.
			bool isAllowedForceWidth = SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType != SpPlatform.Type.tGuidType_WEBGLSTANDALONE &&
			                           SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType != SpPlatform.Type.tGuidType_APPLETV;

			if (!isAllowedForceWidth)
			{
				var rect = (RectTransform)transform;
				rect.sizeDelta = new Vector2 (1024, 768);
				rect.anchorMin = new Vector2 (0.5f, 0.5f);
				rect.anchorMax = new Vector2 (0.5f, 0.5f);
				rect.anchoredPosition = new Vector2 (0.5f, 0.5f);
			}
		}

		protected virtual void DoShowWithOrder(int order)
		{
		}

		protected virtual void DoHide()
		{
		}

		protected virtual void DoOnWillEnterForeground()
		{
		}

		protected virtual void DoOnDidEnterForeground()
		{

		}

		protected virtual void DoOnDidEnterForegroundSecondTime()
		{

		}

		protected virtual void DoOnWillEnterBackground()
		{
		}

		protected virtual void DoOnDidEnterBackground()
		{
		}

		#endregion // Virtual Methods

		#endregion // PsUiNode

		#region Private Methods

		private void BaseShowWithOrder(int order)
		{
			// The order is not applied here; only subclasses see it, through DoShowWithOrder.
			gameObject.SetActive (true);
		}

		private void BaseHide()
		{
			gameObject.SetActive (false);
		}

		private void SetInteractionEnabled(bool isEnabled)
		{
			GetComponent<CanvasGroup> ().interactable = isEnabled;
		}

		#endregion // Private Methods

		#endregion //PsUiScreen
	}
}
