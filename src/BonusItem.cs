/*
 * Shows one day of the daily bonus grid. Init fills the day label, icon and count from a
 * BonusDescription, shrinks an oversized icon back into the prefab's box, then turns parts on by
 * State. A Current item that IsUnknown hooks the parent window's OnWindowWasShown, so its reveal
 * animation starts only after that window appears.
 */
using Spine;

using System;

using UnityEngine;

/// Daily bonus item in grid
public class BonusItem : MonoBehaviourEx {

    /// Available item states
    ///
    public enum State {
        /// Not initialized
        None,

        /// Already got this bonus. Just show icon
        Acquired,

        /// Item current. Waitung for button press
        Current,

        /// Bonus day not comes yet. Show it like locked
        Locked
    }

    /// count of acquired days
    public UILabel days;

    public string activeSprite = "Dots_today";

    /// day icon
    public UISprite icon;

    /// bonus multiplier
    public UILabel multiplier;

    /// today suffix
    public UILabel today;

    /// acquired icon
    public UISprite acquiredIcon;

    /// Unknown bonus animation
    public UISpineWidget unknownAnimation;

    /// bonus day description
    [NonSerialized]
    public DailyBonusModel.BonusDescription Description;

    [NonSerialized]
    public State CurrentState = State.None;

    [NonSerialized]
    public bool IsUnknown = false;

    #region Public

    /// Called by creator to init control
    ///
    public void Init(ViewController parent, DailyBonusModel.BonusDescription descr, State state, bool unknown) {
        Description = descr;
        CurrentState = state;
        IsUnknown = unknown;

        days.gameObject.SetActive(true);
        days.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_DailyBonus_Day"), Description.Day);

        // The prefab's icon size is kept before MakePixelPerfect resizes the widget to the new
        // sprite's native size; it serves as the bounding box below.
        int iconW = icon.width;
        int iconH = icon.height;
        icon.spriteName = Description.SpriteName;
        icon.MakePixelPerfect();

        // Only an oversized sprite is shrunk, and it keeps its proportions. With a 100x100 box and
        // a 200x100 sprite, the ratio 2 beats 1, so the width is pinned to 100 and the height
        // follows it to 50. A 300x400 sprite instead pins the height to 100, and a smaller sprite
        // keeps its native size.
        if (icon.width > iconW || icon.height > iconH) {
            if (((float)icon.width / icon.height) > ((float)iconW / iconH)) {
                icon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                icon.width = iconW;
            } else {
                icon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                icon.height = iconH;
            }
        }

        multiplier.text = Description.Count.ToString();

        if (today != null)
            today.gameObject.SetActive(false);

        if (acquiredIcon != null)
            acquiredIcon.gameObject.SetActive(false);

        if (unknownAnimation != null)
            unknownAnimation.gameObject.SetActive(false);

        switch (CurrentState) {
            case State.Acquired:
                acquiredIcon.gameObject.SetActive(true);
                break;
            case State.Current:
                UISprite.spriteName = activeSprite;
                if (today != null)
                    today.gameObject.SetActive(true);
                days.gameObject.SetActive(false);
                if (IsUnknown) {
                    unknownAnimation.gameObject.SetActive(true);
                    parent.OnWindowWasShown += Parent_OnWindowWasShown;
                }
                break;
            case State.Locked:
                if (IsUnknown) {
                    unknownAnimation.gameObject.SetActive(true);
                }
                break;
        }

        UISprite.MakePixelPerfect();
    }

    /// <summary>
    /// Unsubscribes itself so the reveal plays once, raises the animation widget's depth by one to
    /// lift its draw order, and plays the Spine clip on track 0 without looping.
    /// </summary>
    void Parent_OnWindowWasShown(ViewController obj) {
        obj.OnWindowWasShown -= Parent_OnWindowWasShown;
        unknownAnimation.gameObject.UIWidget().depth++;
        unknownAnimation.AnimationState.SetAnimation(0, "animation", false);
    }

    #endregion
}
