// Stand-in for the OneSignal push SDK: nothing is registered with a service. It keeps the
// opened-notification handler, which the host or a test calls through OpenNotification.
using System.Collections.Generic;

public class OSNotificationPayload
{
    public Dictionary<string, object> additionalData;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

public class OneSignal
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public static OSInFocusDisplayOption inFocusDisplayType;
    public static readonly Dictionary<string, string> Tags = new Dictionary<string, string>();
    static NotificationOpened s_opened;

    public class UnityBuilder
    {
        public UnityBuilder HandleNotificationOpened(NotificationOpened handler) { s_opened = handler; return this; }
        public void EndInit() { }
    }

    public static UnityBuilder StartInit(string appId, string googleProjectNumber = null) => new UnityBuilder();

    public static void SendTag(string key, string value) => Tags[key] = value;
    public static void DeleteTag(string key) => Tags.Remove(key);

    /// <summary>What the device does when the user opens a notification with this extra data
    /// (stand-in only).</summary>
    public static void OpenNotification(Dictionary<string, object> additionalData)
    {
        s_opened?.Invoke(new OSNotificationOpenedResult
        {
            notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } }
        });
    }
}
