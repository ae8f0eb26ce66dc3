/*
 * Plays a sound whenever the particle system's count drops from one frame to the next, cycling
 * through audioClips in order.
 */
using UnityEngine;

namespace Global
{
    public class SoundOnParticleDeath : MonoBehaviour
    {
        public AudioSource audioSource;
        public AudioClip[] audioClips;

        ParticleSystem m_system;
        int m_particleCount;
        int m_clipIndex;

        /// <summary>
        /// Needs at least two clips in audioClips.
        /// </summary>
        public void PlayOne()
        {
            if (!AudioListener.pause) 
                audioSource.PlayOneShot(audioClips[1]);
        }

        void Start()
        {
            m_system = GetComponent<ParticleSystem>();
            m_particleCount = 0;
        }

        void Update()
        {
            // Plays one sound per drop, however many particles died; the clip index advances even
            // while audio is paused.
            if (m_particleCount > m_system.particleCount)
            {
                if (!AudioListener.pause) 
                    audioSource.PlayOneShot(audioClips[m_clipIndex]);

                m_clipIndex++;
                if (m_clipIndex >= audioClips.Length)
                {
                    m_clipIndex = 0;
                }
            }

            m_particleCount = m_system.particleCount;
        }
    }
}
