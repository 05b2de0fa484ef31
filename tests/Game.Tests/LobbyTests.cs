/*
 * Drives the lobby screens through the running client. Each test logs in through GameWorld,
 * presses buttons and reads texts by their paths under the top screen, moves time on with Run or
 * RunUntil, and asserts on what the screens show, on PlayerPrefs and on the profile the server
 * keeps. Text, Press and OpenOptions are also called from LoginTests, so changing their paths or
 * waits affects both classes. OpenOptions writes a server list into the Options prefab before the
 * screen opens, so the list shown there starts with the test server's entry point. The tests
 * expect the state that LogInNew leaves, such as the name Nemo and 500 coins.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ValbeZo;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 7, 10, 11, 12, 13, 14: the lobby screens, run from the start against the servers' stand-in.</summary>
    public class LobbyTests
    {
        /// <summary>
        /// Looks up the child at the slash-separated path under the top screen and returns its
        /// Text. A wrong path gives a null Transform, so the call fails with a
        /// NullReferenceException rather than returning an empty string.
        /// </summary>
        internal static string Text(string path) { return GameWorld.Top.transform.Find(path).GetComponent<Text>().text; }

        /// <summary>
        /// The path is passed as the assertion message, so a press that returns false reports which
        /// button failed.
        /// </summary>
        internal static void Press(string path) { Assert.True(GameWorld.Top.transform.Find(path).GetComponent<Button>().Press(), path); }

        /// <summary>Options, once it has reloaded the entry point (from a server list of the test's stand-in, then these).</summary>
        internal static void OpenOptions(string moreServers = "")
        {
            // The list is set on the prefab that Resources loads, before BtnOptions is pressed, so
            // the screen built from it picks up this JSON. The moreServers text goes inside the
            // array right after the Test entry, which is why callers start it with a comma.
            GameWorld.SetField(Resources.Load<GameObject>("prefabs/screens/Options").GetComponent<PsScreenOptions>(), "_serverList",
                new TextAsset("{\"strings\": [{\"display_name\": \"Test\", \"value\": \"" + TestServer.entryPoint + "\"}" + moreServers + "]}"));
            Press("BtnOptions");
            // Running 0.1 s first gives the Options screen time to become the top screen, so the
            // wait that follows checks the lock on the new screen and not on the main menu.
            GameWorld.Run(0.1f);
            GameWorld.RunUntil(() => !GameWorld.Top.isLocked);
        }

        static void Escape()
        {
            // The key is held down for one 1/30 s step and then released, so the press and the
            // release arrive in separate updates. The 0.1 s that follows lets the screen react to
            // the key.
            Input.FeedKeyDown(KeyCode.Escape);
            GameWorld.Run(1f / 30f);
            Input.FeedKeyUp(KeyCode.Escape);
            GameWorld.Run(0.1f);
        }

        [Fact]
        public void MainMenuShowsTheHeaderAndTheFishTheArrowsAndTheInfoChoose()
        {
            // LogInNew with no name leaves the profile called Nemo with 500 coins, and these
            // asserts check exactly that.
            GameWorld.LogInNew();
            Assert.Equal("500", Text("Header/Coins"));
            Assert.Equal("Nemo", Text("Header/Name"));
            Assert.Equal("Piranha", Text("FishParams/Name"));
            Assert.Equal("Play", Text("BtnPlay/Label"));

            // After the right arrow is pressed, 0.5 s lets the swipe finish, so the parameters and
            // the button label belong to the newly selected fish, Shark.
            Press("Fishes/ArrowRight");
            GameWorld.Run(0.5f);
            Assert.Equal("Shark", Text("FishParams/Name"));
            Assert.Equal(60f, GameWorld.Top.transform.Find("FishParams/StartMass").GetComponent<Slider>().value);
            Assert.Equal(1, GameWorld.Top.transform.Find("FishParams/Abilities/Slot2").childCount);
            Assert.Equal("Unlock", Text("BtnPlay/Label"));

            // The last PsAngarElement under the swipe selector is taken as the fish in front, and
            // the info button on it opens FishInfo for that fish.
            PsAngarElement front = ((PsSwipeSelectFish)GameWorld.GetField(GameWorld.Top, "_swipeSelectFish")).GetComponentsInChildren<PsAngarElement>().Last();
            front.transform.Find("BtnInfo").GetComponent<Button>().Press();
            Assert.Equal(PsUiScreen.Type.FishInfo, GameWorld.Top.type);
            Assert.Equal("Shark", Text("FishParams/Name"));
            // The expected text is read from PsLocalization with the same key the screen uses, so
            // this check does not depend on the wording of the translation.
            Assert.Equal(PsLocalization.sharedInstance["fish_info_ability_description_CShipBoostMagnetism"], Text("Descriptions/Description2/Text"));
        }

        [Fact]
        public void RatingShowsTheTableWithMyPlace()
        {
            GameWorld.LogInNew("Dory");
            int place;
            // The place is read from the client's own rating table. The header cup only shows a
            // place when it is 50 or better.
            PsConfigurations.sharedInstance.GetUserRatingTable(PsUsersRatingTable.RatingType.Global, out place);
            Assert.Equal(place <= 50, GameWorld.Top.transform.Find("Header/Cup/Place").gameObject.activeSelf);
            Press("BtnRatings");
            GameWorld.Run(0.2f);
            Assert.Equal(PsUiScreen.Type.Ratings, GameWorld.Top.type);
            // Single fails if zero rows or more than one row have _isI set, so this also checks
            // that the player's own row appears exactly once.
            PsRatingItem mine = GameWorld.Top.GetComponentsInChildren<PsRatingItem>().Single(r => (bool)GameWorld.GetField(r, "_isI"));
            Assert.Equal("Dory", mine.transform.Find("Name").GetComponent<Text>().text);
            Assert.Equal(place.ToString(), mine.transform.Find("Place").GetComponent<Text>().text);
        }

        [Fact]
        public void RatingShownAgainHasOneRowEachAndOneDividerAboveMyPlaceBeyondFifty()
        {
            GameWorld.LogInNew();
            // The server's world is changed while its Gate lock is held. Filler profiles are added
            // until there are at least 52, and this device's rating is pushed far down, so the
            // player's place falls beyond 50.
            lock (TestServer.world.Gate)
            {
                while (TestServer.world.Profiles.Count < 52) TestServer.world.CreateProfile(System.Guid.NewGuid().ToString("N"), "Filler", "en");
                TestServer.world.ProfileOf(SystemInfo.deviceUniqueIdentifier).Rating = -100000;
            }
            // Booting again and returning to the main menu makes the client load the rating again,
            // after the changes made above.
            GameWorld.Boot(TestServer.entryPoint);
            GameWorld.ToMainMenu();
            Press("BtnRatings");
            // A message box is shown on top of Ratings and closed with BtnOk, so the table is
            // shown a second time. The asserts below then check that no rows were added twice.
            PsUiController.sharedInstance.ShowMessagebox("", "");
            Press("BtnOk");
            GameWorld.Run(0.1f);
            Transform content = GameWorld.Top.transform.Find("Table/Content");
            int place;
            // One PsRatingItem per table entry, and exactly one extra child in Content. With place
            // over 50, that extra child is the divider above the player's row.
            Assert.Equal(PsConfigurations.sharedInstance.GetUserRatingTable(PsUsersRatingTable.RatingType.Global, out place).Count, content.GetComponentsInChildren<PsRatingItem>().Length);
            Assert.True(place > 50);
            Assert.Equal(content.childCount - 1, content.GetComponentsInChildren<PsRatingItem>().Length);
        }

        [Fact]
        public void OptionsSaveTheJoystickSwitchLanguageAndSoundAndOpenCredits()
        {
            GameWorld.LogInNew();
            OpenOptions();
            // Choosing Dynamic and Right here is checked after Options is reopened, to show that
            // the choices were saved.
            GameWorld.Find<Toggle>("Dynamic").Press();
            GameWorld.Find<Toggle>("Right").Press();
            Press("BtnMusic");
            Assert.Equal("Music: off", Text("BtnMusic/Label"));
            // Turning music off writes -80 to PlayerPrefs under MusicVolume and changes the button
            // label at once.
            Assert.Equal(-80f, PlayerPrefs.GetFloat("MusicVolume"));
            Press("BtnRussian");
            // Switching to Russian relabels the open screen right away, and after Back the main
            // menu shows the fish name in Russian as well.
            Assert.Equal("Музыка: выкл", Text("BtnMusic/Label"));
            Press("BtnBack");
            Assert.Equal("Пиранья", Text("FishParams/Name"));

            OpenOptions();
            Assert.True(GameWorld.Find<Toggle>("Dynamic").isOn && GameWorld.Find<Toggle>("Right").isOn);
            Assert.False(GameWorld.Find<Toggle>("Static").isOn || GameWorld.Find<Toggle>("Left").isOn);

            // Asking for a profile update and waiting for the locale "ru" shows that the language
            // choice reached the profile on the server, not only the client.
            PsProfileManager.sharedInstance.NeedUpdateProfile();
            GameWorld.RunUntil(() => PsProfileManager.sharedInstance.currProfile.locale == "ru");

            Press("BtnCredits");
            GameWorld.Run(0.1f);
            Assert.Equal(PsUiScreen.Type.Credits, GameWorld.Top.type);
            Assert.Equal("Авторы", Text("Scroll/Title"));
        }

        [Fact]
        public void LinkDeviceShowsACodeAndRefusesAWrongOne()
        {
            GameWorld.LogInNew();
            OpenOptions();
            Press("BtnLinkDevice");
            Assert.Equal(PsUiScreen.Type.LinkDeviceToProfile, GameWorld.Top.type);
            Press("BtnGetCode");
            // The code arrives from the server after a delay, so the test waits until the Code
            // text is no longer empty.
            GameWorld.RunUntil(() => Text("Code").Length > 0);

            GameWorld.Find<InputField>("CodeInput").Type("NOCODE");
            Press("BtnLink");
            GameWorld.RunUntil(() => Text("Result").Length > 0);
            // A code the server does not know gives the CODE_INVALID result text, and the screen
            // stays on LinkDeviceToProfile.
            Assert.Equal(PsLocalization.sharedInstance["link_device_result_CODE_INVALID"], Text("Result"));
            Assert.Equal(PsUiScreen.Type.LinkDeviceToProfile, GameWorld.Top.type);
        }

        [Fact]
        public void AnotherDevicesCodeLinksThisDeviceToThatProfile()
        {
            GameWorld.LogInNew("Alice");
            OpenOptions();
            Press("BtnLinkDevice");
            Press("BtnGetCode");
            GameWorld.RunUntil(() => Text("Code").Length > 0);
            // Alice's code is kept before LogInNew("Bob") replaces the login on this client.
            string code = Text("Code");

            GameWorld.LogInNew("Bob");
            OpenOptions();
            Press("BtnLinkDevice");
            GameWorld.Find<InputField>("CodeInput").Type(code);
            Press("BtnLink");
            // The test only finishes when the main menu shows Alice, which means Bob's device was
            // moved onto Alice's profile.
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.MainMenu && Text("Header/Name") == "Alice");
        }

        [Fact]
        public void HowToPlayPagesAndCreditsCloseByThemselves()
        {
            GameWorld.LogInNew();
            Press("BtnHowToPlay");
            GameWorld.Run(0.5f);
            PsSwipeHelps helps = GameWorld.Top.GetComponentInChildren<PsSwipeHelps>();
            Transform center = helps.transform.Find("Points/Center");
            // Each help page counts as shown when its position equals the Points/Center marker.
            // The 0.5 s after the arrow lets the swipe settle before Help2 is compared.
            Assert.Equal(center.position, helps.transform.Find("Items/Help1").position);
            helps.transform.Find("ArrowRight").GetComponent<Button>().Press();
            GameWorld.Run(0.5f);
            Assert.Equal(center.position, helps.transform.Find("Items/Help2").position);
            Press("BtnClose");

            OpenOptions();
            Press("BtnCredits");
            // After 30 s with no input the Credits screen has closed on its own and Options is on
            // top again.
            GameWorld.Run(30f);
            Assert.Equal(PsUiScreen.Type.Options, GameWorld.Top.type);
        }

        [Fact]
        public void EscapeOnTheMainMenuAsksAndQuits()
        {
            GameWorld.LogInNew();
            // The first Escape opens the exit prompt, the second closes it, and the third opens it
            // again so that BtnExit can be pressed.
            Escape();
            Assert.Equal(PsUiScreen.Type.ExitFromGameOnAndroid, GameWorld.Top.type);
            Escape();
            Assert.Equal(PsUiScreen.Type.MainMenu, GameWorld.Top.type);
            Escape();
            Press("BtnExit");
            // Quitting is checked through PlayerLoop.quitRequested and not by ending the process.
            Assert.True(PlayerLoop.quitRequested);
        }
    }
}
