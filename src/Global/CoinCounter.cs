/*
 * Shows the player's coin balance in a UI Text and keeps it in step with PlayerData.CoinBalance.
 * Add changes a float running total, clamps it at zero and writes its integer part to the balance.
 * The text either updates at once or, when Add is called with updateText false, waits for
 * TweenUpdate to count it up over time. Init must run before any other use; it runs from Start or
 * from the first Add, whichever comes first. A separate tally counts collected coins and is
 * cleared by OnGameOver.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Global
{
    public class CoinCounter : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the last instance to wake is the one other code reaches.
        /// </summary>
        public static CoinCounter Instance;

        [SerializeField] private GameObject m_coinIcon;
        /// <summary>
        /// Holds the running icon pulse tween so a new Add can cancel it and restart it.
        /// </summary>
        private int m_coinIconTweenID;

        int m_textTweenID;
        StringBuilder m_strBuilder;

        Text m_text;
        /// <summary>
        /// Number currently written in the text; it differs from m_intValue while a deferred update
        /// is pending or a count-up tween is running.
        /// </summary>
        int m_textValue;
        /// <summary>
        /// Float running total; m_intValue holds its integer part, truncated.
        /// </summary>
        float m_value;
        int m_intValue;

        bool m_initialized = false;

        // analytics
        int m_coinsCollected = 0;

        public int GetIntValue()
        {
            return m_intValue;
        }

        public float GetFloatValue()
        {
            return m_value;
        }

        public void OnRestart()
        {
            m_strBuilder.Remove(0, m_strBuilder.Length);
            m_strBuilder.Append(PlayerData.CoinBalance);
            m_text.text = m_strBuilder.ToString();
            m_textValue = PlayerData.CoinBalance;
        }

        void Awake()
        {
            Instance = this;
        }

        public void Hide()
        {
            m_coinIcon.SetActive(false);
            m_text.gameObject.SetActive(false);
        }

        public void Show()
        {
            m_coinIcon.SetActive(true);
            m_text.gameObject.SetActive(true);
        }

        void Start()
        {
            if (!m_initialized)
            {
                Init();
            }
        }

        public void SyncText()
        {
            m_strBuilder.Remove(0, m_strBuilder.Length);
            m_strBuilder.Append(PlayerData.CoinBalance);
            m_text.text = m_strBuilder.ToString();
            // Marks the text as caught up with m_intValue, so a later TweenUpdate does nothing.
            m_textValue = m_intValue;
        }

        void Init()
        {
            m_initialized = true;
            // Initial capacity 10, maximum capacity 50 characters.
            m_strBuilder = new StringBuilder(10, 50);
            m_text = GetComponent<Text>();
            m_strBuilder.Append(PlayerData.CoinBalance);
            m_text.text = m_strBuilder.ToString();
            m_textValue = PlayerData.CoinBalance;
            m_intValue = PlayerData.CoinBalance;
            m_value = PlayerData.CoinBalance;
        }

        public void OnCoinCollectedAnalytics()
        {
            m_coinsCollected++;
        }

        public void OnGameOver()
        {
            m_coinsCollected = 0;
        }

        public void TweenUpdate(float duration = 1)
        {
            if (m_textValue != m_intValue)
            {
                // Copied into the closure so the tween rewrites the text only when the whole
                // number changes; going from 10 to 15 it writes 11, 12, 13, 14 and 15.
                int currentValue = m_textValue;
                // Cancels any earlier count so two tweens do not write the text at once.
                LeanTween.cancel(gameObject, m_textTweenID);
                m_textTweenID = LeanTween.value(gameObject, (float value) =>
                {
                    int intValue = (int)value;
                    if (intValue != currentValue)
                    {
                        currentValue = intValue;
                        m_strBuilder.Remove(0, m_strBuilder.Length);
                        m_strBuilder.Append(currentValue);
                        m_text.text = m_strBuilder.ToString();
                        m_textValue = currentValue;
                    }
                }, m_textValue, m_intValue, duration).id;
            }
        }

        public void Add(int value, bool updateText = true)
        {
            // Add can be called before Start, so it initializes itself.
            if (!m_initialized)
            {
                Init();
            }

            // Stops a running count-up so it cannot overwrite the value set below.
            LeanTween.cancel(gameObject, m_textTweenID);
            if (value > 0)
            {
                LeanTween.cancel(m_coinIcon, m_coinIconTweenID);
                // Grows the icon to 1.1 over 0.05 s, then shrinks it back to 1 over 0.2 s.
                m_coinIconTweenID = LeanTween.scale(m_coinIcon, new Vector3(1.1f, 1.1f, 1.1f), 0.05f).setOnComplete(() =>
                {
                    m_coinIconTweenID = LeanTween.scale(m_coinIcon, Vector3.one, 0.2f).id;
                }).id;
            }

            m_value += value;

            // Example: with a total of 3, Add(-5) gives -2, which is clamped to 0.
            if (m_value < 0)
            {
                m_value = 0;
            }

            int newIntValue = (int)m_value;
            if (newIntValue != m_intValue && updateText)
            {
                m_intValue = newIntValue;
                m_strBuilder.Remove(0, m_strBuilder.Length);
                m_strBuilder.Append(m_intValue);
                m_text.text = m_strBuilder.ToString();
                m_textValue = m_intValue;
            }

            // Deferred path: the integer and the balance move now, and the text is left for
            // TweenUpdate.
            if (!updateText)
            {
                m_intValue = newIntValue;
                PlayerData.CoinBalance = newIntValue;
            }

            PlayerData.CoinBalance = m_intValue;
        }
    }
}
