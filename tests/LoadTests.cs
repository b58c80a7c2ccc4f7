/*
 * Checks how the player is loaded and signed in. The fixture's player P must come from the local
 * game server under the device identifier, with its full data tables, before the map opens. A load
 * pointed at an unreachable server must leave the loaded data in place without logging exceptions.
 * The sign-in tests run the game in a separate host process against their own fresh
 * GameServerHost, with one mode name per platform, and match the text that process prints.
 */
using System.Linq;
using GameServer;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadTests : GameTest
    {
        public LoadTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void DevicePlayerLoadsFromServerAndStartOpensMap()
        {
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, P.VKId);
            Assert.True(Fixture.Server.Store.Exists(P.VKId));
            // The loaded player holds 14 inventory objects, 7 menu slots and 15 games, and
            // inventory index 9 is the stamina potion.
            Assert.Equal(14, P.InventoryAll.Length);
            Assert.Equal(7, P.InventorysMenu.Length);
            Assert.Equal(15, P.Games.Length);
            Assert.Equal(Player.InventoryType.StaminaPotion, P.GetInventoryObject(9).Type);
            Assert.Contains(P.CoinsBayList, s => s.Item == "Hearth");
            Assert.NotEmpty(P.AchievementList);
            Assert.NotEmpty(P.ActionList);
            Assert.All(P.NPCs, n => Assert.NotEmpty(n.QuestsArray));
            Assert.True(P.Games[0].Enable);
            Assert.True(Fixture.StartShown);
            Assert.True(Fixture.BarFill >= 1f);

            ToMap();
            Assert.Equal(Const.Scenes.Map, Application.loadedLevelName);
            Assert.Same(P.Games[0], Get<LevelIconPrefab>("LevelIcon_1").Game);
        }

        [Fact]
        public void ALoadThatCannotReachTheServerStopsAndLogsIt()
        {
            // References to the loaded data are kept so the test can prove that a failed load
            // replaces none of them.
            var exp = P.Exp;
            var games = P.Games;
            int actions = P.ActionList.Count, logged = Engine.Log.Count;
            // Port 1 on the loopback address has no listener, so the load fails; the finally block
            // restores the fixture URL even if the run throws, so later tests still reach the
            // server.
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1/api/Players");
            try
            {
                P.SrvConnect.StartCoroutine(P.SrvConnect.LoadPlayer());
                Engine.Run(1);
            }
            finally { System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", Fixture.Server.PlayersUrl); }
            // Only log lines added during this run are checked, by skipping the count taken before
            // it.
            Assert.DoesNotContain(Engine.Log.Skip(logged), l => l.Contains("Exception"));
            Assert.Same(exp, P.Exp);
            Assert.Same(games, P.Games);
            Assert.Equal(actions, P.ActionList.Count);

            // The server is started and at once stopped so the host process cannot reach it; its
            // output must show an error naming the GetOrCreatePlayer path and must never reach
            // "---Complete".
            var server = GameServerHost.Start();
            server.Stop();
            string output = HostProcess.Run(server, "none");
            Assert.Matches("Error: .*\n.*/GetOrCreatePlayer/", output);
            Assert.DoesNotContain("---Complete", output);
        }
    }

    /// <summary>
    /// These tests use no fixture; each starts its own server in a using declaration, so it is
    /// disposed when the test ends.
    /// </summary>
    public class SignInTests
    {
        [Fact]
        public void VkAppSignsInWithProfileAndFriends()
        {
            using var server = GameServerHost.Start();
            string output = HostProcess.Run(server, "vk", "show");
            Assert.Contains("player 1001 ", output);
            // Exactly one output line reads "WaitForRequest".
            Assert.Single(output.Split('\n'), l => l.TrimEnd() == "WaitForRequest");
            Assert.Matches("friends .*1002:[^ ,;]+", output);
            Assert.True(server.Store.Exists("1001"));
        }

        [Fact]
        public void VkWebPageSignsInByReceiveUserId()
        {
            using var server = GameServerHost.Start();
            // The web mode gets its user id only from the ReceiveUserId message, and the wait
            // gives the load time to finish before show prints the player.
            string output = HostProcess.Run(server, "vkweb", "send VKManager ReceiveUserId 1003", "wait 5", "show");
            Assert.Contains("player 1003 ", output);
            Assert.True(server.Store.Exists("1003"));
        }

        [Fact]
        public void GooglePlaySignsInAsLocalUser()
        {
            using var server = GameServerHost.Start();
            string output = HostProcess.Run(server, "gplay", "show");
            Assert.Contains("player 2001 ", output);
            Assert.True(server.Store.Exists("2001"));
        }

        [Fact]
        public void OkSignsInWithSignedRestCalls()
        {
            using var server = GameServerHost.Start();
            string output = HostProcess.Run(server, "ok", "show");
            Assert.Contains("player 5001 ", output);
            Assert.Matches("friends .*5002:[^ ,;]+", output);
        }
    }
}
