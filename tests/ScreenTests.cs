using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ScreenTests : GameTest
    {
        public ScreenTests(GameFixture fixture) : base(fixture) { }

        [Fact]
        public void Job23_ScreenHelpersFollowTheirRules()
        {
            ToMap();
            Screen.fullScreen = true;
            Engine.Run(0.1f);
            Assert.Equal(Screen.resolutions.Last().width, Screen.width);
            Screen.fullScreen = false;
            Engine.Run(0.1f);
            Assert.Equal((760, 620), (Screen.width, Screen.height));

            var flicker = Get<Text>("lbl_Flicker");
            var flickerText = flicker.GetComponent<FlickerText>();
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
            Assert.Equal(P.HealthMaxValue < 10, Find("down") != null);
        }

        [Fact]
        public void Job24_TweenBehavioursRunPauseAndResume()
        {
            var cube = Placeholder.Make<Testing243>("Testing243").cube1;
            var color = Placeholder.Make<TestingColorTweening>("TestingColorTweening");
            var issue = Placeholder.Make<TestingIssue>("TestingIssue");
            var issue2 = Placeholder.Make<TestingIssue2>("TestingIssue2");
            Engine.Run(1.5f);
            Assert.Equal(new Vector3(0, 0, -10), cube.transform.localPosition);
            Assert.Contains(Engine.Log, l => l.StartsWith("cube1 end pos:"));
            Assert.Contains(Engine.Log, l => l.StartsWith("update:RGBA(0.000, 1.000, 0.000, 1.000) obj:2"));
            Assert.Equal(Vector3.zero, issue.transform.localPosition);
            Engine.PressKey(KeyCode.A);
            Engine.Run(2.5f);
            Assert.Equal(100 * Vector3.one, issue.transform.localPosition);
            Engine.Run(15);
            Assert.Equal(new Vector3(0, 0, 100), issue2.go.transform.localPosition);
            Assert.Equal(1.5f * Vector3.one, issue2.go2.transform.localScale);

            var max = Placeholder.Make<TestingMaxTweens>("TestingMaxTweens");
            try
            {
                Engine.Run(3);
                Assert.Equal(0f, Time.timeScale);
                Assert.Equal(20, Engine.Log.Count(l => l == "finishes Time:0"));
            }
            finally
            {
                Object.Destroy(max);
                Engine.Run(0.1f);
                Time.timeScale = 1;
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
                foreach (var (n, form) in new[] { (1, 0), (3, 1), (5, 2), (11, 2), (21, 0), (22, 1) })
                {
                    var game = new Game(0, 0, "DestroyMove", n, n);
                    string text = game.GetStringTask();
                    Assert.Equal(string.Format(L("task_4"), n, L("dec_cuborg_" + form), n, L("dec_step_" + form)), text);
                }
            }
            finally { local.CurrentLocale = locale; }
        }
    }
}
