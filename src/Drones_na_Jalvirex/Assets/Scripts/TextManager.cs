/*
 * Shows a message by fading its alpha in over fadeTime seconds, then out again, then clearing the
 * text. FadeOut skips straight to the fade-out phase.
 */
using TMPro;
using UnityEngine;

public class TextManager : MonoBehaviour
{
    public enum State {
        FADE_IN,
        FADE_OUT,
        NONE
    }
    public TextMeshProUGUI text;
    public float fadeTime = 1.5f;
    public State state = State.NONE;

    private Color textColor;

    void Update()
    {
        if (state == State.FADE_IN) {
            textColor = text.color;
            // Clamping to exactly 1 or 0 is what lets the equality checks end each phase. A fade
            // starts from the current alpha, not from zero.
            textColor.a = Mathf.Min(1, textColor.a + Time.deltaTime / fadeTime);
            text.color = textColor;
            if (text.color.a == 1) state = State.FADE_OUT;
        } else if (state == State.FADE_OUT) {
            textColor = text.color;
            textColor.a = Mathf.Max(0, textColor.a - Time.deltaTime / fadeTime);
            text.color = textColor;
            if (text.color.a == 0) { text.text = ""; state = State.NONE; }
        }
    }

    public void FadeInText(string s)
    {
        text.text = s;
        state = State.FADE_IN;
    }

    public void FadeOut()
    {
        state = State.FADE_OUT;
    }
}
