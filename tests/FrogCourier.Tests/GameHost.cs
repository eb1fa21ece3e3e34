using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using FrogCourier.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The stand-in world is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrogCourier.Tests
{
    /// <summary>
    /// One test's game: an emptied world, its own config folder, the example's level and the
    /// plugin loaded as the chainloader does.
    /// </summary>
    internal sealed class GameHost : IDisposable
    {
        private const float Frame = 1f / 60f;

        // Settings every test starts from, so that no dice decide its outcome: no mishaps, no fear,
        // no distraction and no wandering off.
        private static readonly (string Section, string Key, string Value)[] CalmSettings =
        {
            ("3. Поведение", "Прогулка: интервал мин", "1000"),
            ("3. Поведение", "Прогулка: интервал макс", "1000"),
            ("4. Баланс", "Шанс уронить предмет", "0"),
            ("4. Баланс", "Шанс разбить (база)", "0"),
            ("4. Баланс", "Шанс разбить (максимум)", "0"),
            ("4. Баланс", "Шанс испугаться с грузом", "0"),
            ("5. Характер", "Шанс отвлечь монстра", "0")
        };

        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();

        public GameHost(Action<ExampleLevel> setup = null, params (string Section, string Key, string Value)[] settings)
        {
            World.Reset();
            UnityEngine.Random.InitState(1);
            Paths.GameRootPath = Directory.CreateTempSubdirectory("frogcourier").FullName;
            ConfigPath = Path.Combine(Paths.ConfigPath, FrogCourierPlugin.Guid + ".cfg");
            var values = CalmSettings.ToDictionary(s => (s.Section, s.Key), s => s.Value);
            foreach (var s in settings)
            {
                values[(s.Section, s.Key)] = s.Value;
            }
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllLines(ConfigPath, values.Select(v => $"[{v.Key.Section}]\n{v.Key.Key} = {v.Value}"));

            Console.SetOut(_log);
            Level = ExampleLevel.Build();
            setup?.Invoke(Level);
            ExampleLevel.LoadPlugin();
            // The frogs are made on the first scan.
            Run(0.1f);
        }

        public ExampleLevel Level { get; }

        public string ConfigPath { get; }

        public string Log => _log.ToString();

        public FrogPet Frog => FrogManager.Instance.LocalFrog;

        /// <summary>Every text the HUD has shown, in the order it first appeared.</summary>
        public List<string> Seen { get; } = new List<string>();

        /// <summary>The texts the last frame drew.</summary>
        public List<string> Hud => GUI.screen.Where(d => d.text != null).Select(d => d.text).ToList();

        /// <summary>The HUD panel's status line.</summary>
        public string Status => Hud[1];

        public bool Saw(string text) => Seen.Any(s => s.Contains(text));

        public void Run(float seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>Runs frames until done holds, for at most the given game time.</summary>
        public bool RunUntil(Func<bool> done, float seconds)
        {
            for (float t = 0f; t < seconds; t += Frame)
            {
                if (done())
                {
                    return true;
                }
                Step();
            }
            return done();
        }

        public bool RunUntilSeen(string text, float seconds) => RunUntil(() => Saw(text), seconds);

        /// <summary>Aims the local player's camera at the item and presses R.</summary>
        public void Command(Component target)
        {
            Level.AimAt(target.transform.position);
            Press(Key.R);
        }

        public void Press(Key key)
        {
            Keyboard.current.Press(key);
            Step();
        }

        public static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

        public void Dispose()
        {
            Console.SetOut(_console);
            World.Reset();
            Directory.Delete(Paths.GameRootPath, true);
        }

        private void Step()
        {
            World.RunFrame(Frame);
            Seen.AddRange(Hud.Where(text => !Seen.Contains(text)));
        }
    }
}
