// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): there is
// no platform sign-in here, so the local user is never authenticated and every request answers false.
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope { Today, Week, AllTime }
    public enum UserScope { Global, FriendsOnly }

    public struct Range
    {
        public int from, count;
        public Range(int fromValue, int valueCount) { from = fromValue; count = valueCount; }
    }

    public interface IScore
    {
        long value { get; }
    }

    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        TimeScope timeScope { get; set; }
        UserScope userScope { get; set; }
        Range range { get; set; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class LocalUser : ILocalUser
    {
        /// <summary>
        /// Fixed at false; in Unity it turns true once Social.localUser.Authenticate succeeds.
        /// </summary>
        public bool authenticated => false;
    }

    public class Leaderboard : ILeaderboard
    {
        public string id { get; set; }
        public TimeScope timeScope { get; set; }
        public UserScope userScope { get; set; }
        public Range range { get; set; }
        public IScore[] scores { get; } = new IScore[0];
        public void LoadScores(Action<bool> callback) => callback(false);
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        public static ILocalUser localUser { get; } = new SocialPlatforms.Impl.LocalUser();
        public static ILeaderboard CreateLeaderboard() => new SocialPlatforms.Impl.Leaderboard();
        public static void ReportScore(long score, string board, Action<bool> callback) => callback(false);
        public static void ShowAchievementsUI() => Debug.Log("Social: no platform to show achievements on");
    }
}
