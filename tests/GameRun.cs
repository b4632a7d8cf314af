/*
 * Wraps one run of the game host in a disposable scope. The constructor points the GAME_DATA_PATH
 * environment variable at a new temporary folder, sends Console.Out into a buffer and calls
 * Engine.Reset. Start and Run drive Program and return the same object, so calls can be chained.
 * Dispose undoes each step and deletes the folder. Tests run one at a time, as the assembly
 * attribute requires, because the console, the environment variable and Engine are shared by the
 * whole process.
 */
using System;
using System.IO;
using GameHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>A fresh data folder and captured output around one run of the host.</summary>
    public sealed class GameRun : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can put back the writer that was active before this run.
        /// </summary>
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// A new GUID in every path keeps each run's folder separate from earlier runs.
        /// </summary>
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameRun()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            Console.SetOut(output);
            Engine.Reset();
        }

        public string Output => output.ToString();

        public string SavePath(string identifier) => Path.Combine(DataPath, "save", identifier);

        public void WriteSave(string identifier, string content)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "save"));
            File.WriteAllText(SavePath(identifier), content);
        }

        public GameRun Start()
        {
            Program.Start();
            return this;
        }

        public GameRun Run(params string[] commands)
        {
            foreach (var command in commands) Program.Run(command);
            return this;
        }

        public void Dispose()
        {
            Engine.Reset();
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
            // The folder exists only once something writes into it, such as WriteSave, so it is
            // deleted only if present.
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
