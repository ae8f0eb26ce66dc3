/*
 * Singleton that coordinates the four bonus bubbles, the pointing finger and the notify and 'one
 * more' texts. The bubbles call back into it on click, on collection and on ad results, and it
 * decides what to offer next. It offers a free gift when the notification timer allows collection;
 * otherwise it offers a countdown or gems-to-unlock bubble, a rewarded ad gift, or a crate drop
 * when one is affordable and shop items remain locked. Several of these decisions also tell
 * MenuManager when the game-over menu may appear. OnRestart clears the per-run flags, and
 * HideGifts closes everything.
 */
using BonusUI;
using UnityEngine;
using UnityEngine.UI;

namespace Global
{
    public class BonusManagerUI : MonoBehaviour
    {
        public static BonusManagerUI Instance;

        [SerializeField]
        private BonusBubble m_freeGift;
        [SerializeField]
        private BonusBubble m_rewardedGift;
        [SerializeField]
        private BonusBubble m_timedGift;
        [SerializeField]
        private BonusBubble m_gemsToUnlock;
        [SerializeField]
        private GameObject m_finger;
        [SerializeField]
        private RectTransform m_fingerT;
        [SerializeField]
        private GameObject m_uiCanvas;

        [SerializeField]
        private Text m_oneMoreText;
        [SerializeField]
        private Text m_notifyText;
        [SerializeField]
        private GameObject m_amazingText;


        /// <summary>
        /// Set when a free gift is actually shown; it blocks the 'one more' rewarded offer until
        /// the next restart.
        /// </summary>
        bool m_hadGivenOneGiftThisTime;

        /// <summary>
        /// Counts completed rewarded gifts; OnRestart does not reset it.
        /// </summary>
        int m_timesRewardedCollected;
        /// <summary>
        /// Rewarded offers made since the last restart, including 'one more' offers.
        /// </summary>
        int m_rewardedAdsPerRestartCount;

        bool m_waitingForSecondRewarded;
        /// <summary>
        /// OnRestart clears this flag, which cancels the pending decision in OnFreeGiftCollected's
        /// delayed call.
        /// </summary>
        bool m_waitingForTimedGiftAppearance;

        Animator m_fingerAnimator;

        public void OnRestart()
        {
            m_hadGivenOneGiftThisTime = false;

            m_waitingForSecondRewarded = false;
            m_waitingForTimedGiftAppearance = false;

            m_rewardedAdsPerRestartCount = 0;

            CoinCounter.Instance.SyncText();
        }

        /// <summary>
        /// Sets the singleton and starts with every bubble, the finger and all texts hidden.
        /// </summary>
        void Awake()
        {
            Instance = this;
            m_oneMoreText.text = string.Empty;
            m_uiCanvas.SetActive(false);
            m_notifyText.text = string.Empty;
            m_amazingText.SetActive(false);

            m_fingerAnimator = m_finger.GetComponent<Animator>();
            m_fingerAnimator.Play("Gift Finger Appearing", 0, 0.0f);
            m_finger.SetActive(false);

            m_freeGift.gameObject.SetActive(false);
            m_rewardedGift.gameObject.SetActive(false);
            m_timedGift.gameObject.SetActive(false);
            m_gemsToUnlock.gameObject.SetActive(false);
        }

        public void OnFreeGiftNotifyAsk()
        {
            m_uiCanvas.SetActive(true);
            m_notifyText.text = SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.Notify);
            m_amazingText.SetActive(false);
        }

        /// <summary>
        /// Acts only when the countdown bubble is in notify mode; after a skipped game-over menu,
        /// it lets the menu show one second later.
        /// </summary>
        public void OnFreeGiftNotifyClicked()
        {
            if (m_timedGift.IsNotifyRequest())
            {
                if (MenuManager.Instance.skippedGameOverMenu)
                {
                    LeanTween.delayedCall(1.0f, delegate
                    {
                        MenuManager.Instance.OnReadyToShowGameOverMenu(false);
                    });
                }
      
                m_uiCanvas.SetActive(false);
                m_notifyText.text = string.Empty;
            }
        }

