using UnityEngine;
using Firebase.Analytics;

namespace Global {
	/// <summary>
	/// Unlocks the colour switch button when the stars are tapped in the order given by
	/// m_unlockSequence. The unlock is stored in PlayerPrefs so it holds on later launches.
	/// </summary>
	public class SecretColorSwitcher : MonoBehaviour {
		[SerializeField]
		AudioClip m_unlockSound;

		[SerializeField]
		int[] m_unlockSequence;

		int m_unlockIndex;
		float m_resetDelay;
		bool m_unlocked;
		public GameObject colorSwitchButton;
		public ParticleSystem colorSwitchUnlockFX;

		void Awake ()
		{
			int unlocked = PlayerPrefs.GetInt ("UnlockedCSwitch", 0);

			if (unlocked == 1) {
				colorSwitchButton.SetActive (true);
				m_unlocked = true;
			} else {
				colorSwitchButton.SetActive (false);
				m_unlocked = false;
			}
		}

		void Reset ()
		{
			m_unlockIndex = -1;
			m_resetDelay = 0;
		}

		/// <summary>
		/// A wrong star leaves progress as it is. Progress is lost only when 0.9 s pass without a
		/// correct tap. The unlock fires on the tap that matches the last star of the sequence.
		/// </summary>
		public void OnStarClick (int star)
		{
			if (m_unlocked)
				return;
			
			int nextStar = m_unlockIndex + 1;

			if (m_unlockSequence [nextStar] == star) {
				m_unlockIndex = nextStar;
				m_resetDelay = 0.9f;
			}

			// Flags and saving happen at once. The sound, button and effect wait 0.6 s so the last
			// star's own feedback can play first.
			if (m_unlockIndex + 1 >= m_unlockSequence.Length) {
				LeanTween.delayedCall (0.6f, 
					()=>{
						SFXPlayer.Instance.PlayClipOnGenericSource (m_unlockSound);
						colorSwitchButton.SetActive (true);
						if (colorSwitchUnlockFX != null)
							colorSwitchUnlockFX.Play ();
				});
				m_unlocked = true;
				FirebaseAnalytics.LogEvent ("Unlocked_ColorSwitcher");

				PlayerPrefs.SetInt ("UnlockedCSwitch", 1);
			}
		}

		/// <summary>
		/// Progress counts down only while m_unlockIndex is not -1, and Reset sets it back to -1.
		/// </summary>
		void Update ()
		{
			if (m_unlockIndex != -1) {
				m_resetDelay -= Time.deltaTime;
				if (m_resetDelay <= 0) {
					Reset ();
				}
			}
		}
	}
}
