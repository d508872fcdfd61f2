// Stand-in for the engine's particles and legacy animation (Unity is not available here): plain
// holders; Play and Stop flip a playing flag, nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        [Obsolete] public float duration { get; set; } = 5f;
        [Obsolete] public bool loop { get; set; } = true;
        [Obsolete] public bool enableEmission { get; set; } = true;
        [Obsolete] public float startSize { get; set; } = 1f;
        [Obsolete] public float emissionRate { get; set; } = 10f;
        [Obsolete] public Color startColor { get; set; } = Color.white;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Emits nothing in this stub. In Unity it spawns count particles at once.
        /// </summary>
        public void Emit(int count) { }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float speed { get; set; } = 1f;
    }

    // Legacy Animation: clips by name; playing lasts the clip's length at its speed.
    public class Animation : Behaviour
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        AnimationState playing;
        float playStarted;

        public AnimationClip clip { get; set; }

        public AnimationState this[string name] { get { return State(name); } }

        AnimationState State(string name)
        {
            var s = states.Find(a => a.name == name);
            if (s == null && clip != null && clip.name == name)
                states.Add(s = new AnimationState { name = name, clip = clip });
            return s;
        }

        public AnimationClip GetClip(string name) { return State(name)?.clip; }

        public bool isPlaying
        {
            get
            {
                if (playing == null)
                    return false;
                // Every clip stops counting as playing after its length divided by its speed. In
                // Unity a clip whose wrap mode loops keeps playing until it is stopped.
                return Time.time - playStarted < playing.length / Mathf.Max(0.0001f, Mathf.Abs(playing.speed));
            }
        }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(string name)
        {
            var s = State(name);
            if (s == null)
                return false;
            playing = s;
            playStarted = Time.time;
            return true;
        }

        /// <summary>
        /// Switches straight to the clip here. Unity's Blend fades the clip's weight in without
        /// stopping the others.
        /// </summary>
        public void Blend(string name) { Play(name); }
        public void Stop() { playing = null; }
    }
}
