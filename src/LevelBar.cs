/*
 * Shows combo progress toward the next level as a fill bar scaled horizontally, with labels for
 * the current and next level. SetProgress only moves forward and turns on the highlight above
 * 0.82. UpdateLevels and ResetLevels empty the bar so each level starts from zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelBar : MonoBehaviour
{
    [SerializeField]
    private Transform m_fullBar = null;
    [SerializeField]
    private Text m_curLevel = null;
    [SerializeField]
    private Text m_nextLevel = null;
    [SerializeField]
    private GameObject m_highlight = null;
    [SerializeField]
    private GameObject m_pulseLeft = null;
    [SerializeField]
    private GameObject m_pulseRight = null;

    private float m_progress = 0f;

    // Use this for initialization
    void Start()
    {
        HideHighlight();
        m_pulseLeft.SetActive(false);
        m_pulseRight.SetActive(false);
    }

    public void OnEnable()
    {
        m_pulseRight.GetComponent<Animator>().Play("LevelUIPulseDefault", 0, 0f);
        m_pulseLeft.GetComponent<Animator>().Play("LevelUIPulseDefault", 0, 0f);
    }

    public void ShowHighlight()
    {
        m_highlight.SetActive(true);
    }

    public void HideHighlight()
    {
        m_highlight.SetActive(false);
    }

    public void UpdateLevels()
    {
        m_progress = 0f;
        // The level shown is the number of combo nails plunged plus one, so 3 plunged shows 4 with
        // 5 as the next level.
        int comboCount = Global.ComboManager.Instance.GetComboNailsPlunged() + 1;
        m_curLevel.text = comboCount.ToString();
        m_nextLevel.text = (comboCount + 1).ToString();
        m_fullBar.localScale = new Vector3(0f, 1f, 1f);

        m_pulseLeft.SetActive(true);
        m_pulseRight.SetActive(true);
        HideHighlight();
    }

    public void ResetLevels()
    {
        m_progress = 0f;
        m_curLevel.text = "1";
        m_nextLevel.text = "2";
        m_fullBar.localScale = new Vector3(0f, 1f, 1f);
        HideHighlight();
    }

    public float GetProgress()
    {
        return m_progress;
    }

    public void SetProgress(float progress)
    {
        // Lower values are ignored. After 0.6, a value of 0.5 leaves the bar at 0.6 until
        // UpdateLevels or ResetLevels sets m_progress back to 0.
        if (progress >= m_progress)
        {
            if (progress > 0.82f)
            {
                ShowHighlight();
            }

            m_fullBar.localScale = new Vector3(progress, 1f, 1f);
            m_progress = progress;
        }
    }
}
