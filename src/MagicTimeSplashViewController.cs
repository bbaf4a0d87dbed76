/*
 * Runs a splash view whose text, background and decoration sprites start invisible at half scale,
 * then fade and scale in with staggered delays once the window has been shown. The splash is
 * hidden through the game interface 1.5 seconds after Show, or at once on click after its running
 * tweens are cancelled. A static field points to the live instance from Init until destruction.
 */
using UnityEngine;

public class MagicTimeSplashViewController : ViewController
{
	protected static MagicTimeSplashViewController instance = null;

	public UISprite text;

	public UISprite back;

	public UISprite decor;

	public MagicTimeSplashViewController()
	{
	}

	public static MagicTimeSplashViewController Instance
	{
		get
		{
			return MagicTimeSplashViewController.instance;
		}
	}

	public override void Init()
	{
		base.Init();
		this.ProcessBackButton = false;
		MagicTimeSplashViewController.instance = this;
		this.text.alpha = 0f;
		this.back.alpha = 0f;
		this.decor.alpha = 0f;
		this.text.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		this.back.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		this.decor.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		// The animations wait for the window-shown event, so they grow from the transparent,
		// half-size state set above.
		this.OnWindowWasShown += MagicTimeSplashViewController_OnWindowWasShown;
	}

	public override void Show()
	{
		base.Show();
		// This timer counts from Show, not from the end of the tweens started on the shown event.
		this.Invoke("HideBonusTime", 1.5f);
	}

	private void MagicTimeSplashViewController_OnWindowWasShown(ViewController obj)
	{
		Tweeners.TweenUIWidgetAlpha(this.text, 1f, 0.5f);
		LeanTween.scale(this.text.gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutBounce);
		Tweeners.TweenUIWidgetAlpha(this.back, 1f, 0.5f).setDelay(0.25f);
		LeanTween.scale(this.back.gameObject, Vector3.one, 1f).setEase(LeanTweenType.easeOutExpo).setDelay(0.25f);
		Tweeners.TweenUIWidgetAlpha(this.decor, 1f, 0.5f).setDelay(0.4f);
		// Once the decoration reaches full size, it pulses down to 95% and back; its z scale stays
		// at 1.
		LeanTween.scale(this.decor.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutSine).setDelay(0.4f).setOnComplete(delegate
		{
			LeanTween.scale(this.decor.gameObject, new Vector3(0.95f, 0.95f, 1f), 0.3f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong().setRepeat(3);
		});
	}

	private void HideBonusTime()
	{
		MPGame.GameInterface.HideBonusTime();
	}

	public void OnClick()
	{
		// Running tweens on the three sprites are stopped before the splash is hidden.
		LeanTween.cancel(this.text.gameObject);
		LeanTween.cancel(this.back.gameObject);
		LeanTween.cancel(this.decor.gameObject);
		this.HideBonusTime();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Clearing the static field keeps Instance from returning a destroyed view.
		MagicTimeSplashViewController.instance = null;
	}
}
