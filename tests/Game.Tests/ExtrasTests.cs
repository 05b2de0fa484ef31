/*
 * Drives the logged-in game against the local server process to check its side features. Analytics
 * calls are captured in AnalyticsRecord and ads are counted by Advertisement.shownCount. The
 * friends list and the page parameters are fed through the PsWebPageEventsListener object, and
 * invites go to a second account played over a raw socket. FriendDevice frames actions with
 * SpPackage and buffers incoming bytes until a wanted action arrives. Battle tests pace frames by
 * a real stopwatch through Until, because the battle server's rooms run on real time.
 * DebugToolsTests builds scenario steps and debug components by hand, setting private fields by
 * reflection as a scene would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Belvatix.Global;
using Belvatix.Network;
using Belvatix.Platform;
using Belvatix.Scenario;
using UnityEngine;
using UnityEngine.UI;
using ValbeZo;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 26, 27, 29, 30, 31: analytics, ads, friends, the web page's events and the debug tools, against the servers' stand-in.</summary>
    public class ExtrasTests
    {
        /// <summary>A friend's device on the front-end: a bare socket that creates its profile and logs in.</summary>
        internal sealed class FriendDevice : IDisposable
        {
            /// <summary>
            /// The 10 s receive timeout makes the blocking Read in Receive throw instead of hanging
            /// when the front end stays silent.
            /// </summary>
            readonly TcpClient _tcp = new TcpClient("127.0.0.1", TestServer.world.Options.Fe) { ReceiveTimeout = 10000 };
            readonly SpPackageProcessHelper _helper = new SpPackageProcessHelper();
            /// <summary>
            /// Bytes already read from the socket but not yet consumed as complete packages, kept
            /// between Receive calls.
            /// </summary>
            readonly List<byte> _received = new List<byte>();
            /// <summary>
            /// A random 32-hex-digit id used as the device guid, so each FriendDevice is a new
            /// account.
            /// </summary>
            public readonly string id = Guid.NewGuid().ToString("N");

            /// <summary>
            /// The profile is created, then logged in. Each step waits for its reply action, so the
            /// front end has answered both before the constructor returns.
            /// </summary>
            public FriendDevice(string name)
            {
                ActionFeCreateProfile create = new ActionFeCreateProfile(name);
                create.AddGuid("10", id, "sAuthKey", string.Empty);
                create.PackAllLogins();
                create.AddLocale("en");
                Send(create);
                Receive("CFEServerActionCreateProfile");
                ActionFeLogin login = new ActionFeLogin();
                login.AddGuid("10", id, "sAuthKey", string.Empty);
                login.PackAllLogins();
                Send(login);
                Receive("CFEServerActionLogin");
            }

            public void Send(SpAction action)
            {
                // Each action is serialized to text, framed by SpPackage with this device's
                // helper, and written in one call.
                byte[] bytes = new SpPackage(action.ToString(), _helper).GetBytes();
                _tcp.GetStream().Write(bytes, 0, bytes.Length);
            }

            /// <summary>The next message of that action (those before it are skipped).</summary>
            public string Receive(string action)
            {
                // Each pass parses every buffered byte from the start, extracting packages until
                // one matches or Extract returns false. For example, with two packages and half a
                // third buffered and the match in the second, used ends after the second package.
                // Those bytes are dropped, and the half package waits for more data.
                byte[] buffer = new byte[8192];
                while (true)
                {
                    byte[] data = _received.ToArray();
                    int index = 0, used = 0;
                    SpPackage package = new SpPackage(_helper);
                    string found = null;
                    // When Extract returns false, the rest of the data is not a complete package
                    // and stays buffered.
                    while (found == null && package.Extract(data, data.Length, ref index))
                    {
                        used = index;
                        string text = Encoding.UTF8.GetString(package.dataBytes);
                        // A match is found by searching the package text for the sAction attribute
                        // with the wanted value.
                        if (text.Contains("sAction=\"" + action + "\"")) found = text;
                        package = new SpPackage(_helper);
                    }
                    // Skipped packages are removed along with the match, so a later Receive never
                    // sees them again.
                    _received.RemoveRange(0, used);
                    if (found != null) return found;
                    int n = _tcp.GetStream().Read(buffer, 0, buffer.Length);
                    // A zero-byte Read means the peer closed the stream, which fails the test with
                    // that message.
                    Assert.True(n > 0, "the front-end closed the connection");
                    _received.AddRange(buffer.Take(n));
                }
            }

            public void Dispose() { _tcp.Close(); }
        }

        /// <summary>
        /// The snapshot is taken under the same lock used for clearing, so assertions iterate a
        /// copy rather than the live list.
        /// </summary>
        static List<string> Calls() { lock (AnalyticsRecord.calls) return AnalyticsRecord.calls.ToList(); }

        [Fact]
        public void LoginAndAPurchaseAttemptReachTheAnalyticsSdks()
        {
            // Clearing before login limits the checks to calls made by this login.
            lock (AnalyticsRecord.calls) AnalyticsRecord.calls.Clear();
            GameWorld.LogInNew();
            Assert.Contains("fb activate app", Calls());
            Assert.Contains(Calls(), c => c.StartsWith("adjust start"));
            Assert.Contains(Calls(), c => c.StartsWith("ga event OpenDialog/MainMenu/"));
            Assert.Contains(Calls(), c => c.StartsWith("ga event Tech/Init/game/0"));
            Assert.True((bool)GameWorld.GetField(PsAnalyticsSender.sharedInstance, "_isMainMenuAlreayShown"));

            // Two presses move the selection two places right. Play there starts a purchase, which
            // must report a Shop/Start for the fish3 product and then a declined payment.
            for (int i = 0; i < 2; i++)
            {
                GameWorld.Find<Button>("ArrowRight").Press();
                GameWorld.Run(1f);
            }
            GameWorld.Find<Button>("BtnPlay").Press();
            // The decline is reported asynchronously, so frames run until its event shows up in
            // the record.
            GameWorld.RunUntil(() => Calls().Any(c => c.StartsWith("ga event Shop/Reject_PaymentDeclined/")));
            Assert.Contains(Calls(), c => c.StartsWith("ga event Shop/Start/com.example.game.fish3/"));
        }

        /// <summary>Frames at the pace of the clock (the game server's rooms run on it) until the condition holds.</summary>
        static void Until(Func<bool> condition)
        {
            // The test fails after 15 real seconds. Each pass sleeps 15 ms, then runs one frame
            // whose step is the real time since the last frame, capped at 0.1 s.
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out");
                System.Threading.Thread.Sleep(15);
                // The cap keeps a stalled pass from becoming one huge step. A 0.25 s gap, for
                // example, runs as a 0.1 s frame.
                PlayerLoop.RunFrame((float)Math.Min(clock.Elapsed.TotalSeconds - last, 0.1));
                last = clock.Elapsed.TotalSeconds;
            }
        }

        /// <summary>
        /// Key up is fed after one 0.03 s frame and takes effect on the next frame the caller runs.
        /// </summary>
        static void Key(KeyCode key)
        {
            Input.FeedKeyDown(key);
            PlayerLoop.RunFrame(0.03f);
            Input.FeedKeyUp(key);
        }

        /// <summary>From the main menu: Play, leave the battle, the results, back on the main menu.</summary>
        static void PlayAndLeaveABattle()
        {
            GameWorld.Find<Button>("BtnPlay").Press();
            // MobileInput shown means the battle screen is up. Escape then opens the leave
            // confirmation.
            Until(() => GameWorld.Shown("MobileInput"));
            Key(KeyCode.Escape);
            GameWorld.Find<Button>("BtnConfirm").Press();
            // The room must be gone as well as the GameEnd screen shown, so no battle traffic is
            // left when OK is pressed.
            Until(() => GameWorld.Top.type == PsUiScreen.Type.GameEnd && PsSessionController.sharedInstance.gameRoom == null);
            GameWorld.Find<Button>("BtnOk").Press();
            Assert.Equal(PsUiScreen.Type.MainMenu, GameWorld.Top.type);
        }

        [Fact]
        public void BattleSendsItsAnalyticsEventsWithTheFishPlayed()
        {
            GameWorld.LogInNew();
            // Clearing after login limits the checks to events from the battle alone.
            lock (AnalyticsRecord.calls) AnalyticsRecord.calls.Clear();
            PlayAndLeaveABattle();
            foreach (string call in new[] { "ga event StartGame/1/", "ga event EnterGame/1/", "ga event FinishGame/1/", "adjust event ADJUST_EVENT_TOKEN_BATTLES_1" })
            {
                Assert.Contains(Calls(), c => c.StartsWith(call));
            }
        }

        [Fact]
        public void PlayerWhoNeverPaidIsShownAnAdOnTheMainMenuAfterTheConfiguredTime()
        {
            GameWorld.LogInNew();
            // Baseline count. One battle alone must not show an ad.
            int shown = UnityEngine.Advertisements.Advertisement.shownCount;
            PlayAndLeaveABattle();
            Assert.Equal(shown, UnityEngine.Advertisements.Advertisement.shownCount);

            // The configured ad time passes in four equal parts at 0.5 s frames, with a click
            // after each part giving the menu input during the wait.
            for (int i = 0; i < 4; i++)
            {
                GameWorld.Run(GameServer.Catalog.TimeToShowAds / 4f, 0.5f);
                Key(KeyCode.Mouse0);
            }
            // Leaving Friends returns to the main menu, and that return shows the ad, raising the
            // count by exactly one.
            GameWorld.Find<Button>("BtnFriends").Press();
            GameWorld.Find<Button>("BtnBack").Press();
            Assert.Equal(PsUiScreen.Type.MainMenu, GameWorld.Top.type);
            Assert.Equal(shown + 1, UnityEngine.Advertisements.Advertisement.shownCount);
            Assert.Contains(Calls(), c => c.StartsWith("adjust event ADJUST_EVENT_TOKEN_AD_SHOWN"));
        }

        [Fact]
        public void FriendsListShowsTheFriendsByTheirServerInfoAndInvitesThem()
        {
            GameWorld.LogInNew("Nemo");
            // EntryPoint serves the decoded bytes as the friend's avatar URL body. The checks
            // below expect a sprite of 3 by 2 from them.
            using (FriendDevice dory = new FriendDevice("Dory"))
            using (EntryPoint avatar = new EntryPoint(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR4nGP4z8AAQQxwFgBB0gX7h/C5SAAAAABJRU5ErkJggg==")))
            {
                // The rating is set on the server's profile under its Gate lock. The web JSON
                // carries no rating, so the shown 1200 must come from the server.
                lock (TestServer.world.Gate) TestServer.world.ProfileOf(dory.id).Rating = 1200;
                string me = SystemInfo.deviceUniqueIdentifier;
                // The list is delivered as the web page would deliver it, with the viewer entry
                // being this player and the second entry the friend.
                GameObject.Find("PsWebPageEventsListener").SendMessage("GetFriendList", "[" + WebUser(me, "nemo", true) + "," + WebUser(dory.id, "dory", false, "http://" + avatar.address) + "]");
                GameWorld.Find<Button>("BtnFriends").Press();
                GameWorld.RunUntil(() => GameWorld.Top.GetComponentsInChildren<PsFriendItem>().Length == 2);

                PsFriendItem[] items = GameWorld.Top.GetComponentsInChildren<PsFriendItem>();
                // The friend's item is first, with its name, its server rating and rank 1.
                Assert.Equal(new[] { "dory", "1200", "1" }, new[] { "Name", "Rating", "Rank" }.Select(n => items[0].transform.Find(n).GetComponent<Text>().text));
                // Five empty add-friend slots are expected beside the two real items.
                Assert.Equal(5, GameWorld.Top.GetComponentsInChildren<PsFriendItemAdd>().Length);
                // The second item, the player itself, has its invite button hidden.
                Assert.False(items[1].transform.Find("Btn").gameObject.activeSelf);
                GameWorld.RunUntil(() => PsUsersLibrary.sharedInstance.GetFriend(dory.id).avatarSprite != null);
                Rect image = PsUsersLibrary.sharedInstance.GetFriend(dory.id).avatarSprite.rect;
                Assert.Equal(new[] { 3f, 2f }, new[] { image.width, image.height });
                // The invite must reach the friend's socket carrying this device's guid as sender.
                Assert.True(items[0].transform.Find("Btn").GetComponent<Button>().Press());
                Assert.Contains("<sDeviceGuid Value=\"" + me + "\"", dory.Receive("CFEServerEventGameInvite"));

                // Log lines may arrive off the main thread, so they are stored under a lock. The
                // handler is removed in finally, so later tests do not feed this list.
                List<string> log = new List<string>();
                Action<string, string, LogType> onLog = (text, trace, type) => { lock (log) log.Add(text); };
                Debug.logMessageReceived += onLog;
                try
                {
                    // The friend invites back. The game's handling of the invite is observed only
                    // through this log line.
                    dory.Send(new ActionFeGameInvite(0, me, 0, 1));
                    GameWorld.RunUntil(() => { lock (log) return log.Contains("False " + dory.id); });
                }
                finally
                {
                    Debug.logMessageReceived -= onLog;
                }
            }
        }

        /// <summary>
        /// Builds one user entry of the web friend list. The avatar URL is empty unless given.
        /// </summary>
        static string WebUser(string id, string name, bool isViewer, string avatarUrl = "")
        {
            return "{\"id\":\"" + id + "\",\"username\":\"" + name + "\",\"avatar_url\":\"" + avatarUrl + "\",\"account_url\":\"\",\"is_in_game\":true,\"is_viewer\":" + (isViewer ? "true" : "false") + "}";
        }

        [Fact]
        public void WebPageParamsSetThePlatformAndItsInviteSendersAreAwarded()
        {
            GameWorld.LogInNew();
            List<string> sent = new List<string>();
            // Every request text the client sends is recorded for the award check.
            SpEventDispatcher.sharedInstance.Subscribe("on_request_sent", p => sent.Add(p.GetValue<SpAction>("reply").ToString()));
            GameObject page = GameObject.Find("PsWebPageEventsListener");

            // The two sender ids become one award request, with each id followed by a semicolon:
            // a1;b2;.
            page.SendMessage("GetInviteSenders", "[\"a1\",\"b2\"]");
            Assert.Contains(sent, s => s.Contains("CClientActionSetAward") && s.Contains("<sGuidsPlayers Value=\"a1;b2;\""));

            // The parameters arrive query-string style. WEBGL selects the WebGL standalone
            // platform type, and the user id, access token and protocol are copied onto the
            // manager.
            page.SendMessage("GetPageParams", "sPlatform=WEBGL&sUserID=u7&sAccessToken=t9&sProtocol=https");
            SpPlatformManager platform = SpPlatformManager.sharedInstance;
            Assert.Equal(SpPlatform.Type.tGuidType_WEBGLSTANDALONE, platform.platformType);
            Assert.Equal(new[] { "u7", "t9", "https" }, new[] { platform.userId, platform.authKey, platform.webProtocol });
        }
    }

    /// <summary>Job 31: the debug tools and the scenario classes, placed as a scene would place them.</summary>
    public class DebugToolsTests
    {
        /// <summary>A trigger a test fires by hand.</summary>
        internal class HandTrigger : SpScenarioStepTrigger
        {
            /// <summary>
            /// Tracks whether the step currently has this trigger activated. FireNow exposes the
            /// protected Fire to the test.
            /// </summary>
            public bool active;
            protected override void DoActivate() { active = true; }
            protected override void DoDeactivate() { active = false; }
            public void FireNow() { Fire(); }
        }

        internal class CountingPart : SpScenarioStepPart
        {
            public int runs, stops;
            protected override void DoRun() { runs++; }
            protected override void DoStop() { stops++; }
        }

        /// <summary>
        /// Builds a step object shaped like the scene's: begin and end triggers as named children,
        /// the next step set on the end trigger, a counting part, and the step component with its
        /// completion flag.
        /// </summary>
        static GameObject Step(string name, GameObject next, bool markCompleted)
        {
            GameObject step = new GameObject(name);
            new GameObject("triggers_begin", typeof(HandTrigger)).transform.SetParent(step.transform);
            new GameObject("triggers_end", typeof(HandTrigger)).transform.SetParent(step.transform);
            GameWorld.SetField(step.transform.Find("triggers_end").GetComponent<HandTrigger>(), "_nextStepObjOriginal", next);
            step.AddComponent<CountingPart>();
            GameWorld.SetField(step.AddComponent<SpScenarioStep>(), "_isNeedMarkScenarioCompleted", markCompleted);
            return step;
        }

        static HandTrigger Trigger(SpScenario scenario, string name)
        {
            // Looks up the named trigger under the scenario's current step clone, not under the
            // original object.
            return ((SpScenarioStep)GameWorld.GetField(scenario, "_curStep")).transform.Find(name).GetComponent<HandTrigger>();
        }

        [Fact]
        public void ScenarioRunsItsTwoStepsOneAfterTheOther()
        {
            GameWorld.NewDevice();
            SpScenario scenario = new GameObject("Scenario").AddComponent<SpScenario>();
            // First leads to Second. Only Second carries the completion flag.
            GameWorld.SetField(scenario, "_startStepOriginal", Step("First", Step("Second", null, true), false));
            List<string> calls = new List<string>();
            scenario.Run(s => calls.Add("finished"), s => calls.Add("completed"));

            SpScenarioStep first = (SpScenarioStep)GameWorld.GetField(scenario, "_curStep");
            // Steps run as clones parented under the scenario, which the (Clone) suffix and the
            // parent check confirm.
            Assert.Equal("First(Clone)", first.name);
            Assert.Same(scenario.transform, first.transform.parent);
            Trigger(scenario, "triggers_begin").FireNow();
            Assert.Equal(1, first.GetComponent<CountingPart>().runs);
            // Firing the begin trigger runs the parts once and deactivates that trigger.
            Assert.False(first.transform.Find("triggers_begin").GetComponent<HandTrigger>().active);
            Trigger(scenario, "triggers_end").FireNow();
            Assert.Equal(1, first.GetComponent<CountingPart>().stops);

            SpScenarioStep second = (SpScenarioStep)GameWorld.GetField(scenario, "_curStep");
            Assert.Equal("Second(Clone)", second.name);
            // The completion callback has fired once Second, the flagged step, becomes current,
            // before any of its triggers fire.
            Assert.Equal(new[] { "completed" }, calls);
            // Destruction is deferred to the frame's end, so first compares equal to null only
            // after a frame has run.
            GameWorld.Run(0.1f);
            Assert.True(first == null);

            Trigger(scenario, "triggers_begin").FireNow();
            Trigger(scenario, "triggers_end").FireNow();
            // Ending the last step, whose next is null, reports finished after completed.
            Assert.Equal(new[] { "completed", "finished" }, calls);
        }

        [Fact]
        public void TestButtonRunsItsActionWhenClicked()
        {
            GameWorld.NewDevice();
            int tickRate = 0;
            SpEventDispatcher.sharedInstance.Subscribe("on_need_gs_limit_tickrate", p => tickRate = p.GetValue<int>("tick_rate_to_request"));
            GameObject button = new GameObject("BtnLimitTickRate", typeof(Button), typeof(TestLimitTickRate));

            // The press must run the component's action, which asks for a tick rate of 15.
            Assert.True(button.GetComponent<Button>().Press());
            Assert.Equal(15, tickRate);
        }

        static VertexTransformTest Circle(string name, float x, float y)
        {
            GameObject circle = new GameObject(name, typeof(CircleCollider2D), typeof(VertexTransformTest));
            circle.transform.position = new Vector3(x, y, 0f);
            circle.GetComponent<CircleCollider2D>().radius = 5f;
            // The component is given its collider by reflection, as a scene reference would be.
            GameWorld.SetField(circle.GetComponent<VertexTransformTest>(), "_circleCollider", circle.GetComponent<CircleCollider2D>());
            return circle.GetComponent<VertexTransformTest>();
        }

        [Fact]
        public void TestCirclesLogTheirIntersectionsInTheirOwnPlaneAndDebugSpheresKeepTheirScale()
        {
            GameWorld.NewDevice();
            // Both radii are 5 and the centres are 5 apart, so the circles overlap.
            VertexTransformTest a = Circle("A", 0f, 0f), b = Circle("B", 3f, 4f);
            List<string> log = new List<string>();
            Action<string, string, LogType> onLog = (text, trace, type) => log.Add(text);
            Debug.logMessageReceived += onLog;
            try { a.gameObject.SendMessage("OnTriggerEnter2D", b.GetComponent<CircleCollider2D>()); }
            finally { Debug.logMessageReceived -= onLog; }
            Assert.Equal("True (5.0, -0.6) (-2.0, 4.6)", log.Last());

            // An empty object replaces the sphere prefab, so the clone can be found by name.
            GameWorld.SetField(DebugGameObjectManager.sharedInstance, "_spherePrefab", new GameObject("Sphere"));
            DebugGameObjectManager.sharedInstance.ShowDebugObjects();
            DebugGameObjectManager.sharedInstance.UpdateDebugGameObject(1, Vector2.zero, 100f);
            DebugGameObjectManager.sharedInstance.UpdateDebugGameObject(1, Vector2.one, 150f);
            // Both updates use id 1. The scale read is that of the clone after the second update,
            // with size 150.
            Assert.Equal(3f, GameObject.Find("Sphere(Clone)").transform.localScale.x);
        }
    }
}
