/*
 * Turns a fresh left-mouse press into a hammer strike. Update compares the button with its state
 * in the previous frame, so holding it down strikes only once. A strike plays the eyelid and
 * hammer animations and calls HammerHead.OnSwingStart. Presses are ignored while controls are
 * blocked, during a menu transition, before GameCore allows play, over a selected main-menu UI
 * element, or in any state other than MainMenu and Gameplay.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Global
{
    public class HammerController : MonoBehaviour
    {
        private void Start()
        {
            // The stored state starts from the current button, so a button already held at start
            // does not count as a press.
            m_inputDown = Input.GetMouseButton(0);
        }

        public void SetControlsBlocked(bool value)
        {
            m_controlsBlocked = value;
        }

        public void OnStrikeEyelidFinished()
        {
        }

        public void OnReset()
        {
            m_eyelid.Play("Default", 0, 0f);

            m_wasAngry = false;
        }

        public void OnBecameAngry()
        {
            m_eyelid.Play("Angry", 0, 0f);

            m_wasAngry = true;
        }

        // Update is called once per frame
        void Update()
        {
            bool inputDown = Input.GetMouseButton(0);
            bool debugTap = false;

            if (!m_controlsBlocked)
            {
                if ((inputDown && m_inputDown != inputDown) || debugTap)
                {
                    GameCore.GameState state = GameCore.Instance.GetState();
                    bool selectedByEventSystem = false;

                    // On the main menu only a selected UI object blocks the strike, during
                    // Gameplay nothing does, and every other state always blocks it.
                    if (state == GameCore.GameState.MainMenu)
                    {
                        selectedByEventSystem = EventSystem.current.currentSelectedGameObject != null;
                    }
                    else if (state != GameCore.GameState.Gameplay)
                    {
                        selectedByEventSystem = true;
                    }

                    if (GameCore.Instance.IsAllowedToPlay() && !selectedByEventSystem && !MenuManager.Instance.IsInTransition())
                    {
                        m_eyelid.Play("Strike", 1, 0f);
                        m_hammerHead.OnSwingStart();
                        m_animator.Play("Strike", 0, 0f);
                    }
                }
            }

            // The state is stored after the checks so that the next frame can detect a fresh
            // press.
            m_inputDown = inputDown;
        }

        #region PRIVATE_VARS
        [SerializeField]
        private Camera m_mainCamera = null;
        [SerializeField]
        private Animator m_animator = null;
        [SerializeField]
        private Animator m_eyelid = null;
        [SerializeField]
        private HammerHead m_hammerHead = null;

        private bool m_inputDown = false;
        private bool m_controlsBlocked = false;
        private bool m_wasAngry = false;

        #endregion
    }
}
