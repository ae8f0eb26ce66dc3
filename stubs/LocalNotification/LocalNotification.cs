// Stand-in for the local-notification device plug-in: nothing reaches a device. It keeps the
// scheduled notifications with the time they fall due; ClearNotifications removes those already
// shown (due), as the plug-in clears the notification bar, and leaves the pending ones.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Scheduled
    {
        public int id;
        public TimeSpan delay;
        public DateTime dueUtc;
        public string title;
        public string message;
    }

    public static readonly List<Scheduled> Notifications = new List<Scheduled>();
    static int s_lastId;

    public static int SendNotification(TimeSpan delay, string title, string message, Color bgColor, bool sound = true,
        bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null, string channel = "default")
    {
        var n = new Scheduled { id = ++s_lastId, delay = delay, dueUtc = DateTime.UtcNow + delay, title = title, message = message };
        Notifications.Add(n);
        Console.Error.WriteLine("Notification " + n.id + " in " + delay.ToString(@"d\.hh\:mm\:ss") + ": " + title + " - " + message);
        return n.id;
    }

    public static void ClearNotifications() => Notifications.RemoveAll(n => n.dueUtc <= DateTime.UtcNow);
}
