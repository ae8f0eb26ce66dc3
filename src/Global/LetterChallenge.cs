/*
 * Picks one random word from a fixed list on Awake and tracks which letter positions have been
 * collected. The price is 100 per letter, so BALL is worth 400. The list of collected flags always
 * has 10 slots whatever the word's length, but GetLetterAt accepts only indexes below the word's
 * length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Global
{
    public class LetterChallenge : MonoBehaviour
    {
        private List<bool> m_activeWordPicked;

        private int m_activeIndex = 0;

        private string[] m_words = new string[] {
            "EGG", "BALL", "COIN", "BOX", "SUN"
        };

        private string m_activeWord = string.Empty;

        public int GetWordPrice()
        {
            return m_activeWord.Length * 100;
        }

        public char GetLetterAt(int index)
        {
            return m_activeWord[index];
        }

        public void OnLetterCollected(int index)
        {
            m_activeWordPicked[index] = true;            
        }

        private void ChooseWord()
        {
            m_activeIndex = Random.Range(0, m_words.Length);
            m_activeWord = m_words[m_activeIndex];
        }

        private void Awake()
        {
            m_activeWordPicked = new List<bool>();

            for(int i = 0; i < 10; i++)
            {
                m_activeWordPicked.Add(false);
            }

            ChooseWord();
        }
    }
}
