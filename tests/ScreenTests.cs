/*
 * Checks screen-level helpers on the map, including window size, flickering text, the stars line
 * and the player labels. It also loads the tween sample scenes and checks the end state and log
 * lines each one produces on the Engine clock. Last, it checks that task texts use the right
 * Russian plural forms. Tests that change time scale or locale restore them in a finally block.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ScreenTests : GameTest
    {
        public ScreenTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void ScreenHelpersFollowTheirRules()
        {
            ToMap();
            // Full screen takes the width of the last listed resolution, and windowed mode is 760
            // by 620.
            Screen.fullScreen = true;
            Engine.Run(0.1f);
            Assert.Equal(Screen.resolutions.Last().width, Screen.width);
            Screen.fullScreen = false;
            Engine.Run(0.1f);
            Assert.Equal((760, 620), (Screen.width, Screen.height));

            var flicker = Get<Text>("lbl_Flicker");
            var flickerText = flicker.GetComponent<FlickerText>();
            // The flicker text must reach its target color within 30 s, then 2 s later have moved
            // away again, with red above the target's.
            Assert.True(Engine.RunUntil(() => flicker.color == flickerText.TargetColor, 30));
            Engine.Run(2);
            Assert.True(flicker.color.r > flickerText.TargetColor.r);

            Get<StarsLine>("StarsLine").UpLine(0.5f);
            Assert.Equal(0.5f, Get<Image>("StarsLine").fillAmount);
            Assert.NotNull(Find("img_Other"));
            Assert.Null(Find("img_VK"));
            Assert.Null(Find("img_OK"));
            Assert.Equal(P.Level.ToString(), Text("lvl_Player"));
            Assert.Equal(P.GetExp(), Text("exp_Player"));
            Assert.Equal(P.Health.ToString(), Text("health_Player"));
            // The "down" object exists only when maximum health is below 10.
            Assert.Equal(P.HealthMaxValue < 10, Find("down") != null);
        }

        [Fact]
        public void TweenBehavioursRunPauseAndResume()
        {
            Run("scene Testing243");
            Engine.Run(0.5f);
            Assert.Equal(new Vector3(0, 0, -10), Get<Testing243>("Testing243").cube1.transform.localPosition);
            Assert.Contains(Engine.Log, l => l.StartsWith("cube1 end pos:"));
            Run("scene TestingColorTweening");
            Assert.Contains(Engine.Log, l => l.StartsWith("update:RGBA(0.000, 1.000, 0.000, 1.000) obj:2"));

            Run("scene TestingIssue");
            var issue = Find("TestingIssue").transform;
            Assert.Equal(Vector3.zero, issue.localPosition);
            Run("key A");
            Engine.Run(1.5f);
            Assert.Equal(100 * Vector3.one, issue.localPosition);

            Run("scene TestingIssue2");
            Engine.Run(15);
            var issue2 = Get<TestingIssue2>("TestingIssue2");
            Assert.Equal(new Vector3(0, 0, 100), issue2.go.transform.localPosition);
            Assert.Equal(1.5f * Vector3.one, issue2.go2.transform.localScale);

            // The finally block puts time scale back to 1 and returns to the map, because
            // TestingMaxTweens leaves time stopped.
            try
            {
                Run("scene TestingMaxTweens");
                Engine.Run(2);
                Assert.Equal(0f, Time.timeScale);
                // Exactly 20 tweens must log that they finished at time 0.
                Assert.Equal(20, Engine.Log.Count(l => l == "finishes Time:0"));
            }
            finally
            {
                Time.timeScale = 1;
                ToMap();
            }
        }

        [Fact]
        public void TaskTextsUseTheRussianPluralForms()
        {
            var local = DaldeVan.Localization.LocalizationManager.Instance;
            string locale = local.CurrentLocale;
            local.CurrentLocale = "ru";
            try
            {
                // Pairs of count and form index: 1 and 21 take form 0, 3 and 22 form 1, and 5 and
                // 11 form 2, so 11 uses form 2 even though it ends in 1.
                foreach (var (n, form) in new[] { (1, 0), (3, 1), (5, 2), (11, 2), (21, 0), (22, 1) })
                {
                    // The count is passed twice and appears twice in the task text, once for each
                    // plural word.
                    var game = new Game(0, 0, "DestroyMove", n, n);
                    string text = game.GetStringTask();
                    Assert.Equal(string.Format(L("task_4"), n, L("dec_cuborg_" + form), n, L("dec_step_" + form)), text);
                }
            }
            finally { local.CurrentLocale = locale; }
        }
    }
}
