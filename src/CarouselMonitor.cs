/*
 * Follows the board's constant rotation, which the Carousel bonus starts. While the board rotates,
 * it holds the "CarouselTimer" timer. Each frame, it drives the Carousel executor's progress fill
 * and countdown label, and it enables its own collider. When rotation stops, it hides the progress
 * sprite and raises OnFinished, which BonusExecutor uses to end the timed bonus. Ending the level
 * stops a running timer. The static instance is set in Awake and cleared in OnDestroy.
 */
using System;
using UnityEngine;

public class CarouselMonitor : MonoBehaviourEx
{
	public UIButton bonusButton;

	private Timer timer;

	public static CarouselMonitor instance = null;

	public event Action OnFinished;

	protected override void Awake()
	{
		base.Awake();
		Board.Main.OnStartRotateConstantly += OnStartRotateConstantly;
		Board.Main.OnStopRotateConstantly += OnStopRotateConstantly;
		bonusButton.GetComponent<BonusExecutor>().OnBonusEnabled += OnRotateChanged;
		bonusButton.GetComponent<BonusExecutor>().OnBonusExecuted += OnRotateChanged;
		OnRotateChanged();
		WindowsManager.OnDeviceOrientationChanged += OnDeviceOrientationChanged;
		LevelsManager.OnLevelEnding += OnLevelEnding;
		instance = this;
	}

	private void OnDeviceOrientationChanged()
	{
		// The timer is fetched again after an orientation change if rotation is still on.
		if (Board.Main.ConstantlyRotated)
		{
			OnStartRotateConstantly();
		}
	}

	private void OnStopRotateConstantly()
	{
		BonusExecutor executor = MPGame.GameInterface.GetExecutor(BonusType.Carousel);
		if (executor != null && executor.ProgresSprite != null)
		{
			executor.ProgresSprite.gameObject.SetActive(false);
		}
		if (this.OnFinished != null)
		{
			this.OnFinished();
		}
		timer = null;
		OnRotateChanged();
	}

	private void OnStartRotateConstantly()
	{
		timer = BaseGameController.Instance.GetTimer("CarouselTimer");
		OnRotateChanged();
	}

	private void OnRotateChanged()
	{
		if (!bonusButton.GetComponent<BonusExecutor>().IsBonuseDisabled)
		{
			// The collider is on only while a timer runs, and is left alone while the executor is
			// disabled; hover over it is forwarded to the executor.
			GetComponent<Collider>().enabled = (timer != null);
		}
	}

	private void OnHover(bool isOver)
	{
		if (bonusButton != null)
		{
			bonusButton.GetComponent<BonusExecutor>().OnHover(isOver);
		}
	}

	private void Update()
	{
		if (timer == null)
		{
			return;
		}
		float remainingTimeSec = timer.RemainingTimeSec;
		BonusExecutor executor = MPGame.GameInterface.GetExecutor(BonusType.Carousel);
		if (executor != null && executor.ProgresSprite != null)
		{
			executor.ProgresSprite.gameObject.SetActive(true);
			// The fill is the remaining share of the duration, so 5 of 20 seconds gives 0.25.
			executor.ProgresSprite.fillAmount = remainingTimeSec / PlayerController.Instance.PlayerInfo.Settings.CarouselDurationTime;
			executor.UpdateTimer(timer.GetRemainingTimeString());
		}
	}

	private void OnLevelEnding()
	{
		LevelsManager.OnLevelEnding -= OnLevelEnding;
		if (timer != null && !timer.IsFinished)
		{
			timer.Stop(false);
		}
	}

	protected override void OnDestroy()
	{
		instance = null;
		base.OnDestroy();
		this.OnFinished = null;
		WindowsManager.OnDeviceOrientationChanged -= OnDeviceOrientationChanged;
		LevelsManager.OnLevelEnding -= OnLevelEnding;
		if (Board.Main != null)
		{
			Board.Main.OnStartRotateConstantly -= OnStartRotateConstantly;
			Board.Main.OnStopRotateConstantly -= OnStopRotateConstantly;
		}
	}
}
