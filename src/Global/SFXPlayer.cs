/*
 * Plays the game's sound effects and music from one scene instance that Awake stores in Instance.
 * One-shot effects go through the generic source, combo hits go through the hammer source, and
 * music loops go through the gameplay source. Most effect methods return early while
 * AudioListener.pause is set. The music source ignores that pause, so OnStartedPlaying silences it
 * with volume instead. SetMusicLoop, NextMusicLoop, PlayInfiniteModeLoop and the timing queries
 * all share m_currentMusicLoop (-1 means none) and m_infiniteMode.
 */
using UnityEngine;

namespace Global {
	public class SFXPlayer : MonoBehaviour {
		public static SFXPlayer Instance;

		[SerializeField]
		AudioSource m_gameplayMusicSource;

		[SerializeField]
		AudioClip[] m_musicLoops;


		[SerializeField]
		AudioSource m_genericSource;
		[SerializeField]
		AudioSource m_hammerHitSource;
		[SerializeField]
		AudioClip[] m_secretCrateKick;
		/// <summary>
		/// Position in m_secretCrateKick for the next kick. It wraps to 0 after the last clip, so
		/// three clips play 0, 1, 2, 0, and PlaySecretCrateDrop resets it to 0.
		/// </summary>
		int m_secretCrateKickIndex;
		[SerializeField]
		AudioClip m_secretCrateDrop;
		[SerializeField]
		AudioClip m_secretCrateUnlock;

		[SerializeField]
		AudioClip m_defaultButtonClickBegin;
		[SerializeField]
		AudioClip m_defaultButtonClickEnd;
		[SerializeField]
		AudioClip m_defaultDeath;
		[SerializeField]
		AudioClip[] m_defaultHit;
		[SerializeField]
		AudioClip[] m_finalComboHit;
		[SerializeField]
		AudioClip[] m_defaultHitBroken;
		[SerializeField]
		AudioClip m_defaultSwoosh;
		[SerializeField]
		AudioClip m_screenshotTaken;
		[SerializeField]
		AudioClip m_shopSwitchItem;
		[SerializeField]
		AudioClip m_freeGiftShowing;
		[SerializeField]
		AudioClip m_rewardedGiftShowing;
		[SerializeField]
		AudioClip m_timedGiftShowing;
		[SerializeField]
		AudioClip m_timedGiftClick;
		[SerializeField]
		AudioClip m_freeGiftClick;
		[SerializeField]
		AudioClip m_rewardedGiftClick;
		[SerializeField]
		AudioClip m_lockedItem;
		[SerializeField]
		AudioClip m_newRecordGameOver;
		[SerializeField]
		AudioClip m_storyModeEnding;
		[SerializeField]
		AudioClip m_sunbornUnlock;
		[SerializeField]
		AudioClip m_infiniteModeLoop;
		[SerializeField]
		AudioClip[] m_gemPickup;
		int m_gemPickupIndex;

		/// <summary>
		/// The timing queries index this by m_currentMusicLoop, so it needs at least as many
		/// entries as m_musicLoops.
		/// </summary>
		[SerializeField]
		float[] m_loopRemainderOffsets;

		[SerializeField]
		AudioSource m_progressBarStep;

		int m_currentMusicLoop = -1;
		float m_currentMusicLoopLength;

		bool m_infiniteMode;

		void Awake ()
		{
			Instance = this;

			// Keeps the music playing while AudioListener.pause is set, which is why
			// OnStartedPlaying mutes it through volume.
			m_gameplayMusicSource.ignoreListenerPause = true;
		}

