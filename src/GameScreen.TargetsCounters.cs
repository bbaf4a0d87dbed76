/*
 * Displays progress toward one level target as a count label, an icon, and check or failed marks.
 * Init resolves the target from a model, a LevelTarget, or an id looked up in the running MPGame,
 * and sets the icon. With realtimeMonitoring, the shown count climbs one step per timed tick
 * toward the target's current count and triggers the completion animation once it reaches the
 * needed count. Without it, the count and the completed or failed mark are set once at init.
 */
using System;
using UnityEngine;
using static LevelModel;

public class TargetCounter : MonoBehaviourEx
{
    #region Fields

    /// <summary>
    /// Delay in seconds between two steps of the animated count.
    /// </summary>
    private const float TickLenght = 0.075f;

    public UISprite Icon;
    public UILabel CountLabal;
    public UISprite checkSprite;
    public UISprite failedSprite;
    public UISprite checkAnimation;
    public bool realtimeMonitoring = true;
    public bool showCurrentValue = true;

	[NonSerialized]
    public MPGame.LevelTarget Target;

    /// <summary>
    /// The count currently shown, which trails Target.CurrentCount while the counter ticks.
    /// </summary>
    protected int ShowCount; 
    /// <summary>
    /// Set while a TickCounter chain is scheduled, so UpdateCounter does not start a second one.
    /// </summary>
    protected bool isTicking = false; 
    /// <summary>
    /// Makes Complete run its effects only once.
    /// </summary>
    protected bool completed = false;

    #endregion Fields

    #region Properties

    public virtual bool IsFlyTarget
    {
        get
        {
            return Icon != null;
        }
    }

    #endregion Properties

    #region Methods

    public virtual void Init(TargetModel model)
    {
        Init(model.TargetID);
    }

    public virtual void Init(MPGame.LevelTarget target)
    {
        Target = target;
        if (Target != null)
        {
            InitIcon(Target.TargetID);
        }
        InitTargetInfo();
    }

    public virtual void Init(int targetId)
    {
        InitIcon(targetId);
        // With no running MPGame the icon is set, but Target and the label are left unchanged.
        if (MPGame.inst != null)
        {
            Target = MPGame.inst.GetTarget(targetId);
            InitTargetInfo();
        }
    }

    public virtual void InitIcon(int id)
    {
        if (Icon != null)
        {
            Icon.spriteName = GetSpriteName(id);
            Icon.MakePixelPerfect();
            // Spider ball icons get no shadow; every other icon gets one offset by (2, -2).
            if (!SpiderBall.IsSpiderBall(id))
            {
                Icon.CreateShadow(new Vector3(2f, -2f, 0));
            }
        }
    }

    protected virtual void InitTargetInfo()
    {
        if (Target != null)
        {
            UpdateCountLabel();

            // Without realtime monitoring the counter is a snapshot: the current count is shown at
            // once and either the check or the failed mark appears. completed is set only when a
            // check sprite exists.
            if (!realtimeMonitoring)
            {
                ShowCount = Target.CurrentCount;
                UpdateCountLabel();
                if (Target.IsCompleted)
                {
                    if (checkSprite != null)
                    {
                        checkSprite.gameObject.SetActive(true);
                        completed = true;
                    }
                }
                else if (failedSprite != null)
                {
                    failedSprite.gameObject.SetActive(true);
                }
            }
        }
    }

    public virtual void UpdateCountLabel()
    {
        if (Target != null && CountLabal != null)
        {
            // For example, 3 of 10 shows "3/10"; with showCurrentValue off, only "10" is shown.
            if (showCurrentValue)
            {
                CountLabal.text = ShowCount + "/" + Target.NeededCount;
            }
            else
            {
                CountLabal.text = Target.NeededCount.ToString();
            }
        }
    }

    public virtual void UpdateCounterImmediate()
    {
        // Jumps straight to the current count without ticking or calling Complete.
        if (Target != null && ShowCount != Target.CurrentCount)
        {
            ShowCount = Target.CurrentCount;
            UpdateCountLabel();
        }
    }

    public virtual void UpdateCounter()
    {
        if (Target != null && ShowCount < Target.CurrentCount && !isTicking)
        {
            TickCounter();
        }
    }

    protected virtual void TickCounter()
    {
        if (Target == null)
        {
            return;
        }

        // Each call adds one and schedules the next call by name. Going from 3 toward a current
        // count of 6, the calls show 4, 5 and 6 about 0.075 s apart, and a fourth call finds
        // nothing left and clears isTicking.
        if (ShowCount < Target.CurrentCount)
        {
            ShowCount++;
            UpdateCountLabel();
            Invoke("TickCounter", TickLenght);
            isTicking = true;

            // Reached once the shown count meets the needed count; Complete itself guards against
            // repeats.
            if (ShowCount >= Target.NeededCount)
            {
                Complete();
            }
        }
        else
        {
            isTicking = false;
        }
    }

    /// <summary>
    /// With a check animation and a check sprite it runs scale, then fill, then check sprite;
    /// otherwise it only pops in the check sprite, if there is one.
    /// </summary>
    protected virtual void Complete()
    {
        if (!completed)
        {
            if (checkAnimation != null && checkSprite != null)
            {
                LeanTween.scale(gameObject, Vector3.one * 1.05f, 0.25f).setOnComplete(OnScaled);
            }
            else if (checkSprite != null)
            {
                AnimateCheckSprite();
            }
            // Needs a running MPGame instance.
            MPGame.inst.RaiseTargetComplete();
            InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "task_complete");
            completed = true;
        }
    }

    void AnimateCheckSprite()
    {
        checkSprite.gameObject.SetActive(true);
        checkSprite.transform.localScale = Vector3.zero;
        LeanTween.scale(checkSprite.gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutBack);
    }
    
    void OnScaled()
    {//animate check
        // Fills the check animation from 0 to 1 over half a second.
        LeanTween.value(checkAnimation.gameObject, (v) =>
        {
            checkAnimation.fillAmount = v;
        }, 0.0f, 1.0f, 0.5f).setOnComplete(OnFilled);
    }

    void OnFilled()
    {
        AnimateCheckSprite();
        LeanTween.scale(checkAnimation.gameObject, Vector3.one * 0.25f, 0.5f);
        
        Tweeners.TweenUIWidgetAlpha(checkAnimation, 0, 0.5f);
        
        // Shrinks, fades and moves the check animation onto the check sprite, then returns the
        // counter from the 1.05 scale set in Complete back to 1.
        LeanTween.moveLocal(checkAnimation.gameObject, checkSprite.transform.localPosition, 0.5f).setOnComplete(() =>
        {
            LeanTween.scale(gameObject, Vector3.one, 0.25f);
        });
    }

    public static string GetSpriteName(int flowerId)
    {
        // The categories are tested in this order and the first match wins; an id that fits none
        // gives an empty name.
        if (FlowerBall.IsFlowerBall(flowerId))
        {
            return FlowerBall.GetSpriteName(flowerId, true);
        }
        if (TargetBall.IsTargetBall(flowerId))
        {
            return TargetBall.GetSpriteName(flowerId, true);
        }
        if (SpecialFlowerBall.IsSpecialBall(flowerId))
        {
            return SpecialFlowerBall.GetSpriteName(flowerId, true);
        }
        if (MushroomBall.IsMushroomBall(flowerId))
        {
            return MushroomBall.GetSpriteName(flowerId, true);
        }
        if (SpiderBall.IsSpiderBall(flowerId))
        {
            return SpiderBall.GetSpriteName(flowerId, true);
        }

        return string.Empty;
    }

    #endregion Methods
}
