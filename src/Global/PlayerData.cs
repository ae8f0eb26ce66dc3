/*
 * Holds player progress and settings in static fields, loaded from PlayerPrefs in Awake and
 * written back by the Save methods. Every write passes through the Write helpers, which do nothing
 * while WriteEnabled is false. Booleans are stored as the strings "True" and "False", and the
 * elapsed play time as a tick count string. Awake also marks hammer skins as unlocked and selects
 * the saved one in the shop container.
 */
using UnityEngine;
using System.Text;

namespace Global
{
	public class PlayerData : MonoBehaviour
	{
		[SerializeField]
		private ShopContainer m_shopContainer;

		private static StringBuilder StrBuilder;
		
		public static int LatestScore;
		public static int BestScore;
		
		public static System.TimeSpan TimePlaying;
		public static int TimesPlaying;
		public static int TimesPlayedDuringSession;
		
		public static bool AdsEnabled = true;
		
		public static int CoinBalance;
		
		public static int LongestCombo;
		
		public static bool StoryCompleted;

		public static bool ShowingBanner;

		public static int CratesUnlocked;

		public static int RecentComboNails;
		public static int MaxComboNails;

		public static int TotalFreeGiftsConsumed;

		private static bool WriteEnabled = true;

		public static void WriteString(string key, string value)
		{
			if (!WriteEnabled)
			{
				return;
			}

			PlayerPrefs.SetString(key, value);
		}
		
		public static void WriteInt(string key, int value)
		{
			if (!WriteEnabled)
			{
				return;
			}

			PlayerPrefs.SetInt(key, value);
		}
		
		public static void WriteBool(string key, bool value)
		{
			if (!WriteEnabled)
			{
				return;
			}
			
			PlayerPrefs.SetString(key, value ? "True" : "False");
		}
		
		/// <summary>
		/// True only when the stored string is exactly "True"; a missing key reads as false.
		/// </summary>
		public static bool ReadBool(string key, bool defaultValue)
		{
			return PlayerPrefs.GetString(key, "False") == "True";
		}

		public static void SaveTotalFreeGiftsConsumed()
		{
			WriteInt("TotalFreeGiftsConsumed", TotalFreeGiftsConsumed);
		}
		
		public static void SaveLatestScore()
		{
			WriteInt("LatestScore", LatestScore);
		}
		
		public static void SaveBestScore()
		{
			WriteInt("BestScore", BestScore);
		}
		
		public static void SaveBalance()
		{
			WriteInt("Balance", CoinBalance);
		}

		public static void SaveLongestCombo()
		{
			WriteInt("LongestCombo", LongestCombo);
		}

		public static void SaveTimesPlaying()
		{
			WriteInt("TimesPlaying", TimesPlaying);
		}

		public static void SaveUnlockedSkin(int uid)
		{
			if (!WriteEnabled)
			{
				return;
			}

			// The shared builder is created in Awake, so the key-building methods need Awake to
			// have run first; the key looks like SkinUnlocked_3.
			StrBuilder.Remove(0, StrBuilder.Length);
			StrBuilder.AppendFormat("SkinUnlocked_{0}", uid);
			WriteBool(StrBuilder.ToString(), true);
		}

		public static bool ReadUnlockedSkin(int uid)
		{
			StrBuilder.Remove(0, StrBuilder.Length);
			StrBuilder.AppendFormat("SkinUnlocked_{0}", uid);
			return ReadBool(StrBuilder.ToString(), false);
		}

		public static void SaveMaxComboNails()
		{
			WriteInt("MaxComboNails", MaxComboNails);
		}

		public static void SaveCratesUnlocked()
		{
			WriteInt("CratesUnlocked", CratesUnlocked);
		}
		
		public static void SaveTimePlaying()
		{
			// PlayerPrefs has no long setter, so ticks are saved as a decimal string.
			long t = TimePlaying.Ticks;
			
			StrBuilder.Remove(0, StrBuilder.Length);
			StrBuilder.Append(t);
			
			WriteString("TimePlaying", StrBuilder.ToString());
		}
		
		public static void SaveStoryCompleted()
		{
			WriteBool("StoryCompleted", StoryCompleted);
		}

		public static void SaveSelectedHammerUID()
		{
			WriteInt("SelectedHammerUID", SelectedHammerUID);
		}
		
		public static int SelectedHammerUID = 1;
		
		private void Awake()
		{
			string savedTimePlaying = PlayerPrefs.GetString("TimePlaying", string.Empty);
			
			long t = 0;

			if (savedTimePlaying != null && savedTimePlaying.Length > 0)
			{
				// An unparsable string leaves t at 0, giving zero play time.
				long.TryParse(savedTimePlaying, out t);
			}
			
			TimePlaying = new System.TimeSpan(t);

			StrBuilder = new StringBuilder(100, 200);
			
			LatestScore = PlayerPrefs.GetInt("LatestScore", 0);
			
			TimesPlaying = PlayerPrefs.GetInt("TimesPlaying", 0);
			
			// Without a saved balance, CoinBalance keeps its current static value instead of being
			// reset.
			if (PlayerPrefs.HasKey("Balance"))
			{
				CoinBalance = PlayerPrefs.GetInt("Balance", 0);
			}
			
			BestScore = PlayerPrefs.GetInt("BestScore", 0);

			LongestCombo = PlayerPrefs.GetInt("LongestCombo", 0);
			
			StoryCompleted = ReadBool("StoryCompleted", false);
			
			CratesUnlocked = PlayerPrefs.GetInt("CratesUnlocked", 0);

			TotalFreeGiftsConsumed = PlayerPrefs.GetInt("TotalFreeGiftsConsumed", 0);

			// A missing selection defaults to hammer uid 1.
			SelectedHammerUID = PlayerPrefs.GetInt("SelectedHammerUID", 1);

			MaxComboNails = PlayerPrefs.GetInt("MaxComboNails", 0);

			foreach (ShopContainer.HammerSkin skin in m_shopContainer.GetSkinArrayReference())
			{
				// Skin uid 1 is always unlocked; the others follow their saved flags, and
				// selection happens only after every unlock state is set.
				if (skin.uid == 1)
				{
					skin.unlocked = true;
				}
				else
				{
					skin.unlocked = ReadUnlockedSkin(skin.uid);
				}
			}

			m_shopContainer.SelectSkin(SelectedHammerUID);
		}
	}
}