        /// <summary>
        /// Deactivating the countdown bubble first means a later SetActive(true) on it runs
        /// OnEnable again, which activating an already active object would not do.
        /// </summary>
        public void OnFreeGiftTimerFired()
        {
            m_timedGift.gameObject.SetActive(false);
            OfferFreeGift();
            m_uiCanvas.SetActive(false);
            m_notifyText.text = string.Empty;
        }

        /// <summary>
        /// The finger's anchored position depends on whether the rewarded bubble is shown.
        /// </summary>
        public void ShowFinger()
        {
            if (m_rewardedGift.isActiveAndEnabled)
            {
                m_fingerT.anchoredPosition = new Vector3(-5.7f, -41.2f, 0.0f);
            }
            else
            {
                m_fingerT.anchoredPosition = new Vector3(20.0f, -19.0f, 0.0f);
            }

            m_finger.gameObject.SetActive(true);
            m_fingerAnimator.Play("Gift Finger Appearing", 0, 0.0f);
        }

        /// <summary>
        /// True only from notification step 1 onward, while permission is neither granted nor ever
        /// rejected.
        /// </summary>
        public bool WillAskForNotification()
        {
            return GiftNotificationManager.Instance.GetCurrentStep() >= 1 && !GiftNotificationManager.Instance.HasPermission() && !GiftNotificationManager.Instance.HasRejectedPermissionOnce();
        }

        public void HideFinger(bool playFromBeginning = true)
        {
            if (playFromBeginning)
            {
                m_fingerAnimator.Play("Gift Finger Disappearing", 0, 0.0f);
            }
            else
            {
                m_fingerAnimator.Play("Gift Finger Disappearing");
            }
        }

        public static int GetAdReward() { return 20; }

        /// <summary>
        /// The reward comes from GiftCalculator, but a player with no crates unlocked who cannot
        /// yet afford one gets 200. If the gift can't be collected yet, the gems-to-unlock bubble
        /// appears only when no notification is due, the game-over menu wasn't skipped, a 50% roll
        /// passes and more than 20 seconds remain. Otherwise the countdown bubble shows, in notify
        /// mode if a notification is due.
        /// </summary>
        public void OfferFreeGift()
        {
            m_amazingText.SetActive(false);

            int reward = GiftCalculator.GetValue(SecretCrate.GetCurrentCost(), PlayerData.CoinBalance, GetAdReward(), true);
            if (PlayerData.CratesUnlocked == 0 && PlayerData.CoinBalance < SecretCrate.GetCurrentCost())
            {
                reward = 200;
            }
            m_freeGift.SetReward(reward);
            if (GiftNotificationManager.Instance.CanCollect())
            {
                m_hadGivenOneGiftThisTime = true;
                m_freeGift.gameObject.SetActive(true);
            }
            else
            {
                bool notifyRequest = WillAskForNotification();
                float randomValue = UnityEngine.Random.Range(0.0f, 100.0f);
                bool canDepleteTime = !MenuManager.Instance.skippedGameOverMenu && randomValue < 50.0f && GiftNotificationManager.Instance.GetSecondsUntilCollect() > 20.0f;

                if (notifyRequest || !canDepleteTime)
                {
                    m_timedGift.gameObject.SetActive(true);
                    m_timedGift.SetNotifyRequest(notifyRequest);
                }
                else
                {
                    m_gemsToUnlock.gameObject.SetActive(true);
                }
            }
        }

        public bool IsShowingGemsToUnlockBubble() { return m_gemsToUnlock.isActiveAndEnabled; }

        public bool IsShowingTimedGift() { return m_timedGift.isActiveAndEnabled; }
        public bool IsAskingForNotification() { return m_timedGift.isActiveAndEnabled && m_timedGift.IsNotifyRequest(); }

        /// <summary>
        /// Every call counts toward the per-restart limit checked in OnRewardedGiftCompleted.
        /// </summary>
        public void OfferRewardedGift(bool isOneMore)
        {
            m_amazingText.SetActive(false);

            m_rewardedGift.SetOneMore(isOneMore);

            m_rewardedAdsPerRestartCount++;

            m_rewardedGift.SetReward(GetAdReward());
            m_rewardedGift.gameObject.SetActive(true);
        }

        public void OnRewardedGiftCancelled()
        {
            m_oneMoreText.text = string.Empty;
        }

