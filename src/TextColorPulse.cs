/*
 * Ping-pongs a UI Text's colour between two colours each frame, moving a 0-to-1 phase up and back
 * down at m_speed per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextColorPulse : MonoBehaviour
{
    [SerializeField]
    private Color m_color1;
    [SerializeField]
    private Color m_color2;
    [SerializeField]
    [Range(0, 100)]
    private float m_speed;

    private Text m_text;
    private float m_time;
    private bool m_forward = true;

    // Use this for initialization
    private void Start ()
    {
        m_text = GetComponent<Text>();
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (m_forward)
        {
            m_time += Time.deltaTime * m_speed;
            // Overshoot is clamped before reversing, e.g. 0.95 plus 0.1 gives 1.05, stored as 1.
            if (m_time > 1f)
            {
                m_forward = false;
                m_time = 1f;
            }
        }
        else
        {
            m_time -= Time.deltaTime * m_speed;
            if (m_time < 0f)
            {
                m_forward = true;
                m_time = 0f;
            }
        }

        Color c = Color.Lerp(m_color1, m_color2, m_time);
        // Alpha is kept from the Text, so only RGB pulses.
        c.a = m_text.color.a;
        m_text.color = c;
    }
}
