// Stand-in for the card game's audio (DiskCardGame): the audio controller's loops and sounds, logged as
// "[loop] ..." and "[sound] ..." lines since nothing plays here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DiskCardGame
{
    public enum MixerGroup { TableObjectsSFX }

    public class AudioParams
    {
        public class Pitch
        {
            public enum Variation { None, Small }

            public Pitch(Variation variation)
            {
            }
        }

        public class Repetition
        {
        }

        public class Randomization
        {
        }

        public class Distortion
        {
        }
    }

    public class AudioController : ManagedBehaviour
    {
        public List<AudioClip> Loops = new List<AudioClip>();
        public List<AudioSource> loopSources = new List<AudioSource>();

        public static AudioController Instance => FindObjectOfType<AudioController>();

        void Awake()
        {
            foreach (string loop in new[] { "gbc_battle_nature", "gbc_battle_undead", "gbc_battle_tech", "gbc_battle_magic" })
            {
                Loops.Add(new AudioClip { name = loop });
                loopSources.Add(gameObject.AddComponent<AudioSource>());
            }
        }

        /// <summary>
        /// Every loop source drops to zero at once here, ignoring fadeDuration and skipLoops,
        /// unlike the game, where the loops fade out over fadeDuration.
        /// </summary>
        public void FadeOutLoop(float fadeDuration, int[] skipLoops)
        {
            loopSources.ForEach(source => source.volume = 0f);
            Console.WriteLine("[loop] fade out");
        }

        public void SetLoopAndPlay(string loopName, int loopIndex, bool resetVolume, bool fade)
        {
            loopSources[loopIndex].clip = Loops.Find(c => c.name == loopName) ?? new AudioClip { name = loopName };
            loopSources[loopIndex].volume = resetVolume ? 1f : loopSources[loopIndex].volume;
            Console.WriteLine("[loop] " + loopName);
        }

        public void SetLoopVolume(float volume, float duration, int loopIndex, bool stopWhenFaded) => loopSources[loopIndex].volume = volume;

        public void SetLoopVolumeImmediate(float volume, int loopIndex) => loopSources[loopIndex].volume = volume;

        public void RestartLoop(int loopIndex) => Console.WriteLine("[loop] " + loopSources[loopIndex].clip?.name);

        public void TryRunKoreography() => Console.WriteLine("[koreography] " + loopSources[0].clip?.name);

        public void PlaySound2D(string soundId, MixerGroup group, float volume, float skipToTime, AudioParams.Pitch pitch, AudioParams.Repetition repetition, AudioParams.Randomization randomization, AudioParams.Distortion distortion, bool looping)
        {
            Console.WriteLine("[sound] " + soundId);
        }

        public void PlaySound3D(string soundId, MixerGroup group, Vector3 position, float volume, float skipToTime, AudioParams.Pitch pitch, AudioParams.Repetition repetition, AudioParams.Randomization randomization, AudioParams.Distortion distortion, bool looping)
        {
            Console.WriteLine("[sound] " + soundId);
        }
    }
}