        public void OnRewardedGiftClicked()
        {
            m_oneMoreText.text = string.Empty;            
        }

        /// <summary>
        /// Advances the notification step, then decides 1.7 seconds later what to offer next,
        /// unless a restart has cleared the waiting flag by then. A crate drop comes first, then a
        /// notify request after a skipped game-over menu, then a rewarded gift when MenuManager
        /// wants ads, and otherwise another free-gift offer.
        /// </summary>
        public void OnFreeGiftCollected()
        {
            GiftNotificationManager.Instance.NextStep(SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.GiftNotification));

            m_waitingForTimedGiftAppearance = true;
            LeanTween.delayedCall(1.7f, delegate
            {
                if (m_waitingForTimedGiftAppearance)
                {
                    if (SecretCrate.CanPurchaseOne() && ShopContainer.Instance.HasAnyLockedItems())
                    {
                        MenuManager.Instance.DropCrate();
                    }
                    else
                    {
                        bool notifyRequest = WillAskForNotification();
                        bool askNow = MenuManager.Instance.skippedGameOverMenu && notifyRequest;

                        if (askNow)
                        {
                            OfferFreeGift();
                        }
                        else if (MenuManager.Instance.WantToShowRewardedAds())
                        {
                            OfferRewardedGift(false);
                            MenuManager.Instance.OnReadyToShowGameOverMenu(false);
                        }
                        else
                        {
                            //Otherwise, just offer another BonusBubble
                            OfferFreeGift();

                            // If another free gift can be collected right away, the game-over menu
                            // is released only once more than one free gift has been consumed in
                            // total; if the countdown shows instead, it is released at once.
                            if (GiftNotificationManager.Instance.CanCollect())
                            {
                                if (PlayerData.TotalFreeGiftsConsumed > 1)
                                {
                                    MenuManager.Instance.OnReadyToShowGameOverMenu(false);
                                }
                            }
                            else
                            {
                                MenuManager.Instance.OnReadyToShowGameOverMenu(false);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Offers a 'one more' rewarded gift only when no crate drops, no free gift was shown since
        /// the restart, at most one rewarded gift was collected before, fewer than two offers were
        /// made this run, and an ad is available or the game runs in the editor. After the first
        /// offer the count is 1, so one 'one more' may follow; that raises the count to 2, which
        /// blocks a third.
        /// </summary>
        public void OnRewardedGiftCompleted()
        {
            m_rewardedGift.gameObject.SetActive(false);

            if (SecretCrate.CanPurchaseOne() && ShopContainer.Instance.HasAnyLockedItems())
            {
                MenuManager.Instance.DropCrate();
            }
            else
            {
                if (!m_hadGivenOneGiftThisTime)
                {
                    if (m_timesRewardedCollected <= 1 && m_rewardedAdsPerRestartCount < 2)
                    {
                        if (Heyzap.HZIncentivizedAd.IsAvailable() || Application.isEditor)
                        {
                            m_waitingForSecondRewarded = true;
                            if (m_waitingForSecondRewarded)
                            {
                                m_oneMoreText.text = SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.OneMore);
                                OfferRewardedGift(true);
                            }
                        }
                    }
                }
            }

            // Counted even when a crate dropped instead.
            m_timesRewardedCollected++;
        }

        /// <summary>
        /// IsOffering must be read before the bubble is deactivated, because OnDisable clears it. A
        /// first rewarded offer left unclaimed marks the ad as rejected, while a 'one more' offer
        /// does not.
        /// </summary>
        public void HideGifts()
        {
            if (m_rewardedGift.IsOffering() && !m_rewardedGift.IsOneMore())
            {            
                Global.GameCore.RejectedIncentivized = true;
            }

            m_uiCanvas.SetActive(false);
            m_notifyText.text = string.Empty;
            m_oneMoreText.text = string.Empty;

            m_freeGift.gameObject.SetActive(false);
            m_rewardedGift.gameObject.SetActive(false);
            m_fingerAnimator.Play("Gift Finger Appearing", 0, 0.0f);
            m_finger.gameObject.SetActive(false);

            m_timedGift.gameObject.SetActive(false);
            m_gemsToUnlock.gameObject.SetActive(false);
        }
    }
}
