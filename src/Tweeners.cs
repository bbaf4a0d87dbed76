/*
 * Wraps LeanTween.value calls that fade and resize NGUI widgets and panels, tk2d sprites and Spine
 * skeletons, each tween attached to the animated object's gameObject so that LeanTween.cancel on
 * that object stops it. Most overloads return the LTDescr so callers can add easing or callbacks.
 * The size, scale and multi-sprite tweens run a factor from 0 to 1 and lerp between a start value
 * read when the call is made and the target. So a later change to the object does not move that
 * start.
 */
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Tweens of alphas, scales and sizes of sprites, widgets, panels and skeletons, through LeanTween.
/// </summary>
public static class Tweeners
{
    public static LTDescr TweenUIWidgetAlpha(UIWidget widget, float to, float time)
    {
        // The start alpha is read once, now, not when the tween begins updating.
        return TweenUIWidgetAlpha(widget, widget.alpha, to, time);
    }

    public static LTDescr TweenUIWidgetAlpha(UIWidget widget, float from, float to, float time)
    {
        return LeanTween.value(widget.gameObject, v => widget.alpha = v, from, to, time);
    }

    public static LTDescr TweenUIPanelAlpha(UIPanel panel, float from, float to, float time)
    {
        return LeanTween.value(panel.gameObject, v => panel.alpha = v, from, to, time);
    }

    /// <summary>
    /// Resizes the sprite from its size to the size given.
    /// </summary>
    public static LTDescr TweenUISpriteSize(UISprite sprite, Vector2 to, float time)
    {
        Vector2 from = new Vector2(sprite.width, sprite.height);
        // For example, 100x40 to (200, 80): at a factor of 0.5 the sprite is 150x60.
        return LeanTween.value(sprite.gameObject, v =>
        {
            Vector2 size = Vector2.Lerp(from, to, v);
            // SetDimensions takes whole pixels, so the lerped size is rounded each frame.
            sprite.SetDimensions(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));
        }, 0f, 1f, time);
    }

    public static void TweenUISpriteSize(UISprite sprite, Vector2 from, Vector2 to, float time)
    {
        // The start size is set first so the other overload reads it as its starting point; its
        // LTDescr is dropped, so nothing can be chained.
        sprite.SetDimensions(Mathf.RoundToInt(from.x), Mathf.RoundToInt(from.y));
        TweenUISpriteSize(sprite, to, time);
    }

    public static LTDescr TweenSpriteAlpha(this tk2dBaseSprite sprite, float to, float time)
    {
        return TweenSpriteAlpha(sprite, sprite.color.a, to, time);
    }

    public static LTDescr TweenSpriteAlpha(this tk2dBaseSprite sprite, float from, float to, float time)
    {
        return LeanTween.value(sprite.gameObject, v => sprite.SetAlpha(v), from, to, time);
    }

    /// <summary>
    /// Fades the sprite, and with its children's sprites too when asked.
    /// </summary>
    public static LTDescr TweenSpriteAlpha(this tk2dBaseSprite sprite, float to, float time, bool withChildren)
    {
        if (!withChildren)
            return TweenSpriteAlpha(sprite, to, time);
        // The recursive path also takes sprites on inactive children.
        return TweenSpriteAlpha(sprite.gameObject, to, time, true);
    }

    public static LTDescr TweenSpriteAlpha(GameObject go, float to, float time)
    {
        return TweenSpriteAlpha(go, to, time, false);
    }

    /// <summary>
    /// Fades the object's sprite (and its children's, when asked) from their alphas to the alpha given.
    /// </summary>
    public static LTDescr TweenSpriteAlpha(GameObject go, float to, float time, bool recursive)
    {
        // With recursive the object's own sprites and those of every descendant, inactive ones
        // too, are taken; without it only the object's own.
        tk2dBaseSprite[] sprites = recursive ? go.GetComponentsInChildren<tk2dBaseSprite>(true) : go.GetComponents<tk2dBaseSprite>();
        // Each sprite keeps its own start alpha, so sprites at 0.2 and 1 fading to 0 are at 0.1
        // and 0.5 halfway.
        var from = new float[sprites.Length];
        for (int i = 0; i < sprites.Length; i++)
            from[i] = sprites[i].color.a;
        return LeanTween.value(go, v =>
        {
            for (int i = 0; i < sprites.Length; i++)
                if (sprites[i] != null)
                    sprites[i].SetAlpha(Mathf.Lerp(from[i], to, v));
        }, 0f, 1f, time);
    }

    public static LTDescr TweenSpriteScale(this tk2dBaseSprite sprite, Vector3 to, float time)
    {
        Vector3 from = sprite.scale;
        return LeanTween.value(sprite.gameObject, v => sprite.scale = Vector3.Lerp(from, to, v), 0f, 1f, time);
    }

    public static LTDescr TweenSkeletonAlpha(SkeletonAnimation skeleton, float to, float time)
    {
        // The tween runs from the skeleton's alpha as it is at this call.
        float from = skeleton.Skeleton.A;
        return LeanTween.value(skeleton.gameObject, v => skeleton.Skeleton.A = v, from, to, time);
    }
}
