/*
 * Runs the reward crate on the game-over screen. Each tap kicks it with alternating animations,
 * and the fourth kick opens it if the coin balance covers the cost. Opening unlocks a random
 * locked skin, deducts the coins and schedules that skin for the next restart. After a delay,
 * UnlockRandomItemAnim reveals the item if the game is still over. OnEnable resets the kick state
 * and the cost label each time the crate is shown, using the label animation that Awake cached.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Firebase.Analytics;
using System.Text;
using UTUtils;

namespace Global {
	public class SecretCrate : MonoBehaviour {
		[SerializeField]
		Animator m_animator;
		[SerializeField]
		ParticleSystem m_hitFX;
		[SerializeField]
		ParticleSystem m_unlockPlanksFX;
		[SerializeField]
		GameObject m_unlockedItem;
		[SerializeField]
		SpriteRenderer m_unlockedItemSprite;
		[SerializeField]
		Animation m_unlockedItemFlash;
		[SerializeField]
		ShopContainer m_shopContainer;
		[SerializeField]
		CoinCounter m_coinCounter;
		[SerializeField]
		TextMesh m_costLabel;
		[SerializeField]
		GameObject m_coinIcon;
		[SerializeField]
		GameObject m_hammerIcon;
		[SerializeField]
		GameObject m_canvasUI;
		[SerializeField]
		Text m_coinsToGoLabel;
		Animation m_coinsToGoLabelAnim;

		ShopContainer.HammerSkin m_unlockedSkin;
		StringBuilder m_strBuilder;
		int m_kickCount;
		bool m_opened;
		bool m_kickLeft;

		int m_cost;

		public static int GetCurrentCost ()
		{
			return 200;
		}

		public static bool CanPurchaseOne ()
		{
			return PlayerData.CoinBalance >= GetCurrentCost ();
		}

		public void OnAnimFloatStart ()
		{
		}

		public void OnRestart ()
		{
			m_coinsToGoLabel.gameObject.SetActive (false);
		}

		void OnEnable ()
		{
			m_kickCount = 0;
			m_opened = false;
			m_kickLeft = false;

			if (m_strBuilder == null)
				m_strBuilder = new StringBuilder (15, 40);
			
			m_cost = GetCurrentCost ();
			m_strBuilder.Remove (0, m_strBuilder.Length);
			m_coinsToGoLabel.text = string.Empty;

			m_canvasUI.SetActive (false);

			// A positive cost shows the number with a coin icon; otherwise it shows the localized
			// free text with a hammer icon.
			if (m_cost > 0) {
				m_strBuilder.Append (m_cost);
				m_coinIcon.SetActive (true);
				m_hammerIcon.SetActive (false);
			} else {
				m_strBuilder.Append (SimpleLocalization.GetLocalized (SimpleLocalization.Phrase.Free));
				m_coinIcon.SetActive (false);
				m_hammerIcon.SetActive (true);
			}

			m_costLabel.text = m_strBuilder.ToString ();

			// The pulsing label appears only when the player can afford the crate, and its alpha
			// is forced back to 1.
			if (PlayerData.CoinBalance >= m_cost) {
				m_coinsToGoLabelAnim.enabled = true;
				var color = m_coinsToGoLabel.color;
				color.a = 1;
				m_coinsToGoLabel.color = color;
				m_coinsToGoLabel.gameObject.SetActive (true);
			} else {
				m_coinsToGoLabel.gameObject.SetActive (false);
			}

			FirebaseAnalytics.LogEvent ("Offering_Chest");
		}

		public void OnShowingFinger ()
		{
			StartCoroutine (ShowFingerCo ());
		}

		IEnumerator ShowFingerCo ()
		{
			// Waits until the end of the current frame before showing the finger.
			yield return new WaitForEndOfFrame ();
			BonusManagerUI.Instance.ShowFinger ();
		}

		public void OnSecretCrateDrop ()
		{
			SFXPlayer.Instance.PlaySecretCrateDrop ();
		}


		void Awake ()
		{
			m_coinsToGoLabelAnim = m_coinsToGoLabel.GetComponent<Animation> ();
			// Needs an animation state with exactly this name on the label; otherwise the lookup
			// returns null and setting the speed throws.
			m_coinsToGoLabelAnim ["Label Pulse Fast"].speed = 4;
			m_coinsToGoLabel.gameObject.SetActive (false);
		}

		void Start ()
		{
			m_unlockedItem.SetActive (false);
		}

		/// <summary>
		/// Only presents the purchase already made in OnMouseDown. If the game has left the
		/// game-over state when the delay ends, nothing is shown.
		/// </summary>
		void UnlockRandomItemAnim ()
		{
			if (GameCore.Instance.GetState() == GameCore.GameState.GameOver) {

				MenuManager.Instance.ShowGameOverButtons ();
				MenuManager.Instance.OnGameOverCrateOpen ();

				m_coinIcon.SetActive (false);
				m_hammerIcon.SetActive (false);

				m_unlockPlanksFX.Play ();

				m_unlockedItem.gameObject.SetActive (true);

				m_coinsToGoLabelAnim.enabled = false;
				var color = m_coinsToGoLabel.color;
				color.a = 1;

				m_coinsToGoLabel.color = color;
				m_coinsToGoLabel.text = string.Empty;
				m_coinsToGoLabel.gameObject.SetActive (true);

				m_canvasUI.SetActive (true);

				m_unlockedItemFlash.Play (UnityEngine.PlayMode.StopAll);
				m_coinCounter.TweenUpdate	(1);

				PlayerData.SaveBalance ();

				MenuManager.Instance.TakeScreenshot(1.5f);

				LeanTween.delayedCall (2.5f,
					() => {
						if (GameCore.Instance.GetState() == GameCore.GameState.GameOver) {
							SocialAction.RequestAppReview ();
						}
					});

				// When the game-over menu was skipped, it is brought back 3 s after the reveal.
				if (MenuManager.Instance.skippedGameOverMenu) {
					LeanTween.delayedCall (3,
						() => {

							MenuManager.Instance.OnReadyToShowGameOverMenu (false);
						});
				}
			}

		}

		void OnMouseDown ()
		{
			// The sound and hit effect play on every tap, even after the crate has opened.
			SFXPlayer.Instance.PlaySecretCrateKick ();
			var cam = Camera.main;
			if (cam != null) {
				var pos = cam.ScreenToWorldPoint (Input.mousePosition);
				pos.z = -1.46f;
				this.m_hitFX.transform.position = pos;
				m_hitFX.Play ();
			}


			if (!m_opened) {
				if (m_kickLeft)
					m_animator.Play ("Kick Left", 0, 0);
				else
					m_animator.Play ("Kick Right", 0, 0);

				m_kickLeft = !m_kickLeft;
				m_kickCount++;


				// This checks for exactly the fourth kick. A player who cannot pay at that point
				// cannot open the crate with later kicks until OnEnable resets the count.
				if (m_kickCount == 4 && PlayerData.CoinBalance >= m_cost) {

					BonusManagerUI.Instance.HideFinger (true);
					MenuManager.Instance.HideGameOverButtons ();

					m_opened = true;
					m_animator.Play ("Opening", 0, 0);
					SFXPlayer.Instance.PlaySecretCrateUnlock ();
					m_unlockedSkin = m_shopContainer.UnlockRandomLockedItem ();
					m_unlockedItemSprite.sprite = m_unlockedSkin.sprite;

					GameCore.Instance.ScheduleSkinChangeOnRestart (m_unlockedSkin.uid);

					m_coinCounter.Add (-m_cost, false);
					PlayerData.CratesUnlocked++;
					PlayerData.SaveCratesUnlocked ();

					LeanTween.delayedCall (2.71f, 
						()=>{
						UnlockRandomItemAnim();
					});
				}

			}
		}
	}
}
