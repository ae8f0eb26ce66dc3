/*
 * Drives the game's run lifecycle through a single shared instance. Awake sets up the ad
 * listeners, starts the ad SDK and analytics, and then publishes Instance. A plunge on the main
 * menu calls StartPlaying, which switches to Gameplay and records pre-run baselines. OnFailure
 * ends the run, saves the play time and, one second later, hands over to the game-over menu.
 * Restart goes back to the main menu and turns play back on after one second, using LeanTween
 * delayed calls. m_state and m_allowedToPlay are the shared gate that HammerController reads
 * through GetState and IsAllowedToPlay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Global;
using GameAnalyticsSDK;
using UnityEngine.SocialPlatforms.Impl;

namespace Global
{
    public class GameCore : MonoBehaviour
    {
        #region PUBLIC_VARS
        /// <summary>
        /// Only MainMenu, Gameplay and GameOver are set in this class; other states come only
        /// through SwitchToState. HammerController treats every state other than MainMenu and
        /// Gameplay as blocking a strike.
        /// </summary>
        public enum GameState
        {
            MainMenu,
            Gameplay,
            GameOver,
            Shop,
            Settings
        }

        /// <summary>
        /// OnFailure changes Debug into MissedNail at once. FinishedStoryMode skips the death sound
        /// and the missed label.
        /// </summary>
        public enum FailureReason
        {
            MissedNail,
            BrokenNail,
            FinishedStoryMode,
            Debug
        }
        #endregion PUBLIC_VARS

        #region CALLBACKS

        /// <summary>
        /// Holds the callback from the latest ShowIncentivizedAds call, and each new call replaces
        /// it. The incentivized listener registered in Awake invokes it with true for a fully
        /// watched video and false for an incomplete one.
        /// </summary>
        private Action<bool> m_onIncentivizedComplete;

        /// <summary>
        /// The callback is stored before the ad is shown so that the listener can report the result
        /// later. If no incentivized ad is loaded, it gets false at once and no ad is shown.
        /// </summary>
        public void ShowIncentivizedAds(Action<bool> onComplete)
        {
            m_onIncentivizedComplete = onComplete;

            if (Heyzap.HZIncentivizedAd.IsAvailable())
            {
                Heyzap.HZIncentivizedAd.Show();
            }
            else
            {
                onComplete.Invoke(false);
            }
        }

        #endregion

        #region UNITY_CALLBACKS

        /// <summary>
        /// A second GameCore destroys its own object before any setup. Only the first one registers
        /// listeners and becomes Instance, which is assigned near the end of this method.
        /// </summary>
        private void Awake()
        {
            GameAnalytics.Initialize();

            if (Instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            SimpleLocalization.SetLanguage(SystemLanguage.English);

            // The banner listener tracks whether a banner is on screen. OnFailure reads
            // PlayerData.ShowingBanner so it does not request a second banner.
            var bannerListener = new Heyzap.HZBannerAd.AdDisplayListener((string adState, string adTag) =>
            {
                if (adState == "loaded")
                {
                    PlayerData.ShowingBanner = true;
                }
                if (adState == "error")
                {
                    PlayerData.ShowingBanner = false;
                }
                if (adState == "click")
                {
                }
            });
            Heyzap.HZBannerAd.SetDisplayListener(bannerListener);

            // Restart sets Time.timeScale to 0 just before it shows an interstitial. The hide and
            // failed states restore it to 1 so the game resumes.
            var vidsListener = new Heyzap.HZInterstitialAd.AdDisplayListener((string adState, string adTag) =>
            {
                if (adState.Equals("show"))
                {

                }
                if (adState.Equals("hide"))
                {
                    Time.timeScale = 1f;
                }
                if (adState.Equals("failed"))
                {
                    Time.timeScale = 1f;
                }
                if (adState.Equals("available"))
                {

                }
                if (adState.Equals("fetch_failed"))
                {

                }
                if (adState.Equals("audio_starting"))
                {

                }
                if (adState.Equals("audio_finished"))
                {

                }
            });
            Heyzap.HZInterstitialAd.SetDisplayListener(vidsListener);

            var incentivListener = new Heyzap.HZIncentivizedAd.AdDisplayListener((string adState, string adTag) =>
            {
                // After a rewarded video ends, a new ad is fetched if none is ready, so the next
                // ShowIncentivizedAds call has one to show.
                if (adState.Equals("incentivized_result_complete"))
                {
                    // The user has watched the entire video and should be given
                    // a reward.
                    if (!Heyzap.HZIncentivizedAd.IsAvailable())
                    {
                        Heyzap.HZIncentivizedAd.Fetch();
                    }

                    m_onIncentivizedComplete.Invoke(true);
                }
                if (adState.Equals("incentivized_result_incomplete"))
                {
                    // The user did not watch the entire video and should not be
                    // given a reward
                    if (!Heyzap.HZIncentivizedAd.IsAvailable())
                    {
                        Heyzap.HZIncentivizedAd.Fetch();
                    }

                    m_onIncentivizedComplete.Invoke(false);
                }
            });
            Heyzap.HZIncentivizedAd.SetDisplayListener(incentivListener);

            // On Android the SDK start and the rewarded-ad fetch wait until the storage permission
            // request answers. They run whether or not the permission was granted.
            if (Application.platform == RuntimePlatform.Android)
            {
                Android.PermissionGranter.PermissionRequestCallback = (bool success) =>
                {
                    GameAnalytics.Initialize();
                    Heyzap.HeyzapAds.HideDebugLogs();
                    Heyzap.HeyzapAds.HideThirdPartyDebugLogs();
                    Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);

                    if (success)
                    {
                        UnityEngine.Debug.Log("Permission granted!");
                    } else
                    {
                        UnityEngine.Debug.Log("Permission NOT granted!");
                    }

                    if (!Heyzap.HZIncentivizedAd.IsAvailable())
                    {
                        Heyzap.HZIncentivizedAd.Fetch();
                    }
                };
                Android.PermissionGranter.GrantPermission(Android.PermissionGranter.AndroidPermission.WRITE_EXTERNAL_STORAGE);
            } else
            {
                GameAnalytics.Initialize();
                Heyzap.HeyzapAds.HideDebugLogs();
                Heyzap.HeyzapAds.HideThirdPartyDebugLogs();
                Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);

                if (!Heyzap.HZIncentivizedAd.IsAvailable())
                {
                    Heyzap.HZIncentivizedAd.Fetch();
                }
            }

            // The stopwatch times one run: StartPlaying starts it, and OnFailure stops, reads and
            // resets it.
            m_stopwatch = new System.Diagnostics.Stopwatch();
            // Sets LeanTween's limit of simultaneous tweens to 800. Restart and OnFailure queue
            // delayed calls through LeanTween.
            LeanTween.init(800);
            Instance = this;

            // The 64-sample static buffer is created once and refilled each Gameplay frame by
            // Update. Its length is a power of two, as GetSpectrumData requires.
            if (m_readAudio && AudioBuffer == null)
            {
                AudioBuffer = new float[64];
            }
        }

        #endregion

        #region PUBLIC_METHODS

        public CoinCounter GetCoinCounter()
        {
            return m_coinCounter;
        }

        public int GetMaxComboNailsBeforeMatch()
        {
            return m_maxComboNailsBeforeMatch;
        }

        public int GetBestScoreBeforeMatch()
        {
            return m_bestScoreBeforeMatch;
        }

        public void OnIntroFinished()
        {
            m_allowedToPlay = true;
        }

        /// <summary>
        /// True only when a record was flagged this run and a previous best above zero existed, so
        /// a first score never counts as a new record.
        /// </summary>
        public bool HasBeatenTheRecord()
        {
            return m_hasBeatenTheRecord && m_bestScoreBeforeMatch > 0;
        }

        public void OnRecordBeaten()
        {
            m_hasBeatenTheRecord = true;
        }

        public bool IsPlaying()
        {
            return m_state == GameState.Gameplay;
        }

        /// <summary>
        /// Restart applies this skin 0.33 s after it is called and then sets the pending value back
        /// to -1.
        /// </summary>
        public void ScheduleSkinChangeOnRestart(int skinUID)
        {
            m_scheduledSkinUID = skinUID;
        }

        public void ChangeSkin(int skinUID)
        {
            m_shopContainer.SelectSkin(skinUID);
        }

        /// <summary>
        /// The game-over sound and the ad calls run on every call. The rest of the sequence runs
        /// only while m_allowedToPlay is true, and it clears that flag, so a second failure in the
        /// same run does nothing beyond the sound and the ads.
        /// </summary>
        public void OnFailure(FailureReason reason)
        {
            if (reason == FailureReason.Debug)
            {
                reason = FailureReason.MissedNail;
            }

            SFXPlayer.Instance.OnGameOver();
            Heyzap.HeyzapAds.ResumeExpensiveWork();

            if (PlayerData.AdsEnabled && !Heyzap.HZInterstitialAd.IsAvailable())
            {
                Heyzap.HZInterstitialAd.Fetch();
            }

            if (m_allowedToPlay)
            {
                SFXPlayer.Instance.StopGameplayMusic();

                if (reason != FailureReason.FinishedStoryMode)
                {
                    SFXPlayer.Instance.PlayDeath();
                }

                // The module is a struct view onto the particle system, so setting xMultiplier on
                // this local copy still changes the system. A value of 0 stops the drift that
                // StartPlaying set to -0.5.
                ParticleSystem.VelocityOverLifetimeModule velocity = m_backgroundParticles.velocityOverLifetime;
                velocity.xMultiplier = 0f;

                if (reason != FailureReason.FinishedStoryMode)
                {
                    m_missedLabel.gameObject.SetActive(true);
                    m_missedLabel.Play(PlayMode.StopAll);
                }

                if (PlayerData.AdsEnabled && !PlayerData.ShowingBanner)
                {
                    Heyzap.HZBannerAd.ShowWithOptions(new Heyzap.HZBannerShowOptions
                    {
                        Position = Heyzap.HZBannerShowOptions.POSITION_BOTTOM,
                    });
                }

                m_allowedToPlay = false;
                m_state = GameState.GameOver;

                NailManager.Instance.StopPlaying();

                float delay = 1f;

                // The final score and the switch to the game-over menu run one second after the
                // failure, once the death sound and the missed label have started.
                LeanTween.delayedCall(delay, () =>
                {
                    m_scoreCounter.OnGameOver();
                    MenuManager.Instance.OnGameplayToGameOver(reason);
                });

                // Play time from this run is added to the saved total. The stopwatch is reset, so
                // each run adds only its own time.
                m_stopwatch.Stop();
                TimeSpan timeUsed = m_stopwatch.Elapsed;
                m_stopwatch.Reset();

                // For example, a saved total of 10 minutes plus a 45-second run saves 10 minutes
                // 45 seconds.
                PlayerData.TimePlaying = PlayerData.TimePlaying.Add(timeUsed);
                PlayerData.SaveTimePlaying();
            }
        }

        public void SwitchToState(GameState state)
        {
            m_state = state;
        }

        public GameState GetState()
        {
            return m_state;
        }

        public void SwitchColor()
        {
            GameColor.ChangeColorToRandom();
        }

        public bool IsAllowedToPlay()
        {
            return m_allowedToPlay;
        }

        /// <summary>
        /// Clicks during a menu transition are ignored, so a restart cannot begin in the middle of
        /// one.
        /// </summary>
        public void OnRestartClicked()
        {
            if (!MenuManager.Instance.IsInTransition())
            {
                Restart();
                GiftNotificationManager.Instance.OnRestart();
            }
        }

        /// <summary>
        /// Only a plunge while on the main menu starts a run. Plunges in any other state do nothing
        /// here.
        /// </summary>
        public void OnNailPlunged()
        {
            if (m_state == GameState.MainMenu)
            {
                StartPlaying();
            }
        }

        #endregion

        #region PRIVATE_METHODS

        /// <summary>
        /// Managers are reset at once. At 0.33 s the hammer, coins, combo and color are reset, and
        /// at 1 s play is allowed again. m_allowedToPlay stays false from OnFailure until then, so
        /// the hammer cannot strike during the transition.
        /// </summary>
        private void Restart()
        {
            NailManager.Instance.OnRestart();
            GameColor.Instance.OnRestart();

            MenuManager.Instance.OnGameOverToMainMenu();
            NailManager.Instance.SetWorldSpeed(0f);
            BonusManagerUI.Instance.OnRestart();

            if (m_scheduledSkinUID != -1)
            {
                LeanTween.delayedCall(0.33f, () =>
                {
                    m_shopContainer.SelectSkin(m_scheduledSkinUID);
                    m_scheduledSkinUID = -1;
                });
            }

            LeanTween.delayedCall(0.33f, () =>
            {
                m_hammerController.OnReset();
                m_coinCounter.OnRestart();
                BonusManagerUI.Instance.HideGifts();
                ComboManager.Instance.OnRestart();
                GameColor.ChangeColorToRandom();

                // An interstitial appears only when RejectedIncentivized is set, and the flag is
                // then cleared, so each rejection leads to at most one interstitial. Time stays
                // frozen until the interstitial listener reports hide or failed.
                if (PlayerData.AdsEnabled && Heyzap.HZInterstitialAd.IsAvailable() && RejectedIncentivized)
                {
                    RejectedIncentivized = false;
                    Time.timeScale = 0f;
                    Heyzap.HZInterstitialAd.Show();
                }
            });

            LeanTween.delayedCall(1f, () =>
            {
                m_allowedToPlay = true;
            });
        }

        private void StartPlaying()
        {
            Heyzap.HeyzapAds.PauseExpensiveWork();

            NailsInOneRun = 0;
            SFXPlayer.Instance.OnStartedPlaying();
            // The best score and the best combo are copied before play starts, so
            // GetBestScoreBeforeMatch, GetMaxComboNailsBeforeMatch and HasBeatenTheRecord compare
            // against values from before the run.
            m_bestScoreBeforeMatch = PlayerData.BestScore;

            PlayerData.TimesPlaying++;
            PlayerData.SaveTimesPlaying();

            m_maxComboNailsBeforeMatch = PlayerData.MaxComboNails;

            // A stored best of 1 is treated as 0, so HasBeatenTheRecord stays false when the only
            // earlier best was 1.
            if (m_bestScoreBeforeMatch == 1)
            {
                m_bestScoreBeforeMatch = 0;
            }

            // The record flag is cleared for the new run. OnRecordBeaten sets it again if the
            // record falls.
            m_hasBeatenTheRecord = false;

            m_state = GameState.Gameplay;
            NailManager.Instance.StartPlaying();
            m_tapToPlayLabel.SetActive(false);

            MenuManager.Instance.OnMainMenuToGameplay();

            ParticleSystem.VelocityOverLifetimeModule velocity = m_backgroundParticles.velocityOverLifetime;
            velocity.xMultiplier = -0.5f;

            SFXPlayer.Instance.PlayGameplayMusic();

            // Starts timing the run. OnFailure stops the watch and adds the elapsed time to the
            // saved total.
            m_stopwatch.Start();
            GameAnalytics.NewDesignEvent("Start_Playing");

            Firebase.Analytics.FirebaseAnalytics.LogEvent("Start_Playing");
        }

        /// <summary>
        /// Registered in Start as a color-change listener, so the background and underground
        /// materials follow GameColor.Current.
        /// </summary>
        private void UpdateBackgroundColor()
        {
            m_backgroundRenderer.material = GameColor.Current.backgroundMaterial;
            m_undergroundRenderer.material = GameColor.Current.undergroundMaterial;
        }

        /// <summary>
        /// The background drift starts at 0 and only changes when StartPlaying runs. The direct
        /// UpdateBackgroundColor call applies the current colors without waiting for a change.
        /// </summary>
        private void Start()
        {
            if (PlayerPrefs.GetInt("MuteEnabled", 0) == 1)
            {

            }

            ParticleSystem.VelocityOverLifetimeModule velocity = m_backgroundParticles.velocityOverLifetime;
            velocity.xMultiplier = 0f;

            GameColor.AddOnColorChangedListener(UpdateBackgroundColor);
            UpdateBackgroundColor();
        }

        /// <summary>
        /// During Gameplay with m_readAudio on, AudioBuffer is refilled every frame from channel 0
        /// of m_readAudioSource, using a rectangular window.
        /// </summary>
        private void Update()
        {
            bool selectedByEventSystem = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null;

            bool cheatEnabled = false;

            if (m_state == GameState.Gameplay && m_readAudio)
            {
                m_readAudioSource.GetSpectrumData(AudioBuffer, 0, FFTWindow.Rectangular);
            }
        }

        #endregion

        #region PRIVATE_VARS
        /// <summary>
        /// Assigned by the first GameCore's Awake. Any later copy destroys itself and leaves this
        /// value as it is.
        /// </summary>
        public static GameCore Instance = null;
        /// <summary>
        /// Set back to 0 each time StartPlaying begins a run.
        /// </summary>
        public static int NailsInOneRun = 0;
        /// <summary>
        /// When true, the next Restart shows an interstitial if one is available and then clears
        /// this flag.
        /// </summary>
        public static bool RejectedIncentivized = false;

        [SerializeField]
        private bool m_readAudio = false;
        [SerializeField]
        private AudioSource m_readAudioSource = null;

        public static float[] AudioBuffer = null;

        [SerializeField]
        private Camera m_mainCamera = null;
        [SerializeField]
        private GameObject m_tapToPlayLabel = null;
        [SerializeField]
        private Animation m_missedLabel = null;
        [SerializeField]
        private ScoreCounter m_scoreCounter = null;
        [SerializeField]
        private CoinCounter m_coinCounter = null;
        [SerializeField]
        private ShopContainer m_shopContainer = null;
        [SerializeField]
        private ParticleSystem m_backgroundParticles = null;
        [SerializeField]
        private Animation m_transition = null;
        [SerializeField]
        private HammerController m_hammerController = null;
        [SerializeField]
        private MeshRenderer m_backgroundRenderer = null;
        [SerializeField]
        private MeshRenderer m_undergroundRenderer = null;

        private GameState m_state = GameState.MainMenu;
        /// <summary>
        /// Stays false until OnIntroFinished is called or the one-second delay in Restart ends.
        /// OnFailure clears it when a run ends.
        /// </summary>
        private bool m_allowedToPlay = false;
        private int m_bestScoreBeforeMatch = 0;
        private int m_maxComboNailsBeforeMatch = 0;
        private bool m_hasBeatenTheRecord = false;
        /// <summary>
        /// A value of -1 means no skin change is waiting for Restart.
        /// </summary>
        private int m_scheduledSkinUID = -1;

        private Stopwatch m_stopwatch;
        private Dictionary<string, object> m_mutedAnalyticsDictionary;
        private int m_screenshotCounter = 0;

        #endregion
    }
}
