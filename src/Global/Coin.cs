/*
 * Scrolls a coin left at the world speed until it is collected or passes x = -5, at which point it
 * is handed back to CoinManager.
 */
using System.Text;
using UnityEngine;

namespace Global
{
    /// <summary>
    /// A simple representation of an in-game coin.
    /// </summary>
    public class Coin : MonoBehaviour
    {
        Animator m_animator;
        StringBuilder m_strBuilder;
        Transform m_transform;
        bool m_collected;

        public void OnCollectAnimFinished()
        {
        }

        /// <summary>
        /// Just collected.
        /// </summary>
        public void OnCollected(int coinsAdded, bool showText)
        {
            // A collected coin stops moving and stays where it is.
            m_collected = true;

            SFXPlayer.Instance.PlayNextGemPickup();
        }

        void Awake()
        {
        }

        /// <summary>
        /// Reset on each activation so that a reused coin scrolls again.
        /// </summary>
        void OnEnable()
        {
            m_collected = false;
        }

        void Start()
        {
            m_transform = transform;
        }

        void Update()
        {
            if (!m_collected)
            {
                var position = m_transform.position;
                // The speed is per frame at 60 fps: with a speed of 0.05, one frame at 60 fps
                // (deltaTime about 0.0167) moves the coin 0.05.
                position.x -= NailManager.Instance.GetWorldSpeed() * Time.deltaTime * 60.0f;
                m_transform.position = position;

                if (position.x < -5.0f)
                {
                    CoinManager.Instance.KillCoin(gameObject);
                }
            }
        }
    }
}
