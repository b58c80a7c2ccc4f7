using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GameServer;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>One server stand-in and one game loaded on a device for the whole process.</summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly GameServerHost Server = GameServerHost.Start();
        public readonly bool StartShown;
        public readonly float BarFill;

        public GameFixture()
        {
            // These are the same two variables HostProcess gives a child host, set here before the
            // first scene loads.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.PlayersUrl);
            Environment.SetEnvironmentVariable("OK_API_URL", Server.BaseUrl + "/fb.do?");
            // Seeds the rival's second game (index 1) as enabled and done, with 2 stars and a
            // score of 900.
            Server.Store.Edit("rival", p => p.Games[1] = new GameState { Enable = true, Done = true, Stars = 2, Score = 900 });
            Server.Store.SaveRequest("1004", SystemInfo.deviceUniqueIdentifier, "GiveSupport", false);
            Scenes.Register("none");
            SceneManager.LoadScene(Const.Scenes.Loading);
            Engine.RunUntil(() => Player.Instance.LoadUIManager.StepLoad >= 1f, 120);
            // One further frame lets the screen react to the finished load before it is sampled.
            Engine.Run(1);
            // Sampled once here because later tests leave the loading scene, so they cannot
            // observe it again.
            StartShown = GameObject.Find("btnStart") != null;
            BarFill = Player.Instance.LoadUIManager.imgLoad.fillAmount;
        }

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>Base of the in-process tests: the loaded game and the host's commands.</summary>
    [Collection("Game")]
    public abstract class GameTest
    {
        protected readonly GameFixture Fixture;
        protected GameTest(GameFixture fixture) => Fixture = fixture;

        protected static Player P => Player.Instance;
        protected static string Run(string command) => Commands.Execute(command);
        protected static GameObject Find(string name) => GameObject.Find(name);
        /// <summary>
        /// GameObject.Find gives null when no object has that name, so calling GetComponent on it
        /// then throws a NullReferenceException.
        /// </summary>
        protected static T Get<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
        protected static string Text(string name) => Get<UnityEngine.UI.Text>(name).text;

        /// <summary>A freshly loaded Map scene: from the loading screen's Start, back from a level, or loaded again.</summary>
        protected static void ToMap()
        {
            // There are three starting points: the loading screen's Start button, a level scene
            // left with Escape, or any other scene, where Map is loaded directly.
            if (Find("btnStart") != null) Run("click btnStart");
            else if (Application.loadedLevelName.StartsWith(Const.Levels.Level_)) Run("key Escape");
            else { SceneManager.LoadScene(Const.Scenes.Map); Engine.Run(1); }
            Engine.Run(1);
        }

        /// <summary>Opens the level popup of a game from its map icon and starts the level.</summary>
        protected static void StartLevel(int number)
        {
            ToMap();
            // Raises Health to at least 1 before the popup opens, for example 0 becomes 1 and 3
            // stays 3.
            P.Health = Math.Max(P.Health, 1);
            Run("tap LevelIcon_" + number);
            Run("click Btn_Start");
            // Fails the test unless the scene is now Level_ followed by the number.
            Assert.Equal(Const.Levels.Level_ + number, Application.loadedLevelName);
        }

        /// <summary>Wins the last enabled level and claims the victory, back on the Map.</summary>
        protected static Game WinNextLevel(int stars = 3, int score = 1200)
        {
            ToMap();
            // The returned game is P.Games at index GetNumberGame(last enabled). For example, if
            // that gives 4, level 5 is started and Games[4] is returned.
            int number = P.GetNumberGame(P.GetLastEnableGame()) + 1;
            StartLevel(number);
            Run($"win {stars} {score}");
            Run("click Btn_Complete");
            return P.Games[number - 1];
        }

        protected static string L(string key) => DaldeVan.Localization.LocalizationManager.Instance.GetValue(key);
    }

    /// <summary>Runs the host as a child process with scripted commands against a server stand-in.</summary>
    public static class HostProcess
    {
        public static string Run(GameServerHost server, string platform, params string[] commands)
        {
            var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" {platform}")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            psi.Environment["GAME_SERVER_URL"] = server.PlayersUrl;
            psi.Environment["OK_API_URL"] = server.BaseUrl + "/fb.do?";
            using var process = Process.Start(psi);
            // Standard error is drained in the background while input is written and output is
            // read, so neither pipe can fill and block the child.
            var error = process.StandardError.ReadToEndAsync();
            // quit is appended and input closed so the host ends and ReadToEnd can return.
            foreach (var c in commands.Append("quit")) process.StandardInput.WriteLine(c);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            // Waits up to 120 seconds and fails the test if the host is still running.
            Assert.True(process.WaitForExit(120_000), "host did not finish");
            // Everything from standard output comes first, then standard error, not interleaved.
            return output + error.Result;
        }
    }
}
