using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
        /// <summary>The servers' stand-in (entry point, front-end, game server) on free ports, once for all the tests.</summary>
        static class Servers
        {
            static World _world, _withoutGameServer;

            public static World world
            {
                get { return _world ?? (_world = Run(true)); }
            }

            /// <summary>The entry point and the front-end, whose battles go to a game server that is down.</summary>
            public static World withoutGameServer
            {
                get { return _withoutGameServer ?? (_withoutGameServer = Run(false)); }
            }

            static World Run(bool isGameServerUp)
            {
                Options options = new Options { Http = FreePort(), Fe = FreePort(), Gs = FreePort() };
                World world = new World(options);
                Net.ListenTcp(options.Http, "entry point", new EntryPoint(options).Serve);
                Net.ListenTcp(options.Fe, "front-end", new Frontend(world).Serve);
                if (isGameServerUp)
                {
                    new GameHost(world).Start(options.Gs);
                    new Thread(world.RunRooms) { IsBackground = true }.Start();
                }
                return world;
            }

            static int FreePort()
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                return port;
            }
        }

        /// <summary>Frames at the pace of the clock (the game server's rooms run on it) until the condition holds.</summary>
        static void Until(Func<bool> condition, float seconds = 10f)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(15);
                double now = clock.Elapsed.TotalSeconds;
                PlayerLoop.RunFrame((float)Math.Min(now - last, 0.1));
                last = now;
            }
        }

        static void Wait(float seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            Until(() => clock.Elapsed.TotalSeconds >= seconds, seconds + 5f);
        }

        /// <summary>A new device whose profile exists, started and taken to the main menu.</summary>
        static Profile ToMainMenu(World world = null)
        {
            world = world ?? Servers.world;
            GameWorld.NewDevice();
            Profile profile;
            lock (world.Gate) profile = world.CreateProfile(SystemInfo.deviceUniqueIdentifier, "Tester", "en");
            GameWorld.SetField(Resources.Load<GameObject>("prefabs/screens/Login").GetComponent<PsScreenStarCrushLogin>(), "_remoteHostEntryPoint",
                "127.0.0.1:" + world.Options.Http + "/PS_EntryPoint.xml");
            Object.Instantiate(Resources.Load<GameObject>("prefabs/scene/SetupScreenPlaces"));
            Until(() =>
            {
                GameObject next = Shown("BtnNext");
                if (next != null) next.GetComponent<Button>().Press();
                return GameWorld.Top != null && GameWorld.Top.type == PsUiScreen.Type.MainMenu;
            });
            Wait(0.5f);
            return profile;
        }

        /// <summary>The active object of that name, or null.</summary>
        static GameObject Shown(string name)
        {
            return PlayerLoop.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        static T OnTop<T>(string path)
        {
            return GameWorld.Top.transform.Find(path).GetComponent<T>();
        }

        static void PressEscape()
        {
            Input.FeedKeyDown(KeyCode.Escape);
            PlayerLoop.RunFrame(0.03f);
            Input.FeedKeyUp(KeyCode.Escape);
        }

        static Seat SeatOf(Profile profile)
        {
            lock (Servers.world.Gate) return Servers.world.Rooms.SelectMany(r => r.Seats).LastOrDefault(s => s.Session.Profile == profile);
        }

        /// <summary>From a new device's main menu to a battle whose countdown is over.</summary>
        static PsScreenStarCrushGameBoard ToBattle(out Seat seat)
        {
            Profile profile = ToMainMenu();
            GameWorld.Find<Button>("BtnPlay").Press();
            Until(() => Shown("MobileInput") != null);
            seat = SeatOf(profile);
            return Object.FindObjectOfType<PsScreenStarCrushGameBoard>();
        }

        static PsGameFieldObjectBase MyFish(StarCrushGameFieldManager field)
        {
            var blobs = (Dictionary<int, PsGameFieldObjectBase>)GameWorld.GetField(field, "_sceneBlobs");
            var mine = (List<int>)GameWorld.GetField(field, "_clientBlobIds");
            return mine.Count > 0 ? blobs[mine[0]] : null;
        }

        [Fact]
        public void PlayStartsABattleOverTcpAndUdpWithItsCountdown()
        {
            Profile profile = ToMainMenu();
            GameWorld.Find<Button>("BtnPlay").Press();
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameRoom && OnTop<Text>("StartBattleDelay/Countdown").text == "3");
            Assert.Null(Shown("Joystick"));

            Until(() => Shown("MobileInput") != null);
            Seat seat = SeatOf(profile);
            Assert.Equal(seat.Fish.Id, Object.FindObjectOfType<PsScreenStarCrushGameBoard>().gameField.clientId);
            Assert.True(PsSessionController.sharedInstance.gameRoom.isConnected);
            Assert.NotNull(seat.UdpEndPoint);
            Assert.True(GameWorld.Find("Joystick").activeInHierarchy);
        }

        [Fact]
        public void GameServerDownShowsTheConnectionFailureAndGoesBackToLogin()
        {
            ToMainMenu(Servers.withoutGameServer);
            GameWorld.Find<Button>("BtnPlay").Press();
            Until(() => GameWorld.Top.type == PsUiScreen.Type.Messagebox, 20f);
            Assert.Equal(PsLocalization.sharedInstance["no_internet_connection_title"], OnTop<Text>("Title").text);

            GameWorld.Find<Button>("BtnOk").Press();
            Assert.Equal(PsUiScreen.Type.Login, GameWorld.Top.type);
            Assert.Null(PsSessionController.sharedInstance.gameRoom);
        }

        [Fact]
        public void FriendCodeFromPlayWithFriendReachesTheGameServer()
        {
            Profile profile = ToMainMenu();
            GameWorld.Find<Button>("BtnPlayWithFriends").Press();
            Until(() => GameWorld.Top.type == PsUiScreen.Type.PlayWithFriend);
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
            Until(() => blobs.ContainsKey(seat.Room.Bot.BlobId));
            PsGameFieldObjectBase bot = blobs[seat.Room.Bot.BlobId];
            Vector3 start = bot.transform.position;

            Wait(1f);
            Assert.IsType<PsPlayer>(MyFish(field));
            Assert.IsType<PsPlayer>(bot);
            Assert.NotEqual(start, bot.transform.position);
            Assert.NotEmpty((Dictionary<int, PsPlankton>)GameWorld.GetField(field, "_scenePlankton"));
            Assert.Contains(blobs.Values, o => o is PsThorn);
            Assert.Equal("1. " + seat.Room.Bot.Name, GameWorld.Find<Text>("Name1").text);
        }

        [Fact]
        public void JoystickMovesTheFishAndItsMassShowsOnTheBoard()
        {
            PsScreenStarCrushGameBoard board = ToBattle(out Seat seat);
            Until(() => MyFish(board.gameField) != null);
            float x = MyFish(board.gameField).transform.position.x;
            Vector2 stick = GameWorld.Find("Joystick").transform.position;
            Input.FeedTouches(new Touch { fingerId = 0, position = stick, phase = TouchPhase.Began });
            PlayerLoop.RunFrame(0.03f);
            Input.FeedTouches(new Touch { fingerId = 0, position = stick + new Vector2(150f, 0f), phase = TouchPhase.Moved });
            PlayerLoop.RunFrame(0.03f);
            Input.FeedTouches();

            Until(() => MyFish(board.gameField).transform.position.x > x + 2f);
            Assert.True(seat.Fish.InX > 200);

            float mass = board.gameField.playerBlobsMass;
            lock (Servers.world.Gate) seat.Fish.Mass += 50;
            Until(() => OnTop<Text>("Header/Score").text == ((int)seat.Fish.MaxMass).ToString() && board.gameField.playerBlobsMass > mass + 10f);
            Assert.Equal(((int)seat.Fish.Mass).ToString(), OnTop<Text>("HighScores/Score" + (seat.Room.Bot.Mass > seat.Fish.Mass ? 2 : 1)).text);
        }

        [Fact]
        public void BoostButtonSendsTheBoostAndShowsItsCooldownAndTheFragsCounterShows()
        {
            ToBattle(out Seat seat);
            SpDataModel boost = new SpDataModel("Boost");
            boost.Add("sClassName", "CShipBoostAccelerator");
            boost.Add("bBoostPermanent", false);
            boost.Add("bBoostActive", false);
            boost.Add("bCooldownActive", false);
            boost.Add("fTimeTotal", 0);
            SpDataModel quest = new SpDataModel("LeaderQuestData");
            quest.Add("iFrag", 2);
            lock (Servers.world.Gate) seat.Push(new Msg("CGSServerActionShitHappens").With("BoostSet", new List<SpDataModel> { boost }).With("LeaderQuestData", quest));
            Until(() => GameWorld.Find("Slot3").transform.childCount == 1);
            Assert.Equal("2/3", OnTop<Text>("FragsCounter/Frags/Count").text);

            ButtonWithCooldown button = GameWorld.Find("Slot3").GetComponentInChildren<ButtonWithCooldown>();
            button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));
            Until(() => seat.Fish.BoostUntil > 0);

            boost.Add("bBoostActive", true);
            boost.Add("fTimeTotal", 2);
            lock (Servers.world.Gate) seat.Push(new Msg("CGSServerActionShitHappens").With("BoostSet", new List<SpDataModel> { boost }));
            Until(() => Shown("Timeout") != null);
            Assert.False((bool)GameWorld.GetField(button, "_interactable"));
        }

        [Fact]
        public void GrowingFishAsksForALowerTickRateAndAppliesIt()
        {
            PsScreenStarCrushGameBoard board = ToBattle(out Seat seat);
            Assert.Equal(2, GameWorld.GetField(board.gameField, "_applyTickNumberInc"));

            lock (Servers.world.Gate) seat.Fish.Mass = 500;
            Until(() => board.gameField.playerBlobsMass > 150f);
            lock (Servers.world.Gate) seat.Fish.Mass = 3000;
            Until(() => (int)GameWorld.GetField(board.gameField, "_curTickRate") == 10);
            Assert.Equal(10, seat.Rate);
            Assert.Equal(3, GameWorld.GetField(board.gameField, "_applyTickNumberInc"));
        }

        [Fact]
        public void PingStatisticsReachTheFrontend()
        {
            ToBattle(out Seat seat);
            GameWorld.SetField(PsGamePingReporter.sharedInstance, "_pingInterval", 1);
            GameWorld.SetField(PsGamePingReporter.sharedInstance, "_rangeReportInterval", 2);
            SpAction sent = null;
            SpEventDispatcher.sharedInstance.Subscribe("on_request_sent", p =>
            {
                SpAction a = p.GetValue<SpAction>("reply");
                if (a.name == "CClientActionUpdateStatistics") sent = a;
            });

            Until(() => sent != null);
            Assert.Equal(100f, sent.data.GetList("RangeSet").Sum(r => r.Get<float>("fValue")), 1);
        }

        [Fact]
        public void EscapeAsksToLeaveAndConfirmFinishesTheBattle()
        {
            ToBattle(out Seat seat);
            PressEscape();
            Assert.Equal(PsUiScreen.Type.ExitFromBattle, GameWorld.Top.type);
            GameWorld.Find<Button>("BtnCancel").Press();
            Assert.Equal(PsUiScreen.Type.GameRoom, GameWorld.Top.type);
            Assert.False(seat.Finished);

            PressEscape();
            GameWorld.Find<Button>("BtnConfirm").Press();
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameEnd);
            Assert.True(seat.Finished);
        }

        [Fact]
        public void RoundEndShowsTheResultsAndTheHeaderGetsTheCoins()
        {
            ToBattle(out Seat seat);
            Profile profile = seat.Session.Profile;
            BattleResult result;
            lock (Servers.world.Gate)
            {
                seat.Room.Finish(seat, "finished: the round is over");
                result = profile.LastResult;
            }
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameEnd && Shown("Result") != null);

            Assert.Equal(result.Score.ToString(), OnTop<Text>("Result/Score").text);
            Assert.Equal(string.Format("{0}:{1:D2}", result.Time / 60, result.Time % 60), OnTop<Text>("Result/Time").text);
            Assert.Equal(result.Coins.ToString(), OnTop<Text>("Result/Money").text);
            Until(() => PsSessionController.sharedInstance.gameRoom == null);

            GameWorld.Find<Button>("BtnOk").Press();
            Assert.Equal(PsUiScreen.Type.MainMenu, GameWorld.Top.type);
            Until(() => OnTop<Text>("Header/Coins").text == profile.Coins.ToString());
            Wait(0.5f);
            GameWorld.Find<Button>("BtnPlay").Press();
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameRoom && SeatOf(profile) != seat);
        }
    }
}
