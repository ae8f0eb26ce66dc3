/*
 * Holds the game's color palettes, the selected one, and a shuffled order for moving through them.
 * ChangeColorToRandom steps to the next palette in that order, notifies listeners through a
 * UnityEvent and saves the choice. OnRestart reshuffles the order while keeping the current
 * palette as the starting point. The static members go through Instance, so Awake must have run
 * before they are used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Global
{
    public class GameColor : MonoBehaviour
    {
        public static GameColor Instance;

        [System.Serializable]
        public class ColorSet
        {
            public string name = "Default";
            public Color background = Color.white;
            public Color ground = Color.white;
            public Color button = Color.white;
            public Color buttonIcon = Color.white;
            public Material backgroundMaterial;
            public Material undergroundMaterial;
        }

        [SerializeField] private UnityEvent m_onColorChange;
        public ColorSet[] colors;
        List<int> colorIndices;
        /// <summary>
        /// Position in colorIndices of the selected palette.
        /// </summary>
        int colorIndicesIndex;

        public ColorSet[] specialColors;

        public int selectedColor;
        /// <summary>
        /// Returns the entry at selectedColor in colors.
        /// </summary>
        public static ColorSet Current { get { return Instance.colors[Instance.selectedColor]; } }

        public static void AddOnColorChangedListener(UnityAction callback)
        {
            Instance.m_onColorChange.AddListener(callback);
        }

        public static void RemoveOnColorChangedListener(UnityAction callback)
        {
            Instance.m_onColorChange.RemoveListener(callback);
        }

        public static void ChangeColorToRandom()
        {
            // Example with order [2, 0, 3, 1] at position 3: the index wraps to 0 and palette 2 is
            // selected.
            int index = Instance.colorIndicesIndex + 1;
            if (index >= Instance.colorIndices.Count)
            {
                index = 0;
            }
            Instance.colorIndicesIndex = index;
            Instance.selectedColor = Instance.colorIndices[Instance.colorIndicesIndex];

            Instance.m_onColorChange.Invoke();
            PlayerData.WriteInt("GameColor", Instance.selectedColor);
        }

        void RegenerateRandomizedColorIndices()
        {
            // Shuffle indices array
            for (int i = 0; i < colorIndices.Count; i++)
            {
                // Swaps each slot with a random slot anywhere in the list.
                int rnd = Random.Range(0, colorIndices.Count);
                var tmp = colorIndices[i];
                colorIndices[i] = colorIndices[rnd];
                colorIndices[rnd] = tmp;
            }
            // Find selectedColor in the list to trigger the new sequence, and set colorIndicesIndex
            for (int iColor = 0; iColor < colorIndices.Count; iColor++)
            {
                if (colorIndices[iColor] == selectedColor)
                {
                    colorIndicesIndex = iColor;
                    break;
                }
            }
        }

        void Awake()
        {
            colorIndices = new List<int>(colors.Length);
            colorIndicesIndex = 0;
            for (int i = 0; i < colors.Length; i++)
            {
                colorIndices.Add(i);
            }
            selectedColor = PlayerPrefs.GetInt("GameColor", 0);
            // The list is still in identity order here, so the saved palette index is also its
            // position.
            colorIndicesIndex = selectedColor;

            Instance = this;
        }

        public void OnRestart()
        {
            RegenerateRandomizedColorIndices();
        }
    }
}
