/*
 * Tracks a combo of nails and escalates the scene's look and sound as the count of counted nails
 * grows, then tears it all down when the combo resets. OnComboIncreased moves through fixed
 * stages: the background wave material brightens and sweeps at 2 and 3, back stars start at 3, a
 * sunrise animation runs from 4 to 7, the hammer turns angry at 6, a screen-edge object appears at
 * 8, and story mode ends at 9. Update eases the wave material's color and additive strength toward
 * the targets these stages set, so most changes fade in rather than snap. OnComboReset and
 * OnRestart return the scene to its idle state.
 */
using UnityEngine;

namespace Global
{
    public class ComboManager : MonoBehaviour
    {
        public static ComboManager Instance;
        [SerializeField]
        GameObject m_getAsFarLabel;

        float m_rightEdgeX; // Assuming left edge has the same abs value

        // General combo data
        int m_comboLength; // Len of the combo of nails
        /// <summary>
        /// Count of counted nails, which drives every stage; m_comboLength grows on every
        /// OnComboIncreased call and is also cleared on its own by OnCoinComboReset.
        /// </summary>
        int m_comboNails; // Num of he combo nails

        [SerializeField] private HammerController m_hammerController;
        [SerializeField] private ParticleSystem m_rollingGiantPS;
        [SerializeField] private Animator m_sunrise;
        [SerializeField] private Transform m_sunTransform;
        [SerializeField] private ParticleSystem m_sunDeathFX;

        bool m_sunIsRising;
        /// <summary>
        /// Counts only while the sun is up; OnComboReset uses it to play the sun's death effect
        /// only after the sun has been visible for at least 1 second.
        /// </summary>
        float m_timeSinceSunrise;

        [SerializeField] private ParticleSystem m_sunBoostFX;
        Transform m_sunBoostFXTransform;

        [SerializeField] private Transform m_step10_RScrEdge;

        [SerializeField] private Material m_backWaveMat;
        [SerializeField] private Color m_backWaveMatTargetColor;
        [SerializeField] private Color m_backWaveMatTargetColorPulse;
        /// <summary>
        /// Color that Update eases the material toward; colors set directly on the material
        /// elsewhere fade back toward it.
        /// </summary>
        Color m_backWaveMatColor;

        float m_backWaveAddMult;
        /// <summary>
        /// Target for _AddMult: 0.1 from two counted nails on, and 0 after a reset.
        /// </summary>
        float m_backWaveAddMultTarget;

        [SerializeField] private ParticleSystem m_comboBackStars;

        int m_propertyColorID;
        int m_propertyAddMultID;
        int m_propertyAddPosXID;

        bool m_storyMode;

        /// <summary>
        /// Created once and reused by every sweep tween; it writes the band's x offset into the
        /// material.
        /// </summary>
        System.Action<float> m_backWaveAddMoveAction;

        bool m_showingEndingOfStory = false;

        void Awake()
        {
            Instance = this;
            m_step10_RScrEdge.gameObject.SetActive(false);

            m_backWaveMat.color = Color.black;

            m_sunrise.gameObject.SetActive(false);

            // World point at the right edge of the view (viewport x = 1) on the near clip plane;
            // the stars are placed 0.3 units past it, off screen.
            Vector3 viewportEdge = Camera.main.ViewportToWorldPoint(new Vector3(1, 0, Camera.main.nearClipPlane));
            Vector3 pos = m_comboBackStars.transform.position;
            pos.x = viewportEdge.x + 0.3f;
            m_rightEdgeX = viewportEdge.x;
            m_comboBackStars.transform.position = pos;

            m_sunBoostFXTransform = m_sunBoostFX.transform;

            // Property IDs are looked up once here so the per-frame calls in Update avoid string
            // lookups.
            m_propertyColorID = Shader.PropertyToID("_Color");
            m_propertyAddMultID = Shader.PropertyToID("_AddMult");
            m_propertyAddPosXID = Shader.PropertyToID("_AddX");

            m_backWaveMat.SetFloat(m_propertyAddMultID, 0);
        }

        public bool IsShowingEndingOfStory()
        {
            return m_showingEndingOfStory;
        }

        public void OnRestart()
        {
            m_sunDeathFX.Clear();
            m_comboBackStars.Clear();

            m_showingEndingOfStory = false;
            m_hammerController.SetControlsBlocked(false);
            // Undoes the blocking set when the story ending began.
            NailManager.Instance.SetSpawnBlocked(false);

            m_getAsFarLabel.SetActive(false);
        }

