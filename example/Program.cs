using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace FrogCourier.Example
{
    /// <summary>
    /// Plays the host: builds the level, loads the plugin, runs frames at 60 per second, presses R
    /// while aimed at the valuable and later at the plain item, and prints the HUD as it changes,
    /// where each item ended and what each frog played. The plugin prints its own log lines.
    /// </summary>
    public static class Program
    {
        private const float Frame = 1f / 60f;
        private static HashSet<string> _shown = new HashSet<string>();

        public static void Main()
        {
            UnityEngine.Random.InitState(7);
            ExampleLevel level = ExampleLevel.Build();
            ExampleLevel.LoadPlugin();
            Run(3f);

            Command(level, level.Valuable);
            Run(30f);
            Command(level, level.Item);
            Run(20f);

            Report("Vase", level.Valuable, level);
            Report("Flashlight", level.Item, level);
            ReportSounds();
        }

        private static void Command(ExampleLevel level, PhysGrabObject target)
        {
            Console.WriteLine($"[host] R pressed, aimed at {target.name}");
            level.AimAt(target.transform.position);
            Keyboard.current.Press(Key.R);
        }

        private static void Run(float seconds)
        {
            for (int i = 0; i < seconds / Frame; i++)
            {
                World.RunFrame(Frame);
                // In the order drawn: the panel's title, status and hint, then the message.
                List<string> texts = GUI.screen.Where(d => d.text != null).Select(d => d.text).ToList();
                foreach (string text in texts.Where(t => !_shown.Contains(t)))
                {
                    Console.WriteLine("HUD: " + text);
                }
                _shown = new HashSet<string>(texts);
            }
        }

        private static void Report(string label, PhysGrabObject item, ExampleLevel level)
        {
            if (item == null)
            {
                Console.WriteLine($"[host] {label}: broken, gone from the level");
                return;
            }
            Vector3 at = item.transform.position;
            Vector3 area = level.Extraction.extractionArea.transform.position;
            float toArea = Vector3.Distance(new Vector3(at.x, 0f, at.z), new Vector3(area.x, 0f, area.z));
            Vector3 owner = level.Player.transform.position;
            float toOwner = Vector3.Distance(new Vector3(at.x, 0f, at.z), new Vector3(owner.x, 0f, owner.z));
            string value = item.valuableObject != null ? FormattableString.Invariant($", value ${item.valuableObject.dollarValueCurrent:F0}") : string.Empty;
            Console.WriteLine(FormattableString.Invariant($"[host] {label} ended at {at}: {toArea:F1} m from the extraction area, {toOwner:F1} m from the player{value}"));
        }

        /// <summary>What each frog's audio source played: each clip, how often, its length and loudest sample.</summary>
        private static void ReportSounds()
        {
            foreach (AudioSource source in UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            {
                IEnumerable<string> clips = source.playedClips.GroupBy(clip => clip).Select(played =>
                {
                    AudioClip clip = played.Key;
                    var data = new float[clip.samples];
                    clip.GetData(data, 0);
                    return FormattableString.Invariant($"{clip.name} x{played.Count()} ({(float)clip.samples / clip.frequency:F2} s, peak {data.Max(Math.Abs):F2})");
                });
                Console.WriteLine($"[host] {source.name} played {string.Join(", ", clips)}");
            }
        }
    }
}
