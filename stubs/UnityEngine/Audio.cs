// Stand-in for the Unity engine's audio: silent clips, sources whose play position advances with
// time, and the listener's pause flag. Nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity audio silently: Tick advances each playing source by unscaled time ×
    /// frequency × pitch, wraps it when looping and stops it at the clip end.
    /// </summary>
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioClip : Object
    {
        /// <summary>
        /// Create drops its channels argument, while Unity clips keep a channel count.
        /// </summary>
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => samples / (float)frequency;

        /// <summary>A silent clip of the given length.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour, ITicking
    {
        double m_position;

        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public float pitch = 1;
        public bool ignoreListenerPause;
        public bool isPlaying { get; private set; }

        /// <summary>Every clip started here with PlayOneShot, oldest first (stand-in only).</summary>
        public List<AudioClip> oneShots = new List<AudioClip>();

        public int timeSamples { get => (int)m_position; set => m_position = value; }

        public void Play()
        {
            m_position = 0;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            m_position = 0;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) oneShots.Add(clip);
        }

        /// <summary>Silence: every band is 0.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);

        public void Tick(float deltaTime, float unscaledDeltaTime)
        {
            if (!isPlaying || clip == null || (AudioListener.pause && !ignoreListenerPause)) return;
            m_position += unscaledDeltaTime * clip.frequency * pitch;
            if (m_position < clip.samples) return;
            if (loop) m_position %= clip.samples;
            else Stop();
        }

        internal override Component CloneComponent()
        {
            var copy = (AudioSource)base.CloneComponent();
            copy.oneShots = new List<AudioClip>();
            return copy;
        }
    }
}
