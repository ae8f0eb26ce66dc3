/*
 * Runs the game's menu screens (main menu, shop, settings, game over and the in-game stage HUD) by
 * switching UI objects on and off, playing animations and scheduling timed steps with LeanTween.
 * GameCore calls in at state changes such as OnGameplayToGameOver and OnMainMenuToGameplay, and
 * the menu handlers call GameCore.SwitchToState once their animations finish. The flag
 * m_inStateTransition is shared by the transition handlers and their delayed callbacks: a
 * transition sets it, a later callback clears it, and other handlers and callbacks check it so
 * they do nothing mid-transition. The game-over path chooses between a gift, a crate or the plain
 * menu and captures a screenshot in a coroutine, which the share handlers write to a PNG and hand
 * to SocialAction. Awake must run before anything uses Instance or the string builders.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using UTUtils;
using UTApps;
using Global;
using GameAnalyticsSDK;

namespace Global
{
/// <summary>
/// Single scene-wide menu controller, reached through Instance by other systems.
/// </summary>
public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; every other member that reads it needs Awake to have run first.
    /// </summary>
    public static MenuManager Instance;

    /// <summary>
    /// Scratch builder reused for label text and share messages. It is created with capacity and
    /// maximum capacity both 200, so appending past 200 characters throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private StringBuilder m_strBuilder;
    /// <summary>
    /// Holds the screenshot file path, built separately so that it does not clash with the message
    /// held in m_strBuilder.
    /// </summary>
    private StringBuilder m_strBuilder2;
    /// <summary>
    /// Stage number shown in the game-over label. UpdateLevelsUI sets it and OnGameplayToGameOver
    /// resets it to 1 after reading it.
    /// </summary>
    private int m_lastStage = 1;

    /// <summary>
    /// Set by both share clicks and cleared only in OnShopToMainMenu. While it is set, the share
    /// and restart highlights are suppressed.
    /// </summary>
    private bool m_performedSharing;
    /// <summary>
    /// True from the start of a menu transition until its delayed callback finishes. Handlers and
    /// LeanTween callbacks test it to avoid acting mid-animation.
    /// </summary>
    private bool m_inStateTransition;

    /// <summary>
    /// Zero means no record has been received yet, which OnMainMenuToSettings handles by hiding the
    /// label.
    /// </summary>
    private int m_comboWorldRecord;
    /// <summary>
    /// The label's colour as set in the scene, captured in Awake and restored by
    /// SetComboWorldRecord.
    /// </summary>
    private Color m_comboWorldRecordColor;

    /// <summary>
    /// Inspector-wired reference groups, one per screen. Every field inside is dereferenced without
    /// null checks, so each must be assigned in the scene.
    /// </summary>
    [Serializable]
    private class MainMenu
    {
        public Animator animator;

        public GameObject scoreCounter;
        public GameObject tapToStart;

        public Button settingsButton;
        public Button shopButton;

        public GameObject gameLogo;
        public GameObject initializeScreen;
    }
    [Serializable]
    private class ShopMenu
    {
        public Animator animator;

        public ShopContainer shopContainer;
        public GameObject shopUI;
    }
    [Serializable]
    private class GameOverMenu
    {
        public Animator animator;
        public Animation transition;

        public Animator secretCrate;
        public Animator newBestLabel;
        public Text bestScoreLabel;
        public Text stageProgressLabel;

        public GameObject gameOverUI;
        public GameObject missedLabel;
        public GameObject unlockedItem;

        public GameObject restartButton;
        public GameObject shareButton;
        public GameObject achievementsButton;
        public GameObject leaderboardButton;

        public ParticleSystem unlockPlanksFX;

        public GameObject tapToUnlockLabel;

        public Animation screenshotFlash;

        public Animator newBestBack;
        public ParticleSystem[] recordBeatenConfettiFX;

        public ParticleSystem storyFinishedBackFX;
        public Animator storyFinishedNewHammer;
        public GameObject storyFinishedLabel;

        public Text tapToUnlockLabelText;
        public Text newBestLabelText;

        public Animator progressBarAnim;
    }
    [Serializable]
    private class GameplayUI
    {
        public ScoreCounter scoreCounter;
        public Text scoreCounterText;
        public CoinCounter coinCounter;
        public RawImage storyModeFlash;
        public Text infiniteModeLabel;
        public Text storyFinishedLabel;
    }
    [Serializable]
    private class SettingsMenu
    {
        public GameObject settingsUIDynamic;
        public GameObject settingsUI;

        public Text unlockedPercentLabel;
        public Text longestComboLabelName;
        public Text longestComboLabel;
        public Text timePlayingLabel;

        public GameObject twitterButton;
        public GameObject facebookButton;

        public Text comboWorldRecordLabel;
    }

    [SerializeField]
    private MainMenu m_mainMenu;

    [SerializeField]
    private ShopMenu m_shopMenu;

    [SerializeField]
    private GameOverMenu m_gameOverMenu;

    [SerializeField]
    private SettingsMenu m_settingsMenu;

    [SerializeField]
    private GameplayUI m_gameplayUI;

    [SerializeField]
    private GameObject m_levelUI;

    [SerializeField]
    private LevelBar m_levelBar;

    [SerializeField]
    private Text m_levelLabel;
    /// <summary>
    /// Cached in Awake from m_levelLabel, so it is null before Awake runs.
    /// </summary>
    private GameObject m_levelLabelObj;

    [SerializeField]
    private GameObject m_useHeadphonesOverlay;

    [SerializeField]
    private Transform m_camera;
    
    /// <summary>
    /// Hides the four game-over buttons; ShowGameOverButtons re-enables the same four.
    /// </summary>
    public void HideGameOverButtons()
    {
        m_gameOverMenu.restartButton.SetActive(false);
        m_gameOverMenu.shareButton.SetActive(false);
        m_gameOverMenu.achievementsButton.SetActive(false);
        m_gameOverMenu.leaderboardButton.SetActive(false);
    }
    public void ShowGameOverButtons()
    {
        m_gameOverMenu.restartButton.SetActive(true);
        m_gameOverMenu.shareButton.SetActive(true);
        m_gameOverMenu.achievementsButton.SetActive(true);
        m_gameOverMenu.leaderboardButton.SetActive(true);
    }
    public void OnIntroFinished()
    {
        // StopAll halts any other clip on the tap-to-start object before this clip plays. GameCore
        // is notified afterwards.
        m_mainMenu.tapToStart.GetComponent<Animation>().Play(PlayMode.StopAll);
        GameCore.Instance.OnIntroFinished();
    }

    /// <summary>
    /// Waits until the end of the frame, then checks the state again, because the game may have
    /// left GameOver or begun a transition between the request and now.
    /// </summary>
    private IEnumerator DropCrateCo()
    {
        yield return new WaitForEndOfFrame();

        if (GameCore.Instance.GetState() == GameCore.GameState.GameOver &&
            !m_inStateTransition)
        {
            m_gameOverMenu.secretCrate.gameObject.SetActive(true);
            m_gameOverMenu.secretCrate.Play("Falling", 0, 0.0f);
        }
    }

    /// <summary>
    /// Starts the drop only when an item is still locked, a crate can be bought and the game is in
    /// GameOver. DropCrateCo repeats the state check later.
    /// </summary>
    public void DropCrate()
    {
        if (ShopContainer.Instance.HasAnyLockedItems() &&
            SecretCrate.CanPurchaseOne() &&
            GameCore.Instance.GetState() == GameCore.GameState.GameOver)
            StartCoroutine(DropCrateCo());
    }

    /// <summary>
    /// Checked by both share clicks and reset to false 0.9 s after a share.
    /// </summary>
    [SerializeField]
    private bool m_showingShareFlash = false;
    /// <summary>
    /// Allocated at the first capture with the screen size at that moment, then reused by every
    /// later capture.
    /// </summary>
    [SerializeField]
    private Texture2D m_screenshot;
    /// <summary>
    /// Seconds left before another share is accepted. A share click sets it to 2, and Update counts
    /// it down and clamps it at 0.
    /// </summary>
    private float m_sharingCooldown = 0.0f;

    /// <summary>
    /// Reward timeline. At 0 s the new hammer appears. At 6 s the Sunborn skin is unlocked and
    /// scheduled for the next restart, story completion is saved, and the background FX and label
    /// appear. At 7 s GameCore.OnFailure is called with FinishedStoryMode. The unlock and save
    /// therefore finish before the failure flow begins.
    /// </summary>
    private void ShowStoryModeReward()
    {
        m_gameOverMenu.storyFinishedNewHammer.gameObject.SetActive(true);
        m_gameOverMenu.storyFinishedNewHammer.Play("Appearing", 0, 0.0f);

        LeanTween.delayedCall(6.0f, () => {
            var sunbornSkin = m_shopMenu.shopContainer.UnlockSunborn();
            GameCore.Instance.ScheduleSkinChangeOnRestart(sunbornSkin.uid);
            PlayerData.StoryCompleted = true;
            PlayerData.SaveStoryCompleted();

            m_gameOverMenu.storyFinishedBackFX.gameObject.SetActive(true);
            m_gameOverMenu.storyFinishedBackFX.Play();
            m_gameOverMenu.storyFinishedLabel.SetActive(true);
        });

        LeanTween.delayedCall(7.0f, () => {
            GameCore.Instance.OnFailure(GameCore.FailureReason.FinishedStoryMode);
        });
    }

    /// <summary>
    /// Both branches show a full white flash and notify ComboManager. Only the first completion
    /// (StoryCompleted still false) runs ShowStoryModeReward, and its fade waits 1 s. After that
    /// the fade starts at once.
    /// </summary>
    public void OnStoryModeFinished()
    {
        Color white = Color.white;

        if (!PlayerData.StoryCompleted)
        {
            m_gameOverMenu.storyFinishedLabel.SetActive(false);
            m_gameplayUI.storyModeFlash.gameObject.SetActive(true);
            white = Color.white;
            m_gameplayUI.storyModeFlash.color = white;
            ComboManager.Instance.OnStoryModeFlashAppeared();
            ShowStoryModeReward();

            // The lambda captures the local white and rewrites its alpha each step. With a fade
            // from 1 to 0 over 2 s, alpha is 0.5 at 1 s into the fade.
            LeanTween.value(gameObject, (float alpha) => {
                white.a = alpha;
                m_gameplayUI.storyModeFlash.color = white;
            }, 1.0f, 0.0f, 2.0f).setDelay(1.0f);
        }
        else
        {
            m_gameOverMenu.storyFinishedLabel.SetActive(false);
            m_gameplayUI.storyModeFlash.gameObject.SetActive(true);
            white = Color.white;
            m_gameplayUI.storyModeFlash.color = white;
            ComboManager.Instance.OnStoryModeFlashAppeared();

            LeanTween.value(gameObject, (float alpha) => {
                white.a = alpha;
                m_gameplayUI.storyModeFlash.color = white;
            }, 1.0f, 0.0f, 2.0f);
        }
    }

    /// <summary>
    /// Formats the localized WorldRecord phrase with the value. It also restores the stored colour,
    /// undoing the transparency OnMainMenuToSettings applies while the record is 0.
    /// </summary>
    public void SetComboWorldRecord(int value)
    {
        m_comboWorldRecord = value;

        m_strBuilder.Remove(0, m_strBuilder.Length);
        m_strBuilder.AppendFormat(SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.WorldRecord), m_comboWorldRecord);
        m_settingsMenu.comboWorldRecordLabel.text = m_strBuilder.ToString();
        m_settingsMenu.comboWorldRecordLabel.color = m_comboWorldRecordColor;
    }

    void Awake()
    {
        // The write-storage permission is requested on Android only.
        if (Application.platform == RuntimePlatform.Android)
        {
            Android.PermissionGranter.GrantPermission(Android.PermissionGranter.AndroidPermission.WRITE_EXTERNAL_STORAGE);
        }

        // The Firebase check runs asynchronously and does not block Awake. Its continuation only
        // logs whether dependencies are available.
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            var dependencyStatus = task.Result;
            if (dependencyStatus == Firebase.DependencyStatus.Available)
            {
                Debug.Log("All dependencies of Firebase are available");
            }
            else
            {
                Debug.LogError(String.Format(
                  "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
            }
        });

        // The stage label stays hidden until the first UpdateLevelsUI call.
        m_levelLabelObj = m_levelLabel.gameObject;
        m_levelLabelObj.SetActive(false);

        m_levelUI.SetActive(false);

        // Localized texts are assigned once here. The tap-to-unlock text starts empty.
        m_gameplayUI.storyFinishedLabel.text = SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.StoryFinished);
        m_gameplayUI.infiniteModeLabel.text = SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.GoAsFarAsPossible);
        m_settingsMenu.longestComboLabelName.text = SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.LongestCombo);
        m_gameOverMenu.tapToUnlockLabelText.text = string.Empty;
        m_gameOverMenu.newBestLabelText.text = SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.NewBest);

        Instance = this;

        // Start-up visibility: the main menu is shown, and the game-over, shop, settings, flash,
        // new-best and story-finished objects are hidden.
        m_mainMenu.animator.gameObject.SetActive(true);
        m_gameOverMenu.gameOverUI.SetActive(false);
        m_shopMenu.shopUI.SetActive(false);
        m_settingsMenu.settingsUI.SetActive(false);
        m_settingsMenu.settingsUIDynamic.SetActive(false);
        m_gameOverMenu.screenshotFlash.gameObject.SetActive(false);

        m_gameplayUI.storyModeFlash.gameObject.SetActive(false);
        m_gameOverMenu.newBestBack.gameObject.SetActive(false);
        m_gameOverMenu.newBestLabel.gameObject.SetActive(false);
        m_gameOverMenu.storyFinishedNewHammer.gameObject.SetActive(false);
        m_gameOverMenu.storyFinishedBackFX.gameObject.SetActive(false);
        m_gameOverMenu.storyFinishedLabel.SetActive(false);

        // Makes the label's pulse clip run at triple speed.
        m_gameOverMenu.storyFinishedLabel.GetComponent<Animation>()["Label Pulse Fast"].speed = 3.0f;

        m_gameOverMenu.progressBarAnim.gameObject.SetActive(false);

        m_strBuilder = new StringBuilder(200, 200);
        m_strBuilder2 = new StringBuilder(200, 200);

        m_settingsMenu.comboWorldRecordLabel.text = string.Empty;
        // The colour is captured here, before OnMainMenuToSettings can make the label transparent.
        m_comboWorldRecordColor = m_settingsMenu.comboWorldRecordLabel.color;

        // Plays the intro transition overlay and hides it after 0.5 s.
        m_gameOverMenu.transition.gameObject.SetActive(true);
        m_gameOverMenu.transition.GetComponent<RawImage>().color = new Color(212.0f / 255.0f, 1.0f, 1.0f);
        m_gameOverMenu.transition.Play("Transition Intro", AnimationPlayMode.Stop);

        LeanTween.delayedCall(0.5f, () => {
            m_gameOverMenu.transition.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Opened-notification callback passed to OneSignal in Start. A null result is ignored;
    /// otherwise the notification's additionalData goes to Zapic.
    /// </summary>
    static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        if (result == null)
        {
            return;
        }
        var payload = result.notification.payload.additionalData;
        Zapic.HandleInteraction(payload);
    }

    /// <summary>
    /// When error is non-null it is written to the console and the parameters are dropped.
    /// Otherwise they are passed to Zapic.
    /// </summary>
    void HandleBranchLink(Dictionary<string, object> parameters, string error)
    {
        if (error != null)
        {
            System.Console.WriteLine("Error : " + error);
            return;
        }
        Zapic.HandleInteraction(parameters);
    }

    /// <summary>
    /// Set by the Zapic login callback. zapicReported makes Update handle that login once per run.
    /// </summary>
    private bool zapicLogin = false;
    private bool zapicReported = false;

    /// <summary>
    /// Sets up OneSignal with the notification handler and shows in-focus notifications as
    /// notifications. It then assigns the Zapic login and logout handlers before calling
    /// Zapic.Start.
    /// </summary>
    void Start()
    {
        OneSignal.StartInit("ONESIGNAL_APP_ID", null)
          .HandleNotificationOpened(HandleNotificationOpened)
          .EndInit();
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;

        // Login tags the OneSignal user with the Zapic notification token and sets the Firebase
        // user id. The Zapic_Login analytics event is raised later, from Update. Logout removes
        // the tag and clears the id.
        Zapic.OnLogin = player =>
        {
            zapicLogin = true;
            OneSignal.SendTag("zapic_player_token", player.NotificationToken);
            Firebase.Analytics.FirebaseAnalytics.SetUserId(player.PlayerId);
        };
        Zapic.OnLogout = prevPlayer =>
        {
            OneSignal.DeleteTag("zapic_player_token");
            Firebase.Analytics.FirebaseAnalytics.SetUserId(null);
        };

        Zapic.Start();
    }

    public void OnNewBest()
    {
    } 

    public bool IsInTransition()
    {
        return m_inStateTransition;
    }

    public void OnResetSavesClick()
    {
        // Deletes every PlayerPrefs key, including the ZapicSignedIn flag read in Update.
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// After 1.2 s, highlights sharing only if the game is still in GameOver, no transition is
    /// running and nothing has been shared.
    /// </summary>
    public void OnGameOverCrateOpen()
    {
        LeanTween.delayedCall(1.2f, () => {
            if (!m_inStateTransition && 
                GameCore.Instance.GetState() == GameCore.GameState.GameOver &&
                !m_performedSharing) 
            {
                m_gameOverMenu.animator.Play("Share Highlight", 0, 0.0f);
            }
        });
    }
    
    /// <summary>
    /// Runs TakeScreenshotCo. Any callback in m_onScreenshotFinished runs after that capture and is
    /// then cleared.
    /// </summary>
    public void TakeScreenshot(float delay)
    {
        StartCoroutine(TakeScreenshotCo(delay));
    }

    /// <summary>
    /// Does nothing unless the game is in GameOver with no transition running. During the story
    /// ending the background and sound still play, but the new-best label is left hidden.
    /// </summary>
    private void ShowNewRecord()
    {
        if (m_inStateTransition || GameCore.Instance.GetState() != GameCore.GameState.GameOver)
            return;

        m_gameOverMenu.newBestBack.gameObject.SetActive(true);
        m_gameOverMenu.newBestBack.Play("Appearing", 0, 0.0f);

        if (!ComboManager.Instance.IsShowingEndingOfStory())
        {
            m_gameOverMenu.newBestLabel.gameObject.SetActive(true);
            m_gameOverMenu.newBestLabel.Play("Appearing", 0, 0.0f);
        }

        SFXPlayer.Instance.PlayNewRecord();
    }

    /// <summary>
    /// When true, OnGameplayToGameOver schedules no menu; a later call to
    /// OnReadyToShowGameOverMenu() without arguments shows it. The three private flags record what
    /// the current game over is offering, and they gate the share and restart highlights.
    /// </summary>
    public bool skippedGameOverMenu = false;
    private bool m_offeringGift = false;
    private bool m_offeringPurchase = false;
    private bool m_canUnlockSomething = false;

    /// <summary>
    /// Without forceShow it returns unless a deferred show is pending, and it clears that flag so
    /// each deferred menu is shown once. A beaten record gets an empty best label, and 1.2 s later
    /// the new-record display plus a share highlight unless a gift or purchase is on offer.
    /// Otherwise the label shows the localized Best phrase with BestScore.
    /// </summary>
    public void OnReadyToShowGameOverMenu(bool forceShow = false)
    {
        if (!skippedGameOverMenu && !forceShow)
            return;
        skippedGameOverMenu = false;

        m_gameOverMenu.progressBarAnim.gameObject.SetActive(false);

        m_gameOverMenu.gameOverUI.SetActive(true);
        m_gameOverMenu.animator.Play("Showing", 0, 0.0f);
        
        if (GameCore.Instance.HasBeatenTheRecord())
        {
            LeanTween.delayedCall(1.2f, () => {
                ShowNewRecord();
                if (!m_offeringGift && !m_offeringPurchase)
                    m_gameOverMenu.animator.Play("Share Highlight", 0, 0.0f);
            });
            m_gameOverMenu.bestScoreLabel.text = string.Empty;
        }
        else
        {
            m_strBuilder.Remove(0, m_strBuilder.Length);
            m_strBuilder.AppendFormat(SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.Best), PlayerData.BestScore);
            m_gameOverMenu.bestScoreLabel.text = m_strBuilder.ToString();
        }

        // After 3 s, highlights restart only if nothing was shared, unlocked or offered, no
        // transition is running, the state is GameOver, the next gift is over 20 s away and no
        // crate is active.
        LeanTween.delayedCall(3.0f, () => {
            if (!m_performedSharing && !m_canUnlockSomething && !m_offeringGift && !m_inStateTransition)
            {
                if (GameCore.Instance.GetState() == GameCore.GameState.GameOver)
                {
                    if (GiftNotificationManager.Instance.GetSecondsUntilCollect() > 20 && !m_gameOverMenu.secretCrate.isActiveAndEnabled)
                        m_gameOverMenu.animator.Play("Restart Highlight");
                }
            }
        });
    }

    /// <summary>
    /// True when an incentivized ad is available (or in the editor) and TimesPlaying is a multiple
    /// of 3 above 5. For example 6 and 9 qualify, while 3 (not above 5) and 7 (not a multiple) do
    /// not.
    /// </summary>
    public bool WantToShowRewardedAds()
    {
        return (Heyzap.HZIncentivizedAd.IsAvailable() || Application.isEditor) && 
            PlayerData.TimesPlaying % 3 == 0 && 
            PlayerData.TimesPlaying > 5;
    }

    /// <summary>
    /// Runs at the end of each run. It reports a Zapic failure event, fills the stage label,
    /// chooses an offer and a delay, saves progress and captures a screenshot. Then it either
    /// schedules the game-over menu or leaves it deferred for a later OnReadyToShowGameOverMenu()
    /// call.
    /// </summary>
    public void OnGameplayToGameOver(GameCore.FailureReason reason)
    {
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("FAILURE", 1);
        Zapic.SubmitEvent(eventData);
        
        // m_lastStage is read before being reset. For stage 3 and progress 0.456 the label reads
        // "Stage 3" and then "(46%)" on the next line.
        m_gameOverMenu.stageProgressLabel.text = "Stage " + m_lastStage + "\n(" + Mathf.Round(m_levelBar.GetProgress() * 100.0f) + "%)";

        m_lastStage = 1;
        m_levelLabelObj.SetActive(false);
        m_levelBar.ResetLevels();

        // Default timing is 2 s. skipMenu marks a free gift being offered instead of the menu.
        float delayBeforeShowing = 2.0f;
        bool skipMenu = false;

        bool offeringPurchase = false;
        // Each game over makes its own offers: the last run's gift or crate no longer holds back
        // the highlights.
        m_offeringGift = false;
        m_offeringPurchase = false;

        PlayerData.TimesPlayedDuringSession++;

        CoinCounter.Instance.OnGameOver();

        m_levelUI.SetActive(false);

        GameCore.Instance.GetCoinCounter().Show();

        // Offers are considered only while some item is locked and the story ending is not
        // showing. Otherwise the menu follows after 0.1 s with no unlock label.
        if (m_shopMenu.shopContainer.HasAnyLockedItems() && !ComboManager.Instance.IsShowingEndingOfStory())
        {
            // No crate can be bought, so a gift is chosen in priority order. First comes a free
            // gift when no crate has ever been unlocked and over 15 s were played, then a rewarded
            // gift when no timed gift is collectable and WantToShowRewardedAds agrees, then a free
            // gift after 15 s of play. With none of these the menu comes after 0.1 s.
            if (!SecretCrate.CanPurchaseOne())
            {
                m_gameOverMenu.tapToUnlockLabel.SetActive(false);
                delayBeforeShowing = 0.1f;
                
                if (PlayerData.CratesUnlocked == 0 && PlayerData.TimePlaying.TotalSeconds > 15.0)
                {
                    skipMenu = true;

                    m_offeringGift = true;
                    BonusManagerUI.Instance.OfferFreeGift();

                    delayBeforeShowing = 2.0f;
                }
                else if (!GiftNotificationManager.Instance.CanCollect() && WantToShowRewardedAds())
                {
                    m_offeringGift = true;
                    BonusManagerUI.Instance.OfferRewardedGift(false);
                    delayBeforeShowing = 2.0f;
                }    
                else if (PlayerData.TimePlaying.TotalSeconds > 15.0)
                {
                    skipMenu = true;
                    BonusManagerUI.Instance.OfferFreeGift();

                    // A collectable gift counts as an offer and waits 2 s. Otherwise the menu
                    // follows the free-gift UI after 0.2 s.
                    if (GiftNotificationManager.Instance.CanCollect())
                    {
                        m_offeringGift = true;
                        delayBeforeShowing = 2.0f;
                    }
                    else
                        delayBeforeShowing = 0.2f;
                }
            }
            else
            {
                // A crate can be bought, so it drops now. A player who has never unlocked a crate
                // gets no scheduled menu; it appears only when OnReadyToShowGameOverMenu() is
                // called later.
                m_offeringPurchase = true;
                offeringPurchase = true;
                m_gameOverMenu.secretCrate.gameObject.SetActive(true);
                m_gameOverMenu.secretCrate.Play("Falling", 0, 0.0f);
                
                if (PlayerData.CratesUnlocked == 0)
                    skippedGameOverMenu = true;
            }
        }
        else
        {
            delayBeforeShowing = 0.1f;
            m_gameOverMenu.tapToUnlockLabel.SetActive(false);
        }

        // Score is logged to GameAnalytics and Firebase, leaderboards are updated, and the latest
        // score, best score, longest combo and balance are saved.
        int score = m_gameplayUI.scoreCounter.GetIntValue();

        GameAnalytics.NewDesignEvent("Stop_Playing");
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Stop_Playing", new Firebase.Analytics.Parameter("score", score));
        
        LeaderboardReporter.Instance.ReportStoryProgress();
        LeaderboardReporter.Instance.ReportGlobalScore();
        LeaderboardReporter.Instance.ReportLongestCombo();

        PlayerData.SaveLatestScore();
        PlayerData.SaveBestScore();
        PlayerData.SaveLongestCombo();
        PlayerData.SaveBalance();

        // With a new record the capture comes 0.72 s after the menu's scheduled appearance, for
        // example 2.72 s for a 2 s delay. Otherwise it comes at a fixed 0.7 s.
        if (GameCore.Instance.HasBeatenTheRecord())
        {
            TakeScreenshot(delayBeforeShowing + 0.72f);
        }
        else
        {
            TakeScreenshot(0.7f);
        }

        // While at most one free gift has ever been consumed, a free gift that replaced the menu
        // defers the menu, unless a timed gift or the gems bubble is showing.
        if (m_offeringGift && skipMenu && PlayerData.TotalFreeGiftsConsumed <= 1 && 
            !BonusManagerUI.Instance.IsShowingTimedGift() && 
            !BonusManagerUI.Instance.IsShowingGemsToUnlockBubble())
        {
            skippedGameOverMenu = true;
            skipMenu = false;
        }

        // A pending notification prompt also defers the menu.
        if (BonusManagerUI.Instance.IsAskingForNotification())
        {
            skippedGameOverMenu = true;
        }

        if (skippedGameOverMenu)
        {
            return;
        }

        // The forced show bypasses the skippedGameOverMenu check in OnReadyToShowGameOverMenu.
        LeanTween.delayedCall(delayBeforeShowing, () => {
            OnReadyToShowGameOverMenu(true);
        });
    }

    public void HighlightRestart()
    {
        m_gameOverMenu.animator.Play("Restart Highlight");
    }

    public void OnCrossPromoBannerClick()
    {
        Debug.Log("Cross promo click");
    }

    /// <summary>
    /// Works only from MainMenu outside a transition. The main menu closes and the shop opens; 0.2
    /// s later the shop items are shown. GameCore switches to Shop and the transition flag clears
    /// only when ShowAllItems reports completion.
    /// </summary>
    public void OnMainMenuToShop()
    {
        if (GameCore.Instance.GetState() != GameCore.GameState.MainMenu || m_inStateTransition)
            return;

        SFXPlayer.Instance.PlayButtonClickEnd();

        m_inStateTransition = true;

        m_mainMenu.tapToStart.SetActive(false);
        m_mainMenu.animator.Play("Closed", 0, 0.0f);
        m_shopMenu.animator.Play("Open", 0, 0.0f);

        LeanTween.delayedCall(0.2f, () => {
            m_shopMenu.shopContainer.ShowAllItems(() => {
                GameCore.Instance.SwitchToState(GameCore.GameState.Shop);
                m_inStateTransition = false;
            });

            m_shopMenu.shopUI.SetActive(true);
        });
    }

    /// <summary>
    /// Works only from Shop outside a transition, and it clears the sharing flag for the next game
    /// over. At 0.2 s leftover game-over visuals are hidden and the main menu opens. At 0.35 s the
    /// state becomes MainMenu and the shop UI is hidden.
    /// </summary>
    public void OnShopToMainMenu()
    {
        if (GameCore.Instance.GetState() != GameCore.GameState.Shop || m_inStateTransition)
            return;

        m_performedSharing = false;
        SFXPlayer.Instance.PlayButtonClickEnd();

        m_inStateTransition = true;

        m_shopMenu.animator.Play("Closed", 0, 0.0f);

        LeanTween.delayedCall(0.2f, () => {
            m_gameOverMenu.secretCrate.gameObject.SetActive(false);
            m_gameOverMenu.storyFinishedLabel.SetActive(false);
            m_gameOverMenu.newBestBack.gameObject.SetActive(false);
            m_mainMenu.animator.Play("Open", 0, 0.0f);
        });

        m_shopMenu.shopContainer.HideAllItems();
        LeanTween.delayedCall(0.35f, () => {
            m_inStateTransition = false;

            m_mainMenu.tapToStart.SetActive(true);

            GameCore.Instance.SwitchToState(GameCore.GameState.MainMenu);
            m_shopMenu.shopUI.SetActive(false);
        });
    }

    /// <summary>
    /// Has no state or transition guard. The level HUD appears, coins hide, and the main menu
    /// object is disabled 0.5 s after its closing clip starts.
    /// </summary>
    public void OnMainMenuToGameplay()
    {
        m_levelUI.SetActive(true);
        CoinCounter.Instance.Hide();

        m_mainMenu.animator.Play("Closed 2", 0, 0.0f);

        LeanTween.delayedCall(0.5f, () => {
            m_mainMenu.animator.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// The reset happens at 0.33 s, behind the transition overlay. FX, nails, coins and the score
    /// are cleared, a first nail is spawned, a garbage collection is forced and the state becomes
    /// MainMenu. The flag clears only at 1.0 s, when the overlay hides, so input stays blocked
    /// until then.
    /// </summary>
    public void OnGameOverToMainMenu()
    {
        if (m_inStateTransition)
            return;

        SFXPlayer.Instance.PlayButtonClickEnd();

        m_inStateTransition = true;

        // Jumps the Showing clip to its final frame so the menu is fully in place under the
        // overlay.
        m_gameOverMenu.animator.Play("Showing", 0, 1.0f);
        m_gameOverMenu.transition.gameObject.SetActive(true);
        m_gameOverMenu.transition["Transition"].normalizedTime = 0.0f;
        m_gameOverMenu.transition.Play("Transition", AnimationPlayMode.Stop);

        LeanTween.delayedCall(0.33f, () => {
            m_gameOverMenu.progressBarAnim.gameObject.SetActive(false);

            m_gameOverMenu.newBestBack.gameObject.SetActive(false);
            m_gameOverMenu.newBestLabel.gameObject.SetActive(false);
            m_gameOverMenu.storyFinishedNewHammer.gameObject.SetActive(false);
            m_gameOverMenu.storyFinishedBackFX.Clear();
            m_gameOverMenu.storyFinishedBackFX.gameObject.SetActive(false);
            m_gameOverMenu.unlockPlanksFX.Clear();

            m_mainMenu.animator.gameObject.SetActive(true);
            m_mainMenu.animator.Play("Default", 0, 0.0f);

            m_gameOverMenu.gameOverUI.SetActive(false);
            m_gameOverMenu.secretCrate.gameObject.SetActive(false);
            m_gameOverMenu.unlockedItem.SetActive(false);
            m_gameOverMenu.missedLabel.gameObject.SetActive(false);

            NailManager.Instance.KillAllNails();
            CoinManager.Instance.KillAllCoins();
            CmbFxManager.Instance.KillAllFx();
            NailManager.Instance.SpawnFirstNail();

            m_gameplayUI.scoreCounter.Reset();

            m_mainMenu.tapToStart.SetActive(true);
            
            System.GC.Collect();

            GameCore.Instance.SwitchToState(GameCore.GameState.MainMenu);
        });

        LeanTween.delayedCall(1.0f, () => {
            m_gameOverMenu.transition.gameObject.SetActive(false);
            m_inStateTransition = false;
        });
    }

    /// <summary>
    /// Works only from MainMenu outside a transition. The state switches immediately, the settings
    /// UI is filled with stats, and the camera slides over.
    /// </summary>
    public void OnMainMenuToSettings()
    {
        if (GameCore.Instance.GetState() != GameCore.GameState.MainMenu || m_inStateTransition)
            return;

        SFXPlayer.Instance.PlayButtonClickEnd();

        GameCore.Instance.SwitchToState(GameCore.GameState.Settings);
        m_settingsMenu.settingsUI.SetActive(true);
        m_settingsMenu.settingsUIDynamic.SetActive(true);
        m_mainMenu.scoreCounter.SetActive(false);
        // A record of 0 means none has been received. The label is then made fully transparent
        // instead of showing a zero record, until SetComboWorldRecord gives it its colour back.
        if (m_comboWorldRecord == 0)
            m_settingsMenu.comboWorldRecordLabel.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        m_settingsMenu.facebookButton.SetActive(false);
        m_settingsMenu.twitterButton.SetActive(true);

        // The percent is truncated, so 57.9 shows as "57%".
        float percent = m_shopMenu.shopContainer.GetPercentUnlocked();
        m_strBuilder.Remove(0, m_strBuilder.Length);
        m_strBuilder.AppendFormat("{0}%", (int)percent);
        m_settingsMenu.unlockedPercentLabel.text = m_strBuilder.ToString();

        m_strBuilder.Remove(0, m_strBuilder.Length);
        m_strBuilder.Append(PlayerData.LongestCombo);
        m_settingsMenu.longestComboLabel.text = m_strBuilder.ToString();

        m_strBuilder.Remove(0, m_strBuilder.Length);
        // Under an hour the time shows as minutes:seconds, for example "05:07". Otherwise it uses
        // total hours, so 26 h 2 min 3 s shows as "26:02:03".
        int hours = (int)PlayerData.TimePlaying.TotalHours;
        if (hours == 0)
        {
            m_strBuilder.AppendFormat("{0:D2}:{1:D2}", PlayerData.TimePlaying.Minutes, PlayerData.TimePlaying.Seconds);
        }
        else
        {
            m_strBuilder.AppendFormat("{0}:{1:D2}:{2:D2}", hours, PlayerData.TimePlaying.Minutes, PlayerData.TimePlaying.Seconds);
        }

        if (m_settingsMenu.timePlayingLabel != null)
        {
            m_settingsMenu.timePlayingLabel.text = m_strBuilder.ToString();
        }

        // OnSettingsToMainMenu slides the camera back to x = 0.
        LeanTween.moveX(m_camera.gameObject, -6.96f, 0.8f).setEase(LeanTweenType.easeOutQuint);
    }

    public void OnUIButtonDown()
    {
        SFXPlayer.Instance.PlayButtonClickBegin();
    }

    public void OnSettingsMenuLikeUsClicked()
    {
        SFXPlayer.Instance.PlayButtonClickEnd();
        OtherApps.OpenFacebookPage("FACEBOOK_PAGE_ID");
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Facebook_Click");
    }
    public void OnSettingsMenuFollowUsClicked()
    {
        SFXPlayer.Instance.PlayButtonClickEnd();
        OtherApps.OpenTwitterPage("Example_Studio");
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Twitter_Click");
    }

    /// <summary>
    /// Works only from Settings outside a transition. The completion callback is created once and
    /// reused. The switch back to MainMenu and the hiding of settings wait for the 0.6 s camera
    /// tween to finish.
    /// </summary>
    public void OnSettingsToMainMenu()
    {
        if (GameCore.Instance.GetState() != GameCore.GameState.Settings || m_inStateTransition)
            return;

        SFXPlayer.Instance.PlayButtonClickEnd();

        if (m_onSettings2MainMenuTweenComplete == null)
            m_onSettings2MainMenuTweenComplete = () => {
                GameCore.Instance.SwitchToState(GameCore.GameState.MainMenu);
                m_mainMenu.scoreCounter.SetActive(true);
                m_settingsMenu.settingsUI.SetActive(false);
                m_settingsMenu.settingsUIDynamic.SetActive(false);
            };

        LeanTween.moveX(m_camera.gameObject, 0.0f, 0.6f).setEase(LeanTweenType.easeOutQuint)
            .setOnComplete(m_onSettings2MainMenuTweenComplete);
    }

    private Action m_onSettings2MainMenuTweenComplete;

    /// <summary>
    /// The cooldown and sound come before the flash check, so a click during the flash still starts
    /// the cooldown. A new capture is taken immediately, and ShareSettingsScreenshot runs after it
    /// completes.
    /// </summary>
    public void OnComboShareClick()
    {
        if (m_sharingCooldown > 0.0f)
            return;
        m_sharingCooldown = 2.0f;

        SFXPlayer.Instance.PlayScreenshotTaken();

        m_performedSharing = true;

        if (m_showingShareFlash)
            return;

        m_onScreenshotFinished = ShareSettingsScreenshot;
        TakeScreenshot(0.0f);
    }

    /// <summary>
    /// Shares the existing m_screenshot, the capture taken at game over, without taking a new one,
    /// and snaps the game-over menu to its final frame first.
    /// </summary>
    public void OnShareClick()
    {
        if (m_sharingCooldown > 0.0f)
            return;
        m_sharingCooldown = 2.0f;

        SFXPlayer.Instance.PlayScreenshotTaken();

        m_performedSharing = true;

        if (m_showingShareFlash)
            return;

        m_gameOverMenu.animator.Play("Showing", 0, 1.0f);

        ShareScreenshot();
    }

    private Action m_onScreenshotFinished;
    /// <summary>
    /// Waits for the delay, then for the end of the frame so the frame is fully rendered before
    /// ReadPixels copies the screen into the texture. The callback runs at most once per capture
    /// because it is cleared afterwards.
    /// </summary>
    private System.Collections.IEnumerator TakeScreenshotCo(float delay)
    {
        yield return new WaitForSeconds(delay);
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        if (m_screenshot == null)
        {
            m_screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
        }

        m_screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        m_screenshot.Apply();

        if (m_onScreenshotFinished != null)
        {
            m_onScreenshotFinished();
            m_onScreenshotFinished = null;
        }
    }

    /// <summary>
    /// Encodes the capture to PNG and writes it to Screenshot.png in persistentDataPath, replacing
    /// any previous file. The flash hides after 0.9 s. On iPhone sharing waits 0.6 s and reads both
    /// builders only then, so neither builder should be reused during that wait.
    /// </summary>
    private void ShareSettingsScreenshot()
    {
        byte[] bytes = m_screenshot.EncodeToPNG();
        LeanTween.delayedCall(0.9f, () => {
            m_showingShareFlash = false;
            m_gameOverMenu.screenshotFlash.gameObject.SetActive(false);
        });

        string shareUrl = "https://game-link.example";
        m_strBuilder.Remove(0, m_strBuilder.Length);
        m_strBuilder.AppendFormat(SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.SharingComboMessage), shareUrl);

        m_strBuilder2.Remove(0, m_strBuilder2.Length);
        m_strBuilder2.Append(Application.persistentDataPath);
        m_strBuilder2.Append("/Screenshot.png");
        Debug.Log("Saved to: " + m_strBuilder2.ToString());
        if (File.Exists(m_strBuilder2.ToString()))
        {
            File.Delete(m_strBuilder2.ToString());
        }

        File.WriteAllBytes(m_strBuilder2.ToString(), bytes);

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            LeanTween.delayedCall(0.6f, () => {
                SocialAction.ShareMedia(m_strBuilder.ToString(), m_strBuilder2.ToString());
            });
        }
        else
        {
            SocialAction.ShareMedia(m_strBuilder.ToString(), m_strBuilder2.ToString());
        }
    }

    /// <summary>
    /// Works like ShareSettingsScreenshot. The differences are that the message is the localized
    /// SharingMessage with LatestScore, and a Sharing_Screenshot analytics event is logged.
    /// </summary>
    private void ShareScreenshot()
    {
        byte[] bytes = m_screenshot.EncodeToPNG();
        LeanTween.delayedCall(0.9f, () => {
            m_showingShareFlash = false;
            m_gameOverMenu.screenshotFlash.gameObject.SetActive(false);
        });

        string shareUrl = "https://game-link.example";
        m_strBuilder.Remove(0, m_strBuilder.Length);
        m_strBuilder.AppendFormat(SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.SharingMessage), PlayerData.LatestScore, shareUrl);

        m_strBuilder2.Remove(0, m_strBuilder2.Length);
        m_strBuilder2.Append(Application.persistentDataPath);
        m_strBuilder2.Append("/Screenshot.png");
        if (File.Exists(m_strBuilder2.ToString()))
        {
            File.Delete(m_strBuilder2.ToString());
        }

        File.WriteAllBytes(m_strBuilder2.ToString(), bytes);

        Firebase.Analytics.FirebaseAnalytics.LogEvent("Sharing_Screenshot");

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            LeanTween.delayedCall(0.6f, () => {
                SocialAction.ShareMedia(m_strBuilder.ToString(), m_strBuilder2.ToString());
            });
        }
        else
        {
            SocialAction.ShareMedia(m_strBuilder.ToString(), m_strBuilder2.ToString());
        }
    }

    /// <summary>
    /// Always opens the Zapic challenge page and logs the click. The platform achievements UI is
    /// shown as well only when the local user is authenticated.
    /// </summary>
    public void OnAchievementsClick()
    {
        SFXPlayer.Instance.PlayButtonClickEnd();

        Zapic.ShowPage(ZapicPages.CreateChallenge);
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Zapic_CreateChallenge_Click");

        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
    }
    public void OnLeaderboardViewClick()
    {
        SFXPlayer.Instance.PlayButtonClickEnd();

        Zapic.ShowDefaultPage();
        Firebase.Analytics.FirebaseAnalytics.LogEvent("Zapic_DefaultPage_Click");
    }

    /// <summary>
    /// The stage is one more than the combo nails plunged, so 2 gives "Stage 3". The label appears
    /// opaque black, then fades to transparent over 0.5 s after a 1.8 s pause.
    /// </summary>
    public void UpdateLevelsUI()
    {
        m_levelLabelObj.SetActive(true);
        m_lastStage = ComboManager.Instance.GetComboNailsPlunged() + 1;
        m_levelLabel.text = "Stage " + (ComboManager.Instance.GetComboNailsPlunged() + 1);
        m_levelLabel.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);

        LeanTween.value(m_levelLabelObj, (float alpha) => {
            m_levelLabel.color = new Color(0.0f, 0.0f, 0.0f, alpha);
        }, 1.0f, 0.0f, 0.5f).setDelay(1.8f);

        m_levelBar.UpdateLevels();
    }

    /// <summary>
    /// Handles a new Zapic login once, logging Zapic_Login only the first time on this device via
    /// the ZapicSignedIn key. It also decreases the share cooldown, clamping it at 0, and while
    /// playing drives the level bar from the music loop progress minus a fixed offset.
    /// </summary>
    private void Update()
    {
        if (zapicLogin && !zapicReported)
        {
            Debug.Log("Zapic reported");
            int signedIn = PlayerPrefs.GetInt("ZapicSignedIn", 0);
            if (signedIn == 0) 
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent("Zapic_Login");
                PlayerPrefs.SetInt("ZapicSignedIn", 1);
            }
            zapicReported = true;
        }

        if (m_sharingCooldown > 0.0f)
            m_sharingCooldown -= Time.deltaTime;
        if (m_sharingCooldown < 0.0f)
            m_sharingCooldown = 0.0f;

        if (GameCore.Instance.IsPlaying())
        {
            m_levelBar.SetProgress(SFXPlayer.Instance.GetLoopProgress(true) - 0.087f);
        }
    }
}

}
