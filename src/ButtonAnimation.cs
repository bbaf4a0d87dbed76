using UnityEngine;

/// <summary>
/// Button feedback: the button grows while the pointer is over it and shrinks while pressed
/// (NGUI sends OnHover and OnPress).
/// </summary>
public class ButtonAnimation : MonoBehaviourEx
{
    public float hoverScale = 1.1f;
    public float pressScale = 0.9f;
    public float time = 0.1f;

    public bool hovered;

    void OnHover(bool isOver)
    {
        hovered = isOver;
        LeanTween.scale(gameObject, Vector3.one * (isOver ? hoverScale : 1f), time);
    }

    void OnPress(bool isPressed)
    {
        LeanTween.scale(gameObject, Vector3.one * (isPressed ? pressScale : hovered ? hoverScale : 1f), time);
    }
}
