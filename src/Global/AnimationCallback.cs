/*
 * Forwards each call to OnCallback to the UnityEvent set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Global
{
	public class AnimationCallback : MonoBehaviour 
	{
        [SerializeField]
        private UnityEvent m_onFired;

		public void OnCallback()
        {
            m_onFired.Invoke();
		}
	}
}
