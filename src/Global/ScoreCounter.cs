/*
 * Shows the score in the Text on the same object by adding float increments and redrawing only
 * when the whole-number part changes. Each Add copies the score into PlayerData and can raise the
 * new-record events once between Resets. Init runs lazily from Start or from the first Add.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Global {
	public class ScoreCounter : MonoBehaviour {
		Transform m_transform;
		StringBuilder m_strBuilder;
		Text m_text;
		[SerializeField]
		Text m_bestText;

		float m_value = 0;
		int m_intValue = 0;
		bool m_initialized;
		bool m_hasBeatenRecord;
		int m_bestSinceReset;

		public int GetIntValue ()
		{
			return m_intValue;
		}

		public float GetFloatValue ()
		{
			return m_value;
		}

		void Start ()
		{
			if (!m_initialized)
				Init ();
		}

		public void OnGameOver ()
		{
			m_text.rectTransform.anchoredPosition = new Vector2 (0, -59.3f);
		}

		public void Reset ()
		{
			m_text.text = string.Empty;
			m_text.rectTransform.anchoredPosition = new Vector2 (0, -100.4f);

			m_hasBeatenRecord = false;
			m_intValue = 0;
			m_value = 0;
			m_bestSinceReset = PlayerData.BestScore;

			PlayerData.LatestScore = 0;
			PlayerData.SaveLatestScore ();
		}

		void Init ()
		{
			m_initialized = true;

			m_transform = transform;
			m_strBuilder = new StringBuilder (10, 50);
			m_text = GetComponent<Text> ();
			m_intValue = 0;
			m_value = 0;
			m_bestSinceReset = PlayerData.BestScore;

			m_text.text = string.Empty;
			m_bestText.text = string.Empty;
		}

		public void Add (float value)
		{
			if (!m_initialized)
				Init ();

			m_value += value;

			if (m_value < 0)
				m_value = 0;

			// Truncates toward zero: 2.6 plus 0.7 gives 3.3, which is shown as 3.
			int newInt = (int)m_value;

			if (newInt != m_intValue) {
				m_intValue = newInt;
				m_strBuilder.Remove (0, m_strBuilder.Length);
				m_strBuilder.Append (m_intValue);
				m_text.text = m_strBuilder.ToString ();
			}

			// From here BestScore follows the score, so this branch runs again on each further
			// rise, and m_hasBeatenRecord limits the events to one per run.
			if (m_intValue > PlayerData.BestScore) {
				
				// don't care about the first time playing
				if (!m_hasBeatenRecord && m_bestSinceReset != 0) {
					MenuManager.Instance.OnNewBest ();
					m_hasBeatenRecord = true;
					GameCore.Instance.OnRecordBeaten ();
				}

				PlayerData.BestScore = m_intValue;
			}

			PlayerData.LatestScore = (int)m_value;
		}
	}
}
