/*
 * Detects nail hits during a swing by moving three points: the left edge, the right edge and the
 * transform's centre. Each point goes from its position in the last frame to its current one, and
 * a 2D raycast against the Nails layer covers that path. Update works out each point's movement
 * and, only while the head moves down or stays still, raycasts and plunges the nail that was hit.
 * LateUpdate then saves each position as the next frame's start. HammerController calls
 * OnSwingStart. A later OnSwingEnd call reports a BrokenNail failure if that swing hit no nail.
 */
using UnityEngine;

namespace Global
{
    public class HammerHead : MonoBehaviour
    {
        #region CALLBACKS

        public void OnSwingStart()
        {
            m_swinging = true;
            m_hitOccured = false;
            SFXPlayer.Instance.PlaySwoosh();
        }

        public void OnSwingEnd()
        {
            if (m_swinging && !m_hitOccured)
            {
                GameCore.Instance.OnFailure(GameCore.FailureReason.BrokenNail);
            }

            m_hitOccured = false;
            m_swinging = false;
        }

        #endregion

        /// <summary>
        /// Holds the state of one sample point. offset is in local space and is ignored for the
        /// central point. velocity is this frame's world movement. nailToPlunge and coinToCollect
        /// keep the latest raycast result.
        /// </summary>
        private class Point
        {
            public bool central = false;
            public Vector3 offset;
            public Vector3 velocity;
            public float velocityMag;
            public Vector3 prevPosition;
            public Vector3 position;
            public Nail nailToPlunge = null;
            public Coin coinToCollect = null;
        }

        /// <summary>
        /// velocity is the world movement since LateUpdate saved prevPosition. velocityMag divides
        /// by Time.timeScale to undo time scaling, so 0.2 units moved at a timeScale of 0.5 gives
        /// 0.4.
        /// </summary>
        private void UpdatePointVelocity(Point p)
        {
            Vector3 actualPosition;
            if (p.central)
            {
                actualPosition = m_transform.position;
            }
            else
            {
                actualPosition = m_transform.TransformPoint(p.offset);
            }

            p.velocity = actualPosition - p.prevPosition;
            p.velocityMag = p.velocity.magnitude / Time.timeScale;
            p.position = actualPosition;
        }

        private void Start()
        {
            m_left = new Point();
            m_right = new Point();
            m_central = new Point();

            m_transform = this.transform;

            m_points = new Point[] { m_left, m_right, m_central };

            // The edge points sit half of m_width to either side along local x. With m_width 2,
            // they are at -1 and +1.
            m_left.offset = new Vector3(-m_width * 0.5f, 0f, 0f);
            m_right.offset = new Vector3(m_width * 0.5f, 0f, 0f);
            m_central.central = true;

            // Sets position once and copies it into prevPosition, so the first raycast starts at
            // the hammer and not at the origin.
            UpdatePointVelocity(m_left);
            UpdatePointVelocity(m_right);
            UpdatePointVelocity(m_central);
            LateUpdate();

            // Shifting 1 left by the layer index turns it into the bit mask that Physics2D.Raycast
            // expects.
            m_nailsLayerMask = 1 << LayerMask.NameToLayer("Nails");
            m_coinLayerMask = 1 << LayerMask.NameToLayer("Coins");
        }

        private RaycastHit2D RaycastFromPointAgainstNails(Point p)
        {
            // The ray is as long as this frame's movement, so it only hits what the point crossed
            // this frame.
            RaycastHit2D hit = Physics2D.Raycast(p.prevPosition, p.velocity, p.velocity.magnitude, m_nailsLayerMask);

            Collider2D collider = hit.collider;

            if (collider != null)
            {
                p.nailToPlunge = collider.GetComponent<Nail>();
            }

            return hit;
        }

        private RaycastHit2D RaycastFromPointAgainstCoins(Point p)
        {
            RaycastHit2D hit = Physics2D.Raycast(p.prevPosition, p.velocity, p.velocity.magnitude, m_coinLayerMask);

            Collider2D collider = hit.collider;

            if (collider != null)
            {
                p.coinToCollect = collider.gameObject.GetComponent<Coin>();
            }

            return hit;
        }

        private void Update()     
        {
            UpdatePointVelocity(m_left);
            UpdatePointVelocity(m_right);
            UpdatePointVelocity(m_central);

            bool centralPlunge = false;
            bool leftPlunge = false;
            bool rightPlunge = false;
            Nail nailToPlunge = null;

            // Raycasts run only when the centre moves down or stays still, so an upward swing
            // never plunges a nail.
            if (m_central.velocity.y <= 0f)
            {
                RaycastFromPointAgainstNails(m_left);
                RaycastFromPointAgainstNails(m_right);
                RaycastFromPointAgainstNails(m_central);

                // Unity objects convert to bool, so each flag is true when that point's raycast
                // found a Nail.
                centralPlunge = m_central.nailToPlunge;
                leftPlunge = m_left.nailToPlunge;
                rightPlunge = m_right.nailToPlunge;

                // When several points hit, the last one in m_points order wins (left, then right,
                // then central). Each point's result is cleared so the next frame cannot reuse it.
                for (int i = 0; i < m_points.Length; i++)
                {
                    Point p = m_points[i];

                    if (p.nailToPlunge != null)
                    {
                        nailToPlunge = p.nailToPlunge;
                        p.nailToPlunge = null;
                    }
                }
            }

            if (nailToPlunge != null)
            {
                m_hitOccured = true;

                // The central point takes priority. For example, if the central and left points
                // both hit, the nail gets a Full plunge; a hit from one edge alone gives that
                // edge's broken plunge.
                if (centralPlunge)
                {
                    nailToPlunge.Plunge(Nail.PlungeType.Full);
                }
                else if (leftPlunge)
                {
                    nailToPlunge.Plunge(Nail.PlungeType.LeftBroken);
                }
                else if (rightPlunge)
                {
                    nailToPlunge.Plunge(Nail.PlungeType.RightBroken);
                }
            }
        }

        /// <summary>
        /// This runs after every Update, so the next frame's raycasts start where this frame ended.
        /// </summary>
        private void LateUpdate()
        {
            for (int i = 0; i < m_points.Length; i++)
            {
                Point p = m_points[i];
                p.prevPosition = p.position;
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Vector3 leftPos = this.transform.TransformPoint(new Vector3(-m_width * 0.5f, 0f, 0f));
            Vector3 rightPos = this.transform.TransformPoint(new Vector3(m_width * 0.5f, 0f, 0f));
            Gizmos.DrawLine(leftPos, rightPos);
        }

        #region PRIVATE_VARS
        [SerializeField]
        private float m_width = 0f;

        private Transform m_transform;
        private Point m_central;
        private Point m_left;
        private Point m_right;
        private Point[] m_points;

        private BoxCollider2D m_collider;

        private bool m_swinging = false;
        private bool m_hitOccured = false;

        private int m_nailsLayerMask;
        private int m_coinLayerMask;
        #endregion
    }
}
