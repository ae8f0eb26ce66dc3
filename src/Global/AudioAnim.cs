/*
 * Scrubs a legacy Animation clip by audio level instead of by time, since its speed is set to 0.
 */
using UnityEngine;

namespace Global
{
    public class AudioAnim : MonoBehaviour
    {
        Animation m_animation;

        [SerializeField]
        string m_animationName;

        void Awake()
        {
            m_animation = GetComponent<Animation>();
            m_animation[m_animationName].speed = 0.0f;
        }

        void Update()
        {
            float[] buffer = GameCore.AudioBuffer;
            // A first sample of 0.2 gives 0.6, while 0.4 gives 1.2, which is clamped to 0.999 so
            // the time stays short of the clip's end.
            float f = buffer[0] * 3.0f;

            if (f >= 0.999f) f = 0.999f;

            m_animation[m_animationName].normalizedTime = f;
        }
    }
}
