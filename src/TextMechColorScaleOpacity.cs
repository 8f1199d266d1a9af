/*
 * Fades the TextMesh alpha toward the absolute vertical scale times Multiplier each frame;
 * OnEnable resets it to opaque white once Start has found the TextMesh.
 */
using UnityEngine;

public class TextMechColorScaleOpacity : MonoBehaviour
{
    private TextMesh text;
    private Animator anim;

    public float Multiplier = 1f;

    void Start()
    {
        text = GetComponent<TextMesh>();
    }

    void OnEnable()
    {
        if (text == null)
            return;

        text.color = Color.white;
    }

    void Update()
    {
        float abs = Mathf.Abs(transform.localScale.y);
        text.color = Color.Lerp(text.color, new Color(1f, 1f, 1f, abs * Multiplier), Time.deltaTime);
    }
}
