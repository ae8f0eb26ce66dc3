// Stand-in for the Unity engine's animation: Animator with the states of a controller the scene
// defines, clips with events and localPosition curves, and the legacy Animation component.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once, Loop }
    public enum PlayMode { StopSameLayer, StopAll }
    public enum AnimationPlayMode { Stop, Queue, Mix }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Evaluated linearly between its keys.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        internal readonly Dictionary<int, AnimationCurve> m_positionCurves = new Dictionary<int, AnimationCurve>();

        /// <summary>Seconds (settable here: the stand-in has no imported animation data).</summary>
        public float length;
        public WrapMode wrapMode;

        public void AddEvent(AnimationEvent e) { m_events.Add(e); m_events.Sort((a, b) => a.time.CompareTo(b.time)); }

        /// <summary>Only curves on the animated object's own localPosition ("localPosition.x/y/z").</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_positionCurves["xyz".IndexOf(propertyName[propertyName.Length - 1])] = curve;
        }
    }

    /// <summary>The states an Animator can play, by name, and the one it starts in.</summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, AnimationClip> m_states = new Dictionary<string, AnimationClip>();
        public string defaultState;
        public void AddState(string name, AnimationClip clip) { m_states[name] = clip; if (defaultState == null) defaultState = name; }
    }

    public class Animator : Behaviour, ITicking
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1;
        string m_state;
        AnimationClip m_clip;
        float m_time, m_firedUpTo;
        int m_version;

        /// <summary>The state playing now (stand-in only).</summary>
        public string currentState => m_state;

        /// <summary>
        /// In this stub this is the time in seconds into the current clip. In Unity, playbackTime
        /// is the playback position of the Animator's recorder.
        /// </summary>
        public float playbackTime { get => m_time; set => m_time = value; }

        public void Play(string stateName) => Play(stateName, 0, float.NegativeInfinity);

        /// <summary>
        /// The layer argument is ignored in this stub, so only one state plays at a time; Unity
        /// plays the state on the given layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime = float.NegativeInfinity)
        {
            if (runtimeAnimatorController == null || !runtimeAnimatorController.m_states.TryGetValue(stateName, out var clip))
            {
                Debug.LogWarning("Animator.Play: state could not be found: " + stateName);
                return;
            }
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateName == m_state) return;
                normalizedTime = 0;
            }
            m_state = stateName;
            m_clip = clip;
            m_time = normalizedTime * clip.length;
            m_firedUpTo = m_time - 1e-4f;
            m_version++;
        }

        internal override void EngineEnable()
        {
            m_state = null;
            if (runtimeAnimatorController?.defaultState != null) Play(runtimeAnimatorController.defaultState, 0, 0);
        }

        public void Tick(float deltaTime, float unscaledDeltaTime)
        {
            if (m_clip == null) return;
            int version = m_version;
            float end = m_time + deltaTime * speed;
            bool loop = m_clip.wrapMode == WrapMode.Loop && m_clip.length > 0;
            while (true)
            {
                float upTo = loop ? end : Math.Min(end, m_clip.length);
                foreach (var e in m_clip.m_events)
                {
                    if (e.time > m_firedUpTo && e.time <= upTo)
                    {
                        gameObject.SendMessage(e.functionName);
                        if (version != m_version || !isActiveAndEnabled) return;
                    }
                }
                m_firedUpTo = upTo;
                if (!loop || end < m_clip.length) break;
                end -= m_clip.length;
                m_firedUpTo = -1e-4f;
            }
            m_time = loop ? end : Math.Min(end, m_clip.length);
            if (m_clip.m_positionCurves.Count > 0)
            {
                Vector3 p = transform.localPosition;
                foreach (var curve in m_clip.m_positionCurves)
                {
                    float v = curve.Value.Evaluate(m_time);
                    if (curve.Key == 0) p.x = v; else if (curve.Key == 1) p.y = v; else p.z = v;
                }
                transform.localPosition = p;
            }
        }
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1;
        public float time;
        public bool enabled;
        public float length => clip.length;
        public float normalizedTime { get => clip.length > 0 ? time / clip.length : 0; set => time = value * clip.length; }
    }

    /// <summary>The legacy Animation component: clips by name, each with its own state.</summary>
    public class Animation : Behaviour, ITicking
    {
        Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        public AnimationClip clip;

        public void AddClip(AnimationClip clip, string newName)
        {
            m_states[newName] = new AnimationState { name = newName, clip = clip };
            if (this.clip == null) this.clip = clip;
        }

        public AnimationState this[string name] => m_states.TryGetValue(name, out var s) ? s : null;

        public bool isPlaying { get { foreach (var s in m_states.Values) if (s.enabled) return true; return false; } }

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => clip != null && Play(clip.name, mode);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, AnimationPlayMode mode) => Play(animation, PlayMode.StopAll);

        /// <summary>Starts the named clip and stops the others; a clip already playing is not rewound.</summary>
        public bool Play(string animation, PlayMode mode)
        {
            if (!m_states.TryGetValue(animation, out var state)) return false;
            foreach (var s in m_states.Values)
            {
                if (s != state && s.enabled) { s.enabled = false; s.time = 0; }
            }
            state.enabled = true;
            return true;
        }

        public void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var s in new List<AnimationState>(m_states.Values))
            {
                if (!s.enabled) continue;
                float from = s.time;
                s.time += deltaTime * s.speed;
                foreach (var e in s.clip.m_events)
                {
                    if (e.time > from && e.time <= s.time) gameObject.SendMessage(e.functionName);
                }
                if (s.time >= s.length && s.clip.wrapMode != WrapMode.Loop) { s.enabled = false; s.time = 0; }
                else if (s.clip.wrapMode == WrapMode.Loop && s.length > 0) s.time %= s.length;
            }
        }

        internal override Component CloneComponent()
        {
            var copy = (Animation)MemberwiseClone();
            copy.m_states = new Dictionary<string, AnimationState>();
            foreach (var pair in m_states) copy.m_states[pair.Key] = new AnimationState { name = pair.Key, clip = pair.Value.clip, speed = pair.Value.speed };
            return copy;
        }
    }
}
