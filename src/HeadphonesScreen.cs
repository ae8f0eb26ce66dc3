using UnityEngine;

/// <summary>
/// Shows the headphones notice only until it has been seen once.
/// </summary>
public class HeadphonesScreen : MonoBehaviour {

	// Use this for initialization
	void Start () {
        if (PlayerPrefs.GetInt("Headphones", 0) == 1)
        {
            Destroy(this.gameObject);
            return;
        }

        LeanTween.delayedCall(2.5f, () =>
        {
            // The notice is marked as seen only after it has stayed up for 2.5 s.
            PlayerPrefs.SetInt("Headphones", 1);
            Destroy(this.gameObject);
        });
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
