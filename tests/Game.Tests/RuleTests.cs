/*
 * Pins down the game's rules through xUnit tests that drive a live scene via the SceneTest base:
 * Launch starts or restarts it, Get and Text read components and labels, Active reads whether an
 * object is shown, and Host taps, aims, presses handlers and advances time. PlayerData,
 * PlayerPrefs, the localization language and the singleton managers are shared global state, so
 * each test sets what it relies on before acting. Many tests write values, relaunch, and then
 * check what was read back. SceneData reads and writes private fields by name to reach states that
 * are otherwise slow to reach, such as a collect date in the past.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BonusUI;
using Global;
using UnityEngine;
using Xunit;
using SceneData = Example.Scene;

namespace Game.Tests
{
    // 1. The texts: each format takes what its caller passes; other languages read the English ones.
    public class LocalizationRuleTests
    {
        /// <summary>
        /// Returns the phrase's text in whatever language was set last, so every caller depends on
        /// the SetLanguage call made before it.
        /// </summary>
        static string L(SimpleLocalization.Phrase p) => SimpleLocalization.GetLocalized(p);

        [Fact]
        public void FormatsTakeTheValuesTheCallersPass()
        {
            // The language is static and shared across tests, so it is set to English here rather
            // than assumed.
            SimpleLocalization.SetLanguage(SystemLanguage.English);
            Assert.Equal("Best: 42", string.Format(L(SimpleLocalization.Phrase.Best), 42));
            Assert.Equal("World record: 17", string.Format(L(SimpleLocalization.Phrase.WorldRecord), 17));
            Assert.Equal("Look at my combo! https://l.ink", string.Format(L(SimpleLocalization.Phrase.SharingComboMessage), "https://l.ink"));
            // The sharing message takes two arguments: the score as {0} and the link as {1}.
            Assert.Equal("I scored 12! Can you beat it? https://l.ink", string.Format(L(SimpleLocalization.Phrase.SharingMessage), 12, "https://l.ink"));
        }

        [Fact]
        public void AnotherLanguageFallsBackToEnglish()
        {
            // Every phrase is covered, so a phrase added later without a French text still has to
            // match English.
            var phrases = (SimpleLocalization.Phrase[])Enum.GetValues(typeof(SimpleLocalization.Phrase));
            SimpleLocalization.SetLanguage(SystemLanguage.English);
            // Snapshot of the English texts, taken before the language switch, to compare against.
            var english = phrases.Select(L).ToArray();
            try
            {
                SimpleLocalization.SetLanguage(SystemLanguage.French);
                Assert.Equal(english, phrases.Select(L).ToArray());
                Assert.Equal("One more?", L(SimpleLocalization.Phrase.OneMore));
            }
            finally
            {
                // Restored in finally so that a failing assert cannot leave French set for the
                // tests that read English texts.
                SimpleLocalization.SetLanguage(SystemLanguage.English);
            }
        }
    }

    // 2. ScoreCounter and CoinCounter.
    public class ScoreRuleTests : SceneTest
    {
        [Fact]
        public void ScoreAndCoinsFloorAtZero()
        {
            // Floor example: 3.4 then -10 would give -6.6; the counter holds 0, so the later +1.5
            // gives 1.5, not -5.1.
            Launch();
            var score = Get<ScoreCounter>("ScoreLabel");
            score.Add(3.4f);
            score.Add(-10f);
            // The int and float views, the label and the saved latest score must all agree on the
            // clamped value.
            Assert.Equal(0, score.GetIntValue());
            Assert.Equal(0f, score.GetFloatValue());
            Assert.Equal("0", Text("ScoreLabel"));
            Assert.Equal(0, PlayerData.LatestScore);
            score.Add(1.5f);
            // 1.5 reads as 1 through GetIntValue and on the label.
            Assert.Equal(1, score.GetIntValue());
            Assert.Equal("1", Text("ScoreLabel"));

            var coins = Get<CoinCounter>("CoinLabel");
            // Same floor for coins: 30 - 50 = -20 is held at 0, and the clamped value is what
            // reaches CoinBalance.
            coins.Add(30);
            coins.Add(-50);
            Assert.Equal(0, coins.GetIntValue());
            Assert.Equal(0, PlayerData.CoinBalance);
            Assert.Equal("0", Text("CoinLabel"));
            coins.Add(5);
            Assert.Equal(5, PlayerData.CoinBalance);
            Assert.Equal("5", Text("CoinLabel"));
        }

        /// <summary>
        /// Each case saves a best score, relaunches so it is read back, then plays one run that
        /// must score more than 2.
        /// </summary>
        [Fact]
        public void RecordCountsAsBeatenOnlyWhenTheBestBeforeTheRunWasNotZero()
        {
            // A best of 1 counts as no record (GameCore); a best above the run's score stays.
            foreach (var (best, beaten) in new[] { (0, false), (1, false), (2, true), (1000, false) })
            {
                PlayerData.BestScore = best;
                // Saved before Launch so that the relaunch reads this best rather than the
                // previous case's.
                PlayerData.SaveBestScore();
                Launch();
                StartAndPlay(1);
                int score = Get<ScoreCounter>("ScoreLabel").GetIntValue();
                // A run above 2 makes the best of 2 the one case that is beaten.
                Assert.True(score > 2, "score " + score);
                Assert.Equal(beaten, GameCore.Instance.HasBeatenTheRecord());
                // The stored best becomes the larger of the old best and the run's score; for 1000
                // it stays 1000.
                Assert.Equal(Math.Max(best, score), PlayerData.BestScore);
                Assert.Equal(score, PlayerData.LatestScore);
            }
        }

        /// <summary>
        /// Adding coins with the text flag off updates the balance and the counter's value but not
        /// the label.
        /// </summary>
        [Fact]
        public void CoinsAddedWithoutTextLeaveTheLabelBehindUntilTweenUpdate()
        {
            Launch();
            var coins = Get<CoinCounter>("CoinLabel");
            coins.Add(50, false);
            Assert.Equal(50, PlayerData.CoinBalance);
            Assert.Equal(50, coins.GetIntValue());
            // Half a second with no call leaves the label at "0", so nothing animates it on its
            // own.
            Host.Wait(0.5f);
            Assert.Equal("0", Text("CoinLabel"));
            // TweenUpdate moves the label toward the value; 1.2 seconds later it shows 50.
            coins.TweenUpdate(1);
            Host.Wait(1.2f);
            Assert.Equal("50", Text("CoinLabel"));
        }
    }

    // 3. PlayerData: what the Save* methods write, a relaunch in the same data folder reads.
    public class PlayerDataRuleTests : SceneTest
    {
        [Fact]
        public void SavedProgressLoadsOnRelaunch()
        {
            Launch();
            // One day, 2 h, 3 min, 4 s and 567 ms, so days and milliseconds both have to survive
            // the save.
            var played = new TimeSpan(1, 2, 3, 4, 567);
            PlayerData.TimePlaying = played; PlayerData.SaveTimePlaying();
            PlayerData.SaveUnlockedSkin(3);
            PlayerData.StoryCompleted = true; PlayerData.SaveStoryCompleted();
            PlayerData.CoinBalance = 321; PlayerData.SaveBalance();
            PlayerData.BestScore = 77; PlayerData.SaveBestScore();
            PlayerData.LatestScore = 55; PlayerData.SaveLatestScore();
            PlayerData.LongestCombo = 12; PlayerData.SaveLongestCombo();
            PlayerData.TimesPlaying = 9; PlayerData.SaveTimesPlaying();
            PlayerData.CratesUnlocked = 2; PlayerData.SaveCratesUnlocked();
            PlayerData.TotalFreeGiftsConsumed = 4; PlayerData.SaveTotalFreeGiftsConsumed();
            PlayerData.MaxComboNails = 6; PlayerData.SaveMaxComboNails();
            PlayerData.SelectedHammerUID = 3; PlayerData.SaveSelectedHammerUID();

            // In-memory values are overwritten before relaunch, so the asserts below pass only if
            // the values come back from storage.
            PlayerData.TimePlaying = TimeSpan.Zero;
            PlayerData.StoryCompleted = false;
            PlayerData.CoinBalance = PlayerData.BestScore = PlayerData.LatestScore = PlayerData.LongestCombo = 0;
            PlayerData.TimesPlaying = PlayerData.CratesUnlocked = PlayerData.TotalFreeGiftsConsumed = PlayerData.MaxComboNails = 0;
            PlayerData.SelectedHammerUID = 1;
            Launch();

            Assert.Equal(played, PlayerData.TimePlaying);
            Assert.True(PlayerData.StoryCompleted);
            Assert.Equal(321, PlayerData.CoinBalance);
            Assert.Equal(77, PlayerData.BestScore);
            Assert.Equal(55, PlayerData.LatestScore);
            Assert.Equal(12, PlayerData.LongestCombo);
            Assert.Equal(9, PlayerData.TimesPlaying);
            Assert.Equal(2, PlayerData.CratesUnlocked);
            Assert.Equal(4, PlayerData.TotalFreeGiftsConsumed);
            Assert.Equal(6, PlayerData.MaxComboNails);
            Assert.Equal(3, PlayerData.SelectedHammerUID);
            var skins = ShopContainer.Instance.GetSkinArrayReference();
            // Skin 1 is unlocked from the start; skin 3 is the one saved above.
            Assert.Equal(new[] { 1, 3 }, skins.Where(s => s.unlocked).Select(s => s.uid).ToArray());
            // Selected uid 3 is shown by the hammer sprite named "hammer Wooden".
            Assert.Equal("hammer Wooden", Get<SpriteRenderer>("Hammer").sprite.name);
            // After relaunch the coin label shows the loaded balance without any Add call.
            Assert.Equal("321", Text("CoinLabel"));
        }

        [Fact]
        public void BoolsAreStoredAsTrueOrFalseAndAnythingElseReadsFalse()
        {
            Launch();
            PlayerData.StoryCompleted = true; PlayerData.SaveStoryCompleted();
            // Booleans are written as the strings "True" and "False" under the key named after the
            // field.
            Assert.Equal("True", PlayerPrefs.GetString("StoryCompleted"));
            PlayerData.SaveUnlockedSkin(2);
            // Skin unlocks are stored under "SkinUnlocked_" plus the uid.
            Assert.Equal("True", PlayerPrefs.GetString("SkinUnlocked_2"));
            PlayerData.StoryCompleted = false; PlayerData.SaveStoryCompleted();
            Assert.Equal("False", PlayerPrefs.GetString("StoryCompleted"));

            // Memory says true while storage says "False"; the relaunch result shows that loading
            // overwrites memory.
            PlayerData.StoryCompleted = true;
            Launch();
            Assert.False(PlayerData.StoryCompleted);
            Assert.True(ShopContainer.Instance.GetSkinArrayReference().Single(s => s.uid == 2).unlocked);

            // Another spelling reads as false; an unparsable play time restarts from zero.
            PlayerPrefs.SetString("StoryCompleted", "true");
            // Lowercase "true" and "1" are written straight into storage to show that only the
            // exact "True" reads as true.
            PlayerPrefs.SetString("SkinUnlocked_2", "1");
            PlayerPrefs.SetString("TimePlaying", "12abc");
            // Three hours in memory give way to zero when the stored text cannot be parsed.
            PlayerData.TimePlaying = TimeSpan.FromHours(3);
            Launch();
            Assert.False(PlayerData.StoryCompleted);
            Assert.False(ShopContainer.Instance.GetSkinArrayReference().Single(s => s.uid == 2).unlocked);
            Assert.Equal(TimeSpan.Zero, PlayerData.TimePlaying);
        }
    }

    // 4. GiftNotificationManager and its GiftTimer label.
    public class GiftRuleTests : SceneTest
    {
        [Fact]
        public void NextStepStepsThroughTheStepsAndClampsAtTheLast()
        {
            Launch();
            var gifts = GiftNotificationManager.Instance;
            Assert.True(gifts.CanCollect());
            // Wait per call: 30 s, 5 min, 30 min, 2 h, then 8 h from the fifth call on.
            int[] seconds = { 30, 5 * 60, 30 * 60, 2 * 3600, 8 * 3600, 8 * 3600, 8 * 3600 };
            DateTime collect = default;
            for (int i = 0; i < seconds.Length; i++)
            {
                var before = DateTime.UtcNow;
                // Each call is bracketed by two clock reads so the exact collect time can be
                // bounded.
                gifts.NextStep("ready");
                var after = DateTime.UtcNow;
                // After the i-th call (counting from 0) the step is i, held at 4 from the fifth
                // call on.
                Assert.Equal(Math.Min(i, 4), gifts.GetCurrentStep());
                collect = gifts.GetCollectTimeUTC();
                Assert.InRange(collect, before.AddSeconds(seconds[i]), after.AddSeconds(seconds[i]));
                Assert.False(gifts.CanCollect());
                // Whole seconds remaining: a little time has passed, so 30 may read as 29 or 30.
                Assert.InRange(gifts.GetSecondsUntilCollect(), seconds[i] - 1, seconds[i]);
            }

            // The step and the exact collect time survive a relaunch.
            Launch();
            Assert.Equal(4, GiftNotificationManager.Instance.GetCurrentStep());
            Assert.Equal(collect, GiftNotificationManager.Instance.GetCollectTimeUTC());

            SceneData.Set(GiftNotificationManager.Instance, "m_collectDate", DateTime.UtcNow.AddSeconds(-2.5));
            Assert.True(GiftNotificationManager.Instance.CanCollect());
            // A collect date 2.5 s in the past reads as -2, so the fraction is dropped toward
            // zero, not floored to -3.
            Assert.Equal(-2, GiftNotificationManager.Instance.GetSecondsUntilCollect());
        }

        [Fact]
        public void GiftTimerShowsHoursMinutesSecondsCapsPast99HoursAndGivesWayToTheFreeGift()
        {
            Launch();
            // Adds half a second so the time a frame takes cannot push the shown seconds below the
            // requested value.
            string Show(TimeSpan left)
            {
                SceneData.Set(GiftNotificationManager.Instance, "m_collectDate", DateTime.UtcNow + left + TimeSpan.FromSeconds(0.5));
                Host.Frame();
                return Text("GiftTimer");
            }
            // A collect time in the future, with the timed bubble active, so the GiftTimer label
            // updates each frame.
            SceneData.Set(GiftNotificationManager.Instance, "m_collectDate", DateTime.UtcNow.AddHours(1));
            Scene["TimedGift"].SetActive(true);
            Assert.Equal("01:02:03", Show(new TimeSpan(1, 2, 3)));
            Assert.Equal("00:00:09", Show(TimeSpan.FromSeconds(9)));
            // Hours are counted in total: 1 day and 2 h shows as 26.
            Assert.Equal("26:05:09", Show(new TimeSpan(1, 2, 5, 9)));
            Assert.Equal("99:59:59", Show(new TimeSpan(99, 59, 59)));
            // From 100 hours on, every field shows 99.
            Assert.Equal("99:99:99", Show(new TimeSpan(100, 0, 30)));

            // At the collect time the timed bubble gives way to the free gift.
            Assert.Equal("00:00:00", Show(TimeSpan.FromSeconds(-2)));
            // Once the collect time has passed, the timed bubble is replaced by the free gift.
            Assert.False(Active("TimedGift"));
            Assert.True(Active("FreeGift"));
        }
    }

    // 5. ShopContainer.
    public class ShopRuleTests : SceneTest
    {
        /// <summary>
        /// True only when the stored flag is exactly "True".
        /// </summary>
        static bool Saved(int uid) => PlayerPrefs.GetString("SkinUnlocked_" + uid) == "True";

        [Fact]
        public void RandomUnlocksTakeEachLockedSkinOnceAndLeaveTheSunbornAlone()
        {
            // Several seeds give different unlock orders; PlayerPrefs is cleared each time so
            // every run starts with only skin 1.
            foreach (int seed in new[] { 1, 2, 3, 4, 5 })
            {
                PlayerPrefs.DeleteAll();
                Launch(seed);
                var shop = ShopContainer.Instance;
                // One of five skins (uids 1, 2, 3, 4 and 100) is 20 percent.
                Assert.Equal(20f, shop.GetPercentUnlocked());
                var uids = new List<int>();
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(shop.HasAnyLockedItems());
                    var skin = shop.UnlockRandomLockedItem();
                    Assert.NotNull(skin);
                    Assert.True(skin.unlocked);
                    Assert.True(Saved(skin.uid));
                    uids.Add(skin.uid);
                    // Each unlock adds 20: 40, 60, then 80, compared to 3 decimal places.
                    Assert.Equal(20f * (i + 2), shop.GetPercentUnlocked(), 3);
                }
                // Sorted, the three picks are exactly 2, 3 and 4, so no roll repeats a skin or
                // takes uid 100.
                Assert.Equal(new[] { 2, 3, 4 }, uids.OrderBy(u => u).ToArray());

                // Only the Sunborn is locked now: it is not a locked item and no roll takes it.
                Assert.False(shop.HasAnyLockedItems());
                // With only uid 100 left, a roll returns null and saves nothing.
                Assert.Null(shop.UnlockRandomLockedItem());
                Assert.False(Saved(100));
                Assert.Equal(100, shop.UnlockSunborn().uid);
                Assert.True(Saved(100));
                // UnlockSunborn is the one way to reach skin 100, and it brings the total to 100
                // percent.
                Assert.Equal(100f, shop.GetPercentUnlocked());
            }
        }

        [Fact]
        public void SelectSkinIgnoresLockedAndUnknownUids()
        {
            Launch();
            var shop = ShopContainer.Instance;
            string Hammer() => Get<SpriteRenderer>("Hammer").sprite.name;
            // Uid 2 is still locked and uid 999 does not exist; neither changes the selection or
            // the sprite.
            shop.SelectSkin(2);
            shop.SelectSkin(999);
            Assert.Equal(1, PlayerData.SelectedHammerUID);
            Assert.Equal("hammer Classic", Hammer());

            shop.UnlockSunborn();
            shop.SelectSkin(100);
            Assert.Equal(100, PlayerData.SelectedHammerUID);
            // A valid selection is saved at once as an int, not only held in memory.
            Assert.Equal(100, PlayerPrefs.GetInt("SelectedHammerUID"));
            Assert.True(shop.IsUsingSunborn());
            Assert.Equal("hammer Sunborn", Hammer());

            shop.SelectSkin(3);
            // Locked uid 3 and unknown uid -1 leave both the stored uid and the sprite as they
            // were.
            shop.SelectSkin(-1);
            Assert.Equal(100, PlayerPrefs.GetInt("SelectedHammerUID"));
            Assert.True(shop.IsUsingSunborn());
            Assert.Equal("hammer Sunborn", Hammer());
        }
    }

    // 6. NailManager: the story's end after the eighth combo nail.
    public class StoryRuleTests : SceneTest
    {
        NailManager Nails => NailManager.Instance;
        /// <summary>
        /// Private counters of NailManager, read by name because they have no public getter.
        /// </summary>
        int ComboNailsSpawned => SceneData.Get<int>(Nails, "m_comboNailsSpawned");
        bool SpawnBlocked => SceneData.Get<bool>(Nails, "m_spawnBlocked");

        /// <summary>
        /// Taps once to begin, then aims and taps until eight combo nails exist; the 200-step cap
        /// ends the loop if that count is never reached.
        /// </summary>
        void PlayUntilTheEighthComboNailSpawns()
        {
            Host.Tap();
            for (int i = 0; i < 200 && ComboNailsSpawned < 8; i++)
            {
                Assert.True(Host.Aim());
                Host.Tap();
            }
            Assert.Equal(8, ComboNailsSpawned);
        }

        [Fact]
        public void BeforeTheStoryIsCompletedSpawningStopsAtTheEighthComboNail()
        {
            Launch();
            Assert.False(PlayerData.StoryCompleted);
            PlayUntilTheEighthComboNailSpawns();
            // With the story not yet completed, the eighth combo nail blocks further spawning, but
            // the ending does not show yet.
            Assert.True(SpawnBlocked);
            Assert.False(ComboManager.Instance.IsShowingEndingOfStory());

            // The nails already out are played; no other nail comes, and the last ends the story.
            var spawned = new HashSet<Transform>(Nails.GetAliveNails());
            // Plays on while there is still a nail to aim at.
            while (Host.Aim())
            {
                Assert.Subset(spawned, new HashSet<Transform>(Nails.GetAliveNails()));
                Host.Tap();
            }
            Assert.Subset(spawned, new HashSet<Transform>(Nails.GetAliveNails()));
            // Playing out the last nail starts the ending of the story, and the go-as-far label
            // stays hidden.
            Assert.True(ComboManager.Instance.IsShowingEndingOfStory());
            Assert.False(Active("GoAsFarLabel"));
            Assert.Equal(8, ComboNailsSpawned);
        }

        [Fact]
        public void AfterTheStoryIsCompletedTheEndingGoesOnInInfiniteMode()
        {
            Launch();
            // Set after Launch, so the flag is read from memory during this run.
            PlayerData.StoryCompleted = true;
            PlayUntilTheEighthComboNailSpawns();
            Assert.False(SpawnBlocked);
            // Up to 20 aimed taps, 0.12 s apart, until the go-as-far label appears.
            for (int i = 0; i < 20 && !Active("GoAsFarLabel"); i++)
            {
                Assert.True(Host.Aim(7));
                Host.Tap();
                Host.Wait(0.12f);
            }
            Assert.True(Active("GoAsFarLabel"));
            Assert.False(ComboManager.Instance.IsShowingEndingOfStory());
            Assert.False(SpawnBlocked);
            // The game stays in Gameplay instead of showing the ending.
            Assert.Equal(GameCore.GameState.Gameplay, GameCore.Instance.GetState());
            // Nails keep coming, and no more combo nails.
            Assert.True(Host.Aim(7));
            Host.Tap();
            Assert.True(Host.Aim(7));
            // Aiming still succeeds, so nails keep coming, yet the combo count stays at 8.
            Assert.Equal(8, ComboNailsSpawned);
        }
    }

    // 7. SecretColorSwitcher: the star sequence 0, 2, 1, 3.
    public class ColorSwitchRuleTests : SceneTest
    {
        /// <summary>
        /// Fires the star's OnTriggered handler as a touch would.
        /// </summary>
        void Star(int i) => Host.Press("Star" + i, "OnTriggered");

        /// <summary>
        /// The unlock is stored as the int 1 under "UnlockedCSwitch".
        /// </summary>
        bool Unlocked => PlayerPrefs.GetInt("UnlockedCSwitch", 0) == 1;

        [Fact]
        public void WrongStarsKeepProgressAndTheLastStarUnlocks()
        {
            // Trace against 0, 2, 1, 3: star 0 matches, 1 is wrong, 2 matches, 0 and 3 are wrong,
            // 1 matches, and star 3 completes it.
            Launch();
            Star(0); Host.Wait(0.2f);
            Star(1); Host.Wait(0.2f);
            Star(2); Host.Wait(0.2f);
            Star(0); Star(3); Host.Wait(0.2f);
            Star(1); Host.Wait(0.2f);
            // Three of four stars are matched, so nothing is unlocked yet.
            Assert.False(Unlocked);
            Star(3);
            Assert.True(Unlocked);
            // The button appears about 0.7 s after the unlock, not at once.
            Host.Wait(0.7f);
            Assert.True(Active("ColorSwitchButton"));

            // A relaunch still shows the button because the flag is stored.
            Launch();
            Assert.True(Active("ColorSwitchButton"));
        }

        [Fact]
        public void APauseOfNineTenthsOfASecondLosesProgress()
        {
            Launch();
            Star(0); Star(2);
            // A pause of a full second after 0 and 2 drops the progress, so 1 and 3 do not
            // complete the sequence.
            Host.Wait(1f);
            Star(1); Star(3);
            Host.Wait(0.7f);
            Assert.False(Unlocked);
            Assert.False(Active("ColorSwitchButton"));

            // Started again, with pauses just under the limit, the sequence unlocks.
            Host.Wait(1f);
            // Pauses of 0.8 s stay under the limit.
            Star(0); Host.Wait(0.8f);
            Star(2); Host.Wait(0.8f);
            Star(1); Host.Wait(0.8f);
            Star(3);
            Assert.True(Unlocked);
        }
    }

    // 8. SecretCrate: the fourth kick opens it when the balance covers the cost (200).
    public class CrateRuleTests : SceneTest
    {
        /// <summary>
        /// Fires the crate's OnMouseDown handler as a click would.
        /// </summary>
        void Kick() => Host.Press("SecretCrate", "OnMouseDown");
        string CrateState => Get<Animator>("SecretCrate").currentState;
        int Unlocked => ShopContainer.Instance.GetSkinArrayReference().Count(s => s.unlocked);

        [Fact]
        public void WithTooFewCoinsNeitherTheFourthNorLaterKicksOpenIt()
        {
            // One coin short of the 200 cost.
            PlayerData.CoinBalance = 199;
            Launch();
            // The crate is not shown after this run, so it is activated by hand below.
            PlayAndMiss();
            Assert.False(Active("SecretCrate"));
            Scene["SecretCrate"].SetActive(true);
            for (int i = 0; i < 5; i++) Kick();
            // Five kicks with 199 coins leave the crate closed.
            Assert.NotEqual("Opening", CrateState);
            // Coins arriving after the fourth kick do not open it during this showing.
            PlayerData.CoinBalance = 200;
            Kick();
            Assert.NotEqual("Opening", CrateState);
            // A crate that stays closed takes no coins, unlocks no skin and adds to no crate
            // count.
            Assert.Equal(200, PlayerData.CoinBalance);
            Assert.Equal(1, Unlocked);
            Assert.Equal(0, PlayerData.CratesUnlocked);

            // Shown again, the kicks count from zero.
            Scene["SecretCrate"].SetActive(false);
            Scene["SecretCrate"].SetActive(true);
            for (int i = 0; i < 4; i++) Kick();
            Assert.Equal("Opening", CrateState);
            Assert.Equal(2, Unlocked);
        }
    }

    // 9. BonusManagerUI: which bubble is offered and how far rewarded ads go.
    public class BonusRuleTests : SceneTest
    {
        BonusManagerUI Bonus => BonusManagerUI.Instance;

        /// <summary>
        /// Waits for the bubble to show, clicks it, then waits for the ad's reward to land.
        /// </summary>
        void WatchRewarded()
        {
            Host.Wait(0.6f);
            Host.Press("RewardedGift", "OnClicked");
            Host.Wait(1f);
        }

        [Fact]
        public void FreeGiftWhenCollectableOtherwiseTimedOrGems()
        {
            Launch();
            // A fresh launch can collect, so the free gift is offered, worth +200.
            Bonus.OfferFreeGift();
            Host.Wait(0.6f);
            Assert.True(Active("FreeGift"));
            Assert.False(Active("TimedGift") || Active("GemsToUnlock"));
            Assert.Equal("+200", Text("FreeGiftText"));
            Bonus.HideGifts();
            // With one crate opened and a balance of 20 the free gift is worth +90.
            PlayerData.CratesUnlocked = 1;
            PlayerData.CoinBalance = 20;
            Bonus.OfferFreeGift();
            Host.Wait(0.6f);
            Assert.Equal("+90", Text("FreeGiftText"));
            Bonus.HideGifts();

            // For 20 seeds, sets the time left and the skipped-menu flag, then counts how often
            // the gems bubble is picked over the timed one.
            int Gems(double secondsLeft, bool skippedMenu)
            {
                int gems = 0;
                for (int seed = 0; seed < 20; seed++)
                {
                    // Reset on each pass so the time left is measured from now.
                    SceneData.Set(GiftNotificationManager.Instance, "m_collectDate", DateTime.UtcNow.AddSeconds(secondsLeft));
                    MenuManager.Instance.skippedGameOverMenu = skippedMenu;
                    // The seed fixes the random choice, so each pass is repeatable.
                    UnityEngine.Random.InitState(seed);
                    Bonus.OfferFreeGift();
                    Assert.False(Active("FreeGift"));
                    // Exactly one of the two bubbles shows when the free gift cannot be collected.
                    Assert.True(Active("TimedGift") ^ Active("GemsToUnlock"));
                    // The gems bubble shows the balance of 20 against the cost of 200.
                    if (Active("GemsToUnlock")) { gems++; Assert.Equal("20 / 200", Text("GemsToUnlockText")); }
                    Bonus.HideGifts();
                }
                return gems;
            }
            // With 600 s left and the menu not skipped, some seeds pick gems and some pick the
            // timer.
            Assert.InRange(Gems(600, false), 1, 19);
            // With 15 s left, or with the game-over menu skipped, gems are never offered.
            Assert.Equal(0, Gems(15, false));
            Assert.Equal(0, Gems(600, true));
            // Restores the shared flag so later tests see the menu as not skipped.
            MenuManager.Instance.skippedGameOverMenu = false;
        }

        [Fact]
        public void RewardedGiftOffersOneMoreOnlyWithinItsLimits()
        {
            // The stubbed ad is available and completes; each completed ad adds 20 coins.
            Heyzap.HeyzapAds.SetStubAd(true, true);
            Launch();
            // Two offers this restart (one turned down): no "one more".
            Bonus.OfferRewardedGift(false);
            Bonus.HideGifts();
            Bonus.OfferRewardedGift(false);
            WatchRewarded();
            Assert.Equal(20, PlayerData.CoinBalance);
            Assert.False(Active("RewardedGift"));

            // A restart clears the offers; one collected so far: "one more".
            Bonus.OnRestart();
            Bonus.OfferRewardedGift(false);
            WatchRewarded();
            Assert.Equal(40, PlayerData.CoinBalance);
            Assert.True(Active("RewardedGift"));
            // The bubble stays up in its one-more form with the localized "One more?" text.
            Assert.True(Get<BonusBubble>("RewardedGift").IsOneMore());
            Assert.Equal("One more?", Text("OneMoreText"));

            // Two collected in all: no "one more" after a restart either.
            Bonus.HideGifts();
            Bonus.OnRestart();
            Bonus.OfferRewardedGift(false);
            WatchRewarded();
            Assert.Equal(60, PlayerData.CoinBalance);
            Assert.False(Active("RewardedGift"));

            // A free gift given this restart rules out "one more".
            Launch();
            Bonus.OfferFreeGift();
            Bonus.HideGifts();
            Bonus.OfferRewardedGift(false);
            WatchRewarded();
            Assert.Equal(80, PlayerData.CoinBalance);
            Assert.False(Active("RewardedGift"));
        }

        [Fact]
        public void AnUnavailableOrIncompleteAdHidesTheRewardedGift()
        {
            Launch();
            foreach (var available in new[] { false, true })
            {
                // First the ad is unavailable, then available but not completed; neither pays out
                // or leaves the bubble up.
                Heyzap.HeyzapAds.SetStubAd(available, false);
                Bonus.OfferRewardedGift(false);
                WatchRewarded();
                Assert.False(Active("RewardedGift"));
                Assert.Equal(0, PlayerData.CoinBalance);
                // The one-more text is left empty.
                Assert.Equal("", Text("OneMoreText"));
            }
        }
    }

    // 10. MenuManager.
    public class MenuRuleTests : SceneTest
    {
        [Fact]
        public void RewardedAdsAreWantedEveryThirdPlayAfterTheFifthWithAnAd()
        {
            Launch();
            Heyzap.HeyzapAds.SetStubAd(true, true);
            // Over plays 0 to 12 with an ad ready, only 6, 9 and 12 want a rewarded ad.
            var wanted = Enumerable.Range(0, 13).Where(n =>
            {
                PlayerData.TimesPlaying = n;
                return MenuManager.Instance.WantToShowRewardedAds();
            });
            Assert.Equal(new[] { 6, 9, 12 }, wanted.ToArray());
            // With no ad available, even play 6 is not wanted.
            Heyzap.HeyzapAds.SetStubAd(false, false);
            PlayerData.TimesPlaying = 6;
            Assert.False(MenuManager.Instance.WantToShowRewardedAds());
        }

        [Fact]
        public void SettingsShowTimePlayedAsMinutesUnderAnHourAndHoursOver()
        {
            Launch();
            // Opens settings, reads the label, then returns to the main menu and waits 0.7 s for
            // the transition to end.
            string Label(TimeSpan played)
            {
                PlayerData.TimePlaying = played;
                Host.Press("Game", "OnMainMenuToSettings");
                Assert.Equal(GameCore.GameState.Settings, GameCore.Instance.GetState());
                string text = Text("TimePlayingLabel");
                Host.Press("Game", "OnSettingsToMainMenu");
                Host.Wait(0.7f);
                return text;
            }
            // Under an hour the label is mm:ss, so 5 s shows as "00:05".
            Assert.Equal("00:05", Label(TimeSpan.FromSeconds(5)));
            Assert.Equal("59:59", Label(new TimeSpan(0, 59, 59)));
            // From one hour on it is h:mm:ss with unpadded hours, and days count into the hours: 1
            // day and 3 h shows as 27.
            Assert.Equal("1:00:05", Label(new TimeSpan(1, 0, 5)));
            Assert.Equal("27:05:09", Label(new TimeSpan(1, 3, 5, 9)));
        }
    }
}
