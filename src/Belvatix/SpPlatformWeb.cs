/*
 * Implements the browser-hosted platforms, which forward social actions to JavaScript functions on
 * the hosting page through Application.ExternalCall. They read the user id and access token from
 * the page's parameter string. ExternalCall returns nothing, so any reply has to arrive through a
 * separate call into the game, such as SpPlatform.OnGotFriendList. The seven subclasses differ
 * only in the type they report.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Belvatix.Audio;
using Belvatix.Debug;
using Belvatix.Global;

namespace Belvatix.Platform
{
    using Debug = UnityEngine.Debug;

    abstract class SpPlatformWeb : SpPlatform
    {
        Action<string> _purchaseSuccessCallback;
        Action _purchaseCancelCallback;
        Action _purchaseFailCallback;
        protected SpPlatformWeb(){}
        /// <summary>
        /// Passes all three values to the page's ShareToWall function; any message formatting
        /// happens before this, as in SpSmWeb.
        /// </summary>
        public override void Share(string iconUrl, string message, int param)
        {
            Application.ExternalCall("ShareToWall", iconUrl, message, param);
        }

        public override void UpdateFriendList()
        {
            Application.ExternalCall("ReloadFriendList");
        }


        public override void OpenUrl(string url)
        {
            Application.ExternalCall("OpenUrl", url);
        }

        public override void InviteTargetFriend(string userId)
        {
            Application.ExternalCall("InviteTargetFriend", userId);
        }

        public override void InviteFriends()
        {
            Application.ExternalCall("InviteFriends");
        }

        public override void OnClientSoundInitialized()
        {
            Application.ExternalCall("ClientSoundInitialized");
        }

        /// <summary>
        /// Called from Init. The parse results replace the device identifier set by the base
        /// constructor and the empty auth key, whatever the parse returns.
        /// </summary>
        protected override void ParseStringParam(string paramStr)
        {
            Debug.LogWarning("got param string - " + paramStr);
            userId = SpStringAux.ParseWebStringParam(paramStr, "sUserID");
            Debug.LogWarning("Get userId from web page: "+userId);
            authKey = SpStringAux.ParseWebStringParam(paramStr, "sAccessToken");
        }

        public override void GetFriendList()
        {
            Debug.Log("GetFriendList");
            Application.ExternalCall("GetFriendList");
        }

        /// <summary>
        /// An empty or null userId returns the JSON for immediate dispatch. Otherwise it asks the
        /// page for that user and returns null, so SpPlatformManager dispatches nothing yet.
        /// </summary>
        public override string GetUserInfo(string userId, string jsonString)
        {
            if(string.IsNullOrEmpty(userId)){
                Debug.Log("GetUserInfo userId == null " + jsonString.ToString());
                return jsonString;

            }
            Debug.Log("ExternalCall GetUserInfo: " + userId + " " + jsonString);
            Application.ExternalCall("GetUserInfo", userId);
            return null;
        }

        public override void GetInviteSenders()
        {
            Debug.Log("GetInviteSenders");
            Application.ExternalCall("GetInviteSenders");
        }
        void ResetPurchaseCallbacks()
        {
            _purchaseSuccessCallback = null;
            _purchaseCancelCallback = null;
            _purchaseFailCallback = null;
        }
    }

    class SpPlatformVk : SpPlatformWeb
    {
        public SpPlatformVk() { }
        public override Type type
        {
            get
            {
                return Type.tGuidType_VK;
            }
        }

    }

    class SpPlatformFb : SpPlatformWeb
    {
        public SpPlatformFb() { }
        public override Type type
        {
            get
            {
                return Type.tGuidType_FB;
            }
        }
    }
    class SpPlatformKongregate : SpPlatformWeb
    {
        public SpPlatformKongregate() { }
        public override Type type{
            get
            {
                return Type.tGuidType_KONGREGATE;
            }
        }
    }
    class SpPlatformMailRu : SpPlatformWeb
    {
        public SpPlatformMailRu() { }
        public override Type type{
            get
            {
                return Type.tGuidType_MAILRU;
            }
        }
    }

    class SpPlatformOk : SpPlatformWeb
    {
        public SpPlatformOk() { }
        public override Type type
        {
            get
            {
                return Type.tGuidType_ODNOKLASSNIKI;
            }
        }
    }

    class SpPlatformWebGl : SpPlatformWeb
    {
        public SpPlatformWebGl() { }
        public override Type type{
            get
            {
                return Type.tGuidType_WEBGLSTANDALONE;
            }
        }
    }

    class SpPlatformWebStandalone : SpPlatformWeb
    {
        public SpPlatformWebStandalone() { }
        public override Type type{
            get
            {
                return Type.tGuidType_WEBSTANDALONE;
            }
        }
    }

}
