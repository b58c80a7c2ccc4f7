/*
 * Drives the game through the GameTest helpers, which run text commands such as clicks, advance
 * frames with Engine.Run and read labels, then checks each outcome on the client's player P and,
 * where saving matters, on the server's stored copy through Fixture.Server.Store.Read. The wheel
 * test spins once and checks the single prize, the arrow's sector, the countdown and the saved
 * inventory, then spins again a day later with analytics switched off. The achievement tests claim
 * a reward through its panel and step through one type's stages on the player's own lists,
 * restoring those lists afterwards. The offer test compares the popup with P.ActionCrrnt, and the
 * language test runs a separate host process against its own server and splits its printed output
 * at the switch.
 */
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class FeatureTests : GameTest
    {
        public FeatureTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// The order matters: index i is wheel sector i + 1, each 45 degrees wide (8 × 45 = 360),
        /// and the icon array built below lists the same items in the same order.
        /// </summary>
        static readonly Player.InventoryType[] Prizes =
        {
            Player.InventoryType.Hand, Player.InventoryType.Club, Player.InventoryType.Stick, Player.InventoryType.Bomb,
            Player.InventoryType.Dragon, Player.InventoryType.Glowworm, Player.InventoryType.TimeAmulet, Player.InventoryType.MovieAmulet,
        };

        [Fact]
        public void WheelGivesOnePrizeStopsOnItsSectorThenWaitsADay()
        {
            ToMap();
            // Moving the date a day back and then calling Update_FortuneTime makes a spin due, so
            // btn_zero must be interactable when the popup opens.
            P.FortuneDate = DateTime.Now.AddDays(-1);
            P.Update_FortuneTime();
            Run("click btn_Fortune");
            Assert.True(Get<Button>("btn_zero").interactable);
            var before = Prizes.Select(t => P.GetInventoryObject(t).Quantity).ToArray();

            Run("click btn_zero");
            // Exactly one prize rises by one and the other seven stay as they were, so the spin
            // paid a single item.
            var gained = Prizes.Where((t, i) => P.GetInventoryObject(t).Quantity == before[i] + 1).ToArray();
            Assert.Single(gained);
            Assert.Equal(Prizes.Length - 1, Prizes.Where((t, i) => P.GetInventoryObject(t).Quantity == before[i]).Count());
            // The next spin is due about a day ahead; the 23.9 lower bound leaves slack for the
            // time the test itself takes.
            Assert.InRange((P.FortuneDate - DateTime.Now).TotalHours, 23.9, 24);
            Assert.False(Get<Button>("btn_zero").interactable);

            // Thirty frames let the spin animation come to rest before the arrow and the border
            // are read.
            Engine.Run(30);
            // Worked example: a Bomb prize is at index 3, so sector 4, and the arrow must stop
            // between 135 and 180 degrees.
            int sector = Array.IndexOf(Prizes, gained[0]) + 1;
            Assert.InRange(Find("arrow").transform.eulerAngles.z, (sector - 1) * 45f, sector * 45f);
            var icon = Find("Popup_Fortune").GetComponent<Fortune>();
            var icons = new[] { icon.Hand, icon.Club, icon.Stick, icon.Bomb, icon.Dragon, icon.Glowworm, icon.TimeAmulet, icon.MovieAmulet };
            var won = icons[sector - 1];
            Assert.True(won.GetComponent<FortuneIcon>().border.activeSelf);
            // Just under a day remains, so the countdown reads 23:5x:xx.
            Assert.Matches("^23:5\\d:\\d\\d$", Text("lbl_Start"));
            // before[sector - 1] is the won item's count before the spin, because sector - 1 is
            // its index in Prizes.
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Inventory[P.GetInventoryObject(gained[0]).Id] == before[sector - 1] + 1));

            // Closed and opened again, the wheel neither shows nor logs the old prize a second time.
            int logged = Engine.Log.Count(l => l.Contains("FortuneGetPrize"));
            icon.GetComponent<Popup>().Hide();
            Run("click btn_Fortune");
            icon.GetComponent<Popup>().Hide();
            Assert.Equal(0.5f, won.color.a);
            Assert.Equal(logged, Engine.Log.Count(l => l.Contains("FortuneGetPrize")));

            // The next day's spin runs to its prize without Google Analytics too.
            P.FortuneDate = DateTime.Now.AddDays(-1);
            P.Update_FortuneTime();
            Run("click btn_Fortune");
            var analytics = VKManager.Instance.GAnalytics;
            // Analytics is cleared only for this spin and put back in finally, so a failing
            // assertion cannot leave it null for later tests.
            VKManager.Instance.GAnalytics = null;
            try
            {
                Run("click btn_zero");
                Engine.Run(30);
            }
            finally { VKManager.Instance.GAnalytics = analytics; }
            // After the second spin exactly one icon is drawn at full alpha, the new prize; the
            // old one stays dimmed at 0.5.
            Assert.Single(icons, i => i.color.a == 1f);
        }

        [Fact]
        public void AchievementsShowProgressPayTheirRewardAndShowTheNextStage()
        {
            // The player needs at least three stars before the panel is read, and the test then
            // expects the star panel's claim button to be showing.
            if (P.GetStars() < 3) WinNextLevel();
            ToMap();
            Run("click btn_Achievements");
            var panels = UnityEngine.Object.FindObjectsOfType<Achievement_Panel>();
            Assert.Equal(5, panels.Length);
            var stars = P.PlAchv_GetActualOrNext(AchievementType.GetStars);
            // The star panel is picked out by its score text, "progress/target", for example
            // "3/3".
            var panel = panels.Single(p => p.lbl_Score.text == stars.Quantity + "/" + stars.Achievement.Quantity);
            Assert.Equal(string.Format(L(stars.Achievement.Description), stars.Achievement.Quantity), panel.lbl_Description.text);
            Assert.True(panel.btn_Ok.gameObject.activeSelf);

            var reward = stars.Achievement.InventoryObject;
            int quantity = reward.Quantity, coins = P.Coins, progress = stars.Quantity;
            panel.btn_Ok.onClick.Invoke();
            // The reward is paid in items, Price being the count added, while the coin balance
            // stays unchanged.
            Assert.Equal(quantity + stars.Achievement.Price, reward.Quantity);
            Assert.Equal(coins, P.Coins);
            Assert.True(stars.Done);
            var next = P.PlAchv_GetActualOrNext(AchievementType.GetStars);
            Assert.Equal(stars.Achievement.State + 1, next.Achievement.State);
            // Progress beyond the target carries over: with 5 stars against a target of 3, the
            // next stage starts at 2.
            Assert.Equal(progress - stars.Achievement.Quantity, next.Quantity);
            Assert.Equal(next.Quantity + "/" + next.Achievement.Quantity, panel.lbl_Score.text);
            // One frame lets the saved achievement reach the server before the store is read.
            Engine.Run(1);
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Achievements[stars.Achievement.Id].Done));
        }

        [Fact]
        public void AchievementStagesStartAtOneStayUntilDoneThenMoveOn()
        {
            var list = P.AchievementPlayerList;
            // Copies of both lists are taken so the finally block can restore them for the other
            // tests that use this player.
            var saved = list.ToList();
            var stages = P.AchievementList.ToList();
            try
            {
                // With no entries left for this type, the lookup must start again from the first
                // stage.
                list.RemoveAll(a => a.Achievement.AchievementType == AchievementType.DestroyFiveCube);
                var first = P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube);
                Assert.Equal(1, first.Achievement.State);
                // While a stage is not done the same entry comes back, so no duplicate is created.
                Assert.Same(first, P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube));
                first.Done = true;
                var second = P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube);
                Assert.Equal(2, second.Achievement.State);
                // A new stage starts with no progress.
                Assert.Equal(0, second.Quantity);
                second.Done = true;
                var third = P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube);
                third.Done = true;
                // Once the last stage is done, the lookup keeps returning it rather than moving
                // on.
                Assert.Same(third, P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube));

                // A type with two stages ends at its second, while other types have a third.
                list.RemoveAll(a => a.Achievement.AchievementType == AchievementType.DestroyFiveCube);
                // Removing the third stage's definition leaves this type with two stages.
                P.AchievementList.Remove(third.Achievement);
                P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube).Done = true;
                var last = P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube);
                last.Done = true;
                Assert.Same(last, P.PlAchv_GetActualOrNext(AchievementType.DestroyFiveCube));
            }
            finally
            {
                list.Clear();
                list.AddRange(saved);
                P.AchievementList.Clear();
                P.AchievementList.AddRange(stages);
            }
        }

        [Fact]
        public void DailyOfferForThePlayersLevelWithTimeToMidnight()
        {
            ToMap();
            ToMap();
            ToMap();
            Assert.NotEqual("", Get<ActionPrefab>("ActionTimer").lblTime.text);
            Run("click btn_Action");
            ActionGame action = P.ActionCrrnt;
            Assert.NotNull(action);
            Assert.True(action.Level <= P.Level);
            Assert.Equal(L(action.Name), Text("lbl_Description"));
            Assert.Equal(action.Quantity.ToString(), Text("lbl_Quantity"));
            Assert.Equal(action.InventoryObject.Sprite, Get<Image>("img_Icon").sprite);
            Assert.Equal(action.ItemShoppingType, Get<ButtonBuy>("btn_Ok").Item);
            var left = TimeSpan.ParseExact(Text("lblTime"), "hh\\:mm\\:ss", null);
            // The time left runs at most to midnight: with ServerSeconds at 3600 the upper bound
            // is 82799 seconds.
            Assert.InRange(left.TotalSeconds, 1, 86399 - P.ServerSeconds);
        }

        [Fact]
        public void LanguageSwitchChangesTextsAndTheWheelBackground()
        {
            using var server = GameServerHost.Start();
            // The separate process runs against its own server; splitting its output at the second
            // language click leaves the texts printed before the switch in output[0] and those
            // printed after it in output[1].
            string[] output = HostProcess.Run(server, "none", "click btnLang", "click btnStart", "tap LevelIcon_1", "click btn_Fortune", "show", "click Btn_Lang", "show")
                .Split("> click Btn_Lang");
            Assert.Contains("Уровень 1", output[0]);
            Assert.Contains("Fortune/RussianSprite", output[0]);
            Assert.Contains("text=\"Level 1\"", output[1]);
            Assert.Contains("Fortune/EnglishSprite", output[1]);
        }
    }
}
