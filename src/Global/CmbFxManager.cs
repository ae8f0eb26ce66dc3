/*
 * Keeps a fixed pool of combo-note effects created at Start, moving each effect between a dead
 * list and an alive list instead of creating or destroying objects. OnNailFullyPlunged takes a
 * dead effect and shows it, and every effect comes back through KillFx.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Global
{
    public class CmbFxManager : MonoBehaviour
    {
        public static CmbFxManager Instance;
        
        [SerializeField]
        private GameObject m_fxPrefab;

        [SerializeField]
        private int m_fxPoolCapacity = 4;

        private List<CmbFx> m_fxDead;
        private List<CmbFx> m_fxAlive;

        private void Awake()
        {
            Instance = this;
        }

        public void KillFx(CmbFx fx)
        {
            fx.gameObject.SetActive(false);
            m_fxDead.Add(fx);
            m_fxAlive.Remove(fx);
        }

        public void KillAllFx()
        {
            // KillFx removes the effect from m_fxAlive, so the count is taken first and index 0 is
            // used each time.
            int len = m_fxAlive.Count;
            for (int i = 0; i < len; i++)
            {
                KillFx(m_fxAlive[0]);
            }
        }

        public void OnNailFullyPlunged(Vector3 headPosition)
        {
            headPosition.x += 0.1f;
            headPosition.y -= 0.5f;

            // Needs a free effect: with all m_fxPoolCapacity effects alive, m_fxDead is empty and
            // indexing it throws.
            var fx = m_fxDead[0];
            m_fxDead.RemoveAt(0);
            fx.transform.position = headPosition;
            fx.gameObject.SetActive(true);
            m_fxAlive.Add(fx);
            fx.OnDisplayed();
        }

        /// <summary>
        /// The lists are created here, so KillFx and OnNailFullyPlunged work only after Start has
        /// run.
        /// </summary>
        private void Start()
        {
            m_fxDead = new List<CmbFx>();
            m_fxAlive = new List<CmbFx>();


            var zero = Vector3.zero;

            //Creates the pool of CmbFx objects
            for (int i = 0; i < m_fxPoolCapacity; i++)
            {
                var go = GameObject.Instantiate(m_fxPrefab, zero, Quaternion.identity);
                go.gameObject.SetActive(false);
                m_fxDead.Add(go.GetComponent<CmbFx>());
            }
        }
    }

}
