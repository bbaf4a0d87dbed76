/*
 * Keeps a ball's sprite and its optional shadow in step, so that frame changes, alpha, scale and
 * tweens apply to both together. The Alpha getter reads the shadow's alpha when there is a shadow
 * and otherwise the sprite's. The setter writes the same value to both. ppTweenID records the one
 * slide tween that MakePixelPerfectSmooth starts, so that a later smooth snap or the start of a
 * board rotation can cancel it. CancelTweens stops every LeanTween running on the shadow, the
 * sprite and this object.
 */
using UnityEngine;
using System.Linq;

public class BallVisionLink : MonoBehaviourEx
{
    public tk2dSprite sprite;
    public Shadow shadow;
    
    /// <summary>
    /// Unique id of the slide tween from MakePixelPerfectSmooth; -1 means no tween is being
    /// tracked.
    /// </summary>
    private int ppTweenID = -1;

    public tk2dSprite SpriteVision
    {
        get { return sprite; }
    }

    public Shadow VisionShadow
    {
        get { return shadow; }
        set
        {
            // Assigning null destroys the old shadow's GameObject. Assigning another shadow only
            // drops the reference, and the old shadow object stays alive.
            if (value == null && shadow != null)
            {
                Destroy(shadow.gameObject);
            }
            shadow = value;
        }
    }

    public virtual float Alpha 
    {
        get
        {
            // With neither a sprite nor a shadow, the alpha reads as 0.
            return shadow != null ? shadow.Alpha : (sprite != null ? sprite.color.a : 0);
        }
        set
        {
            if (sprite != null)
            {
                sprite.SetAlpha(value);
            }
            if (shadow != null)
            {
                shadow.Alpha = value;
            }
        }
    }

    public void SetSprite(string spriteName)
    {
        if (SpriteVision != null)
        {
            SpriteVision.SetSprite(spriteName);
        }
        // The shadow is re-initialised from the sprite's new id, so its shape follows the new
        // frame.
        if (VisionShadow != null)
        {
            VisionShadow.Init(SpriteVision.spriteId);
        }
    }

    public void SetSprite(int spriteID)
    {
        if (SpriteVision != null)
        {
            SpriteVision.SetSprite(spriteID);
        }
        if (VisionShadow != null)
        {
            VisionShadow.Init(SpriteVision.spriteId);
        }
    }

    /// <summary>
    /// Only the sprite fades; the shadow keeps its alpha. Returns null when there is no sprite.
    /// </summary>
    public virtual LTDescr FadeOut(float time)
    {
        if (SpriteVision == null)
        {
            return null;
        }

        return Tweeners.TweenSpriteAlpha(SpriteVision, 0, time, true);
    }

    public virtual LTDescr FadeIn(float time)
    {
        if (SpriteVision == null)
        {
            return null;
        }

        return Tweeners.TweenSpriteAlpha(SpriteVision, 1f, time, true);
    }

    public void MakePixelPerfect()
    {
        if (SpriteVision != null)
        {
            // Position is zeroed before the snap; MakePixelPerfectSmooth reads the position left
            // after this call as its tween target.
            SpriteVision.transform.localPosition = Vector3.zero;
            SpriteVision.MakePixelPerfect(false);
        }
    }

    public void OnBoardStartsRotating()
    {
        // Does nothing unless a smooth snap is being tracked.
        if (ppTweenID == -1)
        {
            return;
        }
        LeanTween.cancel(sprite.gameObject, ppTweenID);
        ppTweenID = -1;
    }

    /// <summary>
    /// Snaps first to learn the target, cancels any earlier slide, then puts the sprite back at
    /// zero and eases it to the target over 0.25 s, keeping the id so it can be cancelled.
    /// </summary>
    public virtual void MakePixelPerfectSmooth()
    {
        MakePixelPerfect();
        if (SpriteVision == null)
        {
            return;
        }
        var targetPos = SpriteVision.transform.localPosition;
        if (ppTweenID != -1)
        {
            LeanTween.cancel(SpriteVision.gameObject, ppTweenID);
        }
        SpriteVision.transform.localPosition = Vector3.zero;
        ppTweenID = LeanTween.moveLocal(SpriteVision.gameObject, targetPos, 0.25f).uniqueId;
    }

    /// <summary>
    /// Scales the sprite when there is one, otherwise this whole object. For example, from 0.5 to 1
    /// in 0.3 s first sets the scale to (0.5, 0.5, 0.5).
    /// </summary>
    public LTDescr TweenScale(float from, float to, float time)
    {
        if (SpriteVision != null)
        {
            SpriteVision.transform.localScale = Vector3.one * from;
            return LeanTween.scale(SpriteVision.gameObject, Vector3.one * to, time);
        }
        else
        {
            transform.localScale = Vector3.one * from;
            return LeanTween.scale(gameObject, Vector3.one * to, time);
        }
    }

    /// <summary>
    /// Same target choice as above, but the tween starts from the current scale.
    /// </summary>
    public LTDescr TweenScale(float to, float time)
    {
        if (SpriteVision != null)
        {
            return LeanTween.scale(SpriteVision.gameObject, Vector3.one * to, time);
        }
        else
        {
            return LeanTween.scale(gameObject, Vector3.one * to, time);
        }
    }

    /// <summary>
    /// Unlike TweenScale, this does nothing when there is no sprite.
    /// </summary>
    public void SetScale(float val)
    {
        if (SpriteVision != null)
        {
            SpriteVision.transform.localScale = Vector3.one * val;
        }
    }

    public LTDescr AnimateAlpha(float to, float time)
    {
        // Only an enabled shadow takes the animation, and then the sprite is not tweened; a
        // disabled shadow falls back to the sprite. Returns null when neither is present.
        if (shadow != null && VisionShadow.IsEnabled)
        {
            return shadow.AnimateAlpha(to, time);
        }
        else if (sprite != null)
        {
            return Tweeners.TweenSpriteAlpha(sprite, to, time);
        }
        
        return null;
    }

    public LTDescr AnimateAlpha(float from, float to, float time)
    {
        // Goes through the Alpha setter, so both sprite and shadow jump to from before the
        // animation starts.
        Alpha = from;
        return AnimateAlpha(to, time);
    }

    public void CancelTweens()
    {
        if (VisionShadow != null)
        {
            LeanTween.cancel(VisionShadow.gameObject);
        }

        if (SpriteVision != null)
        {
            LeanTween.cancel(SpriteVision.gameObject);
        }

        // Covers tweens started on any of the three objects.
        LeanTween.cancel(gameObject);
    }
}
