/*
 * A pooled nail that scrolls left every frame at the shared world speed and reacts to being
 * struck. Plunge picks a full or broken outcome once per life, moves the nail down, swaps visuals
 * and notifies NailManager and the coin, combo and sound singletons. OnEnable resets all per-life
 * state because NailManager reuses nails by toggling them active. A combo nail also steers toward
 * the point it should reach as the music loop ends.
 */
using UnityEngine;

namespace Global
{
	public class Nail : MonoBehaviour
	{
		/// <summary>
		/// Negative means not yet plunged; Plunge treats any other value as already struck.
		/// </summary>
		public enum PlungeType
		{
			Negative,
			LeftBroken,
			RightBroken,
			Full,
		}

		private SpriteRenderer m_spriteRenderer;
		[SerializeField]
		private Transform m_headTransform;
		[SerializeField]
		private SpriteRenderer m_headRenderer;
		[SerializeField]
		private Sprite m_defaultSprite;
		[SerializeField]
		private Sprite m_brokenLeft;
		[SerializeField]
		private Vector3 m_brokenLeftHeadPos;
		[SerializeField]
		private Vector3 m_brokenLeftHeadAngles;
		[SerializeField]
		private Sprite m_brokenRight;
		[SerializeField]
		private Vector3 m_brokenRightHeadPos;
		[SerializeField]
		private Vector3 m_brokenRightHeadAngles;
		[SerializeField]
		private ParticleSystem m_perfectHitFX;
		
		private System.Action<Color> m_setColorAction;
		
		private bool m_comboNail = false;
		/// <summary>
		/// Smallest music-loop remainder seen so far; float.MaxValue means none yet, so the first
		/// reading always counts.
		/// </summary>
		private float m_lastRemainder = float.MaxValue;
		private PlungeType m_plunged = PlungeType.Negative;
		private BoxCollider2D m_collider;
		private Transform m_transform;
		private float m_timeAlive;
		
		private int m_colorTweenID = -1;
		
		public GameObject attachedCoin;

		[SerializeField]
		private float m_lowestY = -3.32f;

		public float GetTimeAlive()
		{
			return m_timeAlive;
		}

		public Nail.PlungeType GetPlungeType()
		{
			return m_plunged;
		}

		public Vector3 GetHeadPosition()
		{
			// The collider offset marks the head, so this converts it to world space using the
			// transform as it is at the moment of the call.
			return m_transform.TransformPoint(m_collider.offset);
		}

		public bool IsComboNail()
		{
			return m_comboNail;
		}

		public void SetComboNail(bool value)
		{
			m_comboNail = value;

			// Restarting remainder tracking lets a newly flagged combo nail steer from its first
			// frame; combo heads are tinted yellow, others black.
			if (value)
			{
				m_lastRemainder = float.MaxValue;
				m_headRenderer.color = new Color32(255, 251, 116, 255);
			}
			else
			{
				m_headRenderer.color = Color.black;
			}
		}

		private void Start()
		{
			m_setColorAction = new System.Action<Color>(SetColorAction);
		}

		public void SetHeadWidth(float width)
		{
			// Collider width and head x scale are set to the same value so the hittable area
			// matches what is drawn.
			Vector2 size = m_collider.size;
			size.x = width;
			m_collider.size = size;

			Vector3 headScale = m_headTransform.localScale;
			headScale.x = width;
			m_headTransform.localScale = headScale;
		}
		
		private void OnEnable()
		{
			// Pooled nails are reused, so each enable clears leftover effects and restores the
			// unplunged sprite, head pose, color and collider; components are fetched once and
			// cached.
			m_perfectHitFX.Clear();
			if (m_collider == null)
			{ 
				m_collider = this.GetComponent<BoxCollider2D>();
			}

			if (m_spriteRenderer == null)
			{ 
				m_spriteRenderer = this.GetComponent<SpriteRenderer>();
			}

			if (m_transform == null)
			{
				m_transform = this.transform;
			}
			
			m_spriteRenderer.color = Color.black;
			m_spriteRenderer.sprite = m_defaultSprite;
			m_plunged = PlungeType.Negative;
			m_lastRemainder = float.MaxValue;
			m_headTransform.localPosition = new Vector3(0, 0.955f, 0);
			m_headTransform.localRotation = Quaternion.identity;
			m_collider.enabled = true;
			
			m_timeAlive = 0f;
		}
		
		private void OnDisable()
		{
			attachedCoin = null;
			
			if (m_colorTweenID != -1)
			{
				LeanTween.cancel(this.gameObject, m_colorTweenID);
				m_colorTweenID = -1;
			}
		}
		
		private void SetColorAction(Color c)
		{
			m_spriteRenderer.color = c;
		}
		
