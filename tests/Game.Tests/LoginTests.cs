/*
 * Covers the first part of a session, from choosing a server and logging in to naming or renaming
 * the profile, loading the configuration and reading back client custom data. The tests go through
 * the real screens with GameWorld and read results from the singletons the client keeps:
 * PsConfigurations, PsProfileManager, PsGlobalData and PsStartGameManager. Several tests boot the
 * client a second time to show what carries over between sessions on the same device. A test that
 * changes a prefab field has to restore it, because later tests load the same prefab.
 */
using System.Linq;
using Belvatix;
using Belvatix.Global;
using UnityEngine;
using UnityEngine.UI;
using ValbeZo;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 3, 4, 5, 6, 28: choose a server, log in, create a profile or rename, the configuration, custom data.</summary>
    public class LoginTests
    {
        [Fact]
        public void NewDeviceNamesItsProfileAndReachesTheMainMenu()
        {
            // With no profile for this device, StartOnline stops on EnterName, and BtnOk stays
            // disabled while the name field is empty.
            GameWorld.StartOnline();
            Button ok = GameWorld.Find<Button>("BtnOk");
            Assert.False(ok.IsInteractable());
            GameWorld.Find<InputField>("Name").Type("   ");
            ((PsScreenEnterName)GameWorld.Top).OnBtnClickOk();
            GameWorld.Run(0.5f);
            Assert.Equal(PsUiScreen.Type.EnterName, GameWorld.Top.type);

            GameWorld.Find<InputField>("Name").Type("Nemo");
            ok.Press();
            GameWorld.ToMainMenu();

            Assert.Equal("Nemo", GameWorld.Find<Text>("Header/Name").text);
            Assert.Equal("500", GameWorld.Find<Text>("Header/Coins").text);
            // A new profile sees three ship slots in the configuration the server sent.
            Assert.Equal(3, PsConfigurations.sharedInstance.GetSlots(ResourceType.SHIP).Count);

            // A slot for apps of protocol 0.9 or later is kept by this app (1.0).
            PsConfigurations.sharedInstance.AddShopSlot(ResourceType.VIP, SpDataModel.Parse("<Slot><iId Value=\"4\"/><MinVersion Value=\"0.9\"/><Price><iResourceType Value=\"0\"/>"
                + "<iQuantity Value=\"1\"/></Price><Item><iResourceType Value=\"1\"/><iQuantity Value=\"1\"/><iId Value=\"4\"/></Item></Slot>").Get<SpDataModel>("Slot"));
            // VIP goes from three slots to four, so a slot with MinVersion 0.9 is kept by a client
            // at version 1.0.
            Assert.Equal(4, PsConfigurations.sharedInstance.GetSlots(ResourceType.VIP).Count);
        }

        [Fact]
        public void SameDeviceLogsStraightInAndRenames()
        {
            GameWorld.LogInNew("Nemo");
            // persistentDataPath is saved here and compared at the end, which shows the second
            // boot uses the same device data.
            string device = Application.persistentDataPath;
            GameWorld.Boot(TestServer.entryPoint);
            // Booting again with a known device reaches the main menu without EnterName.
            GameWorld.ToMainMenu();

            GameWorld.Find<Button>("BtnChangeName").Press();
            GameWorld.Run(0.1f);
            Assert.Equal("Nemo", GameWorld.Find<InputField>("Name").text);
            GameWorld.Find<InputField>("Name").Type("Dory");
            GameWorld.Find<Button>("BtnOk").Press();
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.MainMenu && PsProfileManager.sharedInstance.currProfile.name == "Dory");
            // A rename is also recorded in the client custom data, and GetChangeName reports it.
            Assert.True(PsGlobalData.sharedInstance.clientCustomData.GetChangeName());
            Assert.Equal(device, Application.persistentDataPath);
        }

        [Fact]
        public void AServerWithoutThisDevicesProfileAsksForTheNameAndLogsInOnce()
        {
            GameWorld.LogInNew();
            // A second server on three free ports has no profile for this device, so choosing it
            // must lead to EnterName.
            GameServer.Options second = new GameServer.Options { Http = GameWorld.FreePort(), Fe = GameWorld.FreePort(), Gs = GameWorld.FreePort() };
            GameServer.Program.Start(second);
            // The extra JSON starts with a comma so it becomes a second entry after Test in the
            // list OpenOptions writes.
            LobbyTests.OpenOptions(", {\"display_name\": \"Second\", \"value\": \"127.0.0.1:" + second.Http + "/PS_EntryPoint.xml\"}");
            GameWorld.Find<Button>("Second").Press();
            GameWorld.RunUntil(() => !GameWorld.Top.isLocked);
            LobbyTests.Press("BtnBack");
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.EnterName);

            int logins = 0;
            // Each time the login event is dispatched the counter goes up. The extra 0.5 s after
            // the main menu appears leaves room for a late second login to be counted before the
            // check for exactly one.
            SpEventDispatcher.sharedInstance.Subscribe("on_need_fe_try_login", p => logins++);
            GameWorld.Find<InputField>("Name").Type("Dory");
            GameWorld.Find<Button>("BtnOk").Press();
            GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.MainMenu);
            GameWorld.Run(0.5f);
            Assert.Equal(1, logins);
            Assert.Equal("Dory", LobbyTests.Text("Header/Name"));
        }

        [Fact]
        public void CustomDataSavedIsReadBackOnTheNextLogin()
        {
            GameWorld.LogInNew();
            bool saved = false;
            SpEventDispatcher.sharedInstance.Subscribe("on_got_save_client_custom_data_saved", p => saved = true);
            PsGlobalData.sharedInstance.clientCustomData.SetWasVip(true);
            // The wait needs both the saved event and isSynced, so the value has reached the
            // server before the client boots again.
            GameWorld.RunUntil(() => saved && PsGlobalData.sharedInstance.clientCustomData.isSynced);

            GameWorld.Boot(TestServer.entryPoint);
            GameWorld.ToMainMenu();
            // After the new login the custom data is loaded again, and the flag is read only once
            // it is synced.
            GameWorld.RunUntil(() => PsGlobalData.sharedInstance.clientCustomData.isSynced);
            Assert.True(PsGlobalData.sharedInstance.clientCustomData.GetWasVip());
        }

        [Fact]
        public void SelectServerSwitchesTheEntryPointAndStartsTheSession()
        {
            GameWorld.LogInNew();
            GameObject controller = Resources.Load<GameObject>("globs/PsUiController");
            // The controller prefab is set to open SelectServer first. The finally block sets it
            // back to Login so that later boots start as usual.
            GameWorld.SetField(controller.GetComponent<PsUiController>(), "_initialScreenType", PsUiScreen.Type.SelectServer);
            GameWorld.SetField(Resources.Load<GameObject>("prefabs/screens/SelectServer").GetComponent<PsScreenSelectServer>(), "_serverList",
                new TextAsset("{\"strings\": [{\"display_name\": \"A\", \"value\": \"" + TestServer.entryPoint + "\"}, {\"display_name\": \"B\", \"value\": \"" + TestServer.entryPoint.Replace("127.0.0.1", "localhost") + "\"}]}"));
            try
            {
                GameWorld.Boot();
                GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.SelectServer && !GameWorld.Top.isLocked);
                // The first entry in the list, A, is selected when the screen opens.
                Assert.Equal("A", GameWorld.Find<Text>("ServerName").text);
                GameWorld.Find<Button>("B").Press();
                GameWorld.RunUntil(() => !GameWorld.Top.isLocked);
                Assert.Equal("B", GameWorld.Find<Text>("ServerName").text);
                // Choosing B replaces the entry point the start manager uses before Proceed is
                // pressed.
                Assert.StartsWith("localhost", PsStartGameManager.sharedInstance.curEntryPoint);
                GameWorld.Find<Button>("BtnProceed").Press();
                // Proceed begins the session, and the first screen of that session is
                // ReceiveGameConfiguration.
                GameWorld.RunUntil(() => GameWorld.Top.type == PsUiScreen.Type.ReceiveGameConfiguration);
            }
            finally
            {
                GameWorld.SetField(controller.GetComponent<PsUiController>(), "_initialScreenType", PsUiScreen.Type.Login);
            }
        }
    }
}
