using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace CurseOfTheCrescentIsleDX.Audio
{
    /// <summary>
    /// Every WAV of Content/Audio, by file name, and what is playing. Music plays on numbered
    /// channels, one instance each; effects are fire-and-forget. A name that was never loaded is
    /// ignored.
    /// </summary>
    public class AudioManager
    {
        #region Fields

        private Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();

        // channel -> the music instance on it, and the name it was started with
        private Dictionary<int, SoundEffectInstance> musicInstances = new Dictionary<int, SoundEffectInstance>();
        private Dictionary<int, string> musicNames = new Dictionary<int, string>();

        // Effects still playing (or not yet found finished), with their names.
        private List<SoundEffectInstance> effectInstances = new List<SoundEffectInstance>();
        private List<string> effectNames = new List<string>();

        #endregion

        #region Initialization

        /// <summary>
        /// Loads every WAV of Content/Audio; the key is the file name without ".wav".
        /// </summary>
        public AudioManager()
        {
            string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content", "Audio"), "*.wav");
            // Sorted, so the sound test lists them in the same order on every machine.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                sounds[Path.GetFileNameWithoutExtension(file)] = SoundEffect.FromFile(file);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Every loaded sound by name.
        /// </summary>
        public Dictionary<string, SoundEffect> Sounds
        {
            get { return sounds; }
        }

        #endregion

        #region Playing

        /// <summary>
        /// An effect at full volume.
        /// </summary>
        public void PlaySound(string name)
        {
            PlaySound(name, 1f, 0f, 0f, false, false, 0);
        }

        /// <summary>
        /// An effect at that volume (0 to 1).
        /// </summary>
        public void PlaySound(string name, float volume)
        {
            PlaySound(name, volume, 0f, 0f, false, false, 0);
        }

        /// <summary>
        /// An effect: volume 0 to 1, pitch -1 to 1 (an octave down or up), pan -1 (left) to 1
        /// (right).
        /// </summary>
        public void PlaySound(string name, float volume, float pitch, float pan, bool loop)
        {
            PlaySound(name, volume, pitch, pan, loop, false, 0);
        }

        /// <summary>
        /// Plays a sound. Music replaces whatever music the channel was playing; an effect plays
        /// alongside everything else. Values out of range are clamped.
        /// </summary>
        public void PlaySound(string name, float volume, float pitch, float pan, bool loop, bool isMusic, int channel)
        {
            SoundEffect effect;
            if (name == null || !sounds.TryGetValue(name, out effect))
            {
                return;
            }

            if (isMusic)
            {
                StopSound(true, channel);
            }
            else
            {
                DropFinishedEffects();
            }

            SoundEffectInstance instance;
            try
            {
                instance = effect.CreateInstance();
                instance.Volume = MathHelper.Clamp(volume, 0f, 1f);
                instance.Pitch = MathHelper.Clamp(pitch, -1f, 1f);
                instance.Pan = MathHelper.Clamp(pan, -1f, 1f);
                // Must be set before Play.
                instance.IsLooped = loop;
                instance.Play();
            }
            catch (InstancePlayLimitException)
            {
                // Too many voices at once: this one is skipped.
                return;
            }

            if (isMusic)
            {
                musicInstances[channel] = instance;
                musicNames[channel] = name;
            }
            else
            {
                effectInstances.Add(instance);
                effectNames.Add(name);
            }
        }

        /// <summary>
        /// Plays the sound unless it is already playing (music: on any channel), at the volume the
        /// stages use for music; music loops.
        /// </summary>
        public void PlaySoundIfNotPlaying(string name, bool isMusic, int channel)
        {
            if (IsSoundActive(name, isMusic))
            {
                return;
            }

            if (isMusic)
            {
                PlaySound(name, .5f, 0f, 0f, true, true, channel);
            }
            else
            {
                PlaySound(name, 1f, 0f, 0f, false, false, channel);
            }
        }

        /// <summary>
        /// Every sound is loaded at start; with unloadOtherMusic, music playing under another
        /// name is stopped.
        /// </summary>
        public void LoadSound(string name, bool isMusic, bool unloadOtherMusic)
        {
            if (isMusic && unloadOtherMusic)
            {
                foreach (int channel in new List<int>(musicInstances.Keys))
                {
                    if (musicNames[channel] != name)
                    {
                        StopSound(true, channel);
                    }
                }
            }
        }

        #endregion

        #region Querying and Stopping

        /// <summary>
        /// True while a sound of that name is playing: music on any channel, or an effect.
        /// </summary>
        public bool IsSoundActive(string name, bool isMusic)
        {
            if (isMusic)
            {
                foreach (KeyValuePair<int, SoundEffectInstance> music in musicInstances)
                {
                    if (musicNames[music.Key] == name && IsPlaying(music.Value))
                    {
                        return true;
                    }
                }
                return false;
            }

            for (int i = 0; i < effectInstances.Count; i++)
            {
                if (effectNames[i] == name && IsPlaying(effectInstances[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Music: stops that channel. Effects: stops every effect (they have no channels).
        /// </summary>
        public void StopSound(bool isMusic, int channel)
        {
            if (isMusic)
            {
                SoundEffectInstance instance;
                if (musicInstances.TryGetValue(channel, out instance))
                {
                    StopAndDispose(instance);
                    musicInstances.Remove(channel);
                    musicNames.Remove(channel);
                }
            }
            else
            {
                foreach (SoundEffectInstance instance in effectInstances)
                {
                    StopAndDispose(instance);
                }
                effectInstances.Clear();
                effectNames.Clear();
            }
        }

        /// <summary>
        /// Stops all music and all effects.
        /// </summary>
        public void StopAllSounds()
        {
            foreach (SoundEffectInstance instance in musicInstances.Values)
            {
                StopAndDispose(instance);
            }
            musicInstances.Clear();
            musicNames.Clear();

            StopSound(false, 0);
        }

        #endregion

        #region Helpers

        private static bool IsPlaying(SoundEffectInstance instance)
        {
            return !instance.IsDisposed && instance.State == SoundState.Playing;
        }

        private static void StopAndDispose(SoundEffectInstance instance)
        {
            if (!instance.IsDisposed)
            {
                instance.Stop();
                instance.Dispose();
            }
        }

        /// <summary>
        /// Forgets effects that have finished, so the list stays short.
        /// </summary>
        private void DropFinishedEffects()
        {
            for (int i = effectInstances.Count - 1; i >= 0; i--)
            {
                SoundEffectInstance instance = effectInstances[i];
                if (instance.IsDisposed || instance.State == SoundState.Stopped)
                {
                    if (!instance.IsDisposed)
                    {
                        instance.Dispose();
                    }
                    effectInstances.RemoveAt(i);
                    effectNames.RemoveAt(i);
                }
            }
        }

        #endregion
    }
}
