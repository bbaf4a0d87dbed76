/*
 * Runs one bonus button in the game interface. Init locks the button below the bonus's unlock
 * level, shows the player's count, and restores any bonus in progress from TransientData. Execute
 * then either spends a bonus through BonusFactory or opens the bonus shop when none are left. A
 * ball bonus ends through the ball's shot or thrown event and then its destroyed event, which
 * re-enable the button and report completion. Laser and Carousel are "timed" and end when
 * LaserTracer disables or CarouselMonitor finishes. A static flag shared by every executor blocks
 * new bonuses until the gun loads its next shell.
 */
using System;
using UnityEngine;

public class BonusExecutor : MonoBehaviourEx
{
	/// <summary>
	/// Holds the in-progress state in a separate object exposed through CurrentTransientData; Init
	/// re-subscribes to whatever shop window, ball or timed bonus it records.
	/// </summary>
	public class TransientData
	{
		public ViewControllerReference<BonusShopView> bonusShopWindow;

		public bool inUse;

		public bool timed;

		public Ball subscribedBall;
	}

	/// <summary>
	/// Static, so it is shared across every executor: while set, Execute does nothing for any bonus
	/// type.
	/// </summary>
	private static bool isWaitingForShellLoad;

	public BonusType bonusType;

	public GameObject countBubble;

	public UILabel countLabel;

	public UISprite buyIcon;

	public UIButton button;

	public UILabel tooltip;

	public UISprite ProgresSprite;

	public UILabel ProgressTimer;

	public GameObject ProgressTimerPanel;

	[NonSerialized]
	public bool isMessageShowed;

	[NonSerialized]
	public bool IsBonuseDisabled;

	[NonSerialized]
	public bool IsLocked;

	protected const string lockedSprite = "BonusLock";

	/// <summary>
	/// Static, so at most one rubber animation plays across all buttons; the height tween's
	/// completion clears it.
	/// </summary>
	public static bool IsAnimating = false;

	private PlayerInfoModel playerInfo;

	private string normal;

	private string hover;

	private string pressed;

	private string disabled;

	protected TransientData transientData;

	public event Action OnBonusEnabled;
	
	public event Action OnBonusExecuted;

	public TransientData CurrentTransientData
	{
		get
		{
			return transientData;
		}
		set
		{
			transientData = value;
		}
	}

	public void Init()
	{
		// An object already assigned through CurrentTransientData is kept, so its state survives
		// into this Init.
		if (transientData == null)
		{
			transientData = new TransientData();
		}
		// A None button gets only its TransientData; nothing is cached or subscribed.
		if (bonusType == BonusType.None)
		{
			return;
		}
		button = GetComponent<UIButton>();
		playerInfo = PlayerController.Instance.PlayerInfo;
		if (tooltip != null)
		{
			tooltip.alpha = 0f;
			tooltip.gameObject.SetActive(false);
		}
		int availableFromLevel = GameController.Instance.BonusesDatabase.GetBonusByType(bonusType).availableFromLevel;
		// The level-zero case never locks: with availableFromLevel 5, level 3 locks, while level 0
		// or 5 continues.
		if (availableFromLevel > playerInfo.CurrentLevelNumber && playerInfo.CurrentLevelNumber > 0)
		{
			Lock();
			return;
		}
		// On the unlock level itself the unlock popup is queued for when the boards appear.
		if (availableFromLevel == playerInfo.CurrentLevelNumber)
		{
			BoardsController.OnBoardsAppeared += OnBoardsAppeared;
		}
		// The original sprites are cached before anything changes them, because UpdateCount
		// restores them from these fields.
		normal = button.normalSprite;
		hover = button.hoverSprite;
		pressed = button.pressedSprite;
		disabled = button.disabledSprite;
		playerInfo.OnBonusesChanged += UpdateCount;
		UpdateCount();
		// AnimateRubber reschedules itself, so this starts an endless cycle of 10 to 40 second
		// waits.
		Invoke("AnimateRubber", Randomizer.GetRandValue(10f, 40f));
		if (transientData.inUse)
		{
			// A timed bonus uses the normal sprite as its disabled sprite, so the button still
			// looks normal while it cannot be pressed.
			if (transientData.timed)
			{
				button.disabledSprite = normal;
			}
			button.isEnabled = false;
		}
		if (transientData.bonusShopWindow != null && transientData.bonusShopWindow.View != null)
		{
			transientData.bonusShopWindow.View.OnWindowClosed += shopWindow_OnWindowClosed;
		}
		if (transientData.subscribedBall != null)
		{
			transientData.subscribedBall.OnShoted += ball_OnShoted;
			transientData.subscribedBall.OnThrown += ball_OnThrown;
		}
		// A restored timed bonus listens again to both end sources, because its type is not
		// recorded.
		if (transientData.timed)
		{
			button.disabledSprite = normal;
			button.normalSprite = normal;
			buyIcon.gameObject.SetActive(false);
			LaserTracer.inst.OnDisabled += OnLaserDisabled;
			CarouselMonitor.instance.OnFinished += OnLaserDisabled;
		}
		WindowsManager.OnDeviceOrientationWillBeChanged += OnDeviceOrientationWillBeChanged;
	}

