/*
 * Builds a row of 20 bars and, every frame, makes each bar taller the closer alive nails are to
 * it. Start spaces the bars evenly from x = -3.5 to 2.6, about 0.32 apart, at height m_segmentY.
 * Update reads the nail list from NailManager and sets each bar's y scale and position from the
 * summed nail terms.
 */
using UnityEngine;

namespace Global
{
    public class ComboSoundViz : MonoBehaviour
    {
        [SerializeField] private GameObject m_segmentPrefab;

        GameObject[] m_segments;
        Transform[] m_segmentTransforms;
        SpriteRenderer[] m_segmentRenderers;

        [SerializeField] private float m_segmentY = -1.906028f;

        float[] m_segmentXData;
        float[] m_energyData;

        [SerializeField] private float m_speed = 1;
        [SerializeField] private float m_amplitude = 1.15f;
        [SerializeField] private float m_frequency = 10;

        void Start()
        {
            float leftScreenEdge = -3.5f;
            float rightScreenEdge = 2.6f;

            var parentTransform = transform;
            var parentRotation = Quaternion.identity;
            int numSegments = 20;
            m_segments = new GameObject[numSegments];
            m_segmentTransforms = new Transform[numSegments];
            m_segmentRenderers = new SpriteRenderer[numSegments];
            m_segmentXData = new float[numSegments];
            m_energyData = new float[numSegments];
            for (int i = 0; i < numSegments; i++)
            {
                // Runs from 0 for the first bar to 1 for the last.
                float lerpKey = i / (float)(numSegments - 1);
                float x = Mathf.Lerp(leftScreenEdge, rightScreenEdge, lerpKey);
                var pos = new Vector3(x, m_segmentY, 0);
                var seg = GameObject.Instantiate(m_segmentPrefab, pos, parentRotation, parentTransform);
                m_segments[i] = seg;
                m_segmentTransforms[i] = seg.transform;
                m_segmentRenderers[i] = seg.GetComponent<SpriteRenderer>();
                m_segmentXData[i] = x;
            }
        }

        void Update()
        {
            int segmentsLen = m_segments.Length;
            var aliveNails = NailManager.Instance.GetAliveNails();
            int aliveNailsLen = aliveNails.Count;
            for (int iSegment = 0; iSegment < segmentsLen; iSegment++)
            {
                var segTransform = m_segmentTransforms[iSegment];
                var segPos = segTransform.localPosition;
                var scale = segTransform.localScale;
                float sumEnergy = 1;
                for (int iNail = 0; iNail < aliveNailsLen; iNail++)
                {
                    var nailPos = aliveNails[iNail].localPosition;
                    float delta = Mathf.Abs(nailPos.x - segPos.x);
                    // Floors the distance at 0.001, so a nail right on a bar takes just under 1
                    // off the sum.
                    if (delta < 0.001f)
                    {
                        delta = 0.001f;
                    }

                    // Each alive nail subtracts e^(-distance × frequency), at most 1, so a nail
                    // lowers the sum and raises the bar most where it is nearest.
                    sumEnergy -= Mathf.Exp(-delta * m_frequency);
                }

                // Height is 1.5 minus the sum, kept within 0.1 to 3: with no nails it is 0.5, with
                // one nail right over the bar about 1.49, and at frequency 10 a nail 0.3 away adds
                // about 0.05.
                scale.y = sumEnergy;
                scale.y = 1.5f - scale.y;
                scale.y = Mathf.Clamp(scale.y, 0.1f, 3);

                // Lifts the bar by 0.3 times its height so taller bars also sit higher.
                segPos.y = m_segmentY + scale.y * 0.3f;
                segTransform.localScale = scale;
                segTransform.localPosition = segPos;
            }
        }
    }
}
