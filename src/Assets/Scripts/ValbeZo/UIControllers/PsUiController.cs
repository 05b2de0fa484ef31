/*
 * Manages the UI as a stack of screen instances cloned from the serialized templates.
 * SetUpScreenPlaces must run first: it builds the place-to-parent map that every new screen is
 * parented through, then pushes the initial screen. A push backgrounds the current top and
 * foregrounds a fresh clone with the next sort order. A pop destroys the top and brings the screen
 * below back. The static St methods forward to the shared instance and do nothing when there is
 * none.
 */
using System.Collections.Generic;
using Belvatix.Debug;
using Belvatix.Global;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ValbeZo
{
    internal class PsUiController : SpScriptGlob<PsUiController>
    {
        #region Fields

        /// <summary>
        /// Templates are searched by type, and the first one whose type matches is cloned on every
        /// push of that type.
        /// </summary>
        [SerializeField] private PsUiScreen[] _screens;

        [SerializeField] private PsUiScreen.Type _initialScreenType;

        /// <summary>
        /// Filled only by SetUpScreenPlaces. OldUi maps to null, so objects for that place stay
        /// where they were instantiated.
        /// </summary>
        private Dictionary<PsUiScreen.ScreenPlace, Transform> _screenPlaces;

        private Stack<PsUiScreen> _screenStack = new Stack<PsUiScreen>();
        /// <summary>
        /// Counts pushes minus pops and is the order handed to ShowWithOrder. Example: push A shows
        /// it with 0 (counter 1), push B shows it with 1 (counter 2), and popping B drops the
        /// counter to 1, so A is shown again with 1.
        /// </summary>
        private int _curOrder = 0;

        private PsBadWiFi _badWiFi;
        private PsSetupScreenPlaces _setupScreenPlaces;

        private bool _isShowHelp;

        #endregion //Fields

        #region Properties

        public Camera uiCamera { get; private set; }

        public bool isShowHelp
        {
            get { return _isShowHelp; }
        }

        public string topScreenId
        {
            get
            {
                string id = string.Empty;
                if (_screenStack.Count > 0)
                {
                    id = _screenStack.Peek().type.ToString();
                }

                return id;
            }
        }

        #endregion //Properties

        #region MonoBehaviour Lifecycle

        protected override void DoPostLoad()
        {
        }

        #endregion //MonoBehaviour Lifecycle

        #region PsUiController

        #region Public Methods

        public static void SetUpScreenPlaces(PsSetupScreenPlaces setupScreenPlaces, Transform screensParent,
            Transform resPanelParent, Transform windowsParent, Transform overAllParent, Camera uiCamera,
            PsBadWiFi badWiFi)
        {
            if (sharedInstance != null)
            {
                sharedInstance._setupScreenPlaces = setupScreenPlaces;

                sharedInstance._screenPlaces = new Dictionary<PsUiScreen.ScreenPlace, Transform>();
                sharedInstance._screenPlaces.Add(PsUiScreen.ScreenPlace.Screens, screensParent);
                sharedInstance._screenPlaces.Add(PsUiScreen.ScreenPlace.ResourcePanel, resPanelParent);
                sharedInstance._screenPlaces.Add(PsUiScreen.ScreenPlace.Windows, windowsParent);
                sharedInstance._screenPlaces.Add(PsUiScreen.ScreenPlace.OverAll, overAllParent);
                sharedInstance._screenPlaces.Add(PsUiScreen.ScreenPlace.OldUi, null);

                sharedInstance.uiCamera = uiCamera;

                sharedInstance._badWiFi = badWiFi;

                // Pushed last because cloning a screen parents it through _screenPlaces, which
                // must already exist.
                sharedInstance.PushInitialScreenType();
            }
        }

        public static PsUiScreen StPushScreenType(PsUiScreen.Type type, bool hidePrevious = true)
        {
            if (sharedInstance != null)
            {
                return sharedInstance.PushScreenType(type, hidePrevious);
            }

            return null;
        }

        /// <summary>
        /// Throws if called before SetUpScreenPlaces or with a place missing from the map; a place
        /// mapped to null leaves the object untouched.
        /// </summary>
        public void SetObjectInScreenPlace(GameObject gameObject, PsUiScreen.ScreenPlace place)
        {
            if (_screenPlaces[place] != null)
            {
                gameObject.transform.SetParent(_screenPlaces[place], false);
                gameObject.transform.localScale = Vector3.one;
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.transform.SetAsLastSibling();
            }
        }

        public static void StPopScreen()
        {
            if (sharedInstance != null)
            {
                sharedInstance.PopScreen();
            }
        }

        /// <summary>
        /// The previous top is locked and backgrounded, but it stays visible when hidePrevious is
        /// false, which is how a message box overlays the screen under it. The type must have a
        /// template in _screens; otherwise ScreenForType returns null and the calls on the new
        /// screen throw.
        /// </summary>
        public PsUiScreen PushScreenType(PsUiScreen.Type type, bool hidePrevious = true)
        {
            if (_screenStack.Count > 0)
            {
                PsUiScreen prevScreen = _screenStack.Peek();
                prevScreen.OnWillEnterBackground();
                if (hidePrevious)
                {
                    prevScreen.Hide();
                }

                prevScreen.OnDidEnterBackground();
            }

            PsUiScreen newScreen = ScreenForType(type);
            _screenStack.Push(newScreen);

            newScreen.OnWillEnterForeground();
            newScreen.ShowWithOrder(_curOrder);
            newScreen.OnDidEnterForeground();

            _curOrder++;

            return newScreen;
        }

        /// <summary>
        /// Unlike PopScreen, this does nothing on an empty stack instead of letting Stack.Pop
        /// throw.
        /// </summary>
        public void TryPopScreen()
        {
            if (_screenStack != null && _screenStack.Count > 0)
            {
                PopScreen();
            }
        }

        public void PopScreen()
        {
            PsUiScreen oldScreen = _screenStack.Pop();
            oldScreen.OnWillEnterBackground();
            oldScreen.Hide();
            oldScreen.OnDidEnterBackground();

            // Force во избежания замыканий циферок.
            // Все-равно мы каждый фрейм проигрываем новый вход на тот же скришен, и получается, что если попытаться закрыть старый через проигралку,
            // то он не успевет закрыться из-за того, что врямс уже Show новый экран. Похоже, нет нужды даже делать ему SetAsLastSibling.
            Object.Destroy(oldScreen.gameObject);
            _curOrder--;

            if (_screenStack.Count > 0)
            {
                PsUiScreen newScreen = _screenStack.Peek();
                newScreen.OnWillEnterForeground();
                newScreen.ShowWithOrder(_curOrder);
                newScreen.OnDidEnterForeground();
                // Called here and by ReplacePeekScreenWithType but never by PushScreenType, so a
                // screen can tell a return to the top apart from an ordinary push.
                newScreen.OnDidEnterForegroundSecondTime();
            }
        }

        public bool TopScreenIs(PsUiScreen.Type t)
        {
            return _screenStack.Peek().type == t;
        }

        /// <summary>
        /// Swaps the top screen without touching the screen below or _curOrder, so the replacement
        /// is shown with the current counter value.
        /// </summary>
        public PsUiScreen ReplacePeekScreenWithType(PsUiScreen.Type t)
        {
            PsUiScreen oldScreen = _screenStack.Pop();
            oldScreen.OnWillEnterBackground();
            oldScreen.Hide();
            oldScreen.OnDidEnterBackground();

            Object.Destroy(oldScreen.gameObject);

            PsUiScreen newScreen = ScreenForType(t);
            _screenStack.Push(newScreen);
            newScreen.OnWillEnterForeground();
            newScreen.ShowWithOrder(_curOrder);
            newScreen.OnDidEnterForeground();
            newScreen.OnDidEnterForegroundSecondTime();

            return newScreen;
        }

        /// <summary>
        /// Only logs the title and message as errors; no window is shown.
        /// </summary>
        public void ShowMessageError(string title, string message)
        {
            Debug.LogError("title - " + title + ", message - " + message);
            Debug.LogError("NOT IMPLEMENTED SHOW MESSAGE ERROR WINDOW");
        }

        /// <summary>
        /// Pushed with hidePrevious false so the screen beneath stays visible. The cast throws if
        /// the Messagebox template does not carry a PsScreenMessagebox.
        /// </summary>
        public PsScreenMessagebox ShowMessagebox(string title, string message, System.Action onMsgboxClosed = null)
        {
            PsScreenMessagebox msgbox = (PsScreenMessagebox) PushScreenType(PsUiScreen.Type.Messagebox, false);
            msgbox.Setup(title, message, onMsgboxClosed);
            return msgbox;
        }

        #endregion //Public Methods

        #region Private Methods

        /// <summary>
        /// Pops until the top has the given type and returns that screen. If no screen of that type
        /// is on the stack, the stack ends empty and null is returned. Each intermediate pop
        /// briefly brings the next screen to the foreground with its callbacks.
        /// </summary>
        public PsUiScreen PopToScreenType(PsUiScreen.Type type)
        {
            PsUiScreen res = null;
            if (_screenStack.Count > 0)
            {
                while (_screenStack.Peek().type != type)
                {
                    PopScreen();

                    if (_screenStack.Count == 0)
                    {
                        break;
                    }
                }

                if (_screenStack.Count > 0)
                {
                    res = _screenStack.Peek();
                }
            }

            return res;
        }

        /// <summary>
        /// Pops one screen at a time, so each exposed screen still gets its foreground callbacks
        /// before it is popped in turn.
        /// </summary>
        public void ClearScreensStack()
        {
            Debug.Log("clearing stack of screens. cur count - " + _screenStack.Count);
            while (_screenStack.Count > 0)
            {
                PopScreen();
            }
        }

        /// <summary>
        /// These forward to objects stored by SetUpScreenPlaces and fail with
        /// NullReferenceException until it has run.
        /// </summary>
        public void TryShowBadWiFi()
        {
            _badWiFi.TryShow();
        }

        public void TryHideBadWiFi()
        {
            _badWiFi.TryHide();
        }

        public void ShowBattleBackgroundInMenu()
        {
            _setupScreenPlaces.TryShowBattleBackgroundInMenu();
        }

        public void StartFlyCameraOverWorld()
        {
            _setupScreenPlaces.TryStartFlyCameraOverWorld();
        }

        public void HideBattleBackgroundInMenu()
        {
            _setupScreenPlaces.TryHideBattleBackgroundInMenu();
        }

        public void SetHelpShowed()
        {
            _isShowHelp = true;
        }

        /// <summary>
        /// Returns a parented clone, never the template itself, and null when no template has the
        /// type.
        /// </summary>
        private PsUiScreen ScreenForType(PsUiScreen.Type type)
        {
            PsUiScreen res = null;
            for (int i = 0; i < _screens.Length; i++)
            {
                PsUiScreen screen = _screens[i];

                if (screen.type == type)
                {
                    res = Object.Instantiate(screen.gameObject).GetComponent<PsUiScreen>();
                    SetScreenParent(res);
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps local values, which are then forced to
        /// unit scale at the parent's origin. SetAsLastSibling makes the screen draw above its UI
        /// siblings.
        /// </summary>
        private void SetScreenParent(PsUiScreen screen)
        {
            PsUiScreen.ScreenPlace place = screen.screenPlace;

            if (_screenPlaces[place] != null)
            {
                screen.transform.SetParent(_screenPlaces[place], false);
                screen.transform.localScale = Vector3.one;
                screen.transform.localPosition = Vector3.zero;
                screen.transform.SetAsLastSibling();
            }
            
        }

        private void PushInitialScreenType()
        {
            if (_initialScreenType != PsUiScreen.Type.None)
            {
                PushScreenType(_initialScreenType);
            }
        }

        private void LogMessage(string message)
        {
            SpDebug.Log("ui_controller", message);
        }

        #endregion //Private Methods

        #endregion //PsUiController
    }
}