	/// <summary>
	/// Besides the locked look, the disabled collider blocks presses, IsBonuseDisabled turns
	/// UpdateCount and OnHover into no-ops, and IsLocked makes Enable and Disable ignore calls.
	/// </summary>
	public void Lock()
	{
		UISprite.spriteName = lockedSprite;
		button.normalSprite = lockedSprite;
		button.hoverSprite = lockedSprite;
		button.pressedSprite = lockedSprite;
		GetComponent<Collider>().enabled = false;
		buyIcon.gameObject.SetActive(false);
		IsBonuseDisabled = true;
		IsLocked = true;
		UnityEngine.Object.Destroy(countBubble);
	}

	private void OnBoardsAppeared()
	{
		// Removed first so the popup is shown only once.
		BoardsController.OnBoardsAppeared -= OnBoardsAppeared;
		if (!MPGame.inst.CurrentLevelModel.BallsSwappingDisabled)
		{
			ShowBonusPopup();
			return;
		}
		MPGame.inst.badass.OnIntroCompleted += ShowBonusPopup;
	}

	private void ShowBonusPopup()
	{
		MessagesController.Instance.ShowMessage(new BonusUnlockedPopupStarter(bonusType));
		isMessageShowed = true;
	}

	public void AnimateScale(float delay)
	{
		// Skipped while hovered; otherwise the button swells to 1.1 over 0.5 s and back, repeated
		// twice, after the delay.
		if (!button.GetComponent<ButtonAnimation>().hovered)
		{
			LeanTween.scale(base.gameObject, Vector3.one * 1.1f, 0.5f).setLoopPingPong().setRepeat(2)
				.setEase(LeanTweenType.easeInOutSine)
				.setDelay(delay);
		}
	}

