/*
 * Switches the icon image between the correct sprite and the default one, which is also used for
 * wrong answers.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICorrectAnswerIcon : MonoBehaviour
{
    public Image IconImage;

    public Sprite CorrectIcon;
    public Sprite DefalutIcon;

    public void WrongAnswerState()
    {
        IconImage.sprite = DefalutIcon;
    }

    public void CorrectAnswerState()
    {
        IconImage.sprite = CorrectIcon;
    }
}
