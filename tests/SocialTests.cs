/*
 * Checks the social features: the score from a win is posted on the VK app and the VK page, OK
 * posts and invites go through the page, friend requests reach the server store, and saved
 * progress survives a restart. Some tests start their own server, run a host process with scripted
 * commands and read its text output. Others drive the shared player P and the fixture server
 * directly, calling Engine.Run so queued saves reach the store before it is read.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SocialTests : GameTest
    {
        public SocialTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Script shared by the win tests: start, open level 1, win with 3 stars and a score of
        /// 1200, complete, then "show" dumps the state; the wall post lines are checked for that
        /// 1200.
        /// </summary>
        static readonly string[] WinLevelOne = { "click btnStart", "tap LevelIcon_1", "click Btn_Start", "win 3 1200", "click Btn_Complete", "show" };

        [Fact]
        public void VkWinPostsToTheWallAndFriendsCarryTheirLevels()
        {
            using var server = GameServerHost.Start();
            // Friend 1002 is set to level 4 before the run, so the app's friends line must show it
            // as "1002:…/4".
            server.Store.Edit("1002", p => p.Level = 4);
            string app = HostProcess.Run(server, "vk", WinLevelOne);
            using var pageServer = GameServerHost.Start();
            // Each Prepend puts its command at the front, so the page first receives user id 1001,
            // then waits 5, then plays the win script.
            string page = HostProcess.Run(pageServer, "vkweb", WinLevelOne.Prepend("wait 5").Prepend("send VKManager ReceiveUserId 1001").ToArray());
            Assert.Contains("1200", app.Split('\n').First(l => l.Contains("[VK] wall.post")));
            Assert.Contains("1200", page.Split('\n').First(l => l.Contains("[VK page] wall.post")));
            Assert.All(new[] { app, page }, output => Assert.Contains("[Toast]", output));
            Assert.Contains("coins 110;", page);
            Assert.Matches("friends .*1002:[^ ,;]+/4", app);
        }

        [Fact]
        public void OkWinPostsThroughThePageAndInviteAsksThePage()
        {
            using var server = GameServerHost.Start();
            string output = HostProcess.Run(server, "ok", WinLevelOne);
            Assert.Contains("[OK page] post", output);
            // Invite is called on the OKAPI object left in the scene by the run, so the page call
            // shows up in Engine.Log rather than in the process output.
            Object.FindObjectOfType<OKAPI>().Invite();
            Assert.Contains(Engine.Log, l => l.StartsWith("[OK page] invite"));
        }

        [Fact]
        public void RequestsAreStoredUpdatedDeletedAndLoadedBack()
        {
            var loaded = P.PlayersRequest.Single(r => r.PlayerId == "1004");
            Assert.Equal(Player.PlRequest.GiveSupport, loaded.Request);

            // Saving the same request again with true marks it done rather than adding a second
            // row, as the Single checks below require.
            P.SavePlRqstFromMe("1002", Player.PlRequest.SendHealth);
            P.SavePlRqstFromMe("1002", Player.PlRequest.SendHealth, true);
            P.SavePlRqstToMe("1003", Player.PlRequest.GiveHealth);
            // One engine second lets the queued saves reach the server store before GetRequests
            // reads it.
            Engine.Run(1);
            var stored = Fixture.Server.Store.GetRequests(P.VKId);
            Assert.True(stored.Single(r => r.PlayerId == P.VKId && r.PlayerRequestId == "1002" && r.Type == "SendHealth").Done);
            Assert.Single(stored, r => r.PlayerId == "1003" && r.Type == "GiveHealth");
            Assert.Single(P.PlayersRequest, r => r.PlayerRequestId == "1002");

            // Once 1003 is in FriendsApp, the request from 1003 resolves PlayerFirst to that very
            // object. It is removed in finally so later tests on the shared player do not see it.
            var friend = new Player.TopPl { VkId = "1003", First_Name = "Friend" };
            P.FriendsApp.Add(friend);
            try
            {
                var toMe = P.PlayersRequest.Single(r => r.PlayerId == "1003");
                Assert.Same(friend, toMe.PlayerFirst);
                Assert.Null(toMe.PlayerSecond);
            }
            finally { P.FriendsApp.Remove(friend); }

            P.DeletePlRqstFromMe("1002", Player.PlRequest.SendHealth);
            P.DeletePlRqstToMe("1003", Player.PlRequest.GiveHealth);
            Engine.Run(1);
            Assert.DoesNotContain(Fixture.Server.Store.GetRequests(P.VKId), r => r.PlayerId == "1003" || r.PlayerRequestId == "1002");
        }

        [Fact]
        public void ProgressComesBackAfterARestart()
        {
            using var server = GameServerHost.Start();
            string first = HostProcess.Run(server, "none", "click btnStart", "tap NPC_Gendalf", "click Btn_Skip", "click Btn_Bay", "click Btn_Ok",
                "click btn_Inventory", "drag Item_Bow Slot_1", "drag Item_MidasHandAmulet Slot_7", "click Btn_Close",
                "tap LevelIcon_1", "click Btn_Start", "win 3 1200", "click Btn_Complete", "show");
            string again = HostProcess.Run(server, "none", "click btnStart", "show");
            // Takes the text after " player " on the last Map scene line, so both runs are
            // compared on the same state summary.
            string State(string output) => output.Split('\n').Last(l => l.StartsWith("scene Map;")).Split(" player ")[1];
            Assert.Contains("stars 3; slots 1:Bow,7:MidasHandAmulet;", State(first));
            Assert.Equal(State(first), State(again));
            // Only output after the restart's start click is searched, so the NPC dialog must not
            // open again once it has been dismissed.
            Assert.DoesNotContain("Dialog(Clone)", again.Split("> click btnStart")[1]);
        }
    }
}
