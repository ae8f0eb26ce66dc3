/*
 * Keeps a fixed pool of coin objects that are spawned above new nails and recycled when killed,
 * and turns a collected coin into one point on the CoinCounter. Start fills the pool, so spawning
 * and killing must come after it. Coins move between a dead list and an alive list and are not
 * created or destroyed after Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Global
{
    public class CoinManager : MonoBehaviour
    {
        public static CoinManager Instance;

        [SerializeField] private CoinCounter m_coinCounter;
        [SerializeField] private GameObject m_coinPrefab;
        [SerializeField] private ParticleSystem m_comboSparksFX;
        [SerializeField] private ParticleSystem m_comboSparksFX2;
        [SerializeField] private Animation m_coinAddedAnimation;
        [SerializeField] private int m_coinPoolCapacity = 4;

        float m_coinHeadWidth = 0.7f;

        /// <summary>
        /// Inactive coins ready for reuse; SpawnCoinAt takes from the front, so it needs at least
        /// one entry.
        /// </summary>
        List<GameObject> m_coinsDead;
        List<GameObject> m_coinsAlive;

        float m_untilSpawn;

        void Awake()
        {
            Instance = this;
        }

        public void OnCoinCollected(Coin coin, bool showText)
        {
            int pointsToAdd = NailManager.Instance.GetComboLength();
            pointsToAdd = 1; // Remove bonus pts for combo nails.
            coin.OnCollected(pointsToAdd, showText);

            int nailsPlunged = NailManager.Instance.GetNailsPlunged();

            m_coinCounter.OnCoinCollectedAnalytics();
            m_coinCounter.Add(pointsToAdd);

            // Rewinding the clip first makes it restart when coins are collected in quick
            // succession.
            m_coinAddedAnimation["+1 Ruby"].time = 0;
            m_coinAddedAnimation.Play("+1 Ruby");
        }

        public void KillCoin(GameObject coin)
        {
            coin.SetActive(false);
            m_coinsDead.Add(coin);
            m_coinsAlive.Remove(coin);
        }

        public void KillAllCoins()
        {
            int count = m_coinsAlive.Count;
            // Always kills index 0: KillCoin removes that coin from the alive list, so the next
            // one moves to the front.
            for (int iCoin = 0; iCoin < count; iCoin++)
            {
                KillCoin(m_coinsAlive[0]);
            }
        }

        public void OnNailFullyPlunged(Vector3 headPosition)
        {
        }

        public void OnNailPlunged(bool fully, Vector3 headPosition)
        {
        }

        public void OnNailSpawn(Nail nail, Vector3 headPosition)
        {
            // 5 percent chance per spawn, skipped for combo nails; the coin sits 0.55 units above
            // the nail head.
            if (Random.Range(0f, 100f) < 5f && !nail.IsComboNail())
            {
                headPosition.y += 0.55f;
                SpawnCoinAt(nail, headPosition);
            }
        }

        GameObject SpawnCoinAt(Nail nail, Vector3 position)
        {
            GameObject coin = m_coinsDead[0];
            m_coinsDead.RemoveAt(0);
            coin.transform.position = position;
            coin.SetActive(true);
            m_coinsAlive.Add(coin);

            // Links the coin to the nail that carries it.
            nail.attachedCoin = coin;

            return coin;
        }

        void Start()
        {
            m_coinsDead = new List<GameObject>();
            m_coinsAlive = new List<GameObject>();
            Vector3 farPos = Vector3.zero;
            for (int iCoin = 0; iCoin < m_coinPoolCapacity; iCoin++)
            {
                // Created inactive at the origin; m_coinPoolCapacity (default 4) sets how many
                // coins can be alive at once.
                var go = GameObject.Instantiate(m_coinPrefab, farPos, Quaternion.identity);

                go.SetActive(false);
                m_coinsDead.Add(go);
            }
            m_untilSpawn = 1;
        }

        void Update()
        {
            if (GameCore.Instance.IsPlaying())
            {
                m_untilSpawn -= Time.deltaTime;
                if (m_untilSpawn <= 0)
                {
                    // The timer restarts at a random 0.3 to 1.6 s each time it runs out, and
                    // counts down only while the game is playing.
                    m_untilSpawn = Random.Range(0.3f, 1.6f);
                }
            }
        }
    }
}
