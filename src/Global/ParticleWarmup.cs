/*
 * Plays every assigned particle system once on Awake, then stops and clears them at the end of
 * that frame, skipping null slots.
 */
using UnityEngine;
using System.Collections;

namespace Global
{
	public class ParticleWarmup : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem[] m_particleSystems;

		private void Awake()
		{
			for (int i = 0; i < m_particleSystems.Length; i++)
			{
				if (m_particleSystems[i] == null)
				{
					continue;
				}

				m_particleSystems[i].Play();
			}

			StartCoroutine(ClearParticles());
		}

		private IEnumerator ClearParticles()
		{
			// Waiting for the end of the frame lets them run one frame before being emptied.
			yield return new WaitForEndOfFrame();

			for (int i = 0; i < m_particleSystems.Length; i++)
			{
				if (m_particleSystems[i] == null)
				{
					continue;
				}

				m_particleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			}
		}
	}
}