	public void AnimateRubber()
	{
		// Plays only when idle, not in use, enabled and not hovered. Width swells to 1.2 times
		// while height shrinks to 0.9, in ten ping-pong repeats of 0.25 s.
		if (!IsAnimating && !transientData.inUse && button.isEnabled && !button.GetComponent<ButtonAnimation>().hovered)
		{
			LeanTween.value(base.gameObject, delegate(float val)
			{
				UIWidget.width = (int)val;
			}, UIWidget.width, (float)UIWidget.width * 1.2f, 0.25f).setLoopPingPong().setRepeat(10)
				.setEase(LeanTweenType.easeInOutSine);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				UIWidget.height = (int)val;
			}, UIWidget.height, (float)UIWidget.height * 0.9f, 0.25f).setLoopPingPong().setRepeat(10)
				.setEase(LeanTweenType.easeInOutSine)
				.setOnComplete((Action)delegate
				{
					IsAnimating = false;
				});
			IsAnimating = true;
		}
		Invoke("AnimateRubber", Randomizer.GetRandValue(10f, 40f));
	}

	private void UpdateCount()
	{
		if (IsBonuseDisabled)
		{
			return;
		}
		int bonusCount = playerInfo.GetBonusCount(bonusType);
		// A nonzero count restores the cached sprites and shows the bubble; zero shows the buy
		// icon instead.
		if (bonusCount != 0)
		{
			countBubble.SetActive(true);
			countLabel.text = bonusCount.ToString();
			buyIcon.gameObject.SetActive(false);
			button.normalSprite = normal;
			button.hoverSprite = hover;
			button.pressedSprite = pressed;
		}
		else
		{
			countBubble.SetActive(false);
			buyIcon.gameObject.SetActive(true);
		}
	}

	public void OnPress(bool isOver)
	{
		OnHover(isOver);
	}

	public void OnHover(bool isOver)
	{
		// Hover is ignored while the top visible window is a tutorial arrow pointing at this
		// button.
		if (InstancesManager.WindowsManager.VisibleViews[0] is TutorialArrowWindow && (InstancesManager.WindowsManager.VisibleViews[0] as TutorialArrowWindow).ArrowProxy.gobject == base.gameObject)
		{
			return;
		}
		if (IsBonuseDisabled)
		{
			return;
		}
		if (isOver)
		{
			// The tooltip appears only after one second of hovering; leaving earlier cancels it.
			Invoke("ShowTooltip", 1f);
			return;
		}
		CancelInvoke("ShowTooltip");
		HideTooltip();
	}

	private void ShowTooltip()
	{
		if (tooltip == null)
		{
			return;
		}
		BonusShopModel.Item bonusByType = GameController.Instance.BonusesDatabase.GetBonusByType(bonusType);
		if (bonusByType != null)
		{
			tooltip.gameObject.SetActive(true);
			// The tooltip is lined up with the button on X in portrait and on Y in landscape.
			if (InstancesManager.WindowsManager.CurrentOrientation == WindowsManager.DeviceScreenOrientation.Portrait)
			{
				Transform tooltipTransform = tooltip.transform;
				tooltipTransform.position = new Vector3(base.transform.position.x, tooltipTransform.position.y, tooltipTransform.position.z);
			}
			else
			{
				Transform tooltipTransform = tooltip.transform;
				tooltipTransform.position = new Vector3(tooltipTransform.position.x, base.transform.position.y, tooltipTransform.position.z);
			}
			tooltip.text = InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Bonus_Description_" + bonusByType.Name);
			// Anchors are refreshed after the new text so the bounds measured next include it.
			tooltip.GetComponentInChildren<UISprite>().UpdateAnchors();
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(ViewController.CachedPanel.transform, tooltip.transform, true);
			// ConstrainRect returns the shift that keeps those bounds inside the UIRoot's manual
			// size, centred on the origin.
			Vector2 offset = NGUIMath.ConstrainRect(bounds.min, bounds.max, new Vector3((float)(-SceneLayer.UIRoot.manualWidth) / 2f, (float)(-SceneLayer.UIRoot.manualHeight) / 2f), new Vector3((float)SceneLayer.UIRoot.manualWidth / 2f, (float)SceneLayer.UIRoot.manualHeight / 2f));
			tooltip.transform.localPosition += offset.ToVector3();
			LeanTween.cancel(tooltip.gameObject);
			Tweeners.TweenUIWidgetAlpha(tooltip, 1f, 0.25f);
		}
	}

	private void HideTooltip()
	{
		if (tooltip == null)
		{
			return;
		}
		// The tooltip is deactivated only after its fade-out completes.
		if (tooltip.gameObject.activeSelf)
		{
			LeanTween.cancel(tooltip.gameObject);
			Tweeners.TweenUIWidgetAlpha(tooltip, 0f, 0.25f).setOnComplete((Action)delegate
			{
				tooltip.gameObject.SetActive(false);
			});
		}
	}

	private void OnShellLoaded()
	{
		Gun.inst.OnShellLoaded -= OnShellLoaded;
		isWaitingForShellLoad = false;
		// The button WaitForShellLoad disabled is usable again, unless Execute now uses the bonus.
		if (!IsBonuseDisabled)
		{
			button.isEnabled = true;
		}
		Execute();
	}

	/// <summary>
	/// Used when the gun holds a bonus ball that is not ready yet: the button is disabled, and
	/// OnShellLoaded retries Execute once the shell loads.
	/// </summary>
	private void WaitForShellLoad()
	{
		isWaitingForShellLoad = true;
		Gun.inst.OnShellLoaded += OnShellLoaded;
		button.isEnabled = false;
	}

	public void Execute()
	{
		HideTooltip();
		// The checks run in order. Laser is ignored while the laser is on, and Carousel while the
		// board rotates constantly. Any bonus waits while a shell load is pending. Other bonuses
		// wait behind an unready bonus ball and are refused when the shell cannot be swapped.
		if (playerInfo.GetBonusCount(bonusType) > 0)
		{
			if (LaserTracer.inst.enabled && bonusType == BonusType.Laser)
			{
				return;
			}
			if (Board.Main.ConstantlyRotated && bonusType == BonusType.Carousel)
			{
				return;
			}
			if (isWaitingForShellLoad)
			{
				return;
			}
			if (Gun.inst.shell != null && Gun.inst.shell is BonusBall && !Gun.inst.IsReady && bonusType != BonusType.Laser && bonusType != BonusType.Carousel)
			{
				WaitForShellLoad();
				return;
			}
			if (Gun.inst.shell != null && !Gun.inst.shell.IsCanBeSwapped && bonusType != BonusType.Laser && bonusType != BonusType.Carousel)
			{
				return;
			}
			// The bonus is spent only when UseBonus succeeds; Laser and Carousel use the returned
			// ball in no way.
			if (playerInfo.UseBonus(bonusType))
			{
				ResourceAnalytics.Report(true, bonusType, 1f, ResourceAnalytics.ItemType.UseBonus, "Level" + playerInfo.CurrentLevelNumber);
				BonusBall ball = BonusFactory.Inst.Execute(bonusType);
				MPGame.inst.OnBonusActivated(bonusType);
				transientData.inUse = true;
				if (bonusType != BonusType.Laser && bonusType != BonusType.Carousel)
				{
					if (ball.IsImmediate)
					{
						// Immediate bonuses finish at once, so the button is out of use again; the
						// early return skips the shell-load subscription.
						EnableButton();
						ball_OnDestroyed(ball);
						return;
					}
					SubscribeBall(ball, true);
					// A ball bonus blocks all executors until the next shell load.
					isWaitingForShellLoad = true;
				}
				else
				{
					// A timed bonus ends through OnLaserDisabled when its source reports the end.
					transientData.timed = true;
					if (bonusType == BonusType.Laser)
					{
						LaserTracer.inst.OnDisabled += OnLaserDisabled;
					}
					if (bonusType == BonusType.Carousel)
					{
						CarouselMonitor.instance.OnFinished += OnLaserDisabled;
					}
					button.disabledSprite = normal;
					MPGame.inst.achieveManOfPrinciple = false;
					buyIcon.gameObject.SetActive(false);
				}
				button.isEnabled = false;
				// Added on every use, the handler removes itself at the next load, so none pile up
				// on the gun.
				Action onShellLoaded = null;
				onShellLoaded = delegate
				{
					Gun.inst.OnShellLoaded -= onShellLoaded;
					isWaitingForShellLoad = false;
				};
				Gun.inst.OnShellLoaded += onShellLoaded;
			}
		}
		else if (MPGame.inst.shotsCount != 0)
		{
			transientData.bonusShopWindow = InstancesManager.WindowsManager.CreateWindow<BonusShopView>(MPGame.GameInterface, new BonusShopStarter(bonusType, false));
			transientData.bonusShopWindow.View.OnWindowClosed += shopWindow_OnWindowClosed;
			transientData.bonusShopWindow.View.Show();
		}
	}

	private void OnDeviceOrientationWillBeChanged(WindowsManager.DeviceScreenOrientation obj)
	{
		// Only unsubscribes; the matching state stays in transientData, which Init re-subscribes
		// from.
		if (transientData.bonusShopWindow != null && transientData.bonusShopWindow.View != null)
		{
			transientData.bonusShopWindow.View.OnWindowClosed -= shopWindow_OnWindowClosed;
		}
		if (transientData.subscribedBall != null)
		{
			transientData.subscribedBall.OnShoted -= ball_OnShoted;
			transientData.subscribedBall.OnThrown -= ball_OnThrown;
		}
		if (transientData.timed)
		{
			LaserTracer.inst.OnDisabled -= OnLaserDisabled;
			CarouselMonitor.instance.OnFinished -= OnLaserDisabled;
		}
	}

	private void shopWindow_OnWindowClosed(ViewController window)
	{
		if (playerInfo.GetBonusCount(bonusType) > 0)
		{
			Execute();
		}
	}

	/// <summary>
	/// The recorded ball lets OnDestroy and the orientation handler unsubscribe later.
	/// </summary>
	private void SubscribeBall(Ball ball, bool subscribe)
	{
		if (subscribe)
		{
			ball.OnShoted += ball_OnShoted;
			ball.OnThrown += ball_OnThrown;
			transientData.subscribedBall = ball;
			return;
		}
		ball.OnShoted -= ball_OnShoted;
		ball.OnThrown -= ball_OnThrown;
		transientData.subscribedBall = null;
	}

	/// <summary>
	/// Shared end handler for both Laser and Carousel; it removes both subscriptions.
	/// </summary>
	private void OnLaserDisabled()
	{
		// Clearing timed keeps a later Init from re-listening for an end that already happened.
		transientData.timed = false;
		LaserTracer.inst.OnDisabled -= OnLaserDisabled;
		CarouselMonitor.instance.OnFinished -= OnLaserDisabled;
		EnableButton();
		UpdateCount();
		if (!IsBonuseDisabled)
		{
			button.isEnabled = true;
		}
	}

	private void ball_OnThrown(Ball ball)
	{
		// A thrown ball also refunds its bonus through TakeBack when destroyed, then finishes like
		// a shot one.
		SubscribeBall(ball, false);
		EnableButton();
		ball.OnDestroyed += TakeBack;
		ball.OnDestroyed += ball_OnDestroyed;
	}

	private void ball_OnDestroyed(Ball obj)
	{
		// Refreshes the count, re-enables the button unless disabled, notifies listeners and the
		// game, and saves the player; immediate bonuses call this directly.
		UpdateCount();
		if (!IsBonuseDisabled)
		{
			button.isEnabled = true;
		}
		if (OnBonusExecuted != null)
		{
			OnBonusExecuted();
		}
		MPGame.inst.OnBonusExecuted(bonusType);
		InstancesManager.PlayersManager.SaveCurrentPlayer();
	}

	private void EnableButton()
	{
		transientData.inUse = false;
	}

	private void TakeBack(Ball ball)
	{
		// Adds one bonus of the ball's own type back to the player.
		PlayerController.Instance.AddBonus(((BonusBall)ball).bonusType, 1);
	}

	private void ball_OnShoted(Ball ball)
	{
		SubscribeBall(ball, false);
		EnableButton();
		ball.OnDestroyed += ball_OnDestroyed;
	}

	private void SetDisabledLook()
	{
		button.normalSprite = disabled;
		button.hoverSprite = disabled;
		button.pressedSprite = disabled;
		button.UpdateColor(true);
	}

	public void Disable()
	{
		// Ignored for a locked button, as is Enable.
		if (!IsLocked)
		{
			button.isEnabled = false;
			buyIcon.gameObject.SetActive(false);
			IsBonuseDisabled = true;
		}
	}

	public void Enable()
	{
		if (!IsLocked)
		{
			IsBonuseDisabled = false;
			button.isEnabled = true;
			UpdateCount();
			// Monitors listen to this to recompute their button and collider state.
			if (OnBonusEnabled != null)
			{
				OnBonusEnabled();
			}
		}
	}

	public void UpdateTimer(string timerString)
	{
		// The pop runs only when the text changes. The scale is reset first so overlapping pops
		// start from rest: up to 1.1 over 0.25 s, then back over 0.1 s.
		if (!ProgressTimer.text.Equals(timerString))
		{
			ProgressTimerPanel.transform.localScale = Vector3.one;
			LeanTween.scale(ProgressTimerPanel, Vector3.one * 1.1f, 0.25f).setEase(LeanTweenType.easeOutQuad).setOnComplete((Action)delegate
			{
				LeanTween.scale(ProgressTimerPanel, Vector3.one, 0.1f);
			});
			ProgressTimer.text = timerString;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// A rubber animation cut off here would never clear the shared flag, so its completion runs.
		LeanTween.cancel(base.gameObject, true);
		// transientData and playerInfo may be null when Init never ran or returned early.
		if (transientData != null && transientData.subscribedBall != null)
		{
			SubscribeBall(transientData.subscribedBall, false);
		}
		WindowsManager.OnDeviceOrientationWillBeChanged -= OnDeviceOrientationWillBeChanged;
		BoardsController.OnBoardsAppeared -= OnBoardsAppeared;
		if (playerInfo != null)
		{
			playerInfo.OnBonusesChanged -= UpdateCount;
		}
	}
}
