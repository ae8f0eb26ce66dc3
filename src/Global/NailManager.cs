/*
 * Runs the nail stream: it keeps a fixed pool of nail objects, spawns them at the right edge on a
 * timer while the game is playing, and raises the shared world speed that each nail scrolls by.
 * Nails report plunges back here, which updates combo length, level step and score and plays hit
 * effects. Combo nails are timed to land at the end of the current music loop, and spawning can be
 * blocked externally or after the eighth combo nail before the story is completed. StopPlaying
 * eases speed to zero and clears combo state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Global
{
	public class NailManager : MonoBehaviour
	{
		[System.Serializable]
		public class LevelStep
		{
			/// <summary>
			/// The range applies to each delay element in the inspector.
			/// </summary>
			[Range(0.2f, 3.0f)]
			public float[] delays;
		}
		
		[System.Serializable]
		public class Level
		{
			public string name;
			public LevelStep[] steps;
		}
		
		public static NailManager Instance;
		
		private float m_worldSpeed;
		private int m_worldSpeedTweenID;
		
		private int m_comboLength;
		
		[SerializeField]
		private ScoreCounter m_scoreCounter;
		
		[SerializeField]
		private UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration m_aberrationFilter;
		private int m_aberrationTweenID;
		
		[SerializeField]
		private CameraController m_cameraController;
		
		[SerializeField]
		private ParticleSystem m_strikeFX;
		private Transform m_strikeFXTransform;
		
		[SerializeField]
		private ParticleSystem m_sunbornHitFx;
		private Transform m_sunbornHitFxTransform;
		
		[SerializeField]
		private ParticleSystem m_plungeFX;
		private Transform m_plungeFXTransform;
		
		[SerializeField]
		private ParticleSystem m_perfectFX;
		private Transform m_perfectFXTransform;
		
		[SerializeField]
		private ParticleSystem m_comboSwitchFX;
		private Transform m_comboSwitchFXTransform;
		
		[SerializeField]
		private GameObject m_nailPrefab;
		[SerializeField]
		private GameObject m_firstNail;

		[SerializeField]
		private Level[] m_levels;

		private int m_activeLevel = 0;
		private int m_activeLevelStep = 0;
		private int m_activeLevelDelayId = 0;

		[SerializeField]
		private int m_nailPoolCapacity = 4;
		
		private StringBuilder m_strBuilder;
		
		// Object pooling
		private List<GameObject> m_nailsDead;
		/// <summary>
		/// Parallel to m_nailsAlive, holding the same nails' transforms in the same order; KillNail
		/// and SpawnNailAt update both together.
		/// </summary>
		private List<GameObject> m_nailsAlive;
		private List<Transform> m_nailsAliveT;
		
		private float m_untilSpawn;
		private bool m_spawnComboNail = false;
		private float m_sinceLastComboNail;
		/// <summary>
		/// Count of combo nails on screen; while it is nonzero, no new combo nail is scheduled.
		/// </summary>
		private int m_aliveComboNails;
		
		private int m_comboNailsSpawned = 0;
		
		private float m_comboNailCooldown = 0f;
		
		private List<float> m_comboNailsTimeAlive;
		
		private bool m_firstSpawnOfInfiniteMode;
		
		private float m_nailHeadWidth = 0.7f;
		
		private int m_nailsPlunged;
		
		private bool m_spawnBlocked;
		
		private System.Action<float> m_onTweenAberrationUpdate;
		private System.Action m_onTweenAberrationFadeInComplete;
		private System.Action m_onTweenAberrationComplete;
		
		public List<Transform> GetAliveNails()
		{
			// Returns the live list itself, so callers see nails added and removed afterwards.
			return m_nailsAliveT;
		}
		
		private void Awake()
		{		
			Instance = this;

			// Nail movement scales Time.deltaTime by 60, matching this target rate.
			Application.targetFrameRate = 60;
			
			m_comboNailsSpawned = 0;
			
			m_comboNailsTimeAlive = new List<float>();
		}

		private void OnApplicationQuit()
		{
		}
		
		/// <summary>
		/// Clears combo length and combo-nail timings, logging each first, and returns level
		/// progress to step 0, delay 0.
		/// </summary>
		public void ResetCombo()
		{
			m_comboLength = 0;

			ComboManager.Instance.OnComboReset();

			for (int i = 0; i < m_comboNailsTimeAlive.Count; i++)
			{
				float timeAlive = m_comboNailsTimeAlive[i];
				Debug.Log(timeAlive);
			}

			m_comboNailsTimeAlive.Clear();

			m_activeLevelStep = 0;
			m_activeLevelDelayId = 0;
		}

		public void ResetCoinCombo()
		{
			// Unlike ResetCombo, this keeps the level step and combo-nail timings.
			m_comboLength = 0;
			ComboManager.Instance.OnCoinComboReset();
		}
		
		public void IncreaseCombo(bool wasComboNail)
		{
			m_comboLength++;

			// Each perfectly hit combo nail advances one level step and restarts its delay index.
			if (wasComboNail)
			{
				m_activeLevelStep++;
				m_activeLevelDelayId = 0;
				MenuManager.Instance.UpdateLevelsUI();
			}

			PlayerData.LongestCombo = Mathf.Max(PlayerData.LongestCombo, m_comboLength);
			
			ComboManager.Instance.OnComboIncreased(wasComboNail);
		}
		
		public int GetComboLength()
		{
			return m_comboLength;
		}
		
		public float GetWorldSpeed()
		{
			return m_worldSpeed;
		}

		public void SetWorldSpeed(float value)
		{
			m_worldSpeed = value;
		}
		
		public void StartPlaying()
		{
			m_worldSpeed = 0.125f;
		}
		
		public void StopPlaying()
		{
			ResetCombo();
			
			m_spawnComboNail = false;
			
			m_aliveComboNails = 0;
			
			// Cancels every tween on this object, including the aberration tween, before starting
			// a 1.1 s ease from the current speed down to 0.
			LeanTween.cancel(this.gameObject);
			LeanTween.cancel(this.gameObject, m_worldSpeedTweenID);
			
			m_worldSpeedTweenID = LeanTween.value(this.gameObject, (float speed) =>
			                                      {
				m_worldSpeed = speed;
			},
			                                      m_worldSpeed, 0, 1.1f).setEase(LeanTweenType.easeOutCirc).id;
			
			
			// Chromatic aberration cleansing
			LeanTween.cancel(this.gameObject, m_aberrationTweenID);
			m_aberrationFilter.chromaticAberration = 0f;
			m_aberrationFilter.enabled = false;
			
			// Reset comboNailSpawning
			m_comboNailsSpawned = 0;
		}
		
		public int GetNailsPlunged()
		{
			return m_nailsPlunged;
		}
		
		public void OnNailPlunged(Nail plungedNail)
		{
			// A coin riding on the nail is collected and pooled as soon as the nail is plunged,
			// full or broken.
			if (plungedNail.attachedCoin)
			{
				CoinManager.Instance.OnCoinCollected(plungedNail.attachedCoin.GetComponent<Coin>(), true);
				CoinManager.Instance.KillCoin(plungedNail.attachedCoin);
				plungedNail.attachedCoin = null;
			}
			
			GameCore.Instance.OnNailPlunged();
			
			m_nailsPlunged++;
			
			Vector3 headPos = plungedNail.GetHeadPosition();
			
			m_strikeFXTransform.position = headPos;
			m_strikeFX.Play();
			
			if (plungedNail.IsComboNail())
			{
				m_aliveComboNails--;
				
				// Clamped so an extra decrement cannot leave the count negative, which would block
				// combo scheduling.
				if (m_aliveComboNails < 0)
				{
					m_aliveComboNails = 0;
				}
				
				float timeAlive = plungedNail.GetTimeAlive();
				m_comboNailsTimeAlive.Add(timeAlive);
			}

			// The score adds the current combo length, with a minimum of 1.
			int addition = m_comboLength;
			
			if (m_comboLength == 0)
			{
				addition = 1;
			}

			m_scoreCounter.Add(addition);
			m_scoreCounter.gameObject.SetActive(true);
		}

		public void OnRestart()
		{
			m_nailsPlunged = 0;
		}

		public void OnNailFullyPlunged(Nail plungedNail)
		{
			if (plungedNail.IsComboNail())
			{
				// Uses the strike effect's x, which OnNailPlunged just moved to this head, with a
				// fixed y for the combo-switch effect.
				Vector3 pos = m_strikeFXTransform.position;
				pos.y = -0.7599988f;
				m_comboSwitchFXTransform.position = pos;
				m_comboSwitchFX.Play();
			}
			
			if (!m_optimized)
			{
				if (m_onTweenAberrationUpdate == null)
				{
					m_onTweenAberrationUpdate = (float value) =>
					{
						m_aberrationFilter.chromaticAberration = value;
					};
				}
				
				if (m_onTweenAberrationComplete == null)
				{
					m_onTweenAberrationComplete = () =>
					{
						m_aberrationFilter.enabled = false;
					};
				}
				
				if (m_onTweenAberrationFadeInComplete == null)
				{
					m_onTweenAberrationFadeInComplete = () =>
					{
						m_aberrationTweenID = LeanTween.value(this.gameObject, m_onTweenAberrationUpdate, m_aberrationFilter.chromaticAberration, 0f, 0.2f).setOnComplete(m_onTweenAberrationComplete).id;
					};
				}
				m_aberrationFilter.enabled = true;
				LeanTween.cancel(this.gameObject, m_aberrationTweenID);
				
				m_aberrationTweenID = LeanTween.value(this.gameObject, m_onTweenAberrationUpdate, m_aberrationFilter.chromaticAberration, 20f, 0.02f).setOnComplete(m_onTweenAberrationFadeInComplete).id;
			}
			
			m_plungeFXTransform.position = plungedNail.GetHeadPosition();
			m_plungeFX.Play();
			
			StartCoroutine(m_cameraController.ShakeCoroutine());
		}
		
		public void KillNail(GameObject nail)
		{
			nail.SetActive(false);
			
			m_nailsAlive.Remove(nail);
			m_nailsAliveT.Remove(nail.transform);
			m_nailsDead.Add(nail);
		}
		public void KillAllNails()
		{
			// The count is taken first and index 0 is always used because KillNail removes that
			// nail from the list on each pass.
			for (int count = m_nailsAlive.Count, j = 0; j < count; j++)
			{
				this.KillNail(m_nailsAlive[0]);
			}
		}
		
		public GameObject SpawnFirstNail()
		{
			return this.SpawnNailAt(new Vector3(-1.06f, -1.77f, 0), false);
		}
		
		/// <summary>
		/// Takes the first dead nail, so the pool must hold one, since an empty m_nailsDead throws;
		/// the pending m_spawnComboNail flag is consumed by this spawn.
		/// </summary>
		private GameObject SpawnNailAt(Vector3 position, bool reportToCoinManager)
		{
			// After eight combo nails with the story completed, further combo flags are dropped.
			if (m_spawnComboNail && m_comboNailsSpawned > 7 && PlayerData.StoryCompleted)
			{
				m_spawnComboNail = false;
			}
			
			if (m_spawnComboNail)
			{
				m_comboNailsSpawned++;
				
				// If the story is not completed, the eighth combo nail blocks all spawning until
				// SetSpawnBlocked(false); otherwise it makes the next gap the longer 5.5 s pause.
				if (m_comboNailsSpawned == 8)
				{
					if (!PlayerData.StoryCompleted)
					{
						m_spawnBlocked = true;
					}
					else
					{
						m_firstSpawnOfInfiniteMode = true;
					}
				}
			}
			
			GameObject nail = m_nailsDead[0];
			m_nailsDead.RemoveAt(0);
			
			nail.transform.position = position;
			
			Nail nailScript = nail.GetComponent<Nail>();
			nailScript.SetComboNail(m_spawnComboNail);
			
			if (m_spawnComboNail)
			{
				m_aliveComboNails++;
			}

			m_spawnComboNail = false;
			
			m_nailHeadWidth -= 0.01f;
			if (m_nailHeadWidth < 0.5f)
			{
				m_nailHeadWidth = 0.3f;
			}
			
			nail.SetActive(true);
			
			m_nailsAlive.Add(nail);
			m_nailsAliveT.Add(nail.transform);
			
			if (reportToCoinManager)
			{
				CoinManager.Instance.OnNailSpawn(nailScript, nailScript.GetHeadPosition());
			}
			
			return nail;
		}
		
		public void SetSpawnBlocked(bool value)
		{
			m_spawnBlocked = value;
		}
		
		private bool m_optimized = true;
		
		private void Start()
		{
			m_optimized = true;
			
			m_aberrationFilter.enabled = false;
			
			m_strBuilder = new StringBuilder(5, 10);
			
			m_strikeFXTransform = m_strikeFX.transform;
			m_plungeFXTransform = m_plungeFX.transform;
			m_perfectFXTransform = m_perfectFX.transform;
			m_comboSwitchFXTransform = m_comboSwitchFX.transform;
			
			m_nailsDead = new List<GameObject>();
			m_nailsAlive = new List<GameObject>();
			m_nailsAliveT = new List<Transform>();
			
			// A scene-placed first nail counts as alive but was never in the dead list.
			if (m_firstNail != null)
			{
				m_nailsAlive.Add(m_firstNail);
				m_nailsAliveT.Add(m_firstNail.transform);
			}
			
			// The pool is fixed at m_nailPoolCapacity (default 4); no nails are created outside
			// Start.
			for (int i = 0; i < m_nailPoolCapacity; i ++)
			{
				Vector3 pos = Vector3.zero;
				GameObject nail = Instantiate<GameObject>(m_nailPrefab, pos, Quaternion.identity);
				nail.SetActive(false);
				
				m_nailsDead.Add(nail);
			}
			
			// The first spawn comes one second after play starts.
			m_untilSpawn = 1f;

			if (m_levels != null)
			{
			}
		}
		
		private void OnGUI()
		{
		}
		
		private void Update()
		{
			if (GameCore.Instance.IsPlaying())
			{
				m_untilSpawn -= Time.deltaTime;
				
				// From StartPlaying's 0.125, speed gains 0.00135 per second and reaches 0.22 after
				// about 70 s; it then jumps to 0.24 and, staying above 0.22, is held there.
				m_worldSpeed += Time.deltaTime * 0.00135f;
				
				m_sinceLastComboNail += Time.deltaTime;
				
				if (m_comboNailCooldown > 0f)
				{
					m_comboNailCooldown -= Time.deltaTime;
				}
				
				if (m_worldSpeed >= 0.22f)
				{
					m_worldSpeed = 0.24f;
				}
				
				if (m_untilSpawn <= 0 && !m_spawnBlocked)
				{
					// Spawns at x = 6, then decides the delay and the type of the next spawn.
					SpawnNailAt(new Vector3(6f, -1.77f, 0), true);
					
					float remainder = SFXPlayer.Instance.GetLoopRemainder(true);
					
					// A combo nail is queued when the music loop ends within 1.7 s, a loop is
					// active and no combo nail is alive; the next spawn is then delayed by exactly
					// that remainder so it appears as the loop ends.
					bool spawnCombo = remainder <= 1.7f && SFXPlayer.Instance.GetCurrentLoopIndex() != -1 && m_aliveComboNails == 0;
					
					if (spawnCombo)
					{
						m_untilSpawn = remainder;
						m_sinceLastComboNail = 0f;
						m_spawnComboNail = true;
					}
					else
					{
						if (m_firstSpawnOfInfiniteMode)
						{
							m_untilSpawn = 5.5f;
							m_firstSpawnOfInfiniteMode = false;
						}
						else if (Random.Range(0f, 100f) < 20f)
						{
							m_untilSpawn = Random.Range(0.3f, 0.6f);
						}
						else
						{
							m_untilSpawn = Random.Range(0.3f, 1.2f);
						}
						
						m_spawnComboNail = false;
					}
				}
			}
		}
	}
}
