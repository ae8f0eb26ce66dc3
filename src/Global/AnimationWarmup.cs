/*
 * Briefly activates a set of animators and objects when the scene loads, then hides them all again
 * at the end of that frame.
 */
using System.Collections;
using UnityEngine;

namespace Global
{
    public class AnimationWarmup : MonoBehaviour
    {
        /// <summary>
        /// One animator, the state to play on layer 0 and the normalized time to start that state
        /// at.
        /// </summary>
        [System.Serializable]
        class WarmupRecord
        {
            public Animator animator;
            public string state;
            public float time;
        }

        [SerializeField]
        WarmupRecord[] m_animators;
        [SerializeField]
        GameObject[] m_gameObjects;

        /// <summary>
        /// Both arrays and all their entries must be assigned, because each one is dereferenced
        /// without a check.
        /// </summary>
        void Awake()
        {
            int len = m_animators.Length;
            for (int i = 0; i < len; i++)
            {
                var record = m_animators[i];
                record.animator.gameObject.SetActive(true);
                record.animator.Play(record.state, 0, record.time);
            }

            int len2 = m_gameObjects.Length;
            for (int i = 0; i < len2; i++)
            {
                m_gameObjects[i].SetActive(true);
            }

            StartCoroutine(Reset());
        }

        /// <summary>
        /// Waiting for the end of the frame keeps the activated objects active for the rest of this
        /// frame; then every one is deactivated, whatever its state was before Awake.
        /// </summary>
        IEnumerator Reset()
        {
            yield return new WaitForEndOfFrame();

            int len = m_animators.Length;
            for (int i = 0; i < len; i++)
            {
                var record = m_animators[i];
                record.animator.gameObject.SetActive(false);
            }

            int len2 = m_gameObjects.Length;
            for (int i = 0; i < len2; i++)
            {
                m_gameObjects[i].SetActive(false);
            }
 
        }
    }
}
