/*
 * Animates three layered shine sprites. Each spins endlessly at its own rate and direction, and
 * each pulses its alpha back and forth between a start value and a target over alphaTime.
 */
using UnityEngine;

public class CrystalShine : MonoBehaviourEx
{
    public tk2dSprite shine0;
    public tk2dSprite shine1;
    public tk2dSprite shine2;
    public float rotationTime = 5;
    public float alphaTime = 5;

    public void StartAnimation()
    {
        // With rotationTime 5, one turn takes 5 s, 30 s and 10 s respectively, and the middle
        // sprite turns the other way.
        LeanTween.rotateAroundLocal(shine0.gameObject, Vector3.forward, 360, rotationTime).setLoopClamp();
        LeanTween.rotateAroundLocal(shine1.gameObject, Vector3.forward, -360, rotationTime*6).setLoopClamp();
        LeanTween.rotateAroundLocal(shine2.gameObject, Vector3.forward, 360, rotationTime*2).setLoopClamp();

        // Start values paired with the tweens below give pulses of 0.7 to 1, 0.5 to 0.7, and 1 to
        // 0.2.
        shine0.SetAlpha(0.7f);
        shine1.SetAlpha(0.5f);
        shine2.SetAlpha(1f);
        Tweeners.TweenSpriteAlpha(shine0, 1, alphaTime).setLoopPingPong();
        Tweeners.TweenSpriteAlpha(shine1, 0.7f, alphaTime).setLoopPingPong();
        Tweeners.TweenSpriteAlpha(shine2, 0.2f, alphaTime).setLoopPingPong();
    }
}
