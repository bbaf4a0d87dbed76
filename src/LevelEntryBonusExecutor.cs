/*
 * Drives one start-of-level bonus button. It locks the button when the level is below the bonus's
 * unlock level; otherwise it shows the player's stock, and a click either marks the bonus as
 * chosen for the level or opens the bonus shop. The owning panel calls Init and only then
 * subscribes to OnCheck, so a bonus already checked during Init is written to LevelBonusesData
 * directly. Count changes arrive through the player's OnBonusesChanged event and refresh the
 * button until the bonus is checked. Hovering or pressing shows a delayed tooltip, and a static
 * flag lets only one of these buttons play the periodic rubber animation at a time.
 */
using System;
using UnityEngine;

public class LevelEntryBonusExecutor : MonoBehaviourEx {
    public BonusType bonusType;
    public GameObject countBubble;
    public UILabel countLabel;
    public UISprite checkedSprite;
    /// <summary>
    /// Set by Lock; while true, UpdateCount and OnHover return at once.
    /// </summary>
    [NonSerialized]
    public bool IsBonuseDisabled;
    public UIButton button;
    public UISprite addButton;
    public UILabel tooltip;
    [NonSerialized]
    public ViewController bonusPopup;
    protected const string lockedSprite = "BonusOnStartLock";

    public event Action<BonusType, bool> OnCheck;
    public event Action<BonusType> OnClick;

    PlayerInfoModel playerInfo;

    /// <summary>
    /// Sprite names read from the button in Init before anything changes them, so UpdateCount can
    /// put them back.
    /// </summary>
    string normal;
    string hover;
    string pressed;
    string disabled;

    /// <summary>
    /// Shared by every instance: set when a rubber animation starts and cleared by its completion,
    /// so at most one button plays it at once.
    /// </summary>
    public static bool IsAnimating = false;

    public bool Init(int levelNumber) {
        button = GetComponent<UIButton>();
        playerInfo = PlayerController.Instance.PlayerInfo;

        // Example: a bonus available from level 5 is locked on level 3, while a level number of 0
        // or less never locks. A locked button returns false before it subscribes to count
        // changes.
        if (GameController.Instance.BonusesDatabase.GetBonusByType(bonusType).availableOnStartFromLevel > levelNumber && levelNumber > 0) {
            Lock();
            return false;
        }

        playerInfo.OnBonusesChanged += UpdateCount;

        normal = button.normalSprite;
        hover = button.hoverSprite;
        pressed = button.pressedSprite;
        disabled = button.disabledSprite;

        if (addButton != null) {
            addButton.gameObject.SetActive(false);
        }

        UpdateCount();

        // The first rubber animation comes after 10 to 40 seconds, and AnimateRubber schedules the
        // next one each time it runs.
        Invoke("AnimateRubber", Randomizer.GetRandValue(10f, 40f));

        // When the player already owns the bonus it starts checked. UpdateCount is unsubscribed
        // here because it hides the check mark whenever the count is nonzero.
        if (checkedSprite != null && playerInfo.GetBonusCount(bonusType) > 0) {
            playerInfo.OnBonusesChanged -= UpdateCount;
            checkedSprite.gameObject.SetActive(true);
            LevelBonusesData.Instance.Add(bonusType);
        }

        return true;
    }

    public void Lock() {
        button.disabledSprite = lockedSprite;
        button.isEnabled = false;
        IsBonuseDisabled = true;
        Destroy(countBubble);
    }

    public void AnimateScale(float delay) {
        if (!button.GetComponent<ButtonAnimation>().hovered) {
            LeanTween.scale(gameObject, Vector3.one * 1.1f, 0.5f).setLoopPingPong().setRepeat(2).setEase(LeanTweenType.easeInOutSine).setDelay(delay);
        }
    }

