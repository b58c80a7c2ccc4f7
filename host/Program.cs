// The start: plays Unity's part. Registers the placeholder scenes, loads PreLoad, runs the player
// loop and reads typed commands (see Commands) from standard input, one per line.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Scenes.Register(args.Length > 0 ? args[0] : "none");
            SceneManager.LoadScene(Const.Scenes.Loading);
            Engine.RunUntil(() => Player.Instance.LoadUIManager.StepLoad >= 1f, 120);
            Engine.Run(1);
            Console.WriteLine("ready");
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try { Console.Write(Commands.Execute(line.Trim())); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
                Console.WriteLine("> " + line);
            }
        }
    }
}
