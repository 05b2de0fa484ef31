/*
 * Feeds game-zone, zone-mod and leader updates to their parsers and checks the objects they fill
 * in, first on their own and then through a game field built from the battle prefab. Manager links
 * a PsGameFieldUpdateInfoManager and a viewport parser to each other. After parsing, the result
 * for tick 120 is taken from the manager, which is why Zone and Mod carry that tick. Field starts
 * the client, makes the field for player 5, and the field is then driven by sending update
 * packages through SpEventDispatcher. The asserts on the field read its private collections
 * through GameWorld.GetField.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Belvatix;
using Belvatix.Global;
using Belvatix.Network;
using UnityEngine;
using ValbeZo;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The update parsers on real update text (PROTOCOL.md "Update formats read by the parsers"), and the field that applies them.</summary>
    public class ParserTests
    {
        /// <summary>
        /// Blob 17 has the full set of values, while blob 18 stops after eight of them. The
        /// plankton lists hold pairs of coordinates that the tests use as keys.
        /// </summary>
        const string Zone = "<Message sAction=\"CGSServerActionUpdateGameZone\"><Data><iTickNumber Value=\"120\" />"
            + "<sBlobsAdded Value=\"17;5;2;1;1200;-350.5;420.25;36.5;90;0;0;0;1;0;0;-2;-2;0#18;-1;3;-1;10;100;200;5\" /><sBlobsRemoved Value=\"9;5\" />"
            + "<sAdded Value=\"100;-200;1;3;100;-200#300;400;1;2;300;400\" /><sRemoved Value=\"500;600\" /></Data></Message>";
        const string Mod = "<Message sAction=\"CGSServerActionUpdateGameZoneMod\"><Data><iTickNumber Value=\"120\" />"
            + "<sBlobsModified Value=\"17;5;2;1;1250;-340;430;37;95;0;1;150.5;0;12.5;1;-2;-2;1\" /><sModified Value=\"100;-200;1;3;110;-190\" />"
            + "<sEmotions Value=\"17;3#18;5\" /><sCoopTeam Value=\"6;-1200.5;300\" /><sTopPlayerInfo Value=\"6;-1200.5;300\" /></Data></Message>";

        /// <summary>
        /// The manager and the viewport parser each keep a reference to the other, and a delay
        /// counter is added. The parsers below are given this manager.
        /// </summary>
        static PsGameFieldUpdateInfoManager Manager()
        {
            PsGameFieldUpdateInfoManager manager = new PsGameFieldUpdateInfoManager();
            PsCaParserUpdateViewPort viewport = new PsCaParserUpdateViewPort();
            viewport.SetUpdateInfoManager(manager);
            manager.SetParserUpdateViewPort(viewport);
            manager.SetDelayInfoCounter(new PsDelayCounter());
            return manager;
        }

        static PsUpdateGameZoneInfo ParseZone(byte[] bytes, bool isPacked)
        {
            PsGameFieldUpdateInfoManager manager = Manager();
            PsCaParserUpdateGameZone parser = new PsCaParserUpdateGameZone();
            parser.SetUpdateInfoManager(manager);
            parser.ParseNewByteArray(bytes, isPacked);
            // Tick 120 matches the iTickNumber in the parsed text.
            return manager.InfoForTickNumber(120, true, false);
        }

        static byte[] Packed(params object[] parts)
        {
            List<byte> bytes = new List<byte>();
            // An int becomes the byte 0xFE followed by that number as one byte. Any other value is
            // written as quoted ASCII. Each tag comes before the quoted value it carries, in the
            // same order as the fields of Zone.
            foreach (object p in parts) bytes.AddRange(p is int ? new byte[] { 0xFE, (byte)(int)p } : Encoding.ASCII.GetBytes("\"" + p + "\""));
            return bytes.ToArray();
        }

        [Fact]
        public void GameZoneTextAndPackedFormsGiveTheSameObjects()
        {
            // The packed blob string ends each entry sooner than Zone does, so only fields that
            // both forms contain are compared inside the loop.
            foreach (PsUpdateGameZoneInfo info in new[] { ParseZone(Encoding.UTF8.GetBytes(Zone), false),
                ParseZone(Packed(6, "120", 11, "17;5;2;1;1200;-350.5;420.25;36.5;90#18;-1;3;-1;10;100;200;5", 12, "9;5", 15, "100;-200;1;3;100;-200#300;400;1;2;300;400", 16, "500;600"), true) })
            {
                Assert.Equal(2, info.blobsAddedCount);
                PsUpdateGameZoneInfo.BlobInfo fish = info.blobsAdded[0];
                // Blob 17 reads in order: id 17, owner 5, color 2, ship type 1, mass 1200,
                // position (-350.5, 420.25), radius 36.5 and angle 90.
                Assert.Equal(new object[] { 17, 5, 2, 1, 1200, new Vector2(-350.5f, 420.25f), 36.5f, 90f },
                    new object[] { fish.id, fish.ownerId, fish.colorId, fish.shipType, fish.mass, fish.positionDelta, fish.radius, fish.angle });
                Assert.Equal(new object[] { 18, -1, -1, 5f }, new object[] { info.blobsAdded[1].id, info.blobsAdded[1].ownerId, info.blobsAdded[1].shipType, info.blobsAdded[1].radius });
                // Blob 18 has eight values and stops before the angle, so isAngleChanged is false.
                Assert.False(info.blobsAdded[1].isAngleChanged);
                Assert.Equal(new[] { 9, 5 }, new[] { info.blobsRemoved[0].id, info.blobsRemoved[0].ownerId });
                // The plankton keys must match the ones the parser builds from each coordinate
                // pair, for both entries added and the one removed.
                Assert.Equal(new[] { 9999800, 30000400 }, info.planktonAdded.Take(info.planktonAddedCount).Select(p => p.uniqueKey));
                Assert.Equal(50000600, info.planktonRemoved[0].uniqueKey);
            }
            // Only the text form carries the field that sets isImmortal, so it is checked once,
            // outside the loop.
            Assert.True(ParseZone(Encoding.UTF8.GetBytes(Zone), false).blobsAdded[0].isImmortal);
        }

        [Fact]
        public void RunsOfSeparatorsAreSkippedSoAnEmptyFieldIsNoPlaceholder()
        {
            // No Message wrapper is needed here. "17;;5;2" still fills id, owner and color with
            // 17, 5 and 2, because the doubled separator is skipped and does not leave an empty
            // owner.
            PsUpdateGameZoneInfo info = ParseZone(Encoding.UTF8.GetBytes(
                "<iTickNumber Value=\"120\" /><sBlobsAdded Value=\"17;;5;2##18;-1\" /><sBlobsRemoved Value=\"\" /><sRemoved Value=\"\" />"), false);

            Assert.Equal(2, info.blobsAddedCount);
            Assert.Equal(new[] { 17, 5, 2 }, new[] { info.blobsAdded[0].id, info.blobsAdded[0].ownerId, info.blobsAdded[0].colorId });
            // Only three values were given, so the ship type is not marked as changed.
            Assert.False(info.blobsAdded[0].isShipTypeChanged);
            Assert.Equal(18, info.blobsAdded[1].id);
            Assert.Equal(0, info.blobsRemovedCount);
            Assert.Equal(0, info.planktonRemovedCount + info.planktonAddedCount);
        }

        [Fact]
        public void InfoParsersStepOverACharacterOutsideTheFormat()
        {
            PsInfoParserBlob blobs = new PsInfoParserBlob();
            PsInfoParserPlankton plankton = new PsInfoParserPlankton();
            string blob = "17;5;2;1;1200;-350.5;420.25;36.5;90;0;1;150.5 \n#18;-1", food = "100;-200;1;3;100;-200 ";
            // The space and newline are outside the format. Running the parse on a task with a 5 s
            // limit makes a parser that never passes them fail the test instead of hanging it.
            Assert.True(Task.Run(() => { blobs.ParseNewInfoString(ref blob); plankton.ParseNewInfoString(ref food); }).Wait(5000), "parsing never ends");

            // The magnet radius is the twelfth value of the first blob, and the final blob is
            // still read after the stray characters.
            Assert.Equal(150.5f, blobs.infos[0].magnetRadius);
            Assert.Equal(18, blobs.infos[blobs.objectsInfoCount - 1].id);
            Assert.Equal(new Vector2(100f, -200f), plankton.infos[0].newPos);
        }

        [Fact]
        public void BlendingCountsTheModifiedObjectsItTakesIn()
        {
            PsUpdateGameZoneInfo info = new PsUpdateGameZoneInfo(), other = new PsUpdateGameZoneInfo();
            other.blobsModified.Add(new PsUpdateGameZoneInfo.BlobInfo { id = 17 });
            other.planktonModified.Add(new PsUpdateGameZoneInfo.PlanktonInfo { uniqueKey = 9999800 });
            // The counts are set by hand, since adding to the lists alone does not change them.
            other.blobsModifiedCount = other.planktonModifiedCount = 1;
            info.PrepareToBlendWithOtherInfo();
            info.BlendWithInfo(other);
            // Blending the same info a second time leaves both counts at 1, so objects already
            // taken in are not counted again.
            info.BlendWithInfo(other);

            Assert.Equal(new[] { 1, 1 }, new[] { info.blobsModifiedCount, info.planktonModifiedCount });
        }

        [Fact]
        public void ModGivesEmotionsTheCoopFriendAndTheTopPlayer()
        {
            PsGameFieldUpdateInfoManager manager = Manager();
            PsCaParserUpdateGameZoneMod parser = new PsCaParserUpdateGameZoneMod();
            parser.SetUpdateInfoManager(manager);
            parser.ParseNewByteArray(Encoding.UTF8.GetBytes(Mod), false);
            PsUpdateGameZoneInfo info = manager.InfoForTickNumber(120, true, false);

            PsUpdateGameZoneInfo.BlobInfo fish = info.blobsModified[0];
            // The Mod line for blob 17 turns on the magnet with radius 150.5, sets the electric
            // field to 12.5, and sets both the shock and slow flags.
            Assert.Equal(new object[] { true, 150.5f, 12.5f, true, true }, new object[] { fish.isMagnetActive, fish.magnetRadius, fish.electricFieldRadius, fish.isUnderElectricShock, fish.isUnderSlowDebuff });
            Assert.Equal(new Vector2(110f, -190f), info.planktonModified[0].newPos);
            // Emotion 3 gives ANGER and emotion 5 gives SORROW, and curEmotions is indexed by blob
            // id.
            Assert.Equal(BlobEmotion.ANGER, parser.curEmotions[17]);
            Assert.Equal(BlobEmotion.SORROW, parser.curEmotions[18]);
            Assert.Equal(6, info.coopTeamPlayerInfos[0].id);
            Assert.Equal(new Vector2(-1200.5f, 300f), info.topPlayerInfo.playerCenterPos);
            // sTopPlayerInfo sets the centre position and marks the top player as updated.
            Assert.True(info.topPlayerInfo.isUpdated);
        }

        [Fact]
        public void LeadersTakeNamesAndMarkTheClient()
        {
            List<StarCrushGameFieldManager.LeaderBoardPlayerInfo> leaders = new List<StarCrushGameFieldManager.LeaderBoardPlayerInfo>();
            SpDictionary<int, StarCrushGameFieldManager.PlayerInfo> names = new SpDictionary<int, StarCrushGameFieldManager.PlayerInfo>();
            names.Add(5, new StarCrushGameFieldManager.PlayerInfo("Nemo", false));
            PsCaParserLeaders parser = new PsCaParserLeaders();
            parser.SetupLeaderboardInfo(leaders, names);
            parser.SetClientId(6);
            // Each leader is id;score;place;vip. Player 5 takes the name Nemo from the names
            // table. Player 6 has no entry, so its name is empty, and it is marked isI because it
            // matches the client id.
            parser.ParseNewByteArray(Encoding.UTF8.GetBytes("<Message sAction=\"CGSServerActionLeaders\"><Data><sLeaders Value=\"5;1500;1;1#6;900;2;0\" /></Data></Message>"), false);

            Assert.Equal(new object[] { 5, "Nemo", 1500, false, 1, true }, new object[] { leaders[0].id, leaders[0].name, leaders[0].score, leaders[0].isI, leaders[0].place, leaders[0].isVip });
            Assert.Equal(new object[] { 6, "", 900, true, 2, false }, new object[] { leaders[1].id, leaders[1].name, leaders[1].score, leaders[1].isI, leaders[1].place, leaders[1].isVip });
        }

        /// <summary>A game field as the battle makes it, for the player 5.</summary>
        static StarCrushGameFieldManager Field()
        {
            // Starts the client with an entry point on port 1, hides the menu's battle background
            // and builds the field around the BattleCamera. iPlayerId 5 makes blobs owned by 5
            // belong to the client.
            GameWorld.Start("127.0.0.1:1/PS_EntryPoint.xml");
            PsUiController.sharedInstance.HideBattleBackgroundInMenu();
            StarCrushCameraInterpollation interpolation = GameObject.Find("BattleCamera").GetComponent<StarCrushCameraInterpollation>();
            StarCrushGameFieldManager field = Object.Instantiate(Resources.Load<GameObject>("prefabs/battle/GameField")).GetComponent<StarCrushGameFieldManager>();
            field.Init(interpolation);
            SpDataModel start = new SpDataModel();
            start.Add("iFrameRate", 15);
            start.Add("iPlayerId", 5);
            field.InitialGameFieldCreation(start);
            return field;
        }

        static void Receive(string ncapEvent, string text)
        {
            // The package is sent under the "package" key, and 0.5 s of running lets the field
            // apply it before the asserts.
            SpEventDispatcher.sharedInstance.Send(ncapEvent, "package", new SpPackage(text, new SpPackageProcessHelper()));
            GameWorld.Run(0.5f);
        }

        static Dictionary<int, PsGameFieldObjectBase> Objects(StarCrushGameFieldManager field)
        {
            return (Dictionary<int, PsGameFieldObjectBase>)GameWorld.GetField(field, "_sceneBlobs");
        }

        [Fact]
        public void FieldAddsAndRemovesTheObjectsOfTheUpdates()
        {
            StarCrushGameFieldManager field = Field();
            Receive("on_got_ncap_update_game_zone", Zone);
            // Blob 17 is owned by player 5, so it becomes a PsPlayer and is listed among the
            // client's blob ids. Blob 18 becomes a plain PsBlob.
            Assert.IsType<PsPlayer>(Objects(field)[17]);
            Assert.IsType<PsBlob>(Objects(field)[18]);
            Assert.Equal(new[] { 17 }, (List<int>)GameWorld.GetField(field, "_clientBlobIds"));
            Assert.Equal(2, ((Dictionary<int, PsPlankton>)GameWorld.GetField(field, "_scenePlankton")).Count);

            // This update removes both blobs and the plankton at (100, -200), leaving only the
            // second plankton.
            Receive("on_got_ncap_update_game_zone", "<iTickNumber Value=\"123\" /><sBlobsRemoved Value=\"17;5#18;-1\" /><sRemoved Value=\"100;-200\" />");
            Assert.Empty(Objects(field));
            Assert.Empty((List<int>)GameWorld.GetField(field, "_clientBlobIds"));
            Assert.Equal(30000400, ((Dictionary<int, PsPlankton>)GameWorld.GetField(field, "_scenePlankton")).Keys.Single());
        }

        [Fact]
        public void ThornShowsItsEmotion()
        {
            StarCrushGameFieldManager field = Field();
            // Blob 30 is added with owner -2. Emotion 3 then has to play the "anger" animation on
            // its SkeletonAnimation.
            Receive("on_got_ncap_update_game_zone", "<iTickNumber Value=\"120\" /><sBlobsAdded Value=\"30;-2;0;-1;80;100;200;50;0\" />");
            Receive("on_got_ncap_update_game_zone_mod", "<iTickNumber Value=\"123\" /><sEmotions Value=\"30;3\" />");

            Assert.Equal("anger", Objects(field)[30].GetComponentInChildren<SkeletonAnimation>().AnimationName);
        }

        [Fact]
        public void TopPlayerBeforeAnyLeadersKeepsTheFieldUpdating()
        {
            StarCrushGameFieldManager field = Field();
            Receive("on_got_ncap_update_game_zone", Zone);
            Receive("on_got_ncap_update_game_zone_mod", Mod);
            // Mod sent a top player before any leaders arrived. This later update still adds blob
            // 40, so the field keeps applying updates while hasLeader stays false.
            Receive("on_got_ncap_update_game_zone", "<iTickNumber Value=\"123\" /><sBlobsAdded Value=\"40;-1;1;-1;10;0;0;5\" />");

            Assert.True(Objects(field).ContainsKey(40));
            Assert.False(field.hasLeader);
        }
    }
}
