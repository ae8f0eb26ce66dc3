using System.Collections.Generic;
using UnityEngine;

namespace Global
{
    /// <summary>
    /// The game's texts by phrase. Only English texts exist, so any other language falls back to
    /// them. Format slots are filled by the callers: WorldRecord and Best take the value as {0},
    /// SharingComboMessage the link as {0}, SharingMessage the score as {0} and the link as {1}.
    /// </summary>
    public static class SimpleLocalization
    {
        public enum Phrase
        {
            Free,
            GiftNotification,
            Notify,
            OneMore,
            WorldRecord,
            StoryFinished,
            GoAsFarAsPossible,
            LongestCombo,
            NewBest,
            Best,
            SharingComboMessage,
            SharingMessage
        }

        private static readonly Dictionary<SystemLanguage, string[]> Texts = new Dictionary<SystemLanguage, string[]>
        {
            {
                SystemLanguage.English, new string[]
                {
                    "Free",
                    "Your free gift is ready!",
                    "Notify me when the next gift is ready",
                    "One more?",
                    "World record: {0}",
                    "Story finished!",
                    "Go as far as possible!",
                    "Longest combo",
                    "New best!",
                    "Best: {0}",
                    "Look at my combo! {0}",
                    "I scored {0}! Can you beat it? {1}"
                }
            }
        };

        private static SystemLanguage Language = SystemLanguage.English;

        public static void SetLanguage(SystemLanguage language)
        {
            Language = language;
        }

        public static string GetLocalized(Phrase phrase)
        {
            string[] texts;
            if (!Texts.TryGetValue(Language, out texts))
            {
                texts = Texts[SystemLanguage.English];
            }

            return texts[(int)phrase];
        }
    }
}
