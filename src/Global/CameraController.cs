/*
 * Shakes the object this component sits on with a quick jolt, mostly downward, and then an elastic
 * return to the position m_camera had at Start.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Global
{
    public class CameraController : MonoBehaviour
    {        
        [SerializeField]
        Transform m_camera;       
        [SerializeField]
        float m_shakeMagnitude;        
        [SerializeField]
        float m_shakeDuration;

        int m_shakeTweenId;
        Vector3 m_shakeOriginalPos;

        Action m_shakeGoingBackAction;

        void Start()
        {
            m_shakeGoingBackAction = () =>
            {
                m_shakeTweenId = LeanTween.moveLocal(
                    gameObject, 
                    m_shakeOriginalPos, 
                    0.6f).setEase(LeanTweenType.easeOutElastic).id;
            };

            m_shakeOriginalPos = m_camera.position;
        }

        /// <summary>
        /// Cancelling the running tween lets a new shake interrupt the return of an earlier one.
        /// The offset is 0 to 0.1 on x and -1 to -0.5 on y, scaled by m_shakeMagnitude; with a
        /// magnitude of 0.5, x moves up to 0.05 and y moves by -0.5 to -0.25. The jolt lasts 0.05
        /// seconds and the return 0.6.
        /// </summary>
        public IEnumerator ShakeCoroutine()
        {
            float elapsed = 0.0f;

            LeanTween.cancel(m_shakeTweenId);

            Vector3 targetPos = m_shakeOriginalPos;

            //Calculate random offset
            Vector2 offset = new Vector2(UnityEngine.Random.Range(0.0f, 0.1f), UnityEngine.Random.Range(-1.0f, -0.5f));
            offset *= m_shakeMagnitude;

            //Apply this offset to the target position
            targetPos.x += offset.x;
            targetPos.y += offset.y;

            m_shakeTweenId = LeanTween.moveLocal(gameObject, targetPos, 0.05f).setOnComplete(m_shakeGoingBackAction).setEase(LeanTweenType.easeOutQuad).id;           

            yield return null;
        }
    }
}