        void UpdateBackWaveColorTarget()
        {
            float lerpKey = 0;
            // A step, not a blend: the target is black at one counted nail or none, and the full
            // target color from two on.
            if (m_comboNails > 1)
            {
                lerpKey = 1;
            }
            m_backWaveMatColor = Color.Lerp(Color.black, m_backWaveMatTargetColor, lerpKey);
        }

        public int GetComboNailsPlunged()
        {
            return m_comboNails;
        }

        public void OnComboReset()
        {
            if (m_sunrise.gameObject.activeSelf)
            {
                // A sun that vanishes within its first second gets no death effect.
                if (m_timeSinceSunrise >= 1)
                {
                    m_sunDeathFX.transform.position = m_sunTransform.position;
                    m_sunDeathFX.Play();
                }
                m_sunrise.playbackTime = 0;
                m_sunrise.gameObject.SetActive(false);
            }
            m_backWaveAddMultTarget = 0;
            m_step10_RScrEdge.gameObject.SetActive(false);
            SFXPlayer.Instance.SetMusicLoop(-1);
            m_comboNails = 0;

            m_timeSinceSunrise = 0;
            m_sunIsRising = false;

            m_comboLength = 0;
            // StopEmittingAndClear also removes particles already alive, so nothing lingers after
            // the reset.
            m_comboBackStars.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            m_sunBoostFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            m_backWaveMatColor = Color.black;
            // Set directly as well as the target so the background goes black at once instead of
            // fading.
            m_backWaveMat.SetColor(m_propertyColorID, Color.black);
        }

        public void OnStoryModeFlashAppeared()
        {
            // Unlike OnComboReset, this plays the death effect whatever the sun's age, and leaves
            // counts and targets as they are.
            m_sunDeathFX.transform.position = m_sunTransform.position;
            m_sunDeathFX.Play();

            m_step10_RScrEdge.gameObject.SetActive(false);
            m_sunBoostFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            m_sunrise.playbackTime = 0;
            m_sunrise.gameObject.SetActive(false);
        }

        public void OnCoinComboReset()
        {
            m_comboLength = 0;
        }

