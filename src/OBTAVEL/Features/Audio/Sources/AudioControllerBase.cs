/*
 * Plays clips in three numbered groups. Play finds or wraps a clip in an AudioHandler, whose
 * chained Group and Volume calls must come before Start. Start creates a source, applies the
 * group's volume multiplier and mute state, and records the source in the group, where Mute and
 * StopSound later reach it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL.Audio
{
    public static class AudioControllerBase
    {
        public static readonly List<AudioClip> tracks = new List<AudioClip>();
        /// <summary>
        /// Groups are indexed 0 to 2; GetGroup with any other number throws.
        /// </summary>
        private static readonly AudioStreamContainer[] groups = { new AudioStreamContainer(), new AudioStreamContainer(), new AudioStreamContainer() };

        public static AudioStreamContainer GetGroup(int group) => groups[group];

        public static AudioHandler Play(AudioClip clip) => new AudioHandler(clip);

        public static AudioHandler Play(string name)
        {
            AudioClip clip = tracks.Find(track => track.name == name);
            // A missing name is logged but still yields a handler, whose Start then does nothing
            // because its clip is null.
            if (!clip)
                Debug.LogError("AudioController: track " + name + " is not found.");
            return new AudioHandler(clip);
        }

        public static void StopSound(string name)
        {
            foreach (AudioStreamContainer container in groups)
                container.sources.FindAll(source => source && source.clip.name == name).ForEach(source => source.Stop());
        }
    }

    public class AudioStreamContainer
    {
        public readonly List<AudioSource> sources = new List<AudioSource>();
        public float volume = 1f;
        private bool muted;

        public bool IsMuted() => muted;
        public float VolumeMultiplierForStreams() => volume;

        public void Mute(bool mute)
        {
            muted = mute;
            // Only sources playing now change; a later Start reads the flag through IsMuted, so
            // new sources join muted.
            sources.FindAll(source => source && source.isPlaying).ForEach(source => source.mute = mute);
        }
    }

    public class AudioHandler
    {
        private readonly AudioClip clip;
        private AudioSource source;
        private int group;
        private float volume = 1f;

        internal AudioHandler(AudioClip clip) => this.clip = clip;

        public AudioHandler Group(int group)
        {
            this.group = group;
            return this;
        }

        public AudioHandler Volume(float volume)
        {
            this.volume = volume;
            return this;
        }

        public void Start()
        {
            if (!clip)
                return;
            AudioStreamContainer container = AudioControllerBase.GetGroup(group);
            source = new GameObject(clip.name).AddComponent<AudioSource>();
            source.clip = clip;
            // The volume is fixed at start: a handler volume of 0.5 in a group at 0.5 gives 0.25,
            // and later group changes don't reach this source.
            source.volume = volume * container.VolumeMultiplierForStreams();
            source.mute = container.IsMuted();
            container.sources.Add(source);
            source.Play();
        }

        /// <summary>
        /// Before Start, or when there was no clip, source is null and this does nothing.
        /// </summary>
        public void Stop() => source?.Stop();
    }
}
