/*
 * Toggles global audio mute from a button, stores the choice in PlayerPrefs and shows the matching
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Global
{
    public class ButtonMute : MonoBehaviour
    {
        /// <summary>
        /// Static, so every mute button and the Mute property share one value.
        /// </summary>
        static bool MuteEnabled = false;

        [SerializeField]
        Sprite m_muteState;

        [SerializeField]
        Sprite m_muteOffState;

        [SerializeField]
        Image m_icon;

        public static bool Mute
        {
            get
            {
                return MuteEnabled;
            }
        }

        void UpdateIcon()
        {

            if (MuteEnabled)
            {
                m_icon.sprite = m_muteState;
            }
            else
            {
                m_icon.sprite = m_muteOffState;
            }

            // Pausing the AudioListener pauses the scene's audio.
            AudioListener.pause = MuteEnabled;
        }

        void Awake()
        {
            // A missing key reads as 0, so the game starts unmuted.
            MuteEnabled = PlayerPrefs.GetInt("MuteEnabled") == 1 ? true : false;
            UpdateIcon();
        }

        public void OnClick()
        {
            MuteEnabled = !MuteEnabled;

            // The click sound is requested only when sound is being turned back on.
            if (!MuteEnabled)
            {
                SFXPlayer.Instance.PlayButtonClickEnd();
            }

            UpdateIcon();

            PlayerPrefs.SetInt("MuteEnabled", MuteEnabled ? 1 : 0);
        }
    }
}