		public void PlayFreeGiftShowing ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_freeGiftShowing);
		}

		public void PlayTimedGiftClick ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_timedGiftClick);
		}

		public void PlayTimedGiftShowing ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_timedGiftShowing);
		}

		public void PlayRewardedGiftClick ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_rewardedGiftClick);
		}

		public void PlayClipOnGenericSource (AudioClip clip)
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (clip);
		}

		public void PlayFingerTap ()
		{
			if (AudioListener.pause)
				return;
		}

		public void PlayFreeGiftClick ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_freeGiftClick);
		}

		public void PlayRewardedGiftShowing ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_rewardedGiftShowing);
		}

		/// <summary>
		/// Converts the source's sample position to seconds; for example, 88200 samples of a 44100
		/// Hz clip give 2 s. Returns 0 when no loop is selected.
		/// </summary>
		public float GetLoopTime ()
		{
			if (m_currentMusicLoop == -1)
				return 0;
			return (m_gameplayMusicSource.timeSamples / (float)m_gameplayMusicSource.clip.frequency);
		}

		public void PlayNextGemPickup ()
		{
			if (AudioListener.pause)
				return;
		}

		/// <summary>
		/// Seconds left in the current loop clip, with the playhead optionally moved ahead by the
		/// per-loop offset minus 0.02 s. Example: an 8 s clip at 5 s with offset 0.12 gives 5.10,
		/// so the remainder is 2.90. Returns 1 with no loop and 10000 in infinite mode.
		/// </summary>
		public float GetLoopRemainder (bool withOffset = true)
		{
			if (m_currentMusicLoop == -1)
				return 1;

			if (m_infiniteMode)
				return 10000;
			
			float offset = 0;
			float currentTime = (m_gameplayMusicSource.timeSamples / (float)m_gameplayMusicSource.clip.frequency);

			if (withOffset) {
				offset = m_loopRemainderOffsets [m_currentMusicLoop] - 0.02f;
				currentTime += offset;
			}

			return m_gameplayMusicSource.clip.length - currentTime;
		}

		/// <summary>
		/// Uses the same shifted position, divided by clip length, so the example above gives 5.10
		/// / 8 = 0.6375. With the offset it can pass 1 near the clip end.
		/// </summary>
		public float GetLoopProgress (bool withOffset = true)
		{
			if (m_currentMusicLoop == -1)
				return 1;

			if (m_infiniteMode)
				return 10000;
			
			float offset = 0;
			float currentTime = (m_gameplayMusicSource.timeSamples / (float)m_gameplayMusicSource.clip.frequency);

			if (withOffset) {
				offset = m_loopRemainderOffsets [m_currentMusicLoop] - 0.02f;
				currentTime += offset;
			}

			return currentTime / m_gameplayMusicSource.clip.length;
		}

		public int GetCurrentLoopIndex ()
		{
			return m_currentMusicLoop;
		}

		/// <summary>
		/// -1 stops the music and clears the clip. Other indices are clamped, so 7 with four loops
		/// selects 3, and the clip restarts only when the clamped index changes.
		/// </summary>
		public void SetMusicLoop (int index)
		{
			if (index == -1) {
				m_gameplayMusicSource.clip = null;
				m_currentMusicLoop = -1;
				m_gameplayMusicSource.Stop ();
				return;
			}

			index = Mathf.Clamp (index, 0, m_musicLoops.Length - 1);
			if (index != m_currentMusicLoop) {
				m_gameplayMusicSource.clip = m_musicLoops [index];
				m_currentMusicLoop = index;
				m_gameplayMusicSource.Play ();
				m_currentMusicLoopLength = m_gameplayMusicSource.clip.length;
			}
		}

		public void PlayProgressBarStep (float progress)
		{
			if (AudioListener.pause)
				return;
			// Pitch rises from 1 at progress 0 to 2 at progress 1, so 0.5 gives 1.5. Mathf.Lerp
			// clamps progress to 0..1.
			m_progressBarStep.pitch = Mathf.Lerp (1, 2, progress);
			m_progressBarStep.Play ();
		}

		public void PlayInfiniteModeLoop ()
		{
			// Set before the pause check, so the timing queries report infinite mode even when the
			// clip was not started.
			m_infiniteMode = true;
			if (AudioListener.pause)
				return;
			m_gameplayMusicSource.clip = m_infiniteModeLoop;
			m_gameplayMusicSource.loop = true;
			m_gameplayMusicSource.Play ();
		}

		public void PlayStoryModeEnding ()
		{
			if (AudioListener.pause)
				return;

			m_gameplayMusicSource.Stop ();
			m_genericSource.PlayOneShot (m_storyModeEnding);
		}

		public void OnStartedPlaying ()
		{
			if (AudioListener.pause)
				m_gameplayMusicSource.volume = 0;
			else
				m_gameplayMusicSource.volume = 1;
		}

		public void OnGameOver ()
		{
			m_infiniteMode = false;
		}

		public void PlaySunbornUnlock ()
		{
			if (AudioListener.pause)
				return;

			m_genericSource.PlayOneShot (m_sunbornUnlock);
		}

		/// <summary>
		/// Advances one loop, clamped to the last one. From -1 it starts loop 0; at the last of
		/// three loops, index 2 stays 2 and nothing restarts. It also clears m_infiniteMode.
		/// </summary>
		public void NextMusicLoop ()
		{
			m_infiniteMode = false;

			int musicLoopIndex = Mathf.Clamp (m_currentMusicLoop + 1, 0, m_musicLoops.Length - 1);

			if (musicLoopIndex != m_currentMusicLoop) {
				var clip = m_musicLoops [musicLoopIndex];
				m_gameplayMusicSource.clip = clip;
				m_currentMusicLoop = musicLoopIndex;
				m_gameplayMusicSource.Play ();
				m_currentMusicLoopLength = clip.length;
			}
		}

		public void PlaySecretCrateKick ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_secretCrateKick [m_secretCrateKickIndex]);
			m_secretCrateKickIndex++;
			if (m_secretCrateKickIndex >= m_secretCrateKick.Length)
				m_secretCrateKickIndex = 0;
		}

		public void PlaySecretCrateDrop ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_secretCrateDrop);
			m_secretCrateKickIndex = 0;
		}

		public void PlaySecretCrateUnlock ()
		{
			if (AudioListener.pause)
				return;

			// The pause is checked only at call time; the clip plays 0.42 s later even if a pause
			// is set in between.
			LeanTween.delayedCall (0.42f,
				()=>{
					m_genericSource.PlayOneShot (m_secretCrateUnlock);
				});
		}

		public void PlayButtonClickBegin ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_defaultButtonClickBegin);
		}

		public void PlayButtonClickEnd ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_defaultButtonClickEnd);
		}

		public void PlayShopSwitchItem ()
		{
			if (AudioListener.pause || m_shopSwitchItem == null)
				return;
			m_genericSource.PlayOneShot (m_shopSwitchItem);
		}

		public void PlayLocked ()
		{
			if (AudioListener.pause || m_lockedItem == null)
				return;
			m_genericSource.PlayOneShot (m_lockedItem);
		}

		public void PlayDeath ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_defaultDeath);
		}

		/// <summary>
		/// Picks the clip from NailManager's combo length n. While n fits m_defaultHit it plays
		/// m_defaultHit[n - 1], and past that a random m_finalComboHit clip. With three default
		/// clips, combo 2 plays index 1 and combo 4 plays a random final clip. Pitch is reset to 1
		/// on every call.
		/// </summary>
		public void PlayHit ()
		{
			if (AudioListener.pause)
				return;

			m_hammerHitSource.pitch = 1;

			int comboLength = NailManager.Instance.GetComboLength ();

			AudioClip clip = null;

			if (comboLength <= m_defaultHit.Length) {
				clip = m_defaultHit [comboLength - 1];
			} else {
				clip = m_finalComboHit [UnityEngine.Random.Range (0, m_finalComboHit.Length)];
			}

			m_hammerHitSource.PlayOneShot (clip);
		}

		public void PlayScreenshotTaken ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_screenshotTaken);
		}

		public void PlayHitBroken ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_defaultHitBroken [UnityEngine.Random.Range (0, m_defaultHitBroken.Length)]);
		}

		public void PlaySwoosh ()
		{
			if (AudioListener.pause)
				return;
		}

		public void PlayGameplayMusic ()
		{
			if (AudioListener.pause)
				return;
		}

		public void StopGameplayMusic ()
		{

			if (AudioListener.pause)
				return;
			m_gameplayMusicSource.Stop ();
		}

		public void PlayNewRecord ()
		{
			if (AudioListener.pause)
				return;
			m_genericSource.PlayOneShot (m_newRecordGameOver);
		}

		void Update ()
		{
		}
	}
}
