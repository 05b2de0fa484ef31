using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Belvatix;
using Belvatix.Global;
using Belvatix.Network;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using ValbeZo;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Jobs 15-21: a battle from the main menu, against the servers' stand-in run in this process.</summary>
    public class BattleTests
    {
        /// <summary>
        /// Null until the first call to WithoutGameServer, which then keeps the address, so every
        /// later test reuses the same listeners.
        /// </summary>
        static string _withoutGameServer;

        /// <summary>The entry point and the front-end of another servers' stand-in, whose game server is down.</summary>
        static string WithoutGameServer()
        {
            if (_withoutGameServer == null)
            {
                // Gs gets a port too, but only Http and Fe are served below, so the game server
                // address points at a port nothing here listens on.
                Options options = new Options { Http = GameWorld.FreePort(), Fe = GameWorld.FreePort(), Gs = GameWorld.FreePort() };
                World world = new World(options);
                Net.ListenTcp(options.Http, "entry point", new GameServer.EntryPoint(options).Serve);
                Net.ListenTcp(options.Fe, "front-end", new Frontend(world).Serve);
                _withoutGameServer = "127.0.0.1:" + options.Http + "/PS_EntryPoint.xml";
            }
            return _withoutGameServer;
        }

        /// <summary>Frames at the pace of the clock (the game server's rooms run on it) until the condition holds.</summary>
        static void Until(Func<bool> condition, float seconds = 10f)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            // The condition is checked before any frame runs, so a condition that already holds
            // returns at once with no frame.
            while (!condition())
            {
                // The timeout is checked before each frame, so the last frame can run slightly
                // past the limit but no further frame follows.
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(15);
                double now = clock.Elapsed.TotalSeconds;
                // Each frame advances by the real time since the previous one, capped at 0.1 s:
                // after a 0.3 s stall the client moves on only 0.1 s.
                PlayerLoop.RunFrame((float)Math.Min(now - last, 0.1));
                last = now;
            }
        }

        static void Wait(float seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // The timeout is five seconds longer than the wait so it cannot fire first; Wait(2.5f)
            // gives up only after 7.5 s.
            Until(() => clock.Elapsed.TotalSeconds >= seconds, seconds + 5f);
        }

        /// <summary>A new player on the main menu.</summary>
        static Profile ToMainMenu()
        {
            GameWorld.LogInNew("Tester");
            lock (TestServer.world.Gate) return TestServer.world.ProfileOf(SystemInfo.deviceUniqueIdentifier);
        }

        static T OnTop<T>(string path)
        {
            return GameWorld.Top.transform.Find(path).GetComponent<T>();
        }

        static void PressEscape()
        {
            Input.FeedKeyDown(KeyCode.Escape);
            // One frame sees the key down; the release below is seen only by the next frame run
            // elsewhere.
            PlayerLoop.RunFrame(0.03f);
            Input.FeedKeyUp(KeyCode.Escape);
        }

        static Seat SeatOf(Profile profile)
        {
            // Takes the last matching seat in room and seat enumeration order, and null while the
            // profile has none.
            lock (TestServer.world.Gate) return TestServer.world.Rooms.SelectMany(r => r.Seats).LastOrDefault(s => s.Session.Profile == profile);
        }

        /// <summary>From a new device's main menu to a battle whose countdown is over.</summary>
        static PsScreenStarCrushGameBoard ToBattle(out Seat seat)
        {
            Profile profile = ToMainMenu();
            GameWorld.Find<Button>("BtnPlay").Press();
            Until(() => SeatOf(profile) != null);
            // Fetched again after the wait because a lambda cannot capture an out parameter.
            seat = SeatOf(profile);
            lock (TestServer.world.Gate) seat.Fish.ImmortalUntil = double.MaxValue;   // the bot hunts mortal fish and must not eat the tester's mid-test
            // MobileInput appears only once the countdown is over, which the first test checks.
            Until(() => GameWorld.Shown("MobileInput"));
            return Object.FindObjectOfType<PsScreenStarCrushGameBoard>();
        }

        static PsGameFieldObjectBase MyFish(StarCrushGameFieldManager field)
        {
            // Both collections are the field manager's own private ones, read by reflection.
            var blobs = (Dictionary<int, PsGameFieldObjectBase>)GameWorld.GetField(field, "_sceneBlobs");
            var mine = (List<int>)GameWorld.GetField(field, "_clientBlobIds");
            // The player's first blob id looked up among the scene objects; null before the client
            // has any blob of its own.
            return mine.Count > 0 ? blobs[mine[0]] : null;
        }

        /// <summary>Drags the joystick by this offset and lets it go.</summary>
        static void Drag(Vector2 offset)
        {
            Vector2 stick = GameWorld.Find("Joystick").transform.position;
            // A touch begins on the joystick's centre and one frame registers it.
            Input.FeedTouches(new Touch { fingerId = 0, position = stick, phase = TouchPhase.Began });
            PlayerLoop.RunFrame(0.03f);
            // The same finger moves by the offset, and a second frame turns that into input.
            Input.FeedTouches(new Touch { fingerId = 0, position = stick + offset, phase = TouchPhase.Moved });
            PlayerLoop.RunFrame(0.03f);
            // No touches at all ends the drag; the next frame run sees the release.
            Input.FeedTouches();
        }

        [Fact]
        public void PlayStartsABattleOverTcpAndUdpWithItsCountdown()
        {
            Profile profile = ToMainMenu();
            GameWorld.Find<Button>("BtnPlay").Press();
            // The countdown starts at "3", and the joystick stays hidden until it ends.
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameRoom && OnTop<Text>("StartBattleDelay/Countdown").text == "3");
            Assert.False(GameWorld.Shown("Joystick"));

            Until(() => GameWorld.Shown("MobileInput"));
            Seat seat = SeatOf(profile);
            // The client's own id on the field is the fish id the server gave this seat.
            Assert.Equal(seat.Fish.Id, Object.FindObjectOfType<PsScreenStarCrushGameBoard>().gameField.clientId);
            Assert.True(PsSessionController.sharedInstance.gameRoom.isConnected);
            // The server noted a UDP endpoint for the seat, so UDP from the client reached it.
            Assert.NotNull(seat.UdpEndPoint);
            Assert.True(GameWorld.Find("Joystick").activeInHierarchy);
        }

        [Fact]
        public void GameServerDownShowsTheConnectionFailureAndGoesBackToLogin()
        {
            GameWorld.Start(WithoutGameServer());
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.EnterName);
            GameWorld.Find<InputField>("Name").Type("Tester");
            GameWorld.Find<Button>("BtnOk").Press();
            GameWorld.ToMainMenu();
            GameWorld.Find<Button>("BtnPlay").Press();
            // Twenty seconds rather than the default ten, as the failure only shows after the
            // connection attempt gives up.
            Until(() => GameWorld.Top.type == PsUiScreen.Type.Messagebox, 20f);
            Assert.Equal(PsLocalization.sharedInstance["no_internet_connection_title"], OnTop<Text>("Title").text);

            GameWorld.Find<Button>("BtnOk").Press();
            // OK on the failure message goes straight back to Login, with no game-room session
            // left.
            Assert.Equal(PsUiScreen.Type.Login, GameWorld.Top.type);
            Assert.Null(PsSessionController.sharedInstance.gameRoom);
        }

        [Fact]
        public void FriendCodeFromPlayWithFriendReachesTheGameServer()
        {
            Profile profile = ToMainMenu();
            GameWorld.Find<Button>("BtnPlayWithFriends").Press();
            Until(() => GameWorld.Top.type == PsUiScreen.Type.PlayWithFriend);
            // Typed in lower case; both the server's session and the client's profile end up with
            // "ABCDE".
            GameWorld.Find<InputField>("FriendCode").Type("abcde");
            GameWorld.Find<Button>("BtnPlay").Press();
            Until(() => SeatOf(profile) != null);

            Assert.Equal("ABCDE", SeatOf(profile).Session.FriendCode);
            Assert.Equal("ABCDE", PsProfileManager.sharedInstance.currProfile.currCode);
        }

        [Fact]
        public void FieldShowsTheFishTheBotAndPlanktonMoving()
        {
            PsScreenStarCrushGameBoard board = ToBattle(out Seat seat);
            StarCrushGameFieldManager field = board.gameField;
            var blobs = (Dictionary<int, PsGameFieldObjectBase>)GameWorld.GetField(field, "_sceneBlobs");
            // The dictionary read once above is checked on every frame until the bot's blob shows
            // up in it.
            Until(() => blobs.ContainsKey(seat.Room.Bot.BlobId));
            PsGameFieldObjectBase bot = blobs[seat.Room.Bot.BlobId];
            Vector3 start = bot.transform.position;

            // One second of play, after which the bot must have moved from its first position.
            Wait(1f);
            Assert.IsType<PsPlayer>(MyFish(field));
            Assert.IsType<PsPlayer>(bot);
            Assert.NotEqual(start, bot.transform.position);
            Assert.NotEmpty((Dictionary<int, PsPlankton>)GameWorld.GetField(field, "_scenePlankton"));
            Assert.Contains(blobs.Values, o => o is PsThorn);
            // The top row of the leaderboard is "1. " followed by the bot's name.
            Assert.Equal("1. " + seat.Room.Bot.Name, GameWorld.Find<Text>("Name1").text);

            PsPlayer me = (PsPlayer)MyFish(field);   // as updates turn it invisible and visible again
            me.TryChangeVisibility(false, true);
            me.TryChangeVisibility(true, true);
            // After hiding and showing again, the Defence renderer's material is fully opaque.
            Assert.Equal(1f, me.transform.Find("Defence").GetComponent<MeshRenderer>().sharedMaterial.color.a);
        }

        [Fact]
        public void JoystickMovesTheFishAndItsMassShowsOnTheBoard()
        {
            PsScreenStarCrushGameBoard board = ToBattle(out Seat seat);
            Until(() => MyFish(board.gameField) != null);
            float x = MyFish(board.gameField).transform.position.x;
            float side = x > 0 ? -1f : 1f;   // towards the wider part of the field, away from the nearer wall
            // A 150-pixel drag sideways; side is -1 or 1, so this points left or right.
            Drag(new Vector2(side * 150f, 0f));

            // The client's fish must move more than 2 units that way.
            Until(() => (MyFish(board.gameField).transform.position.x - x) * side > 2f);
            // The server's input must point the same way: with side -1 this needs InX below -200.
            Assert.True(seat.Fish.InX * side > 200);

            float mass = board.gameField.playerBlobsMass;
            // Mass added on the server side; the client must learn it from the updates.
            lock (TestServer.world.Gate) seat.Fish.Mass += 50;
            // The header shows the whole part of MaxMass, and the fish's row in the high scores is
            // row 2 if the bot is heavier, else row 1: with the bot at 80 and the fish at 60,
            // Score2 must read "60".
            Until(() => OnTop<Text>("Header/Score").text == ((int)seat.Fish.MaxMass).ToString() && board.gameField.playerBlobsMass > mass + 10f
                && OnTop<Text>("HighScores/Score" + (seat.Room.Bot.Mass > seat.Fish.Mass ? 2 : 1)).text == ((int)seat.Fish.Mass).ToString());
        }

        [Fact]
        public void BoostButtonSendsTheBoostAndShowsItsCooldownAndTheFragsCounterShows()
        {
            ToBattle(out Seat seat);
            // The boost button is created at run time as the single child of Slot3.
            Until(() => GameWorld.Find("Input/Buttons/Slot3").transform.childCount == 1);
            ButtonWithCooldown button = GameWorld.Find("Input/Buttons/Slot3").GetComponentInChildren<ButtonWithCooldown>();
            // A click event with no event system behind it is enough for the button.
            button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            Until(() => GameWorld.Shown("Timeout"));
            Assert.True(seat.Fish.BoostUntil > 0);
            // While the cooldown runs the button's private _interactable flag is false.
            Assert.False((bool)GameWorld.GetField(button, "_interactable"));

            SpDataModel quest = new SpDataModel("LeaderQuestData");
            quest.Add("iFrag", 2);
            // The server pushes 2 frags; the counter's total of 3 is not part of this message.
            lock (TestServer.world.Gate) seat.Push(new Msg("CGSServerActionShitHappens").With("LeaderQuestData", quest));
            Until(() => OnTop<Text>("FragsCounter/Frags/Count").text == "2/3");
        }

        [Fact]
        public void PauseAndResumeInABattleReconnectBothSessionsAndPlayGoesOn()
        {
            PsScreenStarCrushGameBoard board = ToBattle(out Seat seat);
            bool continued = false, frontend = false;
            SpEventDispatcher.sharedInstance.Subscribe("on_gs_reconnect_game_continue", p => continued = true);
            // The flag takes the front-end's bSuccess from the reconnect reply, so a failed
            // reconnect keeps the wait below going until its timeout.
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_reconnect_result", p => frontend = p.GetValue<SpAction>("reply").data.Get<bool>("bSuccess"));
            PlayerLoop.SendApplicationPause(true);
            Wait(0.5f);
            // Half a second after the pause the game-room session is no longer connected.
            Assert.False(PsSessionController.sharedInstance.IsConnectedSession(PsSessionController.SessionType.GameRoom));

            PlayerLoop.SendApplicationPause(false);
            // Resuming must bring both the game-room continue event and a successful front-end
            // reconnect.
            Until(() => continued && frontend);
            PsGameFieldUpdateInfoManager updates = (PsGameFieldUpdateInfoManager)GameWorld.GetField(board.gameField, "_updateInfoManager");
            int tick = updates.lastStoredTickNumber;
            // A tick newer than the one stored after reconnecting proves that updates flow again.
            Until(() => updates.lastStoredTickNumber > tick);
        }

        [Fact]
        public void GrowingFishAsksForALowerTickRateAndShrinkingOneForAHigherAndAppliesThem()
        {
            PsScreenStarCrushGameBoard board = ToBattle(out Seat seat);
            // A battle starts by applying every second tick.
            Assert.Equal(2, GameWorld.GetField(board.gameField, "_applyTickNumberInc"));

            lock (TestServer.world.Gate) seat.Fish.Mass = 500;
            // The mass of 500 must reach the client before it jumps to 3000.
            Until(() => board.gameField.playerBlobsMass > 150f);
            lock (TestServer.world.Gate) seat.Fish.Mass = 3000;
            // At a mass of 3000 the client switches to a rate of 10, the server's seat agrees, and
            // the client then applies every third tick.
            Until(() => (int)GameWorld.GetField(board.gameField, "_curTickRate") == 10);
            Assert.Equal(10, seat.Rate);
            Assert.Equal(3, GameWorld.GetField(board.gameField, "_applyTickNumberInc"));

            lock (TestServer.world.Gate) seat.Fish.Mass = 500;
            // Back at 500 the rate returns to 15 on both sides.
            Until(() => (int)GameWorld.GetField(board.gameField, "_curTickRate") == 15);
            Assert.Equal(15, seat.Rate);
        }

        [Fact]
        public void PingStatisticsReachTheFrontend()
        {
            ToBattle(out Seat seat);
            // Shorter intervals so the reporter sends ping reports and range statistics within the
            // test's timeout.
            GameWorld.SetField(PsGamePingReporter.sharedInstance, "_pingInterval", 1);
            GameWorld.SetField(PsGamePingReporter.sharedInstance, "_rangeReportInterval", 2);
            SpAction sent = null;
            SpEventDispatcher.sharedInstance.Subscribe("on_request_sent", p =>
            {
                SpAction a = p.GetValue<SpAction>("reply");
                if (a.name == "CClientActionUpdateStatistics") sent = a;
            });

            Until(() => sent != null);
            // The RangeSet values must sum to 100 to one decimal place: 99.96 passes, 99.9 does
            // not.
            Assert.Equal(100f, sent.data.GetList("RangeSet").Sum(r => r.Get<float>("fValue")), 1);
        }

        [Fact]
        public void WithADecimalCommaTheGameServerGetsTheInputAndPingsTimedFromTheirOwnSending()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In de-DE, 1.5 is written "1,5", so any number turned into text with the current
            // culture changes form.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The finally block puts the culture back even when an assertion fails.
            try
            {
                ToBattle(out Seat seat);
                GameWorld.SetField(PsGamePingReporter.sharedInstance, "_pingInterval", 1);
                List<float> pings = new List<float>();
                SpEventDispatcher.sharedInstance.Subscribe("on_ping_val_got", p => pings.Add(p.GetValue<float>("ping_val")));
                Drag(new Vector2(100f, 60f));
                // A drag of 100 pixels to the right must reach the server as InX above 100, while
                // pings keep arriving.
                Until(() => seat.Fish.InX > 100 && pings.Count > 0);

                int count = pings.Count;
                lock (TestServer.world.Gate) Wait(2.5f);   // the game server answers nothing meanwhile, and the client pings on
                Until(() => pings.Count >= count + 2);
                // Pings sent during the stall wait for the lock, so one sent about a second into
                // it reads about 1.5 s; timing from an earlier send would push it higher.
                Assert.InRange(pings.Max(), 1.4f, 4f);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GameServerRefusingTheStartLeavesNoUdpRepeatsAfterTheSessionEnds()
        {
            ToMainMenu();
            // An unknown session guid makes the game server refuse the start.
            PsSessionController.sharedInstance.frontend.clientSessionGuid = "unknown";
            GameWorld.Find<Button>("BtnPlay").Press();
            Until(() => GameWorld.Top.type == PsUiScreen.Type.Messagebox);
            GameWorld.Find<Button>("BtnOk").Press();
            Assert.Null(PsSessionController.sharedInstance.gameRoom);

            Wait(2.5f);
            // Well after the refusal, no object named for the UDP start coroutine is left running.
            Assert.Null(GameObject.Find("send_udp_start_game_coroutine_obj"));
        }

        [Fact]
        public void EscapeAsksToLeaveAndConfirmFinishesTheBattle()
        {
            ToBattle(out Seat seat);
            PressEscape();
            // Escape opens the leave prompt and Cancel goes back without finishing the seat.
            Assert.Equal(PsUiScreen.Type.ExitFromBattle, GameWorld.Top.type);
            GameWorld.Find<Button>("BtnCancel").Press();
            Assert.Equal(PsUiScreen.Type.GameRoom, GameWorld.Top.type);
            Assert.False(seat.Finished);

            PressEscape();
            GameWorld.Find<Button>("BtnConfirm").Press();
            // Confirm finishes the seat on the server and leads to the end screen.
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameEnd);
            Assert.True(seat.Finished);
        }

        [Fact]
        public void RoundEndShowsTheResultsAndTheHeaderGetsTheCoins()
        {
            ToBattle(out Seat seat);
            Profile profile = seat.Session.Profile;
            BattleResult result;
            // The room is finished and its result read within one lock, so the result is the one
            // this finish produced.
            lock (TestServer.world.Gate)
            {
                seat.Room.Finish(seat, "finished: the round is over");
                result = profile.LastResult;
            }
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameEnd && GameWorld.Shown("Result"));

            Assert.Equal(result.Score.ToString(), OnTop<Text>("Result/Score").text);
            // Seconds shown as minutes and two-digit seconds: a time of 125 shows as "2:05".
            Assert.Equal(string.Format("{0}:{1:D2}", result.Time / 60, result.Time % 60), OnTop<Text>("Result/Time").text);
            Assert.Equal(result.Coins.ToString(), OnTop<Text>("Result/Money").text);
            // The game-room session must be gone before OK is pressed.
            Until(() => PsSessionController.sharedInstance.gameRoom == null);

            GameWorld.Find<Button>("BtnOk").Press();
            Assert.Equal(PsUiScreen.Type.MainMenu, GameWorld.Top.type);
            // After OK the main menu header catches up with the coins the profile now has.
            Until(() => OnTop<Text>("Header/Coins").text == profile.Coins.ToString());
            Wait(0.5f);
            GameWorld.Find<Button>("BtnPlay").Press();
            // Playing again must give the profile a new seat rather than the finished one.
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameRoom && SeatOf(profile) != seat);
        }
    }
}