		public void Plunge(PlungeType type)
		{
			// Only the first plunge of a life counts; disabling the collider stops further hits
			// from registering.
			if (m_plunged != PlungeType.Negative)
			{
				return;
			}
			else
			{
				m_collider.enabled = false;
			}

			// Combo nails, and any hit outside active play, are always treated as perfect.
			if (m_comboNail || !GameCore.Instance.IsPlaying())
			{
				type = PlungeType.Full;
			}

			GameCore.NailsInOneRun++;
			
			m_plunged = type;
			
			Vector3 pos = m_transform.position;
			
			if (type == PlungeType.Full)
			{
				m_perfectHitFX.Play();

				if (m_colorTweenID != -1)
				{
					LeanTween.cancel(this.gameObject, m_colorTweenID);
					m_colorTweenID = -1;
				}

				NailManager.Instance.IncreaseCombo(m_comboNail);
				
				// Multiplying endColor by 0.9 scales all four channels including alpha, so over
				// 0.5 s the sprite darkens and turns slightly transparent.
				pos.y = m_lowestY;
				Color endColor = ComboManager.Instance.GetPlungedNailColor();
				m_spriteRenderer.color = endColor;
				
				m_colorTweenID = LeanTween.value(this.gameObject, m_setColorAction, endColor, endColor * 0.9f, 0.5f).setEase(LeanTweenType.easeInCubic).id;

				// These head positions are read before the new y is applied below, so the coin and
				// effect managers get the pre-plunge head point.
				CmbFxManager.Instance.OnNailFullyPlunged(this.GetHeadPosition());
				
				CoinManager.Instance.OnNailFullyPlunged(this.GetHeadPosition());
				
				CoinManager.Instance.OnNailPlunged(true, this.GetHeadPosition());
				
				SFXPlayer.Instance.PlayHit();
			}
			else if (type == PlungeType.LeftBroken)
			{
				SFXPlayer.Instance.PlayHitBroken();
				
				m_spriteRenderer.sprite = m_brokenLeft;
				m_headTransform.localPosition = m_brokenLeftHeadPos;
				m_headTransform.localEulerAngles = m_brokenLeftHeadAngles;
				
				pos.y = -2.23f;
				NailManager.Instance.ResetCoinCombo();
				
				CoinManager.Instance.OnNailPlunged(false, this.GetHeadPosition());
			}
			else if (type == PlungeType.RightBroken)
			{
				SFXPlayer.Instance.PlayHitBroken();
				
				m_spriteRenderer.sprite = m_brokenRight;
				m_headTransform.localPosition = m_brokenRightHeadPos;
				m_headTransform.localEulerAngles = m_brokenRightHeadAngles;
				
				pos.y = -2.23f;
				NailManager.Instance.ResetCoinCombo();
				
				CoinManager.Instance.OnNailPlunged(false, this.GetHeadPosition());
			}
			
			m_transform.position = pos;
			
			// Runs after IncreaseCombo or ResetCoinCombo above, so scoring uses the updated combo:
			// with a combo of 3, a full plunge scores +4 and a broken one +1.
			NailManager.Instance.OnNailPlunged(this);
			
			if (type == PlungeType.Full)
			{
				NailManager.Instance.OnNailFullyPlunged(this);
			}
		}
		
		private void Update()
		{
			Vector3 pos = m_transform.position;

			// Speed is measured per 1/60 s: at 0.125 the nail moves 7.5 units per second at any
			// frame rate.
			float deltaTimeDynamic = Time.deltaTime * 60f;
			
			m_timeAlive += Time.deltaTime;
			
			float speed = NailManager.Instance.GetWorldSpeed();
			
			if (m_comboNail)
			{
				float remainder = SFXPlayer.Instance.GetLoopRemainder(false);
				
				// While the loop remainder keeps shrinking, the nail is pulled toward the x from
				// which it would reach -0.95 exactly as the loop ends; once the loop wraps, the
				// remainder exceeds the stored minimum and the nail just scrolls.
				if (remainder < m_lastRemainder)
				{
					m_lastRemainder = remainder;

					// Example: 1 s left at speed 0.125 gives -0.95 + 1 * 7.5 = 6.55.
					float distanceWhereWeStop = -0.95f + (m_lastRemainder * (Mathf.Abs(speed) * 60f));

					pos.x -= speed * deltaTimeDynamic;
					
					if (distanceWhereWeStop < pos.x)
					{
						// The lerp factor is 0.5 per frame at 60 fps, so a nail right of the
						// target closes half the gap each frame.
						pos.x = Mathf.Lerp(pos.x, distanceWhereWeStop, Time.deltaTime * 60f * 0.5f);
					}
				}
				else
				{
					pos.x -= speed * deltaTimeDynamic;
				}
			}
			else
			{
				pos.x -= speed * deltaTimeDynamic;
			}
			
			m_transform.position = pos;

			if (pos.x < -5)
			{
				NailManager.Instance.KillNail(this.gameObject);
			}

			// An unplunged nail passing x = -2 during play ends the run, except while the story
			// ending is shown.
			if (pos.x < -2 && m_plunged == PlungeType.Negative && GameCore.Instance.IsPlaying() && !ComboManager.Instance.IsShowingEndingOfStory())
			{
				GameCore.Instance.OnFailure(GameCore.FailureReason.MissedNail);
			}
		}
	}
}
