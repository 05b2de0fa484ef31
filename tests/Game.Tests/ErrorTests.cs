/*
 * Runs the client's error, pause and reconnect paths end to end. Each test boots the game through
 * GameWorld, usually logging a new player in against the local server process, then drives frames
 * and checks either the front-end session state or the message box's text. Reconnect tests
 * subscribe to the reconnect-result event before they trigger anything, so the reply cannot arrive
 * unobserved, and then pump frames until it comes. Notice tests provoke the error through the
 * server's command channel or through a second socket using this device's id, then compare the
 * shown message with the localized string.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Belvatix.Global;
using Belvatix.Network;
using UnityEngine;
using UnityEngine.UI;
using ValbeZo;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 22, 23: pause and reconnect, and the errors that end in a message box and a restart.</summary>
    public class ErrorTests
    {
        [Fact]
        public void PauseAndResumeReconnectTheFrontEndSession()
        {
            GameWorld.LogInNew();
            bool? reconnected = null;
            // The null state means no result has arrived yet; RunUntil polls on HasValue. The
            // lambda reads bSuccess from the data of the reply action carried by the event.
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_reconnect_result", p => reconnected = p.GetValue<SpAction>("reply").data.Get<bool>("bSuccess"));
            PlayerLoop.SendApplicationPause(true);
            // Half a second of game time at the default 1/30 s step is 15 frames. The pause must
            // drop the front-end session within that time for the next assertion to hold.
            GameWorld.Run(0.5f);
            Assert.False(PsSessionController.sharedInstance.IsConnectedSession(PsSessionController.SessionType.Frontend));

            PlayerLoop.SendApplicationPause(false);
            // RunUntil fails the test if no reconnect result arrives within its default 10 real
            // seconds.
            GameWorld.RunUntil(() => reconnected.HasValue);
            Assert.True(reconnected.Value);

            // A rating request round trip after the reconnect shows that the restored session
            // really carries traffic. The test ends only once the answer event fires.
            bool rating = false;
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_rating", p => rating = true);
            SpEventDispatcher.sharedInstance.Send("on_need_fe_get_rating", false);
            GameWorld.RunUntil(() => rating);
        }

        [Fact]
        public void TryReconnectReconnectsTheKeptFrontEndConnection()
        {
            GameWorld.LogInNew();
            bool? reconnected = null;
            SpEventDispatcher.sharedInstance.Subscribe("on_got_fe_reconnect_result", p => reconnected = p.GetValue<SpAction>("reply").data.Get<bool>("bSuccess"));
            // The private communicator and its connection are read by reflection. Holding the
            // connection object lets Assert.Same below show that TryReconnect reuses that object
            // rather than replacing it.
            SpServerCommunicator communicator = (SpServerCommunicator)GameWorld.GetField(PsSessionController.sharedInstance.frontend, "_communicator");
            object connection = GameWorld.GetField(communicator, "_connection");
            communicator.TryReconnect();
            GameWorld.RunUntil(() => reconnected.HasValue);
            Assert.True(reconnected.Value);
            Assert.Same(connection, GameWorld.GetField(communicator, "_connection"));
        }

        [Fact]
        public void LostServerShowsConnectionFailedAndOkGoesBackToLogin()
        {
            // Port 0 lets the OS choose a free port. The task accepts one client, waits for its
            // first read to complete, then disposes it, closing the socket the game connected to.
            TcpListener frontend = new TcpListener(IPAddress.Loopback, 0);
            frontend.Start();
            Task.Run(async () =>
            {
                using (TcpClient c = await frontend.AcceptTcpClientAsync())
                {
                    await c.GetStream().ReadAsync(new byte[64], 0, 64);
                }
            });
            // This server entry points the game at the listener's port. EntryPoint serves the
            // wrapping ServerSet document over HTTP on a separate free port.
            string server = "<Server><sProtocolVersion Value=\"1.0\"/><sIp Value=\"127.0.0.1\"/><sHostname Value=\"localhost\"/><iPort Value=\""
                + ((IPEndPoint)frontend.LocalEndpoint).Port + "\"/><iWeight Value=\"1\"/><sURLUploadLogs Value=\"http://127.0.0.1/logs\"/></Server>";
            using (EntryPoint ep = new EntryPoint("<ServerSet>" + server + "</ServerSet>"))
            {
                GameWorld.Start(ep.address);
                GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.Messagebox);
                Assert.Equal(PsLocalization.sharedInstance["no_internet_connection_message"], GameWorld.Find<Text>("Message").text);
                GameWorld.Find<Button>("BtnOk").Press();
                GameWorld.Run(0.1f);
                // Screens lists the stack from the top down. Comparing against a one-element array
                // proves that OK unwound the stack to the Login screen alone.
                Assert.Equal(new[] { PsUiScreen.Type.Login }, System.Array.ConvertAll(GameWorld.Screens, s => s.type));
            }
            frontend.Stop();
        }

        /// <summary>A release build (Android) shows its plain error message for an error and a shutdown.</summary>
        [Theory]
        [InlineData("error")]
        [InlineData("shutdown")]
        [InlineData("login elsewhere")]
        public void ServerNoticesShowTheirMessage(string notice)
        {
            GameWorld.LogInNew();
            string expected;
            if (notice == "error")
            {
                // A rating request follows the error command, so the front end has traffic to
                // answer after it. The message box is awaited after the branches.
                TestServer.world.Command("error");
                SpEventDispatcher.sharedInstance.Send("on_need_fe_get_rating", false);
                expected = PsLocalization.sharedInstance["error_message"];
            }
            else if (notice == "shutdown")
            {
                // The shutdown notice is expected to show the same generic error_message text as
                // the error case.
                TestServer.world.Command("shutdown 3725");
                expected = PsLocalization.sharedInstance["error_message"];
            }
            else
            {
                // Using this device's own id makes the server see a second login of the same
                // account.
                LogInElsewhere(SystemInfo.deviceUniqueIdentifier);
                expected = PsLocalization.sharedInstance["error_login_from_another_place"];
            }
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.Messagebox);
            Assert.Equal(expected, GameWorld.Find<Text>("Message").text);
        }

        [Fact]
        public void InactivityInTheMenuShowsItsMessage()
        {
            GameWorld.LogInNew();
            // 170 s of game time in 1 s frames is 170 frames, and the main menu is still on top.
            // The 15 s that follow raise the inactivity box, so with no input the limit lies
            // between 170 and 185 s of game time.
            GameWorld.Run(170f, 1f);
            Assert.Equal(PsUiScreen.Type.MainMenu, GameWorld.Top.type);
            GameWorld.Run(15f, 1f);
            Assert.Equal(PsUiScreen.Type.Messagebox, GameWorld.Top.type);
            Assert.Equal(PsLocalization.sharedInstance["inaction_message"], GameWorld.Find<Text>("Message").text);
        }

        /// <summary>Another device logs in with this device's id.</summary>
        static void LogInElsewhere(string deviceId)
        {
            // The login is built with the given device id and packed the way the client packs its
            // own.
            ActionFeLogin login = new ActionFeLogin();
            login.AddGuid("10", deviceId, "sAuthKey", "");
            login.PackAllLogins();
            // The package is written straight onto a fresh socket to the port the game itself is
            // connected to. No reply is read.
            TcpClient other = new TcpClient();
            other.Connect("127.0.0.1", PsStartGameManager.sharedInstance.curServerPort);
            new SpPackage(login.ToString(), new SpPackageProcessHelper()).Serialize(other.GetStream());
        }
    }
}
