/*
 * Achievement pop-up that hides itself 10 seconds after Init through a LeanTween delayed call,
 * then fades out over 0.5 s and raises OnPadHidden with its GameObject. When a level start begins,
 * the delay is paused and kept through a LeanTween clear-all. It resumes once the next level is
 * loaded and its fade is hidden. Each level handler removes itself after its first call.
 */
using UnityEngine;
using System;

public class CollectionPad : MonoBehaviourEx {
	public event System.Action<GameObject> OnPadHidden;
	
	public UIWidget border;
	public UISprite sprite;
	public UILabel description;

	private LTDescr delayedHide;

	public void Init(AchieveBaseData achieveData)
	{
		sprite.spriteName = achieveData.Settings.SpriteName;
		description.text = achieveData.Settings.GetAchieveDescription();
		delayedHide = LeanTween.delayedCall(gameObject, 10, Hide);
		LevelsManager.OnLevelStartEnding += OnLevelStartEnding;
		LevelsManager.OnLevelLoadedAndFadeWasHidden += OnLevelLoadedAndFadeWasHidden;
	}

	private void OnLevelLoadedAndFadeWasHidden()
	{
		LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
		if (delayedHide != null)
		{
			delayedHide.resume();
		}
	}
	
	private void OnLevelStartEnding()
	{
		LevelsManager.OnLevelStartEnding -= OnLevelStartEnding;
		if (delayedHide != null)
		{
			delayedHide.pause();
			// Keeps the paused call alive through a tween clear-all during level loading.
			delayedHide.setDontDestroyOnClearAll(true);
		}
	}

	public void Hide()
	{
		// Cleared so the level handlers no longer pause or resume a call that has already fired.
		delayedHide = null;
		Tweeners.TweenUIWidgetAlpha(UIWidget, 1, 0, 0.5f).setOnComplete( ()=> {
			if (OnPadHidden != null)
				OnPadHidden(gameObject);
		});
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		LevelsManager.OnLevelStartEnding -= OnLevelStartEnding;			
		LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;	
		// Drops listeners so nothing is told about a pad that no longer exists.
		OnPadHidden = null;
	}
}
