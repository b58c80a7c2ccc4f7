/*
 * Covers the map scene: panning and the location buttons, the level start popup, winning,
 * completing and losing a level, and how a new score ranks against a friend. Tests drive the UI
 * through Run commands and the fixture's Engine clock, then read the map component exposed by
 * StartGame, the level prefabs and the player P. Winning is checked against the coins, stars and
 * server record it must produce, and completing against the next level it must enable. The friend
 * record test changes shared player data and resets it in a finally block.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MapTests : GameTest
    {
        public MapTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void MapPansWithinOpenedLocationsAndLightsItsButton()
        {
            ToMap();
            var map = StartGame.Swipe_map;
            // A large left pan stops at the edge of the opened locations, minXPosition minus 0.1
            // within one decimal, and a small pan right then moves the map back from that edge.
            Run("pan -5000");
            Engine.Run(3);
            float x = map.transform.localPosition.x;
            Assert.Equal(map.minXPosition - 0.1f, x, 1);
            Run("pan 5");
            Engine.Run(3);
            Assert.True(map.transform.localPosition.x > x);

            // Opening location 2 brings up the Forest button; clicking it scrolls to the same edge
            // and lights Forest yellow while Glade turns white.
            map.Up_Sky(2);
            Assert.NotNull(Find("btn_Forest"));
            Run("click btn_Forest");
            Engine.Run(3);
            Assert.Equal(map.minXPosition - 0.1f, map.transform.localPosition.x, 1);
            Assert.Equal(Color.yellow, Get<Image>("btn_Forest").color);
            Assert.Equal(Color.white, Get<Image>("btn_Glade").color);

            var last = StartGame.GetLast_LvlPrefabActive();
            Assert.Equal(last.hero_Position.x, Find("Hero").transform.localPosition.x, 1);
        }

        [Fact]
        public void LevelPopupShowsTaskTopsAndSlotsThenStartsTheLevel()
        {
            ToMap();
            Run("tap LevelIcon_1");
            var popup = Get<LevelStartPrefab>("LevelStart(Clone)");
            Assert.Equal(L("level") + " 1", popup.Lbl_Name.text);
            Assert.Contains(L("dec_score_2"), popup.Lbl_Task.text);
            Assert.Contains("1000", popup.Lbl_Task.text);
            // The third inventory image of the popup shows the lock sprite.
            Assert.Equal(popup.img_InvLock, popup.Img_Inventory[2].sprite);
            Run("click Btn_TopGl");
            // After switching to global tops, an active entry with no VKId and a score of 900 must
            // exist.
            Assert.Equal("900", popup.TopPlayeers.First(t => t.gameObject.activeSelf && t.VKId == null && t.lbl_Score.text == "900").lbl_Score.text);

            int health = P.Health;
            // With zero health, Start shows the health popup and stays on the map; health is
            // restored before the real start.
            P.Health = 0;
            Run("click Btn_Start");
            Assert.NotNull(Find("Popup_Health"));
            Assert.Equal(Const.Scenes.Map, Application.loadedLevelName);
            P.Health = health;

            Run("tap LevelIcon_1");
            Run("click Btn_Start");
            Assert.Equal("Level_1", Application.loadedLevelName);
            Assert.Same(P.Games[0], P.CurrentGame);
            Assert.Equal(P.Games[0].Stars, P.CurrentStars);
        }

        [Fact]
        public void WinPaysNewStarsSavesAndCompleteEnablesTheNextLevel()
        {
            ToMap();
            // The test treats number as 1-based, so game is Games[number - 1] and the level after
            // it is Games[number].
            int number = P.GetNumberGame(P.GetLastEnableGame()) + 1;
            Game game = P.Games[number - 1];
            StartLevel(number);
            int coins = P.Coins, stored = game.Stars;
            var midas = P.GetInventoryMenu(7).GetInventory();
            // Worked example: 3 coins per new star, or 8 with the Midas amulet in slot 7; winning
            // 3 stars on a level stored below 3 stars pays 9 or 24, and a level already at 3 stars
            // pays nothing.
            int perStar = 3 + (midas != null && midas.Type == Player.InventoryType.MidasHandAmulet ? 5 : 0);

            Run("win 3 1200");
            Assert.Equal(Const.Scenes.Map, Application.loadedLevelName);
            var popup = Get<LevelStartPrefab>("LevelStart(Clone)");
            Assert.Equal("1200", popup.txt_Score.text);
            Assert.Equal(coins + (stored < 3 ? 3 * perStar : 0), P.Coins);
            Assert.Equal(3, game.Stars);
            // The six stars are the won level's three, all lit, followed by the next level's
            // three, all unlit.
            Assert.Equal(new[] { true, true, true, false, false, false }, StartGame.GetLvlPrefab(game).Stars.Concat(StartGame.GetLvlPrefab(P.Games[number]).Stars).Select(s => s.activeSelf));
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Games[game.Id].Done && p.Games[game.Id].Score == 1200));
            Assert.Equal(P.GetExp(), Text("Lbl_Exp"));
            float from = StartGame.GetLvlPrefab(game).hero_Position.x, to = StartGame.GetLvlPrefab(P.Games[number]).hero_Position.x;
            // The hero must lie strictly between the two level positions with a margin of 1, that
            // is, still on its way.
            Assert.InRange(Find("Hero").transform.localPosition.x, System.Math.Min(from, to) + 1, System.Math.Max(from, to) - 1);

            coins = P.Coins;
            // Complete pays one coin and enables the next level, and after 10 s the hero stands on
            // that level.
            Run("click Btn_Complete");
            Engine.Run(10);
            Game next = P.Games[number];
            Assert.Equal(coins + 1, P.Coins);
            Assert.True(next.Enable);
            Assert.Equal(StartGame.GetLvlPrefab(next).hero_Position.x, Find("Hero").transform.localPosition.x, 1);
            // No quest may appear in both a dialog and a quest popup, or twice in either.
            var shown = Object.FindObjectsOfType<DialogPrefab>().Select(d => d.quest).Concat(Object.FindObjectsOfType<QuestPrefab>().Select(q => q.Quest)).ToList();
            Assert.Equal(shown.Distinct().Count(), shown.Count);
        }

        [Fact]
        public void LossCostsHealthAndShowsLosePopupEscapeOnlyGoesBack()
        {
            StartLevel(1);
            int health = P.Health;
            P.RestoreHealthValue = 3600; // no hourly refill falls inside the check
            Run("lose");
            Assert.Equal(health - 1, P.Health);
            Assert.Equal(L("level") + " 1", Get<LevelLosePrefab>("LevelLose(Clone)").Lbl_Name.text);

            StartLevel(1);
            health = P.Health;
            // Escape returns to the map and marks the game IsBack, with no lose popup and no
            // health lost.
            Run("key Escape");
            Engine.Run(1);
            Assert.Equal(Const.Scenes.Map, Application.loadedLevelName);
            Assert.True(P.Games[0].IsBack);
            Assert.Null(Find("LevelLose(Clone)"));
            Assert.Equal(health, P.Health);
        }

        [Fact]
        public void NewGlobalRecordMarksAFriendRecordOnlyWhenThePlayerMovesUp()
        {
            // A friend entry scoring 1000 on game 14 is added; a score of 500 stays below it and
            // sets no flag, while 1500 passes it and puts the player first in TopPlFr.
            Game game = P.Games[14], current = P.CurrentGame;
            var friend = new Player.TopPl { VkId = "friend", Friend = true, GameId = game.Id, Score = 1000 };
            P.TopPlayers.Add(friend);
            try
            {
                P.CurrentGame = game;
                game.Score = 500;
                P.NewGlobalRecord();
                Assert.False(P.IsNewFriendRecord);

                game.Score = 1500;
                P.NewGlobalRecord();
                Assert.True(P.IsNewFriendRecord);
                Assert.Equal(P.VKId, game.TopPlFr[0].VkId);
            }
            finally
            {
                // RemoveAll also drops any top entries NewGlobalRecord added for this game, not
                // only the friend's.
                P.TopPlayers.RemoveAll(t => t.GameId == game.Id);
                P.CurrentGame = current;
                P.IsNewFriendRecord = false;
                game.Score = 0;
            }
        }
    }
}