        public void OnComboIncreased(bool wasComboNail)
        {
            m_comboLength++;
            // A plain nail can only start a combo; after that only combo nails raise the count,
            // while the length above grows either way.
            if (wasComboNail || m_comboNails == 0)
            {
                // The palette changes from the second counted nail on, not on the first.
                if (m_comboNails >= 1)
                {
                    GameColor.ChangeColorToRandom();
                }
                m_comboNails++;
                PlayerData.RecentComboNails = m_comboNails;
                // The best count is saved only when it is beaten.
                if (PlayerData.MaxComboNails < m_comboNails)
                {
                    PlayerData.MaxComboNails = m_comboNails;
                    PlayerData.SaveMaxComboNails();
                }

                if (m_comboNails == 6)
                {
                    m_hammerController.OnBecameAngry();
                }
                // Counts 1 to 8 each step the music forward; above 9 neither branch runs and only
                // the visual checks below apply.
                if (m_comboNails < 9)
                {
                    SFXPlayer.Instance.NextMusicLoop();
                }
                else if (m_comboNails == 9)
                {
                    // End of story mode
                    if (!PlayerData.StoryCompleted)
                    {
                        m_showingEndingOfStory = true;

                        LeanTween.delayedCall(2.666666f, () =>
                        {
                            SFXPlayer.Instance.PlaySunbornUnlock();
                        });

                        SFXPlayer.Instance.PlayStoryModeEnding();

                        m_hammerController.SetControlsBlocked(true);
                        NailManager.Instance.SetSpawnBlocked(true);

                        MenuManager.Instance.OnStoryModeFinished();

                        m_backWaveMat.SetColor(m_propertyColorID, Color.black);
                        m_backWaveMatColor = Color.black;
                    }
                    else
                    {
                        SFXPlayer.Instance.PlayStoryModeEnding();
                        SFXPlayer.Instance.PlayInfiniteModeLoop();

                        MenuManager.Instance.OnStoryModeFinished();

                        m_getAsFarLabel.SetActive(true);
                    }

                    // Count 9 skips the stage checks and UpdateBackWaveColorTarget, so the wave
                    // target stays whatever was last set.
                    return;
                }

                if (m_comboNails == 2)
                {
                    m_backWaveAddMultTarget = 0.1f;
                    if (m_backWaveAddMoveAction == null)
                    {
                        m_backWaveAddMoveAction = (float value) =>
                        {
                            m_backWaveMat.SetFloat(m_propertyAddPosXID, value);
                        };
                    }
                    // The band starts at twice the edge distance to the right and sweeps to 1.5
                    // times that on the left; with the edge at x = 3 it goes from 6 to -9. Four
                    // 0.3 s sweeps are queued, at 0.5, 2.37, 4.8 and 7.2 s.
                    float from = m_rightEdgeX * 2;
                    float to = -from * 1.5f;
                    m_backWaveMat.SetFloat(m_propertyAddPosXID, from);
                    LeanTween.value(gameObject, m_backWaveAddMoveAction, from, to, 0.3f).setDelay(0.5f);
                    LeanTween.value(gameObject, m_backWaveAddMoveAction, from, to, 0.3f).setDelay(2.37f);
                    LeanTween.value(gameObject, m_backWaveAddMoveAction, from, to, 0.3f).setDelay(4.8f);
                    LeanTween.value(gameObject, m_backWaveAddMoveAction, from, to, 0.3f).setDelay(7.2f);
                }
                if (m_comboNails == 3)
                {
                    // Same sweep as at count 2 without the 0.5 s one, plus the back stars and a
                    // color pulse.
                    m_comboBackStars.Play();
                    m_backWaveMat.SetColor(m_propertyColorID, m_backWaveMatTargetColorPulse);
                    m_backWaveAddMultTarget = 0.1f;
                    if (m_backWaveAddMoveAction == null)
                    {
                        m_backWaveAddMoveAction = (float value) =>
                        {
                            m_backWaveMat.SetFloat(m_propertyAddPosXID, value);
                        };
                    }
                    float from = m_rightEdgeX * 2;
                    float to = -from * 1.5f;
                    m_backWaveMat.SetFloat(m_propertyAddPosXID, from);
                    LeanTween.value(gameObject, m_backWaveAddMoveAction, from, to, 0.3f).setDelay(2.37f);
                    LeanTween.value(gameObject, m_backWaveAddMoveAction, from, to, 0.3f).setDelay(4.8f);
                    LeanTween.value(gameObject, m_backWaveAddMoveAction, from, to, 0.3f).setDelay(7.2f);
                }

                if (m_comboNails >= 4)
                {
                    // Set straight on the material rather than as the target, so each counted nail
                    // from four on flashes the pulse color and Update fades it back.
                    m_backWaveMat.SetColor(m_propertyColorID, m_backWaveMatTargetColorPulse);
                }

                if (m_comboNails == 4)
                {
                    // Turning the sun on also starts m_timeSinceSunrise counting in Update.
                    m_sunrise.gameObject.SetActive(true);
                    m_sunrise.Play("Sunrise", 0, 0);
                    m_sunIsRising = true;
                }
                if (m_comboNails == 5)
                {
                    m_sunrise.Play("Sunshine", 0, 0);
                }
                if (m_comboNails == 6)
                {
                    m_sunrise.Play("Sunshine Boosted Loop", 0, 0);
                    // The boost effect is moved to the sun's current position before it plays.
                    m_sunBoostFXTransform.position = m_sunTransform.position;
                    m_sunBoostFX.Play();
                }
                if (m_comboNails == 7)
                {
                    m_sunrise.Play("Sunshine Boosted Loop 2", 0, 0);
                }
                if (m_comboNails == 8)
                {
                    m_step10_RScrEdge.gameObject.SetActive(true);
                }
            }
            // Runs for every call except count 9, including calls that did not raise the count.
            UpdateBackWaveColorTarget();
        }

        public Color GetPlungedNailColor()
        {
            return Color.white;
        }

        void Update()
        {
            float deltaTime = Time.deltaTime;

            // Moves 10 percent of the remaining gap per frame at 60 fps, scaled by deltaTime so
            // other frame rates ease at about the same speed; Lerp clamps the factor at 1, so a
            // frame of 1/6 s or longer snaps to the target.
            m_backWaveMat.SetColor(m_propertyColorID, Color.Lerp(m_backWaveMat.GetColor(m_propertyColorID), m_backWaveMatColor, deltaTime * 60 * 0.1f));

            m_backWaveAddMult = Mathf.Lerp(m_backWaveAddMult, m_backWaveAddMultTarget, deltaTime * 60 * 0.1f);
            m_backWaveMat.SetFloat(m_propertyAddMultID, m_backWaveAddMult);

            if (m_sunIsRising)
            {
                // Advances only once the sunrise has started.
                m_timeSinceSunrise += deltaTime;
            }
        }
    }
}
