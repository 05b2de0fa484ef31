/*
 * Defines the base for a platform back end that holds the player's identity, friend list and
 * platform type, plus two desktop variants that differ only in the type they report. Identity
 * starts as the device identifier with an empty auth key. Init passes the page's parameter string
 * to ParseStringParam, which subclasses override to replace those values. Social calls are empty
 * virtual hooks here, except OpenUrl, which opens the address directly.
 */
using System;
using UnityEngine;
using Belvatix.Debug;
using Belvatix.Global;

namespace Belvatix.Platform
{
    using Debug = UnityEngine.Debug;

    abstract class SpPlatform
    {
        /// <summary>
        /// Platform kinds. tGuidType_NUMTYPES counts the real kinds listed before it, and
        /// tGuidType_VOID is -1 so it sits outside that range.
        /// </summary>
        public enum Type
        {
            tGuidType_PC,
            tGuidType_VK,
            tGuidType_FB,
            tGuidType_KONGREGATE,
            tGuidType_MAILRU,
            tGuidType_ODNOKLASSNIKI,
            tGuidType_WEBSTANDALONE,
            tGuidType_WEBGLSTANDALONE,
            tGuidType_IOS,
            tGuidType_APPLETV,
            tGuidType_ANDROID,
            tGuidType_EDITOR,
            tGuidType_NUMTYPES,
            tGuidType_VOID = -1
        }

        protected SpPlatform()
        {
            userId = SystemInfo.deviceUniqueIdentifier;
            authKey = string.Empty;
        }

        public string userId
        {
            get;
            protected set;
        }
        public string authKey
        {
            get;
            protected set;
        }
        /// <summary>
        /// Stays null until OnGotFriendList stores the raw JSON text.
        /// </summary>
        public string friendsList
        {
            get;
            protected set;
        }
        public abstract Type type
        {
            get;
        }

        public virtual void Share(string iconUrl, string message, int param)
        {
        }

        public virtual void UpdateFriendList(){
        }
        public virtual void InviteTargetFriend(string userId){
        }
        public virtual void InviteFriends(){}

        public virtual void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }

        public virtual void OnClientSoundInitialized(){}

        public virtual void GetFriendList() { }
        public virtual void GetInviteSenders(){ }

        /// <summary>
        /// The base behaviour hands the JSON back unchanged, which SpPlatformManager.TryGetUserInfo
        /// dispatches at once; a null return means nothing is dispatched.
        /// </summary>
        public virtual string GetUserInfo(string userId, string jsonString) {
            Debug.Log("SpPlatformManager GetUserInfo " + userId + " " + jsonString);
            return jsonString;
        }

        /// <summary>
        /// The JSON is stored before the event is sent, so listeners of on_web_page_got_friends can
        /// read it through SpPlatformManager.friendsList.
        /// </summary>
        public void OnGotFriendList(string jsonFriendList)
        {
            Debug.Log("OnGotFriendList " + jsonFriendList);
            friendsList = jsonFriendList;
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_web_page_got_friends", false);
        }
        public void SetScreenSize()
        {
            SpPlatformManager.sharedInstance.SetScreenSize();
        }

        public virtual void Init(string paramStr) {
            ParseStringParam(paramStr);
        }

        protected virtual void ParseStringParam(string paramStr){}
    }

    class SpPlatformEditor : SpPlatform
    {
        public SpPlatformEditor() { }
        public override Type type
        {
            get
            {
                return Type.tGuidType_EDITOR;
            }
        }
    }

    class SpPlatformPC : SpPlatform
    {
        public SpPlatformPC() { }
        public override Type type
        {
            get
            {
                return Type.tGuidType_PC;
            }
        }
    }
}
