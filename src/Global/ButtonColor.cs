/*
 * Colours a button and its optional icon from the current game colour theme, once at Start and
 * again at each theme change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Global
{
    public class ButtonColor : MonoBehaviour
    {
        [SerializeField]
        Image m_icon;

        [SerializeField]
        Image m_button;

        void UpdateColor()
        {
            // The icon is optional, but the button image must be assigned.
            if (m_icon != null)
            {
                m_icon.color = GameColor.Current.buttonIcon;
            }

            m_button.color = GameColor.Current.button;
        }

        void Start()
        {
            GameColor.AddOnColorChangedListener(UpdateColor);
            UpdateColor();
        }

        void OnDestroy()
        {
            // A destroyed button must not be coloured at the next theme change.
            GameColor.RemoveOnColorChangedListener(UpdateColor);
        }
    }

}
