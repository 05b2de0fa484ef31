/*
 * Starts the game world and checks the login screen, how a server is chosen from an entry point's
 * XML list, the failure messages, audio, localization and platform values. Entry-point tests serve
 * a list built from Server elements on a local EntryPoint, and disposing it inside using ends the
 * server after each test. Tests without an address exercise the path where no entry point answers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Belvatix.Audio;
using Belvatix.Global;
using Belvatix.Platform;
using UnityEngine;
using UnityEngine.UI;
using ValbeZo;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 1, 2, 24, 25, 30: the start, the entry point, sound, localization, the platform.</summary>
    public class StartTests
    {
        /// <summary>
        /// Builds one Server element by plain concatenation without escaping, so the version must
        /// not contain quotes. The IP is always the loopback address, while the port and weight
        /// vary per call.
        /// </summary>
        static string Server(string version, int port, int weight)
        {
            return "<Server><sProtocolVersion Value=\"" + version + "\"/><sIp Value=\"127.0.0.1\"/><sHostname Value=\"localhost\"/><iPort Value=\"" + port
                + "\"/><iWeight Value=\"" + weight + "\"/><sURLUploadLogs Value=\"http://127.0.0.1/logs\"/></Server>";
        }

        [Fact]
        public void StartPushesTheLoginScreenIntoItsPlace()
        {
            GameWorld.Start();
            Assert.Equal(PsUiScreen.Type.Login, GameWorld.Top.type);
            // The login screen must sit under the Screens object, not just exist somewhere in the
            // scene.
            Assert.Equal("Screens", GameWorld.Top.transform.parent.name);
            Assert.NotNull(GameObject.Find("BattleCamera").GetComponent<StarCrushCameraInterpollation>());
        }

        [Fact]
        public void EntryPointKeepsTheLightestServerOfASupportedProtocol()
        {
            // Worked case: 0.9 is not a supported protocol, which leaves ports 7300 (weight 3) and
            // 7200 (weight 2). The one with the smaller weight is kept, giving 7200.
            using (EntryPoint ep = new EntryPoint("<ServerSet>" + Server("0.9", 7100, 1) + Server("1.0", 7300, 3) + Server("1.0", 7200, 2) + "</ServerSet>"))
            {
                GameWorld.Start(ep.address);
                bool complete = false;
                SpEventDispatcher.sharedInstance.Subscribe("on_get_entrypoint_complete", p => complete = true);
                GameWorld.RunUntil(() => complete);

                Assert.True(PsStartGameManager.sharedInstance.hasSupportedServers);
                Assert.Equal(7200, PsStartGameManager.sharedInstance.curServerPort);
                Assert.Equal(PsUiScreen.Type.Login, GameWorld.Top.type);
            }
        }

        [Fact]
        public void EntryPointOfAnotherProtocolAsksForAnUpdate()
        {
            // The only server offered uses protocol 0.9, so none is supported and a message box
            // asks for an update.
            using (EntryPoint ep = new EntryPoint("<ServerSet>" + Server("0.9", 7100, 1) + "</ServerSet>"))
            {
                GameWorld.Start(ep.address);
                GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.Messagebox);
                Assert.Equal(PsLocalization.sharedInstance["all_available_servers_use_different_protocol_version"], GameWorld.Find<Text>("Message").text);
            }
        }

        [Fact]
        public void NoEntryPointShowsTheRetryTextThenTheNoInternetMessage()
        {
            GameWorld.Start();
            // The retry text is a TextMesh clone in the scene rather than a UI screen, so it is
            // found by its object name.
            GameWorld.RunUntil(() => GameObject.Find("Message(Clone)") != null, 10f, 0.25f);
            Assert.StartsWith(PsLocalization.sharedInstance["connection_attempt"], GameObject.Find("Message(Clone)").GetComponent<TextMesh>().text);

            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.Messagebox, 20f, 0.25f);
            Assert.Equal(PsLocalization.sharedInstance["no_internet_connection_title"], GameWorld.Find<Text>("Title").text);
            // Once the no-internet box is up, the retry text must be gone.
            Assert.Null(GameObject.Find("Message(Clone)"));
        }

        [Fact]
        public void SoundsPlayByNameAndVolumesAreSaved()
        {
            GameWorld.Start();
            SpCommonAudioManager.sharedInstance.Play("btn_click");
            GameWorld.Run(0.1f);
            Assert.Contains(SpCommonAudioManager.sharedInstance.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "btn_click");

            // Volumes are stored in PlayerPrefs under MusicVolume, and loading reads back the same
            // value.
            SpCommonAudioManager.sharedInstance.SaveMusicVolume(-20f);
            Assert.Equal(-20f, PlayerPrefs.GetFloat("MusicVolume"));
            Assert.Equal(-20f, SpCommonAudioManager.sharedInstance.LoadMusicVolume());
        }

        [Fact]
        public void LocalizedTextsSwitchLanguageAtRunTime()
        {
            GameWorld.Start();
            Text label = new GameObject("Label").AddComponent<Text>();
            // The text starts as a localization key, and PsLocalized replaces it after a frame has
            // run.
            label.text = "error_title";
            label.gameObject.AddComponent<PsLocalized>();
            GameWorld.Run(0.1f);
            Assert.Equal("Error", label.text);

            PsLocalization.sharedInstance.SetLanguage("ru");
            // Switching the language updates existing labels at once, without running the world
            // again.
            Assert.Equal("Ошибка", label.text);
        }

        [Fact]
        public void PlatformIsAndroidWithAStableDeviceId()
        {
            GameWorld.NewDevice();
            SpPlatformManager platform = SpPlatformManager.sharedInstance;
            Assert.Equal(SpPlatform.Type.tGuidType_ANDROID, platform.platformType);
            // The user id is the device's unique identifier, so it stays the same across sessions
            // on one device.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, platform.userId);
            Assert.Equal(string.Empty, platform.authKey);
            Assert.IsType<SpPmMobile>(platform.currPurchaseManager);
            platform.OpenUrl("http://example.com/help");
            // OpenUrl hands the address to Application, which records opened addresses in
            // openedUrls.
            Assert.Contains("http://example.com/help", Application.openedUrls);
        }
    }
}
