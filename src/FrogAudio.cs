/*
 * Builds three short frog sounds in code and plays them through a caller's AudioSource, so no
 * audio assets are needed. Setup prepares a source for 3D playback. Play checks the sound setting,
 * then fires a one-shot of the clip that Clip creates on first request and keeps in static fields
 * shared by every source. MakeCroak renders each clip sample by sample, and Pulse shapes its
 * loudness.
 */
using System;
using UnityEngine;

namespace FrogCourier
{
    internal static class FrogAudio
    {
        internal enum Kind { Croak, Happy, Sad }

        private const int SampleRate = 22050;
        private static AudioClip _croak;
        private static AudioClip _happy;
        private static AudioClip _sad;

        internal static void Setup(AudioSource source)
        {
            if (source == null)
            {
                return;
            }
            // Full 3D blend with logarithmic falloff: full volume inside 2 units, fading out to
            // 26, with no pitch shift from motion.
            source.playOnAwake = false;
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Logarithmic;
            source.minDistance = 2f;
            source.maxDistance = 26f;
            source.dopplerLevel = 0f;
            source.volume = 0.6f;
        }

        internal static void Play(AudioSource source, Kind kind, float volume = 0.55f)
        {
            // FrogConfig.Init must already have run, because PlaySounds stays null until then.
            if (source == null || !FrogConfig.PlaySounds.Value)
            {
                return;
            }
            var clip = Clip(kind);
            if (clip != null)
            {
                // The volume argument scales the source volume, so Setup's 0.6 with the default
                // 0.55 plays at about 0.33.
                source.PlayOneShot(clip, volume);
            }
        }

        private static AudioClip Clip(Kind kind)
        {
            switch (kind)
            {
                case Kind.Happy:
                    if (_happy == null)
                    {
                        _happy = MakeCroak("FrogHappy", 260f, 330f, 0.16f, 1, 0.05f);
                    }
                    return _happy;
                case Kind.Sad:
                    if (_sad == null)
                    {
                        _sad = MakeCroak("FrogSad", 155f, 90f, 0.44f, 1, 0.06f);
                    }
                    return _sad;
                // Croak and any unlisted value both fall through to the same cached croak.
                default:
                    if (_croak == null)
                    {
                        _croak = MakeCroak("FrogCroak", 170f, 215f, 0.30f, 2, 0.09f);
                    }
                    return _croak;
            }
        }

        private static AudioClip MakeCroak(string name, float fromHz, float toHz, float seconds, int pulses, float rasp)
        {
            // At 22050 samples per second, a 0.30 s croak gives 6615 samples. Very short lengths
            // are raised to 64.
            var count = Mathf.Max(64, (int)(SampleRate * seconds));
            var data = new float[count];
            var rng = new System.Random(name.GetHashCode());
            float phase = 0f;
            float smooth = 0f;
            var pulseLength = pulses == 2 ? seconds * 0.42f : seconds;
            // With two pulses, the first covers the first 42% of the clip and the second starts at
            // the halfway mark. For 0.30 s that is 0–0.126 s and 0.15–0.276 s.
            var second = pulses == 2 ? seconds * 0.5f : 0f;

            for (var i = 0; i < count; i++)
            {
                float t = i / (float)SampleRate;
                float u = i / (float)count;
                float hz = Mathf.Lerp(fromHz, toHz, u);
                // Phase is accumulated instead of computed as hz times t, so the glide from fromHz
                // to toHz stays continuous without jumps.
                phase += 2f * Mathf.PI * hz / SampleRate;

                float env = Pulse(t, 0f, pulseLength);
                if (pulses == 2)
                {
                    env += 0.85f * Pulse(t, second, pulseLength);
                }
                // A 28 Hz tremor that swings the level between 0.44 and 1.0.
                float wobble = 0.72f + 0.28f * Mathf.Sin(t * Mathf.PI * 2f * 28f);

                // The harmonic weights add up to 1, so the tone peaks near ±1 before the rasp
                // noise is added.
                float tone = Mathf.Sin(phase) * 0.62f
                             + Mathf.Sin(phase * 2f + 0.3f) * 0.26f
                             + Mathf.Sin(phase * 3f) * 0.12f
                             + ((float)rng.NextDouble() * 2f - 1f) * rasp;

                tone *= wobble;
                // One-pole low-pass with factor 0.42, which softens the noise.
                smooth = Mathf.Lerp(smooth, tone, 0.42f);
                data[i] = Mathf.Clamp(smooth * env * 0.85f, -1f, 1f);
            }

            var clip = AudioClip.Create(name, count, 1, SampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private static float Pulse(float t, float start, float length)
        {
            if (length <= 0f)
            {
                return 0f;
            }
            float x = (t - start) / length;
            if (x <= 0f || x >= 1f)
            {
                return 0f;
            }
            // Half-sine window: 0 outside the pulse and 1 at its middle, so x = 0.5 gives 1.
            return Mathf.Sin(x * Mathf.PI);
        }
    }
}
