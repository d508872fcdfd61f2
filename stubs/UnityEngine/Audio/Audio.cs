// Stand-in for the engine's audio (Unity is not available here): an AudioSource plays by flipping
// isPlaying for its clip's length; clips hold a name and length; the mixer keeps its floats.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioType { UNKNOWN = 0, OGGVORBIS = 14, WAV = 20, MPEG = 13 }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public AudioDataLoadState loadState { get; set; } = AudioDataLoadState.Loaded;
    }

    public class AudioSource : Behaviour
    {
        float startedAt = float.NaN;
        bool paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int priority { get; set; } = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float time
        {
            get { return float.IsNaN(startedAt) || clip == null ? 0f : Mathf.Repeat(Time.unscaledTime - startedAt, Mathf.Max(0.0001f, clip.length)); }
            set { if (!float.IsNaN(startedAt)) startedAt = Time.unscaledTime - value; }
        }

        public bool isPlaying
        {
            get
            {
                if (float.IsNaN(startedAt) || paused || clip == null)
                    return false;
                return loop || Time.unscaledTime - startedAt < clip.length;
            }
        }

        public void Play() { startedAt = Time.unscaledTime; paused = false; }
        public void PlayDelayed(float delay) { startedAt = Time.unscaledTime + delay; paused = false; }
        public void PlayScheduled(double time) { startedAt = Time.unscaledTime + (float)Math.Max(0.0, time - AudioSettings.dspTime); paused = false; }
        public void Stop() { startedAt = float.NaN; }
        /// <summary>
        /// The clock keeps running while paused here, so the playback position moves on; Unity
        /// freezes the position until UnPause.
        /// </summary>
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public static class AudioSettings
    {
        public static double dspTime { get { return Time.unscaledTime; } }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public AudioMixer(params string[] groupNames)
        {
            foreach (var g in groupNames)
                groups.Add(new AudioMixerGroup { name = g });
        }

        /// <summary>
        /// Any name is stored and true is returned here; Unity returns false for a name the mixer
        /// does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
        public AudioMixerGroup[] FindMatchingGroups(string subPath) { return groups.Where(g => g.name.Contains(subPath)).ToArray(); }
    }
}
