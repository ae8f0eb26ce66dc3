// Stand-in for Unity Standard Assets' VignetteAndChromaticAberration camera effect: it keeps
// its settings; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float chromaticAberration;
    }
}
