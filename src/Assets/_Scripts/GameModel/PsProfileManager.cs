/*
 * Owns the single current PsPlayerProfile and keeps it in step with server events. DoLoad creates
 * the profile, DoPostLoad subscribes to the client-stats, server-time and web-friends events, and
 * DoOnDestroy removes those subscriptions while the dispatcher still exists. NeedUpdateProfile
 * requests stats by sending on_need_fe_get_client_stats. The reply arrives as
 * on_got_fe_get_client_stats, is applied to the profile, and on_profile_updated is then sent.
 */
using UnityEngine;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix;
using Belvatix.Network;
using System;


namespace ValbeZo
{
    class PsProfileManager : SpScriptGlob<PsProfileManager>
    {
        public PsPlayerProfile currProfile { get; private set; }

        protected override void DoLoad ()
        {
            currProfile = new PsPlayerProfile();
        }

        protected override void DoPostLoad()
        {       
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_get_client_stats", OnUpdateProfile);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_server_time", OnGotServerTime);
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_web_page_got_friends", OnWebPageGotFriends);
		}

        protected override void DoOnDestroy()
        {
            if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
            {
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_get_client_stats", OnUpdateProfile, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_server_time", OnGotServerTime, true);
				SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_web_page_got_friends", OnWebPageGotFriends, true);
			}
        }

        public void NeedUpdateProfile()
        {
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_need_fe_get_client_stats", false);
        }

        private void OnGotServerTime(SpEventParam param)
        {
            var ev = param.GetValue<SpAction>("reply");
            SpDebug.Assert(ev != null, "cannot find action as event param");
            SpDebug.Log("OnGotServerTime " + ev.data);
			// The server's iTime value is handed to the shared timer.
			SpScriptSingleton<SpTimer>.sharedInstance.SetTimer(ev.data.Get<int>("iTime"));
        }

        private void OnUpdateProfile(SpEventParam param)
        {
            var ev = param.GetValue<SpAction>("reply");
            SpDebug.Assert(ev != null, "cannot find action as event param");
            
            // Only entries of type DATA_TYPE_PUBLIC update the profile, and others are skipped.
            // on_profile_updated is sent even when no entry matched.
            var dataTypeList = ev.data.GetList("DataTypeSet");
            foreach (var dataTypeElement in dataTypeList)
            {
                int type = dataTypeElement.Get<int>("iDataType");
                switch (type)
                {
                    case (int)PsDataTypes.DATA_TYPE_PUBLIC:
                        currProfile.ServerUpdateProfile(dataTypeElement);
                        break;

                    default:
                        break;
                }

            }

            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_profile_updated", false);
        }

		private void OnWebPageGotFriends(SpEventParam param)
		{
			SpDebug.Log("OnWebPageGotFriends");
			// The friends list is taken from the platform manager, not from the event parameter.
			SpScriptSingleton<PsUsersLibrary>.sharedInstance.ParseWebPageData(SpScriptSingleton<Belvatix.Platform.SpPlatformManager>.sharedInstance.friendsList);
		}
    }
}
