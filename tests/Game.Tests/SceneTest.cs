using System;
using System.IO;
using Example;
using Global;
using UnityEngine;
using Xunit;

// The engine stand-in holds static state, as Unity does: tests that build a scene run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// A fresh data folder and a fresh launch of the example's scene for each test, played through
    /// the example's host without pacing.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        protected Scene Scene;
        protected Host Host;

        protected SceneTest()
        {
            Application.persistentDataPath = DataPath;
            Heyzap.HeyzapAds.SetStubAd(false, false);
            Heyzap.HeyzapAds.Shown.Clear();
            PlayerData.CoinBalance = 0;
            PlayerData.ShowingBanner = false;
            GameCore.RejectedIncentivized = false;
            Zapic.SubmittedEvents.Clear();
            Zapic.PagesShown.Clear();
            Zapic.Interactions.Clear();
            LocalNotification.Notifications.Clear();
            UTUtils.SocialAction.Shared.Clear();
            Application.OpenedURLs.Clear();
        }

        /// <summary>Builds and wakes the scene, then lets the intro finish.</summary>
        protected void Launch(int seed = 2, bool finishIntro = true)
        {
            UnityEngine.Random.InitState(seed);
            Scene = Scene.Build();
            Host = new Host(Scene, TextWriter.Null, false);
            Engine.Load();
            if (finishIntro) Host.Wait(0.5f);
        }

        protected static void Save(string key, object value)
        {
            if (value is int i) PlayerPrefs.SetInt(key, i);
            else PlayerPrefs.SetString(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        protected T Get<T>(string name) where T : Component => Scene[name].GetComponent<T>();

        protected string Text(string name) => Get<UnityEngine.UI.Text>(name).text;

        protected bool Active(string name) => Scene[name].activeInHierarchy;

        /// <summary>Taps the first nail, then strikes the next nails centrally.</summary>
        protected void StartAndPlay(int nails)
        {
            Host.Tap();
            Host.Wait(0.2f);
            for (int i = 0; i < nails; i++)
            {
                Assert.True(Host.Aim());
                Host.Tap();
            }
            Host.Wait(0.15f);
        }

        /// <summary>Starts a run and lets the next nail pass: the game-over menu follows.</summary>
        protected void PlayAndMiss(int nails = 0)
        {
            StartAndPlay(nails);
            Host.Wait(4f);
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