    public void AnimateRubber() {
        if (!IsAnimating && button.isEnabled && !button.GetComponent<ButtonAnimation>().hovered) {
            // Width grows to 1.2 times and height shrinks to 0.9 times, for example 100 by 100 to
            // 120 by 90, swinging back and forth ten times at 0.25 seconds per leg; only the
            // height tween clears IsAnimating.
            LeanTween.value(gameObject, val => UIWidget.width = (int)val, UIWidget.width, UIWidget.width * 1.2f, 0.25f).setLoopPingPong().setRepeat(10).setEase(LeanTweenType.easeInOutSine);
            LeanTween.value(gameObject, val => UIWidget.height = (int)val, UIWidget.height, UIWidget.height * 0.9f, 0.25f).setLoopPingPong().setRepeat(10).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => IsAnimating = false);
            IsAnimating = true;
        }
        Invoke("AnimateRubber", Randomizer.GetRandValue(10f, 40f));
    }

    void UpdateCount() {
        if (IsBonuseDisabled) {
            return;
        }
        var count = playerInfo.GetBonusCount(bonusType);
        // With stock, the number is shown and the original sprites are restored; with none, the
        // add button is shown instead and the number is hidden.
        if (count != 0) {
            if (addButton != null) {
                addButton.gameObject.SetActive(false);
            }
            countLabel.gameObject.SetActive(true);
            countLabel.text = count.ToString();
            button.normalSprite = normal;
            button.hoverSprite = hover;
            button.pressedSprite = pressed;

            if (checkedSprite != null) {
                checkedSprite.gameObject.SetActive(false);
            }
            button.SetState(UIButtonColor.State.Normal, true);
        } else {
            if (addButton != null) {
                addButton.gameObject.SetActive(true);
            }
            countLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pressing acts like hovering: a press starts the one-second tooltip timer, and a release
    /// cancels it and hides the tooltip.
    /// </summary>
    public void OnPress(bool isOver) {
        OnHover(isOver);
    }

    public void OnHover(bool isOver) {
        if (IsBonuseDisabled) {
            return;
        }
        if (isOver) {
            Invoke("ShowTooltip", 1f);
        } else {
            CancelInvoke("ShowTooltip");
            HideTooltip();
        }
    }

    void ShowTooltip() {
        if (tooltip == null) {
            return;
        }
        var bonus = GameController.Instance.BonusesDatabase.GetBonusByType(bonusType);

        if (bonus != null) {
            // show tooltip
            tooltip.gameObject.SetActive(true);
            // Lines the tooltip up horizontally with this button and keeps its own height and
            // depth.
            tooltip.transform.position = new Vector3(transform.position.x, tooltip.transform.position.y, tooltip.transform.position.z);
            tooltip.text = InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Bonus_Description_" + bonus.Name, true);
            tooltip.GetComponentInChildren<UISprite>().UpdateAnchors();

            // Stops any running fade before fading in, such as a hide whose completion would
            // deactivate the tooltip.
            LeanTween.cancel(tooltip.gameObject);
            Tweeners.TweenUIWidgetAlpha(tooltip, 1f, 0.25f);
        }
    }

    void HideTooltip() {
        if (tooltip == null) {
            return;
        }
        // An inactive tooltip is already hidden, so no fade is started on it.
        if (!tooltip.gameObject.activeSelf) {
            return;
        }
        LeanTween.cancel(tooltip.gameObject);
        Tweeners.TweenUIWidgetAlpha(tooltip, 0f, 0.25f).setOnComplete(() => tooltip.gameObject.SetActive(false));
    }


    public void Execute() {
        HideTooltip();
        // Returns early, without raising OnClick, when the bonus is already checked.
        if (checkedSprite != null && playerInfo.GetBonusCount(bonusType) > 0) {
            // check, not buy
            if (checkedSprite.gameObject.activeSelf) {
                return;
            }
            checkedSprite.alpha = 0;
            checkedSprite.gameObject.SetActive(true);
            Tweeners.TweenUIWidgetAlpha(checkedSprite, 1f, 0.25f);
            // As in Init, later count changes must not hide the check mark.
            playerInfo.OnBonusesChanged -= UpdateCount;
            if (OnCheck != null) {
                OnCheck(bonusType, true);
            }
        } else {
            // shop
            var window = InstancesManager.WindowsManager.CreateWindow(ViewController, new BonusShopStarter(bonusType, true)).View;
            // When the shop closes, shopWindow_OnWindowClosed runs Execute again if the purchase
            // left stock.
            window.OnWindowClosed += shopWindow_OnWindowClosed;
            window.Show();
        }
        if (OnClick != null) {
            OnClick(bonusType);
        }
    }

    void shopWindow_OnWindowClosed(ViewController window) {
        // With stock now owned, Execute takes the check branch, so buying from the shop also
        // checks the bonus.
        if (checkedSprite != null && playerInfo.GetBonusCount(bonusType) > 0) {
            Execute();
        }
    }

    void SetDisabledLook() {
        button.normalSprite = disabled;
        button.hoverSprite = disabled;
        button.pressedSprite = disabled;
        button.UpdateColor(true);
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // A rubber animation cut off here would never clear the shared flag, so its completion runs.
        LeanTween.cancel(gameObject, true);

        OnCheck = null;
        OnClick = null;

        if (playerInfo != null) {
            playerInfo.OnBonusesChanged -= UpdateCount;
        }
    }
}
