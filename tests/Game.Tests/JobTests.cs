/*
 * Plays the game through its scene much as a player would, then checks the game state, saved
 * PlayerPrefs, labels, sounds and outside service calls that follow. Each test seeds preferences
 * with Save, starts the scene with Launch, and drives it with Host taps, named button presses and
 * waits in seconds. It then reads components by object name through Get, Active and Text. Many
 * asserts sit just before or just after an animation, a transition or a timer ends, so changing a
 * wait changes what is seen. SlipTests uses the same base to check three narrower behaviours:
 * sound bars near nails, the last final-combo clip, and time played per run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Global;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>One test a job of ../shared/jobs.md, played through the example's scene and host.</summary>
    public class JobTests : SceneTest
    {
        /// <summary>
        /// Stored as the "GNM-CollectUTC" date in DateTime.ToBinary form, which keeps the UTC kind.
        /// It is fixed once, when the class is first used, so the hour counts from then; the
        /// "00:59" countdown check in TimedGift expects less than a minute to have passed since.
        /// </summary>
        static readonly string InAnHour = DateTime.UtcNow.AddHours(1).ToBinary().ToString();
        /// <summary>
        /// The "TimePlaying" value as a tick count string: 20 s is 200,000,000 ticks of 100 ns
        /// each.
        /// </summary>
        static readonly string TwentySeconds = TimeSpan.FromSeconds(20).Ticks.ToString();

        /// <summary>
        /// Names of the clips recorded in the named AudioSource's oneShots list, in the order they
        /// were played.
        /// </summary>
        List<string> OneShots(string source) => Get<AudioSource>(source).oneShots.Select(c => c.name).ToList();

        [Fact]
        public void LaunchLoadsTheSavedProgress()
        {
            Save("BestScore", 50);
            Save("Balance", 30);
            Save("SkinUnlocked_2", "True");
            Save("SelectedHammerUID", 2);
            Save("GameColor", 2);
            Save("MuteEnabled", 1);
            Save("GNM-CollectUTC", InAnHour);
            // Shown with zero delay before launch; after launch only one notification, "Time to
            // collect", is left, so launching replaces what was already there.
            LocalNotification.SendNotification(TimeSpan.Zero, "shown", "already in the bar", Color.white);

            // The intro transition is still playing and play is blocked; the half-second wait
            // below lets the transition end and play be allowed.
            Launch(finishIntro: false);
            Assert.True(Get<Animation>("Transition")["Transition Intro"].enabled);
            Assert.False(GameCore.Instance.IsAllowedToPlay());
            Host.Wait(0.5f);

            Assert.False(Active("Transition"));
            Assert.True(GameCore.Instance.IsAllowedToPlay());
            Assert.Equal(50, PlayerData.BestScore);
            Assert.Equal(30, PlayerData.CoinBalance);
            // A saved SelectedHammerUID of 2 is shown as the "hammer Golden" sprite; Shop relies
            // on the same mapping.
            Assert.Equal("hammer Golden", Get<SpriteRenderer>("Hammer").sprite.name);
            Assert.Equal(2, GameColor.Instance.selectedColor);
            Assert.True(ButtonMute.Mute && AudioListener.pause);
            var pending = Assert.Single(LocalNotification.Notifications);
            Assert.Equal("Time to collect", pending.title);
        }

        [Fact]
        public void StartARun()
        {
            Launch();
            // One tap starts the run; the 0.2 s wait lets the state change and the music start.
            Host.Tap();
            Host.Wait(0.2f);

            Assert.True(GameCore.Instance.IsPlaying());
            // The range allows a 0.001 margin around the starting world speed, for float rounding.
            Assert.InRange(NailManager.Instance.GetWorldSpeed(), 0.125f, 0.126f);
            var music = Get<AudioSource>("Music");
            Assert.True(music.isPlaying);
            Assert.Equal("Music Loop 1", music.clip.name);
            Assert.False(Active("TapToStart"));
            // The play counter is already 1 at the start of the first run, not at its end.
            Assert.Equal(1, PlayerPrefs.GetInt("TimesPlaying"));
        }

        [Fact]
        public void Play()
        {
            Launch();
            StartAndPlay(3);
            // After StartAndPlay(3) the score reads 10 and the combo 4; the broken nail below sets
            // the combo to 0 and adds only 1, so the score goes from 10 to 11.
            Assert.Equal("10", Text("ScoreLabel"));
            Assert.Equal(10, PlayerData.BestScore);
            Assert.Equal(4, NailManager.Instance.GetComboLength());
            Assert.Contains(NailManager.Instance.GetAliveNails(), t => t.name == "Nail(Clone)" && t.GetComponent<Nail>().GetPlungeType() == Nail.PlungeType.Full);

            // A late strike catches the next nail with the left end of the face: it breaks
            Assert.True(Host.Aim());
            // Four 1/60 s steps after Aim is what makes the strike late.
            Host.Wait(4 / 60f);
            Host.Tap();
            Host.Wait(0.15f);
            Assert.Contains(NailManager.Instance.GetAliveNails(), t => t.GetComponent<Nail>().GetPlungeType() == Nail.PlungeType.LeftBroken);
            Assert.Equal(0, NailManager.Instance.GetComboLength());
            Assert.Equal("11", Text("ScoreLabel"));
        }

        [Fact]
        public void Fail()
        {
            Launch();
            StartAndPlay(1);
            // No strike for 2.5 s lets the nail go by, which ends the run with the death sound and
            // the missed label.
            Host.Wait(2.5f);

            Assert.Equal(GameCore.GameState.GameOver, GameCore.Instance.GetState());
            Assert.Contains("defaultDeath", OneShots("Sounds"));
            Assert.True(Active("MissedLabel"));
            // The further 1.5 s brings the world to a stop and shows the game over screen.
            Host.Wait(1.5f);
            Assert.Equal(0f, NailManager.Instance.GetWorldSpeed());
            Assert.True(Active("GameOverUI"));
            Assert.Equal("Best: 3", Text("BestScoreLabel"));
            // Only the start is compared, up to the opening parenthesis.
            Assert.StartsWith("Stage 1\n(", Text("StageProgressLabel"));
            Assert.Equal(3, PlayerPrefs.GetInt("BestScore"));
            Assert.Equal(2, PlayerPrefs.GetInt("LongestCombo"));
            // TimePlaying is saved as a tick count string, so it must parse as a long and be above
            // zero after any run.
            Assert.True(long.Parse(PlayerPrefs.GetString("TimePlaying")) > 0);
        }

        [Fact]
        public void ComboStages()
        {
            Launch();
            StartAndPlay(13);

            // Thirteen plunges reach stage 5; music, sun animation, stars and level bar move with
            // the stage, and the game colour gets saved.
            Assert.Equal(5, ComboManager.Instance.GetComboNailsPlunged());
            Assert.Equal("Stage 5", Text("StageLabel"));
            Assert.Equal("Music Loop 5", Get<AudioSource>("Music").clip.name);
            Assert.Equal("Sunshine", Get<Animator>("Sun").currentState);
            Assert.True(Active("Sun") && Get<ParticleSystem>("ComboStars").isPlaying);
            Assert.True(PlayerPrefs.HasKey("GameColor"));
            Assert.True(Get<LevelBar>("LevelBar").GetProgress() < 0.5f);
        }

        [Fact]
        public void StoryEnding()
        {
            Launch();
            // Twenty-seven plunges reach the end of the story: the flash shows and the hammer's
            // controls are blocked.
            StartAndPlay(27);

            Assert.True(ComboManager.Instance.IsShowingEndingOfStory());
            Assert.True(Active("StoryModeFlash"));
            // m_controlsBlocked is private, so it is read through reflection by name; renaming the
            // field breaks this line.
            Assert.True(Example.Scene.Get<bool>(Get<HammerController>("Hammer"), "m_controlsBlocked"));
            // After 6 s the skin with UID 100 is unlocked and the story is saved as completed,
            // while the run is still playing.
            Host.Wait(6f);
            Assert.Equal("True", PlayerPrefs.GetString("SkinUnlocked_100"));
            Assert.Equal("True", PlayerPrefs.GetString("StoryCompleted"));
            Assert.True(GameCore.Instance.IsPlaying());
            // The run then ends without the default death sound, so the story ending is not
            // counted as a miss.
            Host.Wait(1.2f);
            Assert.Equal(GameCore.GameState.GameOver, GameCore.Instance.GetState());
            Assert.DoesNotContain("defaultDeath", OneShots("Sounds"));

            // The unlocked UID 100 skin is applied at the restart.
            Host.Press("Game", "OnRestartClicked");
            Host.Wait(1.2f);
            Assert.Equal(100, PlayerData.SelectedHammerUID);
        }

        [Fact]
        public void Coins()
        {
            Launch();
            StartAndPlay(2);

            Assert.Equal(1, PlayerData.CoinBalance);
            Assert.Equal("1", Text("CoinLabel"));
            Assert.True(Get<Animation>("RubyAdded")["+1 Ruby"].enabled);
        }

        [Fact]
        public void Restart()
        {
            Save("SkinUnlocked_2", "True");
            Launch();
            PlayAndMiss(1);
            int color = GameColor.Instance.selectedColor;
            // The skin change is only scheduled here; the restart below applies it.
            GameCore.Instance.ScheduleSkinChangeOnRestart(2);

            Host.Press("Game", "OnRestartClicked");
            Host.Wait(0.4f);
            Assert.Equal(GameCore.GameState.MainMenu, GameCore.Instance.GetState());
            var nail = Assert.Single(NailManager.Instance.GetAliveNails());
            // After a restart exactly one nail is alive, at (-1.06, -1.77, 0); SoundViz uses the
            // same x of -1.06.
            Assert.Equal(new Vector3(-1.06f, -1.77f, 0), nail.position);
            Assert.Equal("", Text("ScoreLabel"));
            // A restart picks a game colour other than the one used before.
            Assert.NotEqual(color, GameColor.Instance.selectedColor);
            Assert.Equal(2, PlayerData.SelectedHammerUID);
            // Play stays blocked right after the restart and is allowed again 0.7 s later.
            Assert.False(GameCore.Instance.IsAllowedToPlay());
            Host.Wait(0.7f);
            Assert.True(GameCore.Instance.IsAllowedToPlay());
        }

        /// <summary>
        /// A positive number of pixels drags left from (600, 900); Shop shows that 80 moves to the
        /// next slot and -80 moves back.
        /// </summary>
        void Swipe(float pixels)
        {
            Input.mousePosition = new Vector3(600, 900, 0);
            Host.Press("Shop", "StartDrag");
            Input.mousePosition = new Vector3(600 - pixels, 900, 0);
            // One frame between the two presses lets the drag see the new mouse position before it
            // stops.
            Host.Frame();
            Host.Press("Shop", "StopDrag");
            // Two seconds let the shop settle on its slot before anything is read.
            Host.Wait(2f);
        }

        [Fact]
        public void Shop()
        {
            Save("SkinUnlocked_2", "True");
            Save("SkinUnlocked_4", "True");
            Launch();
            Host.Press("Game", "OnMainMenuToShop");
            Host.Wait(0.5f);
            Assert.Equal(GameCore.GameState.Shop, GameCore.Instance.GetState());

            Swipe(80);
            Assert.Equal("hammer Golden", Get<SpriteRenderer>("Hammer").sprite.name);
            Host.Press("Shop", "OnUseButtonDown");
            Assert.Equal(2, PlayerPrefs.GetInt("SelectedHammerUID"));

            // The second slot to the right is locked: the use button shows its locked icon, and
            // the hammer keeps the last unlocked skin.
            Swipe(80);
            Assert.Equal("use locked", Get<Image>("UseButtonIcon").sprite.name);
            Assert.Equal("hammer Golden", Get<SpriteRenderer>("Hammer").sprite.name);
            Host.Press("Shop", "OnUseButtonDown");
            // Using a locked skin only plays the "Locked Click" state and leaves the saved UID at
            // 2.
            Assert.Equal("Locked Click", Get<Animator>("Shop").currentState);
            Assert.Equal(2, PlayerPrefs.GetInt("SelectedHammerUID"));

            Host.Press("Game", "OnShopToMainMenu");
            Host.Wait(0.4f);
            Assert.Equal(GameCore.GameState.MainMenu, GameCore.Instance.GetState());

            // The Sunborn, won and applied: its effect shows again on its own slot, and using
            // another skin ends its use.
            ShopContainer.Instance.UnlockSunborn();
            ShopContainer.Instance.SelectSkin(100);
            Host.Press("Game", "OnMainMenuToShop");
            Host.Wait(0.5f);
            // The Sunborn effect must sit on slot 2's anchored position at unit scale.
            var fx = (RectTransform)Scene["SunbornFx"].transform;
            Assert.Equal(Get<Image>("ShopSlot2").rectTransform.anchoredPosition, fx.anchoredPosition);
            Assert.Equal(Vector3.one, fx.localScale);
            // Swiping back to the steel skin and using it ends the Sunborn's use.
            Swipe(-80);
            Assert.Equal("hammer Steel", Get<SpriteRenderer>("Hammer").sprite.name);
            Host.Press("Shop", "OnUseButtonDown");
            Assert.False(ShopContainer.Instance.IsUsingSunborn());
        }

        [Fact]
        public void Settings()
        {
            // 65 s saved as ticks must read "01:05", minutes and seconds.
            Save("TimePlaying", TimeSpan.FromSeconds(65).Ticks.ToString());
            Save("LongestCombo", 12);
            Launch();
            Host.Press("Game", "OnMainMenuToSettings");
            Host.Wait(1f);

            // The settings menu moves the camera to x = -6.96, compared to 3 decimal places; going
            // back returns it to 0.
            Assert.Equal(-6.96f, Scene["MainCamera"].transform.position.x, 3);
            Assert.Equal("20%", Text("UnlockedPercentLabel"));
            Assert.Equal("12", Text("LongestComboLabel"));
            Assert.Equal("01:05", Text("TimePlayingLabel"));
            Host.Press("Game", "OnSettingsToMainMenu");
            Host.Wait(0.7f);
            Assert.Equal(0f, Scene["MainCamera"].transform.position.x, 3);
            Assert.Equal(GameCore.GameState.MainMenu, GameCore.Instance.GetState());
        }

        [Fact]
        public void Mute()
        {
            Launch();
            // Muting swaps the icon and pauses the listener; the UI button sound then plays
            // nothing, and the saved 1 keeps mute on at the next Launch.
            Host.Press("MuteButton", "OnClick");
            Assert.Equal("sound off", Get<Image>("MuteButton").sprite.name);
            Assert.True(AudioListener.pause);
            Host.Press("Game", "OnUIButtonDown");
            Assert.Empty(OneShots("Sounds"));
            Assert.Equal(1, PlayerPrefs.GetInt("MuteEnabled"));

            // Launching again within the same test keeps the saved preferences, as the mute state
            // shows.
            Launch();
            Assert.True(ButtonMute.Mute);
        }

        [Fact]
        public void SecretColorSwitch()
        {
            Launch();
            // The stars must be pressed in the order 0, 2, 1, 3; the 0.7 s wait lets the colour
            // switch button appear.
            foreach (int star in new[] { 0, 2, 1, 3 }) Host.Press("Star" + star, "OnTriggered");
            Host.Wait(0.7f);
            Assert.True(Active("ColorSwitchButton"));
            Assert.Equal(1, PlayerPrefs.GetInt("UnlockedCSwitch"));

            int color = GameColor.Instance.selectedColor;
            Host.Press("Game", "SwitchColor");
            Assert.NotEqual(color, GameColor.Instance.selectedColor);
            Assert.Equal(GameColor.Current.ground, Get<SpriteRenderer>("Ground").color);
            Assert.Equal(GameColor.Current.button, Get<Image>("SettingsButton").color);
            // The background must use the very material instance of the current colour, so Same is
            // used rather than Equal.
            Assert.Same(GameColor.Current.backgroundMaterial, Get<MeshRenderer>("Background").material);
            Assert.Equal(GameColor.Instance.selectedColor, PlayerPrefs.GetInt("GameColor"));

            Launch();
            Assert.True(Active("ColorSwitchButton"));
        }

        [Fact]
        public void ResetSaves()
        {
            Launch();
            PlayAndMiss(1);
            Assert.True(PlayerPrefs.HasKey("BestScore"));
            // Reset removes keys the game wrote itself, such as Headphones, as well as the score,
            // and leaves the preferences file empty.
            Host.Press("Game", "OnResetSavesClick");
            Assert.False(PlayerPrefs.HasKey("BestScore") || PlayerPrefs.HasKey("Headphones"));
            Assert.Equal("", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.txt")));
        }

        [Fact]
        public void SecretCrate()
        {
            Save("Balance", 200);
            Save("BestScore", 2);
            Launch();
            PlayAndMiss();
            Assert.Equal("Falling", Get<Animator>("SecretCrate").currentState);
            Host.Wait(1f);
            // Three taps on the fallen crate do not open it and spend nothing; the fourth opens it
            // and takes all 200 coins.
            for (int i = 0; i < 3; i++) Host.Press("SecretCrate", "OnMouseDown");
            Assert.NotEqual("Opening", Get<Animator>("SecretCrate").currentState);
            Assert.Equal(200, PlayerData.CoinBalance);
            Host.Press("SecretCrate", "OnMouseDown");

            Assert.Equal("Opening", Get<Animator>("SecretCrate").currentState);
            Assert.Equal(0, PlayerData.CoinBalance);
            Assert.Equal(1, PlayerPrefs.GetInt("CratesUnlocked"));
            // Single throws unless exactly one of skins 2, 3 and 4 was unlocked by the crate.
            int uid = new[] { 2, 3, 4 }.Single(u => PlayerPrefs.GetString("SkinUnlocked_" + u) == "True");
            Host.Wait(6f);
            Assert.True(Active("RestartButton") && Active("UnlockedItem"));
            Assert.Equal(0, PlayerPrefs.GetInt("Balance"));
            Assert.Equal("0", Text("CoinLabel"));
            Host.Press("Game", "OnRestartClicked");
            Host.Wait(1f);
            Assert.Equal(uid, PlayerData.SelectedHammerUID);

            // The next game over offers nothing and beats the record: the share button is highlighted.
            Host.Wait(0.5f);
            PlayAndMiss(2);
            Host.Wait(1f);
            Assert.Equal("Share Highlight", Get<Animator>("GameOverMenu").currentState);
        }

        [Fact]
        public void FreeGift()
        {
            Save("TimePlaying", TwentySeconds);
            Launch();
            PlayAndMiss();
            Assert.True(Active("FreeGift"));
            // With 20 s of saved play time and no gift yet taken, the free gift offers +200.
            Assert.Equal("+200", Text("FreeGiftText"));

            Host.Press("FreeGift", "OnClicked");
            Host.Wait(0.5f);
            Assert.Equal(200, PlayerPrefs.GetInt("Balance"));
            Assert.Equal(1, PlayerPrefs.GetInt("TotalFreeGiftsConsumed"));
            // Taking the gift saves 200 coins, counts one gift and sets the step index to 0.
            Assert.Equal(0, PlayerPrefs.GetInt("GNM-StepIndex"));
            var notification = Assert.Single(LocalNotification.Notifications);
            Assert.Equal("Time to collect", notification.title);
            // The notification delay is checked with a one-second margin for the time that passes
            // between scheduling and this check.
            Assert.InRange(notification.delay.TotalSeconds, 29, 30);
        }

        [Fact]
        public void TimedGift()
        {
            Save("TimePlaying", TwentySeconds);
            Save("CratesUnlocked", 1);
            Save("GNM-StepIndex", 0);
            Save("GNM-CollectUTC", InAnHour);
            Launch();
            PlayAndMiss();
            Assert.True(Active("TimedGift"));
            // With the collect date an hour ahead, the timer shows between 00:59:00 and 00:59:59.
            Assert.Matches("^00:59:[0-5][0-9]$", Text("GiftTimer"));

            // The private collect date is set through reflection to one second ago; within 0.1 s
            // the timed gift is swapped for the free gift.
            Example.Scene.Set(GiftNotificationManager.Instance, "m_collectDate", DateTime.UtcNow.AddSeconds(-1));
            Host.Wait(0.1f);
            Assert.False(Active("TimedGift"));
            Assert.True(Active("FreeGift"));
        }

        /// <summary>The sixth play ends with an ad available and no gift due.</summary>
        void PlayToTheRewardedOffer()
        {
            Heyzap.HeyzapAds.SetStubAd(true, true);
            Save("TimePlaying", TwentySeconds);
            Save("TimesPlaying", 5);
            Save("CratesUnlocked", 1);
            Save("GNM-CollectUTC", InAnHour);
            Launch();
            PlayAndMiss();
            Assert.True(Active("RewardedGift"));
        }

        [Fact]
        public void RewardedGift()
        {
            PlayToTheRewardedOffer();

            // Clicking shows an incentivized ad and at once adds 20 coins, both in memory and in
            // the saved Balance.
            Host.Press("RewardedGift", "OnClicked");
            Assert.Equal(new[] { "incentivized" }, Heyzap.HeyzapAds.Shown);
            Assert.Equal(20, PlayerData.CoinBalance);
            Assert.Equal(20, PlayerPrefs.GetInt("Balance"));
        }

        [Fact]
        public void TurningTheRewardedOfferDownBringsAnInterstitialAtTheNextRestart()
        {
            PlayToTheRewardedOffer();

            // Restarting without taking the offer shows an interstitial instead, and the time
            // scale is back at 1 afterwards.
            Host.Press("Game", "OnRestartClicked");
            Host.Wait(0.5f);
            Assert.Equal(new[] { "interstitial" }, Heyzap.HeyzapAds.Shown);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void Share()
        {
            Launch();
            PlayAndMiss(1);
            Host.Press("Game", "OnShareClick");
            // The second press adds no second share; Single fails if it does.
            Host.Press("Game", "OnShareClick");

            var share = Assert.Single(UTUtils.SocialAction.Shared);
            Assert.Equal("I scored 3! Can you beat it? https://game-link.example", share.Key);
            Assert.Equal(Path.Combine(DataPath, "Screenshot.png"), share.Value);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(share.Value).Take(4));

            // After 2.1 s the combo share is pressed; one frame lets it finish, and Last is used
            // because the first share is still in the list.
            Host.Wait(2.1f);
            Host.Press("Game", "OnComboShareClick");
            Host.Frame();
            Assert.Equal("Look at my combo! https://game-link.example", UTUtils.SocialAction.Shared.Last().Key);
        }

        [Fact]
        public void LeaderboardsAndAchievements()
        {
            // The 6 reported for STAGE_REACHED matches this saved MaxComboNails value, not the
            // stage this short run reached.
            Save("MaxComboNails", 6);
            Launch();
            PlayAndMiss(1);
            // All submitted events are merged into one dictionary; ToDictionary throws if the same
            // key appears in two events.
            var submitted = Zapic.SubmittedEvents.SelectMany(e => e).ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal(6, submitted["STAGE_REACHED"]);
            Assert.Equal(3, submitted["SCORE"]);
            Assert.Equal(2, submitted["COMBO_LENGTH"]);

            Host.Press("Game", "OnAchievementsClick");
            Host.Press("Game", "OnLeaderboardViewClick");
            Assert.Equal(new[] { "CreateChallenge", "Default" }, Zapic.PagesShown);
        }

        [Fact]
        public void FollowAndLike()
        {
            Launch();
            Host.Press("Game", "OnSettingsMenuFollowUsClicked");
            Host.Press("Game", "OnSettingsMenuLikeUsClicked");
            Assert.Equal(new[] { "https://twitter.com/Example_Studio", "https://www.facebook.com/FACEBOOK_PAGE_ID" }, Application.OpenedURLs);
        }

        [Fact]
        public void HeadphonesNotice()
        {
            Launch();
            Assert.True(Active("HeadphonesNotice"));
            Host.Wait(2.1f);
            // The indexer's object converts to false once destroyed or null, so this shows the
            // notice is gone after 2.1 s and the Headphones flag is saved.
            Assert.False(Scene["HeadphonesNotice"]);
            Assert.Equal(1, PlayerPrefs.GetInt("Headphones"));

            // With the flag saved, a later launch never shows the notice, even before its intro is
            // finished.
            Launch(finishIntro: false);
            Host.Frame();
            Assert.False(Scene["HeadphonesNotice"]);
        }

        [Fact]
        public void Notifications()
        {
            Launch();
            // A payload opened from a notification is passed on, key and value unchanged, as one
            // interaction.
            OneSignal.OpenNotification(new Dictionary<string, object> { { "challenge", "42" } });
            Assert.Equal("42", Assert.Single(Zapic.Interactions)["challenge"]);
        }

        [Fact]
        public void SceneEffects()
        {
            Launch();
            // The tap-to-start text colour changes within 0.25 s, so it is animated.
            var tap = Get<Text>("TapToStart").color;
            Host.Wait(0.25f);
            Assert.NotEqual(tap, Get<Text>("TapToStart").color);
            Assert.Equal(GameColor.Current.ground, Get<SpriteRenderer>("Ground").color);

            StartAndPlay(2);
            // During play the camera goes below y = 0.
            Assert.True(Scene["MainCamera"].transform.position.y < 0);
            // Single throws unless exactly one active combo note clone shows "+3"; it must be
            // hidden 0.7 s later.
            var note = Engine.Objects.Single(o => o.name == "ComboNoteLabel(Clone)" && o.activeInHierarchy && o.GetComponent<TextMesh>().text == "+3");
            Assert.True(Get<LevelBar>("LevelBar").GetProgress() > 0);
            Host.Wait(0.7f);
            Assert.False(note.activeInHierarchy);
        }

        [Fact]
        public void LetterChallenge()
        {
            Launch();
            var challenge = Get<LetterChallenge>("LetterChallenge");
            // The word price counts 100 per letter, so a price of 300 gives the three letters of a
            // word such as "EGG".
            int letters = challenge.GetWordPrice() / 100;
            string word = new string(Enumerable.Range(0, letters).Select(challenge.GetLetterAt).ToArray());
            Assert.Contains(word, new[] { "EGG", "BALL", "COIN", "BOX", "SUN" });
            challenge.OnLetterCollected(1);
            // The private picked list is read through reflection; collecting letter 1 marks index
            // 1.
            Assert.True(Example.Scene.Get<List<bool>>(challenge, "m_activeWordPicked")[1]);
        }
    }

    /// <summary>The four slips mended in place: each fails on the old line.</summary>
    public class SlipTests : SceneTest
    {
        [Fact]
        public void SoundVizBarsRiseNearTheNailsNotFarFromThem()
        {
            Launch();
            Host.Frame();
            var segments = Scene["SoundViz"].transform;
            // The first nail stands at x = -1.06: segment 8 (x = -0.93) is next to it, 19 (x = 2.6) far
            Assert.True(segments.GetChild(8).localScale.y > 0.7f);
            // The far segment stays at a height of 0.5, compared to 2 decimal places.
            Assert.Equal(0.5f, segments.GetChild(19).localScale.y, 2);
        }

        [Fact]
        public void TheLastFinalComboClipIsPlayed()
        {
            Launch();
            StartAndPlay(0);
            // The private combo length is forced to 9 through reflection, so the hit sounds take
            // the final-combo clips; the 60 PlayHit calls must include the last one.
            Example.Scene.Set(NailManager.Instance, "m_comboLength", 9);
            for (int i = 0; i < 60; i++) SFXPlayer.Instance.PlayHit();
            Assert.Contains(Get<AudioSource>("HitSounds").oneShots, c => c.name == "final combo hit 3");
        }

        [Fact]
        public void EachRunAddsOnlyItsOwnTimePlayed()
        {
            Launch();
            for (int run = 0; run < 2; run++)
            {
                StartAndPlay(0);
                // The 300 ms of real sleep is what the run adds to time played.
                System.Threading.Thread.Sleep(300);
                Host.Wait(4f);
                Host.Press("Game", "OnRestartClicked");
                Host.Wait(1.2f);
            }
            // Two runs of about 0.3 s each give 0.6; a run that also added the earlier total would
            // give 0.3 + 0.6 = 0.9, which is above the 0.85 limit.
            Assert.InRange(PlayerData.TimePlaying.TotalSeconds, 0.6, 0.85);
        }
    }
}
