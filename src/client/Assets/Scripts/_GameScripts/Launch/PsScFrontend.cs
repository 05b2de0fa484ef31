/*
 * Bridges game scripts and the front-end server: named requests from the event dispatcher are
 * turned into action objects and sent with the base class's SendAction, and each expected reply
 * identifier is mapped to an event name that listeners subscribe to. DoRegisterReplyEvents,
 * DoSubscribeEvents and DoUnsubscribeEvents are hooks the base class calls, while DoStartSession
 * opens a fresh session or resumes an old one. Two reply events are also subscribed here, so
 * purchase replies come back into this class. The only state of its own is _buyShopSlot, which
 * OnNeedFeBuyShopItem must set before a web purchase reply reaches OnGotFeBuyWebItem.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Belvatix;
using Belvatix.Debug;
using Belvatix.Global;
using Belvatix.Network;
using Belvatix.Platform;
using Debug = UnityEngine.Debug;

namespace ValbeZo
{
    /// <summary>
    /// Communication with the front-end server.
    /// </summary>
    internal class PsScFrontend : SpServerCommunicator
    {
        // buying shop slot
        private PsShopSlot _buyShopSlot;

        /// <summary>
        /// Initialize front-end server communicator
        /// with specified connection parameters.
        /// </summary>
        /// <param name="serverHostIp">
        /// Host ip address.
        /// </param>
        /// <param name="serverHostDomain">
        /// Host domain.
        /// </param>
        /// <param name="serverPort">
        /// Network port.
        /// </param>
        public PsScFrontend(string serverHostIp, string serverHostDomain, int serverPort)
            : base(serverHostIp, serverHostDomain, serverPort, false)
        {
        }

        /// <summary>
        /// Debug stream for logging.
        /// </summary>
        protected override string debugLogStream
        {
            // A fixed stream name for this communicator's debug logging.
            get { return "serv_comm_frontend"; }
        }

        /// <summary>
        /// Register the front ends message handlers.
        /// For all actions that we'll send to the FE, 
        /// we must register a callback function, that
        /// will be called when we get a response to that action.
        /// </summary>
        protected override void DoRegisterReplyEvents()
        {
            // Connect -> Login
            RegisterEvent(ActionFeRequestServerInfo.ExpectedReply, "on_got_fe_request_server_info");
            
            // Each RegisterEvent pairs a reply identifier with the event name it is published
            // under, so scripts waiting for login or profile creation must subscribe to these
            // exact strings.
            RegisterEvent(ActionFeLogin.ExpectedReply, "on_get_fe_login");
            RegisterEvent(ActionFeCreateProfile.ExpectedReply, "on_get_fe_create_profile");

            // Change name in settings
            RegisterEvent(ActionFeUpdateProfile.ExpectedReply, "on_got_fe_update_profile");
            
            // Shop 
            RegisterEvent(ActionFeBuyShopItem.ExpectedReply, "on_got_fe_buy_shop_item");
            
            // Replies to the two rating requests sent by OnNeedFeGetRating and
            // OnNeedFeGetRatingPos.
            RegisterEvent(ActionFeGetRating.ExpectedReply, "on_got_fe_rating");
            RegisterEvent(ActionFeGetRatingPos.ExpectedReply, "on_got_fe_rating_pos");
            
            // Session
            RegisterEvent(ActionFeStartGame.ExpectedReply, "on_got_fe_start_game");
            // Event names are matched exactly, so listeners for the finish-game reply must use the
            // on_get_ spelling given here rather than on_got_.
            RegisterEvent(ActionFeFinishGame.ExpectedReply, "on_get_fe_finish_game");
            
            // Game configuration
            RegisterEvent(ActionsFeGetGameConfiguration.ExpectedReply, "on_get_fe_get_game_config");
            
            // Shop 
            RegisterEvent(ActionsFeGetShopConfiguration.ExpectedReply, "on_got_fe_get_shop_items");
            
            // WebView end of round statistics
            RegisterEvent(ActionsFeGetClientStats.ExpectedReply, "on_got_fe_get_client_stats");
            
            // Friends in game
            RegisterEvent(ActionFeGetPlayersInfo.ExpectedReply, "on_got_fe_players_info");

            // Servers events
            RegisterEvent("CFEServerEventGameInvite", "on_got_fe_server_event_invite_to_start_game");
            // Server events are registered by literal message names, because no action in this
            // class sends a request for them.
            RegisterEvent("CFEServerEventCancelInvite", "on_got_fe_server_event_cancel_invite");
            // This server-pushed web item event is separate from the ActionFeBuyWebItem reply
            // registered further down, which this class handles itself.
            RegisterEvent("CFEServerEventBuyWebItem", "on_got_fe_server_event_buy_web_item");

            // debug
            RegisterEvent(ActionFeGetDebugOnlinePlayers.ExpectedReply, "on_got_fe_debug_online_players");
            // The invite reply answers ActionFeGameInvite, sent from OnNeedFeSendInviteToFriend.
            RegisterEvent(ActionFeGameInvite.ExpectedReply, "on_got_fe_game_invite");
            // The deferred message reply answers the parameterless request built in
            // OnNeedFeGetDeferredMessage.
            RegisterEvent(ActionsFeGetDefferedMessage.ExpectedReply, "on_got_fe_deferred_message");

            // Link Device
            RegisterEvent(ActionFeGetLinkDeviceCode.ExpectedReply, "on_got_fe_get_link_device_code");
            // Linking a device is two requests, first fetching a code and then sending it back,
            // and each has its own reply event.
            RegisterEvent(ActionFeLinkDevice.ExpectedReply, "on_got_fe_link_device_result");

            // Premium purchase
            RegisterEvent(ActionFeBuyPremiumItem.ExpectedReply, "on_got_fe_buy_premium_shop_item");

            // Client custom data
            RegisterEvent(ActionGetClientCustomData.ExpectedReply, "on_got_client_custom_data");
            // The custom data get and set replies use different event names, so load and save
            // listeners are kept apart.
            RegisterEvent(ActionSetClientCustomData.ExpectedReply, "on_got_save_client_custom_data_saved");

            // This event name is also subscribed in DoSubscribeEvents, so the reply carrying the
            // order guid is routed to OnGotFeBuyWebItem.
            RegisterEvent(ActionFeBuyWebItem.ExpectedReply, "on_got_fe_buy_web_item");

            // Servers events
            RegisterEvent("CFEServerEventSessionEnded", "on_got_fe_server_event_session_ended");
            // Session end and shutdown are pushed by the server and are only published here, not
            // acted on.
            RegisterEvent("CFEServerEventShutdown", "on_got_fe_server_event_server_will_shutdown");

            // Reconnect
            RegisterEvent(ActionFeReconnect.ExpectedReply, "on_got_fe_reconnect_result");
        }

        /// <summary>
        /// Subscribe on the events, which we need to translate to the front-end
        /// (e.g. : when some script wants to login it sends the corresponding event,
        /// but we have to translate it to the server action and send to the server).
        /// </summary>
        protected override void DoSubscribeEvents()
        {
            // Every subscription routes a dispatcher event to a private handler that builds one
            // action and sends it, and the list must stay paired with DoUnsubscribeEvents.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_try_login",
                OnNeedFeTryLogin);
     
            // Profile creation is a separate event from login because it carries a new player name
            // and the current locale.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_create_profile",
                OnNeedFeCreateProfile);
                
			// Change name in settings
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_update_profile",
		        OnNeedFeUpdateProfile);

            // Rating and rating position are fetched by two independent requests.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_rating",
                OnNeedFeGetRating);
            
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_rating_pos",
                OnNeedFeGetRatingPos);

            // Starting a game is requested under the create-game-type event name, and its reply
            // comes back as on_got_fe_start_game.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_try_create_game_type",
                OnNeedFeCreateGameType);

            // Finishing a game sends an empty action, with no result data from the client.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_finish_game",
                OnNeedFeFinishGame);

            // Game configuration and shop configuration use separate events and separate reply
            // names.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_game_parameters_game",
                OnNeedGetGameConfiguration);

			// Deferred messages are only fetched when a script asks for them.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_deferred_message",
			    OnNeedFeGetDeferredMessage);

            // Shop
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_shop_items",
                OnNeedFeGetShopItems);

            // WebView end of round statistics
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_client_stats",
                OnNeedFeGetClientStats);

            // Invite Awards
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_invite_senders",
                OnGotInviteSenders);

            // Friends in game
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_players_info",
                OnNeedFeGetPlayersInfo);

            // Link Device
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_get_link_device_code",
                OnNeedFeGetLinkDeviceCode);

            // The event parameter "code" is taken from the code obtained through the link device
            // code request.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_link_device",
                OnNeedFeLinkDevice);

            // Shop
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_buy_shop_item",
                OnNeedFeBuyShopItem);
        
            // Premium purchase validation is requested after the platform store finishes, with the
            // receipt data in the event.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_validate_purchase",
                OnNeedFeValidatePurchase);

            // Send friend invite.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_fe_send_invite_to_friend",
                OnNeedFeSendInviteToFriend);

            // A language change is sent to the server as a profile update that keeps the current
            // name.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_change_language",
                OnChangeLanguage);

            // A VIP window timer event is also reported as a profile update.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_show_vip_window_by_timer",
                OnShowVipWindowByTimer);

            // Client custom data
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_update_client_custom_data",
                OnNeedUpdateClientCustomData);

            // Saving custom data sends the string given in the event unchanged.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_save_client_custom_data",
                OnNeedSaveClientCustomData);

            // Shop
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_buy_web_item",
                OnGotFeBuyWebItem);

            // This is the event name of the premium purchase reply, so the result of server-side
            // validation lands in OnGotFeBuyShopItem.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_got_fe_buy_premium_shop_item",
                OnGotFeBuyShopItem);

            // Ping info
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Subscribe("on_need_send_ping_info",
                                OnNeedSendPingInfo);
        }

        /// <summary>
        /// Removes the same 25 subscriptions in the same order as DoSubscribeEvents, so a handler
        /// added there but missing here would stay attached to the dispatcher.
        /// </summary>
        protected override void DoUnsubscribeEvents()
        {
            // Handler references must be the same method groups used when subscribing for removal
            // to match.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_try_login",
                OnNeedFeTryLogin, true);

            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_create_profile",
                OnNeedFeCreateProfile, true);

            // Change name in settings
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_update_profile",
                OnNeedFeUpdateProfile, true);

            // Rating handlers are detached in the same order they were attached.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_rating",
                OnNeedFeGetRating, true);
            
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_rating_pos",
                OnNeedFeGetRatingPos, true);

            // The create-game-type handler is removed along with the rest of the session handlers.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_try_create_game_type",
                OnNeedFeCreateGameType, true);

            // Finish-game and game-parameter handlers are removed next, as in the subscribe list.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_finish_game",
                OnNeedFeFinishGame, true);

            // The configuration handler is detached before the deferred message handler.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_game_parameters_game",
                OnNeedGetGameConfiguration, true);

			// The deferred message handler is detached here.
			SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_deferred_message",
			    OnNeedFeGetDeferredMessage, true);

            // Shop
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_shop_items",
                OnNeedFeGetShopItems, true);

            // WebView end of round statistics
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_client_stats",
                OnNeedFeGetClientStats, true);

            // Invite Awards
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_invite_senders",
                OnGotInviteSenders, true);

            // Friends in game
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_players_info",
                OnNeedFeGetPlayersInfo, true);

            // Link Device
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_get_link_device_code",
                OnNeedFeGetLinkDeviceCode, true);

            // Both link device handlers are detached.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_link_device",
                OnNeedFeLinkDevice, true);

            // Shop
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_buy_shop_item",
                OnNeedFeBuyShopItem, true);

            // Validation must be unsubscribed as well, or a late store result could still send a
            // premium purchase action.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_validate_purchase",
                OnNeedFeValidatePurchase, true);

            // Send friend invite.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_fe_send_invite_to_friend",
                OnNeedFeSendInviteToFriend, true);

            // Language and VIP timer events stop producing profile updates once these are removed.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_change_language",
                OnChangeLanguage, true);

            // The VIP timer handler is removed here.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_show_vip_window_by_timer",
                OnShowVipWindowByTimer, true);

            // Client custom data
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_update_client_custom_data",
                OnNeedUpdateClientCustomData, true);

            // Both custom data handlers are removed here.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_save_client_custom_data",
                OnNeedSaveClientCustomData, true);

            // Shop
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_buy_web_item",
                OnGotFeBuyWebItem, true);

            // The two purchase reply handlers subscribed at the end of DoSubscribeEvents are
            // removed at the end here too.
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_got_fe_buy_premium_shop_item",
                OnGotFeBuyShopItem, true);

            // Ping info
            SpScriptSingleton<SpEventDispatcher>.sharedInstance.Unsubscribe("on_need_send_ping_info",
                                OnNeedSendPingInfo, true);		
        }

        /// <summary>
        /// Start session on the front-end.
        /// Called on the successful connection to the FE
        /// and was implemented in the base class.
        /// </summary>
        protected override void DoStartSession(bool isReconnecting)
        {
            // A fresh connection starts with the server info request, the first step of the
            // connect-to-login chain registered above.
            if (!isReconnecting)
            {
                // The server info request carries no parameters.
                SendAction(new ActionFeRequestServerInfo());
            }
            else
            {
                // Reconnect
                SendAction(new ActionFeReconnect(SpScriptSingleton<PsSessionController>.sharedInstance.frontend.clientSessionGuid));
            }
        }

        /// <summary>
        /// Just try to reconnect.
        /// Called on the disconnection to the FE
        /// and was implemented in the base class.
        /// </summary>
        protected override void ProcessDisconnect()
        {
            // Every disconnect goes straight to a reconnect attempt, and nothing here is reset
            // first, so a pending _buyShopSlot survives it.
            TryReconnect();
        }

        /// <summary>
        /// Got friends invite senders, send set award command
        /// to the server.
        /// </summary>
        /// <param name="param">
        /// Event parameters with list of senders
        /// </param>
        private void OnGotInviteSenders(SpEventParam param)
        {
            // The award request forwards the whole JSON object of senders as received.
            JSONObject jsonObject = param.GetValue<JSONObject>("jsonObject");
            // The assert is what reports a missing jsonObject parameter.
            SpDebug.Assert(jsonObject != null, "cannot find JSONObject as event param");
            // The jsonObject is passed on unchanged.
            SendAction(new ActionFeSetAward(jsonObject));
        }

        /// <summary>
        /// Start a game with the chosen fish and friend code.
        /// </summary>
        /// <param name="param">
        /// Event parameters with fish id and friend code.
        /// </param>
        private void OnNeedFeCreateGameType(SpEventParam param)
        {
            // Fish id and friend code come from the event; the friend code is stored on the
            // current profile before the request is sent, and is also included in it.
            int fishId = param.GetValue<int>("fish_id");
            string friendCode = param.GetValue<string>("friend_code");
            //set friend code
            SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.SetCurrCode(friendCode);
            // The start-game reply is published as on_got_fe_start_game.
            SendAction(new ActionFeStartGame(fishId, friendCode));
        }

        /// <summary>
        /// Finish-game handler; the event parameters are not read.
        /// </summary>
        private void OnNeedFeFinishGame(SpEventParam param)
        {
            // Sends an empty finish-game action.
            SendAction(new ActionFeFinishGame());
        }

        /// <summary>
        /// Shop configuration handler; the event parameters are not read.
        /// </summary>
        private void OnNeedFeGetShopItems(SpEventParam param)
        {
            // Only ships, VIP and premium money are requested, so a new resource type in the shop
            // needs adding to this array to come back in the reply.
            var actions = new ActionsFeGetShopConfiguration(
                new[] { ResourceType.SHIP, ResourceType.VIP, ResourceType.MONEY_PREMIUM });
            // The reply is published as on_got_fe_get_shop_items.
            SendAction(actions);
        }
        
        /// <summary>
        /// Game configuration handler; the event parameters are not read.
        /// </summary>
        private void OnNeedGetGameConfiguration(SpEventParam param)
        {
            // Four configuration sections are requested in one action, and a section left out of
            // this array is not fetched.
            var actions = new ActionsFeGetGameConfiguration(
                new[] { ConfType.SHIPS, ConfType.VIPS, ConfType.STATISTICS, ConfType.RESOURCES });
            // The reply is published as on_get_fe_get_game_config.
            SendAction(actions);
        }

		/// <summary>
		/// Get deferred message begin.
		/// </summary>
		private void OnNeedFeGetDeferredMessage(SpEventParam param)
		{
			// The action needs no parameters.
			var actions = new ActionsFeGetDefferedMessage();
			// The reply is published as on_got_fe_deferred_message.
			SendAction(actions);
		}

        /// <summary>
        /// Login handler for the on_need_fe_try_login event.
        /// </summary>
        private void OnNeedFeTryLogin(SpEventParam param)
        {
            var platform = SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType;
            // The auth key comes from the platform manager, not from the event parameters.
            string authKey = SpScriptSingleton<SpPlatformManager>.sharedInstance.authKey;

            // Login and password are read from the event.
            string login = param.GetValue<string>("login");
            string password = param.GetValue<string>("password");
            var loginAct = new ActionFeLogin();
            // Login, password and the platform auth key are added with the key name "sAuthKey";
            // PackAllLogins then packs what AddGuid collected, so it must run after every AddGuid
            // call.
            loginAct.AddGuid(password, login, "sAuthKey", authKey);
            loginAct.PackAllLogins();

            // Sends the packed login action.
            SendAction(loginAct);
        }

        private void OnNeedFeCreateProfile(SpEventParam param)
        {
            // Profile creation uses the same credential packing as login, with the player name
            // given to the constructor.
            string authKey = SpScriptSingleton<SpPlatformManager>.sharedInstance.authKey;

            string login = param.GetValue<string>("login");
            string password = param.GetValue<string>("password");
            var playerNameNewPrfoile = param.GetValue<string>("new_player_name");
            var createProfile = new ActionFeCreateProfile(playerNameNewPrfoile);
            createProfile.AddGuid(password, login, "sAuthKey", authKey);
            createProfile.PackAllLogins();
            // The locale is added after packing, taken from the current localization language id.
            createProfile.AddLocale(SpScriptSingleton<PsLocalization>.sharedInstance.languageId);
            
            // The reply is published as on_get_fe_create_profile.
            SendAction(createProfile);
        }

        private void OnNeedFeUpdateProfile(SpEventParam param)
        {
            // Only the new name is read from the event.
            var playerNameNewPrfoile = param.GetValue<string>("new_player_name");
            
            // The language id is sent with the name so the server profile keeps the current
            // language; OnChangeLanguage uses the same overload the other way round.
            SendAction(new ActionFeUpdateProfile(playerNameNewPrfoile, 
                SpScriptSingleton<PsLocalization>.sharedInstance.languageId));
        }
        
        private void OnNeedFeGetRating(SpEventParam param)
        {
            // Sends a parameterless rating request.
            SendAction(new ActionFeGetRating());
        }
        
        private void OnNeedFeGetRatingPos(SpEventParam param)
        {
            // Sends a parameterless rating position request.
            SendAction(new ActionFeGetRatingPos());
        }

        private void OnNeedFeGetClientStats(SpEventParam param)
        {
            // Client stats are requested with a fixed string argument, not one taken from the
            // event.
            SendAction(new ActionsFeGetClientStats(string.Empty));
        }

        private void OnNeedFeGetPlayersInfo(SpEventParam param)
        {
            // These warnings only log progress.
            Debug.LogWarning("OnNeedFeGetPlayersInfo");
            // Friend guids come from the users library, not from the event.
            List<string> sGuidsPlayers = SpScriptSingleton<PsUsersLibrary>.sharedInstance.GetInGameFriendGuids();
            Debug.LogWarning("sGuidsPlayers " + (sGuidsPlayers == null));

            // The request is only sent with at least one in-game friend guid; with an empty list
            // only a warning is logged, and no players info reply will follow.
            if (sGuidsPlayers.Count > 0)
            {
                SendAction(new ActionFeGetPlayersInfo(sGuidsPlayers));
            }
            else
            {
                Debug.LogWarning("Not have friends!");
            }
        }

        /// <summary>
        /// Request the link device code.
        /// </summary>
        /// <param name="param">
        /// Event parameters.
        /// </param>
        private void OnNeedFeGetLinkDeviceCode(SpEventParam param)
        {
            // Requests a code that is later passed to OnNeedFeLinkDevice.
            var action = new ActionFeGetLinkDeviceCode();
            SendAction(action);
        }

        /// <summary>
        /// Link device by code begin.
        /// </summary>
        /// <param name="param">
        /// Event parameters.
        /// </param>
        private void OnNeedFeLinkDevice(SpEventParam param)
        {
            // The code string is passed to the action as given.
            var code = param.GetValue<string>("code");
            var action = new ActionFeLinkDevice(code);
            // The reply is published as on_got_fe_link_device_result.
            SendAction(action);
        }

        /// <summary>
        /// Buy the virtual goods or premium goods.
        /// </summary>
        /// <param name="param">
        /// Event parameters with PsShopSlot object.
        /// </param>
        private void OnNeedFeBuyShopItem(SpEventParam param)
        {
            // The slot is kept in a field because the WebGL flow needs it again when the order
            // reply reaches OnGotFeBuyWebItem.
            _buyShopSlot = param.GetValue<PsShopSlot>("buyShopItem");
            SpDebug.Assert(_buyShopSlot != null, "cannot find action as event param");
            // Real-money slots go through a platform purchase; any other price type is bought on
            // the server with in-game resources through ActionFeBuyShopItem.
            if (_buyShopSlot.priceResType == ResourceType.MONEY_REAL)
            {
                // On WebGL standalone the server creates an order first and the platform purchase
                // starts only when its guid comes back; other platforms start the purchase at once
                // with an empty order id.
                if (SpScriptSingleton<SpPlatformManager>.sharedInstance.platformType == SpPlatform.Type.tGuidType_WEBGLSTANDALONE)
                {
                    SendAction(new ActionFeBuyWebItem(_buyShopSlot.addResType, _buyShopSlot.slotId));
                    // Asks the response waiter to show its delay display while the order request
                    // is pending.
                    SpScriptSingleton<SpServerResponseWaiter>.sharedInstance.RequestShowDelayVisualization();
                }
                else
                {
                    SpScriptSingleton<SpPlatformManager>.sharedInstance.RequestPurchase(_buyShopSlot, string.Empty);
                }
                // The analytics key is taken for the iOS platform whatever the current platform
                // is.
                var key = _buyShopSlot.GetPlatformKey(SpPlatform.Type.tGuidType_IOS);
                SpScriptSingleton<SpEventDispatcher>.sharedInstance.Send("on_analytics_click_btn_buy_premium",
                    "analytics_shop_slot", key);
            }
            else
            {
                // Non-real-money purchases are sent to the server directly.
                SendAction(new ActionFeBuyShopItem(_buyShopSlot.addResType, _buyShopSlot.slotId));
            }
        }

        private void OnGotFeBuyWebItem(SpEventParam param)
        {
            // Handles the web order reply that DoRegisterReplyEvents routes here.
            var reply = param.GetValue<SpAction>("reply");
            SpDebug.Assert(reply != null, "cannot find action as event param");
            
            // The order guid from the reply is paired with whichever slot OnNeedFeBuyShopItem
            // stored last.
            var sOrderGuid = reply.data.Get<string>("sOrderGuid");
            SpScriptSingleton<SpPlatformManager>.sharedInstance.RequestPurchase(_buyShopSlot, sOrderGuid);
        }

        /// <summary>
        /// Got FE buy shop item.
        /// </summary>
        /// <param name="param">
        /// Event parameters with SpAction object.
        /// </param>
        private void OnGotFeBuyShopItem(SpEventParam param)
        {
            // A profile update is requested before the result is read, so it happens on both
            // success and failure.
            SpScriptSingleton<PsProfileManager>.sharedInstance.NeedUpdateProfile();
            var reply = param.GetValue<SpAction>("reply");
            SpDebug.Assert(reply != null, "cannot find action as event param");
            
            // bSuccess from the server decides whether the platform manager is told that
            // validation succeeded or failed.
            if (reply.data.Get<bool>("bSuccess"))
            {
                // On success the client custom data records that a premium purchase was made.
                SpScriptSingleton<PsGlobalData>.sharedInstance.clientCustomData.SetWasPremiumPurchase(true);
                SpScriptSingleton<SpPlatformManager>.sharedInstance.PaymentValidationSuccess();
                Debug.Log("Payment validation success");
            }
            else
            {
                // On failure only the platform manager is told, and nothing is recorded in the
                // custom data.
                SpScriptSingleton<SpPlatformManager>.sharedInstance.PaymentValidationFail();
                Debug.Log("Payment validation fail");
            }
        }

        /// <summary>
        /// Validate Got Premium Purchase In The Client
        /// </summary>
        /// <param name="param">
        /// Event parameters.
        /// </param>
        private void OnNeedFeValidatePurchase(SpEventParam param)
        {
            // Slot id, resource type, receipt parameters and transaction id all come from the
            // event, and the resource type arrives as an int and is cast back to ResourceType.
            var buyShopSlotId = param.GetValue<int>("buyShopSlotId");
            var resType = (ResourceType)param.GetValue<int>("resource_type");
            var buyPurchaseParameters = param.GetValue<string>("buyPurchaseParameters");
            SpDebug.Assert(buyPurchaseParameters != null, "cannot find keyReceipt as event param");

            // The transaction id is checked for null with an assert, like the receipt parameters.
            var transactionId = param.GetValue<string>("transactionId");            
            SpDebug.Assert(transactionId != null, "cannot find keyReceipt as event param");

            // The reply is published as on_got_fe_buy_premium_shop_item, which OnGotFeBuyShopItem
            // handles.
            SendAction(new ActionFeBuyPremiumItem(resType, buyShopSlotId, buyPurchaseParameters, transactionId));           
        }

        /// <summary>
        /// Send invite to friend.
        /// </summary>
        /// <param name="param">
        /// Event parameters.
        /// </param>
        private void OnNeedFeSendInviteToFriend(SpEventParam param)
        {
            // Only the friend's itemId is taken from the settings; the other invite arguments are
            // fixed.
            var friendSettings = param.GetValue<PsUserSettings>("inviteToFriend");
            SpDebug.Assert(friendSettings != null, "cannot find PsShopSlot as event param");
            SendAction(new ActionFeGameInvite(0, friendSettings.itemId, 0, 1));
        }

        private void OnChangeLanguage(SpEventParam param)
        {
            // The current profile name is sent again so that only the language changes.
            SendAction(new ActionFeUpdateProfile(SpScriptSingleton<PsProfileManager>.sharedInstance.currProfile.name, 
                SpScriptSingleton<PsLocalization>.sharedInstance.languageId));
        }

        private void OnShowVipWindowByTimer(SpEventParam param)
        {
            // Uses the one-argument overload of the profile update with a fixed value, unlike the
            // name and language overload.
            SendAction(new ActionFeUpdateProfile(1));
        }
        
        /// <summary>
        /// Begin updating of client custom data.
        /// </summary>
        /// <param name="param">
        /// Event parameters.
        /// </param>
        private void OnNeedUpdateClientCustomData(SpEventParam param)
        {
            // The stored data comes back in the on_got_client_custom_data event.
            SendAction(new ActionGetClientCustomData());
        }

        /// <summary>
        /// Begin saving of client custom data.
        /// </summary>
        /// <param name="param">
        /// Event parameters.
        /// </param>
        private void OnNeedSaveClientCustomData(SpEventParam param)
        {
            // The serialized data string from the event is sent as is, and confirmation arrives as
            // on_got_save_client_custom_data_saved.
            string strClientCustomData = param.GetValue<string>("client_custom_data");
            SendAction(new ActionSetClientCustomData(strClientCustomData));
        }

        /// <summary>
        /// Send the ping info. Array percent values.
        /// </summary>
        /// <param name="param">
        /// Event parameters. Array percent values.
        /// </param>
        private void OnNeedSendPingInfo(SpEventParam param)
        {
			// The percent array is forwarded unchanged in a statistics update action.
			float[] arrayPercents = param.GetValue<float[]>("ping_info_percents");
            SpAction action = new ActionFeSendUpdateStatistics(arrayPercents);
            SendAction(action);
        }
    }  
}
