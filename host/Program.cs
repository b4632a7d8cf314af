// The example host: does the Unity player's part. It builds each scene's objects, loads StartupScene and runs frames for the commands read from standard input.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
    public static class Program
    {
        public static void Main()
        {
            Start();
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                Run(line);
            }
        }

        /// <summary>Resets the engine, registers every scene's builder and loads StartupScene.</summary>
        public static void Start()
        {
            Engine.Reset();
            Scenes.Register();
            SceneManager.LoadScene("StartupScene");
            Engine.Frame();
        }

        /// <summary>Runs one command; the world runs only while a command runs.</summary>
        public static void Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            switch (words[0])
            {
                case "wait":
                    Engine.RunSeconds(Number(words[1]));
                    break;
                case "show":
                    Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        static float Number(string word) => float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);
    }
}
