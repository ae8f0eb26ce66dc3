/*
 * This file handles a repeating free-gift cooldown and shows its countdown.
 * GiftNotificationManager steps through serialized durations, keeps the next collect time in UTC,
 * saves it to PlayerPrefs as a DateTime binary string, and schedules a local notification for that
 * moment. Its Awake reloads the saved time and schedules the notification again. GiftTimer reads
 * the manager's collect time every frame through the static Instance, so the manager must have run
 * Awake first. GiftTimer rewrites its Text label only when the shown second changes, and it calls
 * BonusManagerUI once when the time is reached.
 */
using UnityEngine;
using Android;
using System;

namespace Global
{
    /// <summary>
    /// Awake expects a UI Text component on the same GameObject.
    /// </summary>
    public class GiftTimer : MonoBehaviour
    {
        UnityEngine.UI.Text m_text;
        System.Text.StringBuilder m_strBuilder;

        /// <summary>
        /// These hold the hours, minutes and seconds last written to the label. The string is
        /// rebuilt only when one of them differs.
        /// </summary>
        int m_textHours;
        int m_textMinutes;
        int m_textSeconds;
        /// <summary>
        /// This latch makes OnTimerFired run once per expiry. It is cleared whenever the collect
        /// time is in the future again, for example after NextStep.
        /// </summary>
        bool m_timerAlreadyFired = false;

        void OnTimerFired()
        {
            BonusManagerUI.Instance.OnFreeGiftTimerFired();
        }

        void UpdateTimer(DateTime collectTime)
        {
            DateTime now = DateTime.UtcNow;
            if (now >= collectTime)
            {
                if (!m_timerAlreadyFired)
                {
                    OnTimerFired();
                    m_text.text = "00:00:00";
                }

                m_timerAlreadyFired = true;
            }
            else
            {
                m_timerAlreadyFired = false;

                // The difference is computed from a fresh UtcNow, a moment after the comparison
                // above.
                TimeSpan diff = collectTime - DateTime.UtcNow;

                int currH = diff.Hours;
                int currM = diff.Minutes;
                int currS = diff.Seconds;
                if (currH != m_textHours || currM != m_textMinutes || currS != m_textSeconds)
                {
                    m_textHours = currH;
                    m_textMinutes = currM;
                    m_textSeconds = currS;

                    // The builder is cleared and reused rather than allocating a new one each
                    // second.
                    m_strBuilder.Remove(0, m_strBuilder.Length);

                    // TotalHours is used instead of Hours so that waits over a day still count up.
                    // For example, 1 day 3 h 5 m 9 s gives 27, which formats as 27:05:09.
                    int hours = (int)diff.TotalHours;
                    int minutes = diff.Minutes;
                    int seconds = diff.Seconds;

                    // Cap the max timer value
                    if (hours > 99)
                    {
                        // Above 99 hours every field is pinned to 99, so the label stays eight
                        // characters long: 99:99:99.
                        hours = 99;
                        minutes = 99;
                        seconds = 99;
                    }

                    m_strBuilder.AppendFormat("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
                    m_text.text = m_strBuilder.ToString();
                }
            }
        }

        void Awake()
        {
            // The initial capacity of 8 fits hh:mm:ss, and the maximum capacity of 20 bounds the
            // builder.
            m_strBuilder = new System.Text.StringBuilder(8, 20);
            m_text = this.GetComponent<UnityEngine.UI.Text>();
            m_text.text = "00:00:00";
        }

        // Update is called once per frame
        void Update()
        {
            UpdateTimer(GiftNotificationManager.Instance.GetCollectTimeUTC());
        }
    }

    // Class that takes care of user notifications no matter what time it is going. 
    // It has a counter of day-hours-minutes-seconds and they are compared against
    // the date saved in UTC in player prefs.
    public class GiftNotificationManager : MonoBehaviour
    {
        /// <summary>
        /// Awake sets this, and each later instance overwrites it.
        /// </summary>
        static public GiftNotificationManager Instance;

