/*
 * Starts a battle in two stages. Enter announces the click, subscribes to the start-game reply and
 * asks the front-end to create a game for the ship and friend code. The reply handler reads the
 * result code. On success it creates the game-room session, fills it from the reply's address
 * fields, starts it and replaces this screen with the game room. When no room is free, it shows a
 * message whose closing returns to the main menu.
 */
using UnityEngine;

using Belvatix;
using Belvatix.Global;
using Belvatix.Network;

namespace ValbeZo
{
    /// <summary>Asks the front-end for a battle and, given a game server, starts the game-room session.</summary>
    class PsScreenEnterToGameRoom : PsUiScreen
    {
        public override Type type
        {
            get { return Type.EnterToGameRoom; }
        }

        public void Enter(int shipId, string friendCode)
        {
            SpEventDispatcher.sharedInstance.Send("on_click_start_battle", "fish_id", shipId);
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_start_game", OnFrontendStartGameReceived);
            SpEventDispatcher.sharedInstance.Send("on_need_fe_try_create_game_type", "fish_id", shipId, "friend_code", friendCode);
        }

        protected override void DoOnDestroy()
        {
            if (SpEventDispatcher.hasInstance)
            {
                // Drops the subscription if the screen goes away before a reply comes, so the
                // handler is not called on a destroyed screen; checking hasInstance first avoids
                // reaching a dispatcher when none exists.
                SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_start_game", OnFrontendStartGameReceived, true);
            }
        }

        private void OnFrontendStartGameReceived(SpEventParam param)
        {
            SpEventDispatcher.sharedInstance.Unsubscribe("on_got_fe_start_game", OnFrontendStartGameReceived, true);
            SpDataModel data = param.GetValue<SpAction>("reply").data;
            // iResult is cast straight to the enum; a number with no matching case falls to the
            // assert branch and the screen stays as it is.
            StartGameResult result = (StartGameResult)data.Get<int>("iResult");
            switch (result)
            {
                case StartGameResult.Success:
                    PsSessionController.sharedInstance.CreateSessionGameRoom();
                    PsSessionController.sharedInstance.gameRoom.Init(data.Get<string>("sIp"), data.Get<string>("sHostname"),
                        data.Get<int>("iPort"), data.Get<string>("sRoomGuid"), data.Get<bool>("bUDPSupport"));
                    PsSessionController.sharedInstance.gameRoom.Start();
                    PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.GameRoom);
                    break;

                case StartGameResult.ErrorNoGameRoomsAvailable:
                    PsUiController.sharedInstance.ShowMessagebox(PsLocalization.sharedInstance["no_rooms_available_title"],
                        PsLocalization.sharedInstance["no_rooms_available_msg"], OnNoRoomsMessageClosed);
                    break;

                default:
                    Belvatix.Debug.SpDebug.Assert(false, "unhandled start game result - " + result);
                    break;
            }
        }

        private void OnNoRoomsMessageClosed()
        {
            PsUiController.sharedInstance.ReplacePeekScreenWithType(Type.MainMenu);
        }
    }
}
