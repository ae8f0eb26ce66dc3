/*
 * When isIphoneX returns true, sets this RectTransform's anchors to span the full width while
 * keeping fixed inset values vertically.
 */
using UnityEngine;

public class iPhoneXPanelFix : MonoBehaviour {

    // Use this for initialization
    void Start () {
        if (isIphoneX())
        {
            var rt = GetComponent<RectTransform>();

            Vector2 minAnchor = new Vector2(0.042666666f, 0.04187192f);
            Vector2 maxAnchor = new Vector2(0.9573333f, 0.9458128f);

            minAnchor.x = 0f;
            maxAnchor.x = 1f;

            rt.anchorMin = minAnchor;
            rt.anchorMax = maxAnchor;
        }
    }

    public static bool isIphoneX()
    {
        return false;
    }
}
