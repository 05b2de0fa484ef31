/*
 * Routes server-pushed events from the event dispatcher into game state. Handlers are subscribed
 * in DoPostLoad and removed in DoOnDestroy. Player-info and debug online-player replies go
 * straight to the users library for parsing. A game invite is kept in a single slot until
 * GetInviteToStartGame takes it or a cancel event clears it, and each invite or cancel is
 * announced with a follow-up dispatcher event. A web purchase result is repackaged as a
 * premium-shop reply and re-sent.
 */
using UnityEngine;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix;
using Belvatix.Network;
using Belvatix.Platform;

namespace ValbeZo
{
    class PsEventManager : SpScriptGlob<PsEventManager>
    {

        public const string serverEventStartGame = "CFEServerEventStartGame";
        public const string serverEventCancelInvite = "CFEServerEventCancelInvite";
        public const string serverEventContinueSession = "CFEServerEventContinueSession";
        public const string serverEventInviteToStartGame = "CFEServerEventGameInvite";
        public const string serverEventInviteBuyWebItem = "CFEServerEventBuyWebItem";

        /// <summary>
        /// The single pending invite. It is filled by the first invite event, and later invites are
        /// dropped while it is set. It is cleared by a matching GetInviteToStartGame call or by a
        /// cancel event.
        /// </summary>
        SpDataModel _inviteToStartGame = null;

        protected override void DoPostLoad()
        {      
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_players_info", OnGotFePlayersInfo);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_server_event_invite_to_start_game", OnGotFeInviteToStartGame);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_server_event_cancel_invite", OnGotFeCancelInvite);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_debug_online_players", OnGotFeGetDebugOnlinePlayers);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_server_event_buy_web_item", OnGotFeBuyWebItem);
        }

        protected override void DoOnDestroy()
        {
            // Unsubscribes only while the dispatcher instance still exists.
            if (SpScriptSingleton<SpEventDispatcher>.hasInstance)
            {
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_players_info", OnGotFePlayersInfo, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_server_event_invite_to_start_game", OnGotFeInviteToStartGame, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_server_event_cancel_invite", OnGotFeCancelInvite, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_debug_online_players", OnGotFeGetDebugOnlinePlayers, true);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_server_event_buy_web_item", OnGotFeBuyWebItem, true);
            }
        }

        /// <summary>
        /// Returns and consumes the stored invite only when its bRevenge flag equals revenge.
        /// Otherwise it returns null and leaves the slot untouched. For example, if a stored invite
        /// has bRevenge true, a call with false returns null and keeps the invite, and a call with
        /// true returns it and empties the slot. With nothing stored, canRevenge stays false, so
        /// either call returns null.
        /// </summary>
        public SpDataModel GetInviteToStartGame(bool revenge)
        {
            var inviteToStartGame = _inviteToStartGame;
            bool canRevenge = false;
            if (_inviteToStartGame != null)
            {
                canRevenge = _inviteToStartGame.Get<bool>("bRevenge");
            }
            if (canRevenge == revenge)
            {
                _inviteToStartGame = null;
            }
            else
            {
                inviteToStartGame = null;
            }
            return inviteToStartGame;
        }
        private void OnGotFePlayersInfo(SpEventParam param)
        {
            var ev = param.GetValue<SpAction>("reply");
            SpDebug.Assert(ev != null, "cannot get reply from event");
            SpScriptSingleton<PsUsersLibrary>.sharedInstance.ParseServerData(ev.data);
        }

        private void OnGotFeGetDebugOnlinePlayers(SpEventParam param)
        {
            var ev = param.GetValue<SpAction>("reply");
            SpDebug.Assert(ev != null, "cannot get reply from event");
            SpScriptSingleton<PsUsersLibrary>.sharedInstance.DebugParseOnlinePlayersData(ev.data);
        }

        private void OnGotFeInviteToStartGame(SpEventParam param)
        {
            var ev = param.GetValue<SpAction>("reply");
            UnityEngine.Debug.LogWarning("OnGotFeInviteToStartGame");
            SpDebug.Assert(ev != null, "cannot get reply from event");
            // The first invite wins. Any later one is only logged, yet the notification below is
            // still sent in both cases.
            if(_inviteToStartGame == null)
            {
                _inviteToStartGame = ev.data;
            }
            else
            {
                UnityEngine.Debug.LogWarning("Ignore invite to start game becouse have another! " + ev.data);
            }
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_have_invite_to_start_game", false);
        }

        private void OnGotFeCancelInvite(SpEventParam param)
        {
            // Clears whatever invite is stored, without checking which invite is being cancelled.
            _inviteToStartGame = null;
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_cancel_invite_to_start_game", false);
        }

        private void OnGotFeBuyWebItem(SpEventParam param)
        {
            // The waiting indicator is hidden before the reply is inspected. bSuccess defaults to
            // false when the server omits it.
            SpScriptSingleton<SpServerResponseWaiter>.sharedInstance.RequestHideDelayVisualization();
            var ev = param.GetValue<SpAction>("reply");            
            SpDebug.Assert(ev != null, "cannot get reply from event");
            bool success = false;
            if(ev.data.Contains("bSuccess"))
            {
                success = ev.data.Get<bool>("bSuccess");
            }
            UnityEngine.Debug.Log("Got Server event CFEServerEventBuyWebItem " + success);
            // The premium-item action is built with MONEY_REAL, zero and empty strings. Only the
            // bSuccess entry below carries the server result, sent as the reply of
            // on_got_fe_buy_premium_shop_item for listeners of that event.
            SpAction action = new ActionFeBuyPremiumItem(ResourceType.MONEY_REAL, 0, string.Empty, string.Empty);
            action.data.Add<bool>("bSuccess", success);
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_got_fe_buy_premium_shop_item", "reply", action); 
        }
    }
}
