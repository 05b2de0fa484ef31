/*
 * Holds the one active platform back end and purchase manager and routes game calls to them.
 * DoLoad starts with an Android platform, the http protocol and full-screen mode. GetPageParams
 * may later swap the platform using the page's parameter string, and the identity properties read
 * through whichever platform is current. Screen handling keeps a clamped browser window size and a
 * menu/battle flag, so any size update re-applies the resolution for the mode chosen last.
 * Purchase calls go to the purchase manager, which DoLoad creates, so it must exist before
 * RequestPurchase or the validation callbacks are used.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Belvatix.Debug;
using Belvatix.Global;
using ValbeZo;

namespace Belvatix.Platform
{
    using Debug = UnityEngine.Debug;

    class SpPlatformManager : SpScriptGlob<SpPlatformManager>
    {
        private SpPlatform _platform;
        private SpPurchaseManager _purchaseManager;
        private int _browserWindowWidth = 0;
        private int _browserWindowHeight = 0;
        /// <summary>
        /// Reads through _platform, so the value changes whenever DeterminePlatform replaces the
        /// platform.
        /// </summary>
        public SpPlatform.Type platformType
        {
            get
            {
                return _platform.type;
            }
        }
        public string authKey
        {
            get
            {
                return _platform.authKey;
            }
        }
        public string userId
        {
            get
            {
                return _platform.userId;
            }
        }
        public string friendsList
        {
            get
            {
                return _platform.friendsList;
            }
        }
        
        public string webProtocol
        {
            get;
            private set;
        }
        public string webGlEntryPointPath
        {
            get;
            private set;
        }

        public SpPlatform currPlatform
        {
            get
            {
                return _platform;
            }
        }
        public SpPurchaseManager currPurchaseManager
        {
            get
            {
                return _purchaseManager;
            }
        }
        /// <summary>
        /// True for the social, WebGL and mobile kinds and false for PC, web standalone and editor.
        /// Any other value, such as tGuidType_NUMTYPES or tGuidType_VOID, trips the assert and
        /// returns false.
        /// </summary>
        public bool isRCVersion
        {
            get
            {
                bool isRCVersion = false;
                switch (_platform.type)
                {
                    case SpPlatform.Type.tGuidType_VK:
                    case SpPlatform.Type.tGuidType_FB:
                    case SpPlatform.Type.tGuidType_KONGREGATE:
                    case SpPlatform.Type.tGuidType_MAILRU:
                    case SpPlatform.Type.tGuidType_ODNOKLASSNIKI:
                    case SpPlatform.Type.tGuidType_WEBGLSTANDALONE:
                    case SpPlatform.Type.tGuidType_IOS:
                    case SpPlatform.Type.tGuidType_APPLETV:
                    case SpPlatform.Type.tGuidType_ANDROID:
                        isRCVersion = true;
                        break;

                    case SpPlatform.Type.tGuidType_PC:
                    case SpPlatform.Type.tGuidType_WEBSTANDALONE:
                    case SpPlatform.Type.tGuidType_EDITOR:
                        break;

                    default:
                        SpDebug.Assert(false, "unknown platform type, cannot tell if it is RC version");
                        break;

                }

                return isRCVersion;
            }
        }
        protected override void DoLoad()
        {
            webProtocol = "http";
            webGlEntryPointPath = string.Empty;
            _isFullScreen = true;
            // The platform chosen here stays in place unless DeterminePlatform recognises an
            // sPlatform value.
            _platform = new SpPlatformAndroid();
            TryCreatePurchaseManager();
        }
        protected override string goName
        {
            get
            {
                return "SpPlatformManager";
            }
        }
        public void TryGetInviteSenders()
        {
            _platform.GetInviteSenders();
        }
        public void TryGetFriendList()
        {
            Debug.Log("TryGetFriendList");
            _platform.GetFriendList();
        }
        public void InviteTargetFriend(string userId)
        {
            _platform.InviteTargetFriend(userId);
        }
        public void InviteFriends()
        {
            _platform.InviteFriends();
        }
        /// <summary>
        /// The platform decides whether user info is available now. A non-null result is parsed and
        /// dispatched at once; null means the platform sent a request elsewhere, and nothing is
        /// dispatched here.
        /// </summary>
        public void TryGetUserInfo(string userId,string jsonString)
        {
            string res = _platform.GetUserInfo(userId, jsonString);
            if (res!=null){
                GetUserInfo(res);
            }
        }
        public void GetUserInfo(string userInfo)
        {
            Debug.Log("Got UserInfo: "+userInfo);
            // Wraps the text in a JSONObject and sends it with on_got_user_info under the key
            // jsonObject.
            var jsonParser = new JSONObject(userInfo);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_got_user_info",
                "jsonObject", jsonParser);
        }
        public void RequestPurchase(ValbeZo.PsShopSlot shopSlot, string guid = "")
        {
            Debug.LogWarning("RequestPurchase " + guid);
            _purchaseManager.PurchaseItem(shopSlot, guid);
        }

        public void RestorePurchases()
        {
            _purchaseManager.RestorePurchases();
        }

        public void Share(string iconUrl, string message, int param)
        {
            _platform.Share(iconUrl, message, param);
        }
        public void OpenUrl(string url)
        {
            _platform.OpenUrl(url);
        }
        /// <summary>
        /// Must run after DoLoad has created the purchase manager; otherwise it only logs a
        /// warning.
        /// </summary>
        public void TryInitPurchaseManager() {
            if (_purchaseManager != null) {
                _purchaseManager.Init();
            } else {
                Debug.LogWarning("Purchase Manager not initialized!");
            }
        }

        /// <summary>
        /// Takes the current Unity screen size as the browser size, then forces the menu
        /// resolution, which also clears the battle flag.
        /// </summary>
        public void SetScreenSize()
        {
            SetScreenSize(Screen.width, Screen.height);
            SetMenuScreenResolution();
        }

        /// <summary>
        /// _isBattle records which resolution method ran last, so SetResolution can repeat it after
        /// a size change. _isFullScreen picks between the current screen size and the stored
        /// browser size.
        /// </summary>
        bool _isBattle;
        bool _isFullScreen;
        public void SetMenuScreenResolution()
        {
            _isBattle = false;
            if (!_isFullScreen){
                Screen.SetResolution(_browserWindowWidth, _browserWindowHeight, _isFullScreen);
            }else{
                Screen.SetResolution(Screen.width, Screen.height, _isFullScreen);
            }
        }
        public void SetBattleScreenResolution()
        {
            _isBattle = true;
            if (!_isFullScreen){
                Screen.SetResolution(_browserWindowWidth, _browserWindowHeight, _isFullScreen);
            }else{
                Screen.SetResolution(Screen.width, Screen.height, _isFullScreen);
            }
            // Only the battle switch announces the change; the menu switch sends no event.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_change_screen_resolution", false);
        }

        public void PaymentValidationSuccess()
        {
            _purchaseManager.PaymentValidationSuccess();
        }

        public void PaymentValidationFail()
        {
            _purchaseManager.PaymentValidationFail();
        }

        public void OnClientSoundInitialized()
        {
            _platform.OnClientSoundInitialized();
        }

        /// <summary>
        /// Each Determine step parses the same string on its own. DeterminePlatform also hands the
        /// string to the new platform's Init, which may read the user id and auth key from it.
        /// </summary>
        public void GetPageParams(string paramStr)
        {
            Debug.LogWarning("got params - " + paramStr);
            DetermineWebProtocol(paramStr);
            DeterminePlatform(paramStr);
            DetermineWebGlEntryPoint(paramStr);
        }

        /// <summary>
        /// Expects "width;height", for example "1600;900". Any other part count is only logged, and
        /// a non-numeric part makes Int32.Parse throw a FormatException.
        /// </summary>
        public void OnWebPageSizeChanged(string val)
        {
            var parts = val.Split(new []{';'});
            if (parts.Length == 2)
            {
                var width = Int32.Parse(parts[0]);
                var height = Int32.Parse(parts[1]);
                SetScreenSize(width, height);
            }
            else
            {
                Debug.Log("OnWebPageSizeChanged incorrect params!");
            }
        }

        /// <summary>
        /// Clamps the height-to-width ratio into 0.5..0.75 by shrinking the overlong side, then
        /// raises the result to at least 1280x720. Example: 1920x800 gives a ratio of 0.4167, so
        /// the width becomes 800/0.5 = 1600 and the result is 1600x800. For 1000x900 the ratio is
        /// 0.9, so the height becomes 750, and the width floor yields 1280x750.
        /// </summary>
        private void SetScreenSize(int wpWidth, int wpHeight)
        {
            Debug.Log(String.Format("got width: {0}, height: {1}", wpWidth, wpHeight));

            var deviceWidth = wpWidth;
            var deviceHeight = wpHeight;
            const float MIN_RATIO = 0.5f;
            const float MAX_RATIO = 0.75f;
            // A zero width makes the ratio infinite, or NaN if the height is also zero. NaN fails
            // every comparison, so both cases end at the 1280x720 floor.
            var currRatio = (float) wpHeight/(float) wpWidth;
            if (currRatio >= MIN_RATIO && currRatio <= MAX_RATIO)
            {
                // ok, leave as is
            }
            else
            {
                if (currRatio < MIN_RATIO)
                {
                    deviceWidth = (int) ((float) wpHeight/MIN_RATIO);
                }

                if (currRatio > MAX_RATIO)
                {
                    deviceHeight = (int) (MAX_RATIO*(float) wpWidth);
                }
            }
            // The floors are applied after the ratio fix, so they can push the ratio back out of
            // range, as in the 1280x750 example.
            deviceWidth = Mathf.Max(deviceWidth, 1280);
            deviceHeight = Mathf.Max(deviceHeight, 720);
            _browserWindowWidth = deviceWidth;
            _browserWindowHeight = deviceHeight;
            Debug.Log(String.Format("cur coeff: {0:f5}, setting width: {1}, height: {2}", currRatio, deviceWidth, deviceHeight));
            SetResolution();
        }

        /// <summary>
        /// Re-applies whichever mode was set last; in battle mode this also resends
        /// on_change_screen_resolution.
        /// </summary>
        private void SetResolution()
        {
            if (_isBattle)
            {
                SetBattleScreenResolution();
            } else
            {
                SetMenuScreenResolution();
            }
        }

        /// <summary>
        /// Creates the mobile purchase manager only once; later calls keep the existing instance.
        /// </summary>
        private void TryCreatePurchaseManager() {
            if (_purchaseManager == null){
                _purchaseManager = new SpPmMobile();
            }
        }

        private void GetPlatformEnvironment()
        {
            Debug.Log("GetPlatformEnvironment");
        }

        /// <summary>
        /// An empty parse result keeps http as the protocol.
        /// </summary>
        private void DetermineWebProtocol(string paramStr)
        {
            var defaultProtocol = "http";
            var protocol = SpStringAux.ParseWebStringParam(paramStr, "sProtocol");
            if (protocol != String.Empty)
            {
                defaultProtocol = protocol;
            }
            webProtocol = defaultProtocol;
        }

        private void DetermineWebGlEntryPoint(string paramStr)
        {
            var defaultEntryPoint = String.Empty;
            var entryPoint = SpStringAux.ParseWebStringParam(paramStr, "sEntryPointURL");
            if (entryPoint != String.Empty)
            {
                defaultEntryPoint = entryPoint;
            }
            webGlEntryPointPath = defaultEntryPoint;
        }

        /// <summary>
        /// Each recognised value creates a new platform and passes it the whole string through
        /// Init. An empty value selects the web standalone platform. Any other value, including
        /// null, is only logged and keeps the current platform.
        /// </summary>
        private void DeterminePlatform(string paramStr)
        {
            var platform = SpStringAux.ParseWebStringParam(paramStr, "sPlatform");
            SpDebug.Log("determined platform - " + platform);
            switch (platform)
            {
                case "VK":
                    _platform = new SpPlatformVk();
                    _platform.Init(paramStr);
                    break;
                case "FB":
                    _platform = new SpPlatformFb();
                    _platform.Init(paramStr);
                    break;
                case "KONGREGATE":
                    _platform = new SpPlatformKongregate();
                    _platform.Init(paramStr);
                    break;
                case "MAILRU":
                    _platform = new SpPlatformMailRu();
                    _platform.Init(paramStr);
                    break;
                case "OK":
                    _platform = new SpPlatformOk();
                    _platform.Init(paramStr);
                    break;
                case "WEBGL":
                    _platform = new SpPlatformWebGl();
                    _platform.Init(paramStr);
                    break;
                case "":
                    _platform = new SpPlatformWebStandalone();
                    _platform.Init(paramStr);
                    break;
                default:
                    SpDebug.Log("Unknown platform! " + platform);
                    break;
            }
        }
    }
}
