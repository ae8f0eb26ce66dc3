/*
 * Plays one of four collect animations on a combo note, chosen by the current combo length, and
 * labels the note with that length; when the collect animation finishes, the note goes back to
 * CmbFxManager's pool.
 */
using UnityEngine;

/// <summary>
/// A visual representation of a combo music note.
/// </summary>
public class CmbFx : MonoBehaviour
{
    [SerializeField]
    TextMesh m_comboLabel;

    [SerializeField]
    Animator m_animator;

    public void OnCollectAnimFinished()
    {
        Global.CmbFxManager.Instance.KillFx(this);        
    }

    /// <summary>
    /// Lengths up to 8 play "Collected", 9 plays "Collected Combo 2 Entry", 10 to 17 play
    /// "Collected Combo" and 18 or more play "Collected Combo Final"; with a length of 12 and
    /// showText set, the label reads "+12".
    /// </summary>
    public void OnDisplayed(bool showText = true)
    {
        int length = Global.NailManager.Instance.GetComboLength();
        if (length > 9) //2 steps combo notes
        {
            if (length < 18)
            {
                m_animator.Play("Collected Combo", 0, 0.0f);
            }
            else
            {
                m_animator.Play("Collected Combo Final", 0, 0.0f);
            }
        }
        else
        {
            if (length >= 9) //Replace the 3/4 with 2 steps notes
            {
                m_animator.Play("Collected Combo 2 Entry", 0, 0.0f);
            }
            else //Normal music note
            {
               m_animator.Play("Collected", 0, 0.0f);
            }
        }

        if (showText)
        {
            m_comboLabel.text = '+' + length.ToString();
        }
        else
        {
            m_comboLabel.text = string.Empty;
        }
    }
}
