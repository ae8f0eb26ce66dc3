/*
 * Keeps a sprite tinted with GameColor.Current.ground, both in Start and on every color change,
 * and unregisters the listener when destroyed.
 */
using UnityEngine;

namespace Global
{
    public class GroundColor : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer m_sprite;

        private void UpdateColor()
        {
            m_sprite.color = GameColor.Current.ground;
        }

        void Start()
        {
            GameColor.AddOnColorChangedListener(UpdateColor);
            UpdateColor();
        }

        void OnDestroy()
        {
            GameColor.RemoveOnColorChangedListener(UpdateColor);
        }
    }
}
