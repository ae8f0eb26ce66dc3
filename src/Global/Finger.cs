/*
 * Gives a component an OnTap method whose body is empty.
 */
using UnityEngine;

namespace Global
{
    public class Finger : MonoBehaviour
    {
        public void OnTap()
        {
        }
    }
}