        /// <summary>
        /// Each step is one cooldown duration. NextStep adds its fields to the current UTC time.
        /// </summary>
        [System.Serializable]
        public class Step
        {
            public string name;
            public int days;
            public int hours;
            public int minutes;
            public int seconds;
        }

        [SerializeField]
        Step[] m_steps;

        /// <summary>
        /// This is the index into m_steps of the step last started. Awake sets it to -1 when
        /// nothing was saved, so the first NextStep moves to 0.
        /// </summary>
        int m_currentStep = 0;

        DateTime m_fireDate;
        DateTime m_collectDate;

        /// <summary>
        /// This is 1 once a notification permission rejection has been recorded. It is loaded from
        /// and saved to PlayerPrefs.
        /// </summary>
        int m_rejectedPermission;
        /// <summary>
        /// While true, Update, OnRestart and OnApplicationQuit settle the permission result.
        /// </summary>
        bool m_awaitingForRegister;
        bool m_desktopPermissionGranted;

        public int GetCurrentStep()
        {
            return m_currentStep;
        }

    	// Use this for initialization
    	void Awake ()
        {
            Instance = this;

            m_currentStep = PlayerPrefs.GetInt("GNM-StepIndex", -1);
            // Pending notifications are cleared before one is scheduled again from the saved time
            // below.
            CancelAllNotifications();

            // Check if date in PlayerPrefs
            if (PlayerPrefs.HasKey("GNM-CollectUTC"))
            {
                // The stored value is DateTime.ToBinary written as a decimal string, and
                // FromBinary restores the UTC kind. A malformed string makes Convert.ToInt64
                // throw.
                m_collectDate = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("GNM-CollectUTC")));

                // Verify if a notification should be sent
                if (m_collectDate > DateTime.UtcNow && HasPermission())
                {
                    TimeSpan remainingTime = m_collectDate - DateTime.UtcNow;
                    int idNotification = LocalNotification.SendNotification( remainingTime, "Time to collect", SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.GiftNotification), Color.white, true, true, true, string.Empty, null, "default");
                }
            }else
            {
                // First time opened the game
                m_collectDate = DateTime.UtcNow;
            }

