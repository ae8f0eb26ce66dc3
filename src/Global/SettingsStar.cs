/*
 * Tapping the star reports its index to SecretColorSwitcher, plays its effect and clip, and
 * punches its scale: up to 1.4 times in 0.1 s, then an elastic return to the original size over
 * 0.9 s.
 */
using UnityEngine;
using Firebase.Analytics;
using System;

namespace Global {
	public class SettingsStar : MonoBehaviour {
		public SecretColorSwitcher colorSwitcher;
		public int index;
		public AudioClip audio;
		public ParticleSystem fx;
		int m_activeTween;
		Vector3 m_originalScale;
		Action m_onScaleInComplete;

		void Awake ()
		{
			m_originalScale = transform.localScale;
			m_onScaleInComplete = new Action (OnScaleInComplete);
		}

		void OnScaleInComplete ()
		{
			m_activeTween = LeanTween.scale (gameObject, m_originalScale, 0.9f).setEase (LeanTweenType.easeOutElastic).id;
		}

		public void OnTriggered ()
		{
			colorSwitcher.OnStarClick (index);
			if (fx != null)
				fx.Play ();
			SFXPlayer.Instance.PlayClipOnGenericSource (audio);
			// Cancelling the tween and snapping back first makes rapid taps restart from the
			// original size instead of building on each other.
			LeanTween.cancel (m_activeTween);
			transform.localScale = m_originalScale;
			m_activeTween = LeanTween.scale (gameObject, m_originalScale * 1.4f, 0.1f).setOnComplete (m_onScaleInComplete).id;

		}
	}
}
