/*
 * Drives one gift bubble of the bonus UI, with its behaviour chosen by the serialized m_type: a
 * free gift, an ad-rewarded gift, a countdown gift or gems-to-unlock progress. Unity's OnEnable
 * and OnDisable start and end the offer. Public handlers, called from outside, play animator
 * states, update the text and report back to BonusManagerUI, which activates the bubbles and sets
 * their reward. A single StringBuilder, created in Awake, is reused for every text update. A free
 * gift pays out as soon as it is clicked, while a rewarded gift pays out only when the ad callback
 * reports success.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace BonusUI
{
    public class BonusBubble : MonoBehaviour
    {
        /// <summary>
        /// Selects which branch of each handler runs; every bubble instance has exactly one type.
        /// </summary>
        public enum Type
        {
            FreeGift,
            RewardedGift,
            GiftTimer,
            GemsToUnlock
        }

        [SerializeField]
        private Type m_type;
        /// <summary>
        /// Tint choices; a null or empty array leaves the image colour unchanged.
        /// </summary>
        [SerializeField]
        private Color[] m_colors;
        /// <summary>
        /// True from OnEnable until a free or rewarded bubble is clicked or the bubble is disabled;
        /// HideGifts reads it through IsOffering.
        /// </summary>
        private bool m_offering;

        private int m_rewardValue;
        private Animator m_animator;
        private Image m_image;

        [SerializeField]
        private Text m_text;
        private StringBuilder m_strBuilder;
        /// <summary>
        /// Marks a rewarded bubble offered as the second, 'one more' ad, which HideGifts does not
        /// count as a rejected ad when it is closed.
        /// </summary>
        private bool m_isOneMore;

        /// <summary>
        /// Set when a countdown bubble is shown to ask for notification permission; OnClicked and
        /// OnShowingAnimFinished read it.
        /// </summary>
        private bool m_notifyRequest;
        /// <summary>
        /// Id of the running count-down tween, kept so that a later call can cancel it.
        /// </summary>
        int m_textTweenID;
        /// <summary>
        /// Ad callback, built on the first rewarded click and reused afterwards.
        /// </summary>
        Action<bool> m_onIncentivizedAdsShown;

        public void SetNotifyRequest(bool value)
        {
            m_notifyRequest = value;
        }

        public bool IsNotifyRequest()
        {
            return m_notifyRequest;
        }

        public bool IsOneMore() { return m_isOneMore; }
        public void SetOneMore(bool value) { m_isOneMore = value; }

        /// <summary>
        /// Plays the tap sound only for free and rewarded gifts; the other types stay silent.
        /// </summary>
        public void OnBubbleShake()
        {
            if (m_type == Type.FreeGift)
            {
                Global.SFXPlayer.Instance.PlayFingerTap();
            }

            if (m_type == Type.RewardedGift)
            {
                Global.SFXPlayer.Instance.PlayFingerTap();
            }
        }

        public void SetReward(int value)
        {
            m_rewardValue = value;
        }

        void SwitchToRandomColor()
        {
            if (m_colors != null && m_colors.Length > 0)
                m_image.color = m_colors[UnityEngine.Random.Range(0, m_colors.Length)];
        }

        /// <summary>
        /// Runs after Awake, so m_strBuilder and m_image already exist here. For GemsToUnlock the
        /// text shows balance over crate cost: with 150 coins and a cost of 300 it reads "150 /
        /// 300". Because the builder holds at most 10 characters, the two numbers together may have
        /// at most 7 digits.
        /// </summary>
        void OnEnable()
        {
            SwitchToRandomColor();

            m_offering = true;
            if (m_type == Type.FreeGift)
            {
                Global.SFXPlayer.Instance.PlayFreeGiftShowing();
            }

            if (m_type == Type.RewardedGift)
            {
                Global.SFXPlayer.Instance.PlayRewardedGiftShowing();
            }

            if (m_type == Type.GiftTimer)
            {
                Global.SFXPlayer.Instance.PlayTimedGiftShowing();
            }

            if (m_type == Type.GemsToUnlock)
            {
                Global.SFXPlayer.Instance.PlayTimedGiftShowing();

                m_strBuilder.Remove(0, m_strBuilder.Length);
                m_strBuilder.AppendFormat("{0} / {1}", Global.PlayerData.CoinBalance, Global.SecretCrate.GetCurrentCost());
                m_text.text = m_strBuilder.ToString();
            }
        

        }

        /// <summary>
        /// Any route out of play, including the failed-ad path, ends the offer.
        /// </summary>
        void OnDisable()
        {
            m_offering = false;
        }

        public bool IsOffering()
        {
            return m_offering;
        }

        /// <summary>
        /// Counts the shown reward down to zero over 1.3 seconds, the same duration given to the
        /// coin counter's tween. With a reward of 20 the label steps through "+19", "+18" and on to
        /// "+0". It is rewritten only when the truncated value changes, so the string is not
        /// rebuilt every frame.
        /// </summary>
        public void OnFreeGiftAcquired()
        {
            Global.CoinCounter.Instance.TweenUpdate(1.3f);
            int currentValue = m_rewardValue;

            Action<float> setText = (float value) =>
            {
                //Update only if needed
                int newValue = (int)value;
                if (newValue != currentValue)
                {
                    currentValue = newValue;

                    //Write to the StringBuilder
                    m_strBuilder.Remove(0, m_strBuilder.Length);
                    m_strBuilder.Append('+');
                    m_strBuilder.Append(currentValue);

                    //Set the monitor text
                    m_text.text = m_strBuilder.ToString();
                }
            };

            // Cancels a count-down still running from an earlier call, so two tweens never write
            // the label at once.
            LeanTween.cancel(gameObject, m_textTweenID, false);
            m_textTweenID = LeanTween.value(gameObject, setText, currentValue, 0.0f, 1.3f).id;

            if (m_type == Type.FreeGift)
            {
                Global.BonusManagerUI.Instance.OnFreeGiftCollected();
            }         
        }

        /// <summary>
        /// Each type runs only its own branch. The last block writes "+reward" for free and
        /// rewarded gifts, so a rewarded label already shows the amount while the ad is still
        /// running.
        /// </summary>
        public void OnClicked()
        {
            if (m_type == Type.FreeGift)
            {
                Global.BonusManagerUI.Instance.HideFinger();
                Global.SFXPlayer.Instance.PlayFreeGiftClick();
                m_animator.Play("Free Gift Clicked", 0, 0.0f);
                m_offering = false;

                // Coins are added and saved right away, before any animation finishes.
                Global.CoinCounter.Instance.Add(m_rewardValue, false);
                Global.PlayerData.SaveBalance();

                Global.PlayerData.TotalFreeGiftsConsumed++;
                Global.PlayerData.SaveTotalFreeGiftsConsumed();
            }

            if (m_type == Type.GiftTimer)
            {
                Global.SFXPlayer.Instance.PlayTimedGiftClick();

                //Is asking for notification?
                if (m_notifyRequest && Global.MenuManager.Instance.skippedGameOverMenu)
                {
                    Global.BonusManagerUI.Instance.HideFinger(false);

                    if (!Global.GiftNotificationManager.Instance.HasPermission())
                    {
                        Global.GiftNotificationManager.Instance.RequestPermission();
                        Global.BonusManagerUI.Instance.OnFreeGiftNotifyClicked();
                    }
                }

                m_animator.Play("Timed Gift Shake", 0, 0.0f);
            }

            if (m_type == Type.GemsToUnlock)
            {
                Global.SFXPlayer.Instance.PlayTimedGiftClick();
                m_animator.Play("Gems to Unlock Shake", 0, 0.0f);
            }

            if (m_type == Type.RewardedGift)
            {
                Global.BonusManagerUI.Instance.HideFinger();
                m_offering = false;

                Global.GameCore.RejectedIncentivized = false;
                Global.BonusManagerUI.Instance.OnRewardedGiftClicked();

                // The delegate reads m_rewardValue when it runs, so the reused callback pays
                // whatever reward is current at the next ad.
                if (m_onIncentivizedAdsShown == null)
                {
                    m_onIncentivizedAdsShown = delegate (bool success)
                    {
                        if (success)
                        {
                            Global.CoinCounter.Instance.Add(m_rewardValue, false);
                            Global.PlayerData.SaveBalance();
                            Global.SFXPlayer.Instance.PlayRewardedGiftClick();
                            m_animator.Play("Free Gift Clicked", 0, 0.0f);
                        }
                        else
                        {
                            // On failure the bubble hides itself, which makes OnDisable clear
                            // m_offering, and the manager clears the 'one more' text.
                            gameObject.SetActive(false);
                            Global.BonusManagerUI.Instance.OnRewardedGiftCancelled();
                        }
                    };
                }

                Global.GameCore.Instance.ShowIncentivizedAds(m_onIncentivizedAdsShown);
            }

            if (m_type == Type.FreeGift ||
                m_type == Type.RewardedGift)
            {
                m_strBuilder.Remove(0, m_strBuilder.Length);
                m_strBuilder.Append('+');
                m_strBuilder.Append(m_rewardValue);
                m_text.text = m_strBuilder.ToString();
            }
        }

        public void OnConsumed()
        {
            if (m_type == Type.RewardedGift)
            {
                Global.BonusManagerUI.Instance.OnRewardedGiftCompleted();
            }
        }

        /// <summary>
        /// Defers showing the finger until the end of the current frame.
        /// </summary>
        IEnumerator OnFingerDisplayed()
        {
            yield return new WaitForEndOfFrame();
            Global.BonusManagerUI.Instance.ShowFinger();
        }

        /// <summary>
        /// Settles each type into its idle state. Free gifts, rewarded gifts and notify-asking
        /// countdown bubbles also show the pointing finger, and free and rewarded gifts get the
        /// "+reward" label.
        /// </summary>
        public void OnShowingAnimFinished()
        {
            if (m_type == Type.GemsToUnlock)
            {
                m_animator.Play("Free Gift Idle", 0, 0.0f);
            }

            //It was a notify request
            if (m_type == Type.GiftTimer && m_notifyRequest && Global.MenuManager.Instance.skippedGameOverMenu)
            {
                Global.BonusManagerUI.Instance.OnFreeGiftNotifyAsk();
                m_animator.Play("Free Gift Idle", 0, 0.0f);
                StartCoroutine(OnFingerDisplayed());
            }

            if (m_type == Type.FreeGift)
            {
                m_animator.Play("Free Gift Idle", 0, 0.0f);
                StartCoroutine(OnFingerDisplayed());
            }

            if (m_type == Type.RewardedGift)
            {
                m_animator.Play("Free Gift Idle", 0, 0.0f);
                StartCoroutine(OnFingerDisplayed());
            }

            if (m_type == Type.FreeGift ||
                m_type == Type.RewardedGift)
            {
                m_strBuilder.Remove(0, m_strBuilder.Length);
                m_strBuilder.Append('+');
                m_strBuilder.Append(m_rewardValue);
                m_text.text = m_strBuilder.ToString();
            }
        }

        void Awake()
        {
            // Capacity 6 and maximum 10 characters, so "+" plus a reward fits as long as the
            // reward has at most 9 digits; longer text makes Append throw.
            m_strBuilder = new StringBuilder(6, 10);
            m_animator = GetComponent<Animator>();
            m_image = GetComponent<Image>();

            SwitchToRandomColor();
        }
    }
}
