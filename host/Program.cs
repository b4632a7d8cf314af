// The example host: does the Unity player's part. It builds each scene's objects, loads StartupScene and runs frames for the commands read from standard input.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
            try
            {
                Execute(words, line);
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
        }

        static void Execute(string[] words, string line)
        {
            switch (words[0])
            {
                case "wait":
                    Engine.RunSeconds(Number(words[1]));
                    break;
                case "show":
                    Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
                    foreach (var text in UnityEngine.Object.FindObjectsOfType<TMP_Text>()) Console.WriteLine(text.gameObject.name + ": " + text.text);
                    break;
                case "click":
                    var target = Engine.FindActive(words[1]);
                    if (target == null || EventSystem.current == null || !EventSystem.current.Click(target)) Console.WriteLine("cannot click " + words[1]);
                    Engine.Frame();
                    break;
                case "drag":
                    var handle = Engine.FindActive(words[1]);
                    var slider = handle == null ? null : handle.GetComponent<Slider>();
                    if (slider == null || !slider.enabled || !slider.interactable || handle.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && (!g.blocksRaycasts || !g.interactable))) Console.WriteLine("cannot drag " + words[1]);
                    else slider.value = Number(words[2]);
                    Engine.Frame();
                    break;
                case "press":
                    InputSystem.Press(words[1]);
                    Engine.Frame();
                    InputSystem.Release(words[1]);
                    break;
                case "hold":
                    var held = words[1..^1];
                    var seconds = Number(words[^1]);
                    foreach (var path in held) InputSystem.Press(path);
                    Engine.RunSeconds(seconds);
                    foreach (var path in held) InputSystem.Release(path);
                    break;
                case "move":
                    InputSystem.SetValue("<Gamepad>/leftStick", new Vector2(Number(words[1]), Number(words[2])));
                    Engine.RunSeconds(Number(words[3]));
                    InputSystem.SetValue("<Gamepad>/leftStick", Vector2.zero);
                    break;
                case "look":
                    InputSystem.SetValue("<Mouse>/delta", new Vector2(Number(words[1]), Number(words[2])));
                    Engine.Frame();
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
