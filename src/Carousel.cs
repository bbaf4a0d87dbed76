/*
 * Picking up this bonus shows a carousel notification. As that window is about to appear, the main
 * board starts rotating constantly and the ball is destroyed. If the settings give a positive
 * duration, a timer stops the rotation when it finishes. While the timer runs, a game pause or a
 * newly created window pauses both the timer and the rotation. The first such window is followed
 * until it closes, and then both resume. A level ending or a finished timer removes every
 * subscription.
 */
using UnityEngine;

public class Carousel : BonusBall
{
	/// <summary>
	/// Set only while a timed rotation runs; cleared in DeInitCarouselTimer.
	/// </summary>
	private Timer timer;

	/// <summary>
	/// True while the close of one window is being followed, so that only this window gets
	/// OnUnpauseByWindowClose.
	/// </summary>
	private bool isFirstWindowOpen;

	/// <summary>
	/// While true, game pause events are ignored, so an unpause cannot restart rotation under an
	/// open window.
	/// </summary>
	private bool isAnyWindowOpen;

	public override void GetBonus()
	{
		base.GetBonus();
		immediate = true;
		immediateDestroy = false;
	}

	protected override void ExecuteBonusImmediateImpl()
	{
		ShowCarouselNotification();
	}

	protected void ShowCarouselNotification()
	{
		MessagesController.Instance.OnWindowWillBeShown += Instance_OnWindowWillBeShown;
		MessagesController.Instance.ShowMessage(new CarouselNotificationStarter());
	}

	private void Instance_OnWindowWillBeShown(ViewController obj)
	{
		if (obj is CarouselNotificationViewController)
		{
			MessagesController.Instance.OnWindowWillBeShown -= Instance_OnWindowWillBeShown;
			// Rotation starts as the notification is about to be shown, not after it closes.
			ExecuteCarousel();
		}
	}

	protected void ExecuteCarousel()
	{
		float carouselDurationTime = PlayerController.Instance.PlayerInfo.Settings.CarouselDurationTime;
		// With a duration of zero or less, no timer is created and nothing here stops the
		// rotation.
		if (carouselDurationTime > 0f)
		{
			timer = new Timer("CarouselTimer", carouselDurationTime);
			timer.OnTimerFinished += OnTimerFinished;
			timer.DontSave = true;
			timer.Start();
			isFirstWindowOpen = (isAnyWindowOpen = false);
			InstancesManager.OnPause += OnPauseByGamePause;
			InstancesManager.WindowsManager.OnWindowCreated += OnWindowCreated;
			LevelsManager.OnLevelEnding += DeInitCarouselTimer;
		}
		Board.Main.StartRotateConstantly();
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "rotate_figure", new object[0]);
		Destroy();
	}

	private void DeInitCarouselTimer()
	{
		InstancesManager.OnPause -= OnPauseByGamePause;
		InstancesManager.WindowsManager.OnWindowCreated -= OnWindowCreated;
		// Undoes every subscription made in ExecuteCarousel, whether the timer finished or the
		// level is ending.
		LevelsManager.OnLevelEnding -= DeInitCarouselTimer;
		if (timer != null)
		{
			if (!timer.IsFinished)
			{
				// Stop is called only on a timer that has not already finished.
				timer.Stop(false);
			}
			timer = null;
		}
	}

	private void OnTimerFinished(Timer t)
	{
		DeInitCarouselTimer();
		// The main board may be gone or may have stopped rotating by the time the timer ends.
		if (Board.Main != null && Board.Main.ConstantlyRotated)
		{
			Board.Main.StopRotateConstantly();
		}
	}

	private void OnPauseByGamePause(bool pause)
	{
		if (!isAnyWindowOpen)
		{
			Board.Main.PauseRotateConstantly(pause);
			if (pause)
			{
				timer.Pause();
			}
			else
			{
				timer.UnPause();
			}
		}
	}

	private void OnUnpauseByWindowClose(ViewController window)
	{
		window.OnWindowClosed -= OnUnpauseByWindowClose;
		// A window that outlives the timer (one left open when the level ended) has nothing
		// to unpause, and no later window is followed.
		if (timer == null)
		{
			return;
		}
		// Resubscribed because OnWindowCreated removes itself on each call.
		InstancesManager.WindowsManager.OnWindowCreated += OnWindowCreated;
		isAnyWindowOpen = false;
		isFirstWindowOpen = false;
		timer.UnPause();
		Board.Main.PauseRotateConstantly(false);
	}

	public void OnWindowCreated(ViewController window)
	{
		// Removes itself at once, so no further windows are tracked until the followed window
		// closes and OnUnpauseByWindowClose resubscribes.
		InstancesManager.WindowsManager.OnWindowCreated -= OnWindowCreated;
		isAnyWindowOpen = true;
		if (!isFirstWindowOpen)
		{
			isFirstWindowOpen = true;
			window.OnWindowClosed += OnUnpauseByWindowClose;
		}
		timer.Pause();
		Board.Main.PauseRotateConstantly(true);
	}
}