            m_rejectedPermission = PlayerPrefs.GetInt("GNM-NotifGiftRejected", 0);
        }

        // Use this for initialization
        void Start () {
            LocalNotification.ClearNotifications(); // remove icon from notification bar
        }

        bool IsNightTime(DateTime time)
        {
            // Local hours 12 through 22 count as day. For example, 23:10 and 09:00 are night,
            // while 22:59 is day.
            DateTime localTime = time.ToLocalTime();

            // The id should appear during 12h to 22h
            if (localTime.Hour > 22 || localTime.Hour < 12)
                return true;

            return false;
        }

        DateTime SkipNightTime(DateTime time)
        {
            DateTime localTime = time.ToLocalTime();

            // The id should appear during 12h to 22h
            if (localTime.Hour > 22 || localTime.Hour < 12)
            {
                // After 22h the next noon is tomorrow's; before 12h it is today's.
                if (localTime.Hour > 22) localTime = localTime.AddDays(1);

                // Skip to 12h00m00s
                int hoursTillNoon = 12 - localTime.Hour;
                // Example: 23:40 becomes tomorrow at 23:40, then moves by 12 - 23 = -11 hours to
                // 12:40, and the minute step gives 12:00. A time of 08:15 moves +4 hours, then -15
                // minutes.
                localTime = localTime.AddHours(hoursTillNoon);
                localTime = localTime.AddMinutes(-localTime.Minute);
                localTime = localTime.AddSeconds(-localTime.Second);
            }

            // Daytime inputs only go through the local and UTC round trip.
            return localTime.ToUniversalTime();
        }

        public int GetSecondsUntilCollect()
        {
            DateTime now = DateTime.UtcNow;

            TimeSpan diff = m_collectDate - now;

            // The cast truncates toward zero, so 90.7 seconds left gives 90. The result is
            // negative once the collect time has passed.
            int totalSeconds = (int)diff.TotalSeconds;

            return totalSeconds;
        }

        public DateTime GetCollectTimeUTC()
        {
            return m_collectDate;
        }

        public bool CanCollect()
        {
            return (DateTime.UtcNow >= m_collectDate);
        }

        /// <summary>
        /// This starts the next cooldown. It advances the step, saves the start and collect times,
        /// and schedules the notification.
        /// </summary>
        public void NextStep(string notificationBody)
        {
            if (m_steps == null || m_steps.Length == 0)
            {
                Debug.LogError("Gift Notification Manager: create at least one step");
                return;
            }

            // Increase step
            ++m_currentStep;
            // After the last step, every later call reuses it. For example, with 3 steps the index
            // goes 0, 1, 2, 2.
            if (m_currentStep >= m_steps.Length)
                m_currentStep = m_steps.Length - 1;

            Step currStep = m_steps[m_currentStep];

            DateTime now = DateTime.UtcNow;

            // Save start time UTC (compare always based in system ticks)
            PlayerPrefs.SetString("GNM-StartUTC", now.ToBinary().ToString());
            PlayerPrefs.SetInt("GNM-StepIndex", m_currentStep);

            // The step fields are added one after another. For example, days 1 and hours 2 give
            // now plus 26 hours.
            now = now.AddDays(currStep.days);
            now = now.AddHours(currStep.hours);
            now = now.AddMinutes(currStep.minutes);
            now = now.AddSeconds(currStep.seconds);

            m_collectDate = now; // save firedate in utc
            // The collect time is saved so that Awake can restore the countdown and the
            // notification after a restart.
            PlayerPrefs.SetString("GNM-CollectUTC", m_collectDate.ToBinary().ToString());

            if (HasPermission())
            {
                // The delay is the time left until collect, measured after the PlayerPrefs writes.
                TimeSpan remainingTime = m_collectDate - DateTime.UtcNow;
                int idNotification = LocalNotification.SendNotification(remainingTime, "Time to collect", SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.GiftNotification), Color.white, true, true, true, string.Empty, null, "default");
            }
        }

        public void CancelAllNotifications()
        {
            LocalNotification.ClearNotifications();
        }

        public bool HasPermission()
        {
            // This always reports true, so every notification branch in this class is taken.
            return true;
        }

        public bool HasRejectedPermissionOnce()
        {
            return m_rejectedPermission == 1;
        }

        public void RequestPermission()
        {
        }

        /// <summary>
        /// This settles a pending permission request. It records a rejection to PlayerPrefs and
        /// then clears the waiting flag.
        /// </summary>
        public void OnRestart()
        {

            // After getting the result of a permission, save it on PlayerPrefs
            if (m_awaitingForRegister)
            {
                if (!HasPermission())
                {
                    m_rejectedPermission = 1;
                    PlayerPrefs.SetInt("GNM-NotifGiftRejected", 1);
                }

                m_awaitingForRegister = false;
            }
        }

        /// <summary>
        /// This does the same as OnRestart, so a pending result is saved if the app quits first.
        /// </summary>
        void OnApplicationQuit()
        {
            // After getting the result of a permission, save it on PlayerPrefs
            if (m_awaitingForRegister)
            {
                if (!HasPermission())
                {
                    m_rejectedPermission = 1;
                    PlayerPrefs.SetInt("GNM-NotifGiftRejected", 1);
                }

                m_awaitingForRegister = false;
            }
        }

        private void Update()
        {
            // To avoid regitering though WaitForSeconds
            if (m_awaitingForRegister && HasPermission())
                {
                // The flag is cleared first so the notification is scheduled only once per
                // request.
                m_awaitingForRegister = false;

                // The notification is scheduled again only if a collect time has ever been saved.
                if (PlayerPrefs.HasKey("GNM-CollectUTC"))
                {
                    TimeSpan remainingTime = m_collectDate - DateTime.UtcNow;
                    int idNotification = LocalNotification.SendNotification(remainingTime, "Time to collect", SimpleLocalization.GetLocalized(SimpleLocalization.Phrase.GiftNotification), Color.white, true, true, true, string.Empty, null, "default");
                }
            }
        }
    }
}
