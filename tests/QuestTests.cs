/*
 * Tests the quest flow with NPCs on the map. The dialog step, the quest popup, buying a quest and
 * its payout are driven through Run, and the results are checked on the player P and on the server
 * record. Other tests build Quest and NPC objects directly to check how the quest icon list closes
 * gaps, how the next quest is chosen and when an NPC counts as active. The idle loop test steps
 * the Engine clock one frame at a time to time an NPC animation. The dialog step runs only when it
 * is still incomplete, so the quest test can run after earlier tests have completed it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class QuestTests : GameTest
    {
        public QuestTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void DialogClosesByTapThenQuestIsBoughtAndItsPrizePaid()
        {
            ToMap();
            NPC gendalf = P.GetNPC(Player.NPCType.Gendalf);
            Quest dialog = gendalf.QuestsArray[0], quest = gendalf.QuestsArray[1];
            Assert.True(gendalf.IsActive);
            if (!dialog.Complete)
            {
                Assert.Equal(L(dialog.Content), Get<DialogPrefab>("Dialog(Clone)").Lbl_Content.text);
                Run("tap NPC_Gendalf");
                Assert.True(dialog.Complete);
                Assert.Null(Find("Dialog(Clone)"));
                Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Quests[dialog.Id].Complete));
            }
            Assert.Contains(quest, P.Quests);
            // The quest popup may already be open after the dialog; if not, it is opened from the
            // icon that holds this quest.
            var popup = Find("Quest(Clone)") != null ? Get<QuestPrefab>("Quest(Clone)") : null;
            if (popup == null)
            {
                Run("click " + P.QuestIcons.First(i => i.Quest == quest).name);
                popup = Get<QuestPrefab>("Quest(Clone)");
            }
            Assert.Equal(L(quest.Name), popup.Lbl_Name.text);
            Assert.False(popup.Complete);

            int coins = P.Coins;
            // Skip opens the buy popup showing the quest's cost; buying marks the quest IsBay and
            // complete, and Ok closes it.
            Run("click Btn_Skip");
            Assert.Equal(quest.Cost.ToString(), Get<QuestBayPrefab>("QuestBay(Clone)").Lbl_Cost.text);
            Run("click Btn_Bay");
            Assert.True(quest.IsBay);
            Assert.True(Get<QuestPrefab>("Quest(Clone)").Complete);
            Run("click Btn_Ok");

            // Worked example: a quest costing 10 with a prize of 25 leaves the player 15 coins
            // richer.
            Assert.Equal(coins - quest.Cost + quest.Prize.Amount, P.Coins);
            Assert.True(quest.Complete);
            Assert.DoesNotContain(quest, P.Quests);
            Assert.True(Fixture.Server.Store.Read(P.VKId, p => p.Quests[quest.Id].Complete));
        }

        [Fact]
        public void OnlyTheMaidsSecondQuestHidesItsSkipButton()
        {
            ToMap();
            var maid = P.GetNPC(Player.NPCType.Maid);
            // The second quest, index 1, is shown first and must hide Skip; the first quest, index
            // 0, must show it.
            foreach (var (quest, skip) in new[] { (maid.QuestsArray[1], false), (maid.QuestsArray[0], true) })
            {
                quest.ShowQuest(false);
                Engine.Run(0.1f);
                var popup = Object.FindObjectsOfType<QuestPrefab>().Single(q => q.Quest == quest);
                Assert.Equal(skip, popup.Btn_Skip.gameObject.activeSelf);
            }
        }

        [Fact]
        public void UpdateQuestIconsDropsCompletedQuestsAndClosesUpTowardSlotZero()
        {
            ToMap();
            var saved = P.QuestIcons.Select(i => i.Quest).ToArray();
            var a = new Quest { Complete = true, Npc = P.NPCs[0] };
            var b = new Quest { Npc = P.NPCs[1] };
            var c = new Quest { Npc = P.NPCs[2] };
            try
            {
                // Each icon and the matching entry in P.Quests are given the same quest, so both
                // lists can be compared after the update.
                for (int i = 0; i < 3; i++) P.QuestIcons[i].Quest = P.Quests[i] = new[] { a, b, c }[i];
                P.UpdateQuestIcons();
                // The completed quest a is dropped, b and c close up toward slot 0, and the freed
                // last icon is hidden.
                Assert.Equal(new[] { b, c, null }, P.QuestIcons.Select(i => i.Quest));
                Assert.Equal(new[] { b, c, null }, P.Quests);
                Assert.False(P.QuestIcons[2].gameObject.activeSelf);

                // A null at the front is closed up the same way, leaving c alone in slot 0.
                P.QuestIcons[0].Quest = P.Quests[0] = null;
                P.UpdateQuestIcons();
                Assert.Equal(new[] { c, null, null }, P.Quests);
            }
            finally
            {
                // The saved quests are put back and the icons updated so later tests see the
                // original list.
                for (int i = 0; i < 3; i++) P.QuestIcons[i].Quest = P.Quests[i] = saved[i];
                P.UpdateQuestIcons();
            }
        }

        [Fact]
        public void NpcComingBackIntoViewKeepsOneIdleLoop()
        {
            ToMap();
            var npc = Object.FindObjectsOfType<NPCPrefab>().First(n => n.Npc != null && n.Npc.IsActive);
            var clip = npc.GetComponent<GAF.Core.GAFBakedMovieClip>();
            // Visibility is toggled twice to check that repeated returns into view do not start
            // extra loops.
            for (int i = 0; i < 2; i++)
            {
                npc.SendMessage("OnBecameInvisible");
                npc.SendMessage("OnBecameVisible");
            }
            var starts = new System.Collections.Generic.List<float>();
            // 3600 frames of 1/60 s cover 60 s; a start is recorded whenever the clip goes from
            // stopped to playing.
            for (int frame = 0; frame < 60 * 60; frame++)
            {
                bool playing = clip.isPlaying;
                Engine.Run(1f / 60);
                if (clip.isPlaying && !playing) starts.Add(Time.time);
            }
            Assert.True(starts.Count >= 6);
            // One loop waits 2-5 s, then plays for 3 s before the next start.
            Assert.All(starts.Zip(starts.Skip(1)), s => Assert.InRange(s.Second - s.First, 4.95f, 8.05f));
        }

        [Fact]
        public void NpcNextQuestAndActiveFollowTheQuestsAndTheirGames()
        {
            Game closed = P.Games[14];
            Assert.False(closed.Enable);
            var q1 = new Quest { GameOpen_Id = closed.Id, GameComplete_Id = closed.Id };
            var q2 = new Quest { GameOpen_Id = closed.Id, GameComplete_Id = closed.Id };
            var npc = new NPC { QuestsArray = new[] { q1, q2 } };
            // GetNextQuest gives the quest after the one passed, and null for the last quest or
            // one not in the array.
            Assert.Same(q2, npc.GetNextQuest(q1));
            Assert.Null(npc.GetNextQuest(q2));
            Assert.Null(npc.GetNextQuest(new Quest()));
            // While its game stays closed and q2 is incomplete the NPC is inactive; completing q2
            // makes it active.
            Assert.False(npc.IsActive);
            q2.Complete = true;
            Assert.True(npc.IsActive);
            // An NPC with no quests is inactive, while one whose quest opens the enabled first
            // game is active.
            Assert.False(new NPC().IsActive);
            Assert.True(new NPC { QuestsArray = new[] { new Quest { GameOpen_Id = P.Games[0].Id } } }.IsActive);
        }
    }
}
