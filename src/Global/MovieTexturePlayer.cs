/*
 * A component whose Awake is empty, so attaching it has no effect.
 */
using UnityEngine;

namespace Global
{
	public class MovieTexturePlayer : MonoBehaviour
	{
		void Awake ()
		{
		}
	}
}
