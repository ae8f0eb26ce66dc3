// Stand-in for the Zapic SDK (sign-in, challenges and leaderboard pages): no service is reached
// and nobody signs in, so OnLogin never fires. Submitted events, pages shown and handed-on
// interactions are printed to standard error and kept for reading.
using System;
using System.Collections.Generic;
using System.Linq;

public enum ZapicPages { CreateChallenge, Challenges, Stats, Profile }

public class ZapicPlayer
{
    public string PlayerId;
    public string NotificationToken;
}

public static class Zapic
{
    public static readonly List<Dictionary<string, object>> SubmittedEvents = new List<Dictionary<string, object>>();
    public static readonly List<string> PagesShown = new List<string>();
    public static readonly List<Dictionary<string, object>> Interactions = new List<Dictionary<string, object>>();

    public static Action<ZapicPlayer> OnLogin;
    public static Action<ZapicPlayer> OnLogout;

    public static void Start() => Console.Error.WriteLine("Zapic: started (offline, not signed in)");

    public static void SubmitEvent(Dictionary<string, object> data)
    {
        SubmittedEvents.Add(data);
        Console.Error.WriteLine("Zapic event: " + Describe(data));
    }

    public static void ShowPage(ZapicPages page) => Show(page.ToString());
    public static void ShowDefaultPage() => Show("Default");

    static void Show(string page)
    {
        PagesShown.Add(page);
        Console.WriteLine("Zapic page: " + page);
    }

    public static void HandleInteraction(Dictionary<string, object> data)
    {
        Interactions.Add(data);
        Console.WriteLine("Zapic interaction: " + Describe(data));
    }

    static string Describe(Dictionary<string, object> data) => data == null ? "(none)" : string.Join(", ", data.Select(p => p.Key + "=" + p.Value));
}
