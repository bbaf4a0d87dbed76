/*
 * Runs the in-game HUD. It shows a counting score label, a progress arc with three star markers
 * placed from the star coefficients, target counters, bonus buttons and queued "WOW" popups. Init
 * reads game and player state and places the stars. The actual-size callback then fills in score,
 * stars and targets, and either restores bonus state from a previous window's image or waits for
 * the boards before enabling bonuses. UpdateScore starts a ScoreTick chain rescheduled through
 * Invoke, which shares shownScore, scoreStep and the timing fields. Popup requests go through a
 * queue that each finished phrase advances via OnPhraseHidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;



public class GameInterfaceViewController : ViewController
{
	public UILabel									ScoreLabel;
	/// <summary>
	/// starSprites, starContainers and starParticles are parallel per-star arrays. Init uses index
	/// 2, so starContainers needs at least three entries, and the other two need at least as many
	/// as starContainers.
	/// </summary>
	public UISprite[]								starSprites;
	public UISprite[]								starContainers;
	public ParticleSystem[]							starParticles;
	public TargetsListController					targetCounters;
	public UISprite									ProgressSprite;
	public UITable									targetsTable;
	public UIWidget									targetsPad;
	public UILabel									levelNameLabel;
	public GameObject								bonuses;
	public GameObject								bonusesPanel;
	public UISprite									optionsButton;
	public UIWidget									portraitBonusesContainer;

	/// <summary>
	/// One popup, shown as a sprite (Phrase) or, when Phrase is null, as a Spine skeleton; the
	/// sprite wins when both are set. After Show it hides itself and then reports back through the
	/// given callback.
	/// </summary>
	[Serializable]
	public class WOWPhrase
	{
		public WOWPhraseType		PhraseType;
		public UISprite				Phrase;
		public Spine.Unity.SkeletonAnimation PhraseSkeleton;
		public ParticleSystem		[]effects;

		private Action<WOWPhrase>	onHidden;

		public void Show(Action<WOWPhrase> OnHidden)
		{
			onHidden = OnHidden;
			if (Phrase != null)
			{
				Phrase.gameObject.SetActive(true);
				// The sprite starts transparent, at half size and at the centre, then tweens to
				// full scale with overshoot, to its laid-out position and to full alpha. The end
				// of the 0.5 s fade starts HideAnimation, so hiding begins as soon as it is fully
				// shown.
				Phrase.alpha 							= 0;
				Phrase.transform.localScale				= new Vector3(0.5f, 0.5f, 0.5f);

				Vector3 pos								= Phrase.transform.localPosition;
				Phrase.transform.localPosition 			= Vector3.zero;
				LeanTween.scale(Phrase.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutBack);
				LeanTween.moveLocal(Phrase.gameObject, pos, 0.25f).setEase(LeanTweenType.easeOutSine);
				
				Tweeners.TweenUIWidgetAlpha(Phrase, 1, 0.5f).setOnComplete(HideAnimation);
			}
			else if (PhraseSkeleton != null)
			{
				PhraseSkeleton.gameObject.SetActive(true);
				PhraseSkeleton.skeleton.SetSkin(PhraseSkeleton.initialSkinName);
				PhraseSkeleton.skeleton.SetToSetupPose();
				PhraseSkeleton.state.SetAnimation(0, PhraseSkeleton.initialSkinName + "1", false);
				// Petallific stays up until the main character's hameleon animation ends; every
				// other type hides when its own "1" track completes.
				if (PhraseType == WOWPhraseType.Petallific)
					MPGame.inst.mainCharacter.onCompleteAnimateHameleon            += HideSkeletonAnimation;
				else
					PhraseSkeleton.state.Complete                                  += OnSkeletonAnimationShowComplete;
			}

			for (int i = 0; i < effects.Length; ++i)
				effects[i].Play();
		}

		/// <summary>
		/// Needs the sprite branch. Cancels the show tweens, then after 0.25 s shrinks and fades
		/// over 0.25 s; the fade's end deactivates the sprite, calls onHidden once and clears it.
		/// </summary>
		public void HideAnimation()
		{
			LeanTween.cancel(Phrase.gameObject);
			LeanTween.scale(Phrase.gameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.25f).setDelay(0.25f).setEase(LeanTweenType.easeInBack);

			Tweeners.TweenUIWidgetAlpha(Phrase, 0, 0.25f).setDelay(0.25f)
					.setOnComplete(
					()=>
					{
						Phrase.gameObject.SetActive(false);
						if (onHidden != null)
							onHidden(this);
						onHidden									= null;
					});
		}

		private void OnSkeletonAnimationShowComplete(Spine.TrackEntry trackEntry)
		{
			// Unsubscribes before the hide track starts, because Complete also fires for that
			// track and would otherwise run this handler a second time.
			PhraseSkeleton.state.Complete                                  -= OnSkeletonAnimationShowComplete;
			HideSkeletonAnimation();
		}

		private void HideSkeletonAnimation()
		{
			MPGame.inst.mainCharacter.onCompleteAnimateHameleon            -= HideSkeletonAnimation;
			PhraseSkeleton.state.SetAnimation(0, PhraseSkeleton.initialSkinName + "2", false);
			PhraseSkeleton.state.Complete                                  += OnHideSkeletonAnimationComplete;
		}

		private void OnHideSkeletonAnimationComplete(Spine.TrackEntry trackEntry)
		{
			PhraseSkeleton.state.Complete                                  -= OnHideSkeletonAnimationComplete;
			PhraseSkeleton.gameObject.SetActive(false);
			if (onHidden != null)
				onHidden(this);
		}

		/// <summary>
		/// Starts the fade, which puts the sprite away at its end, or the hide track, but does not
		/// call onHidden, so the queue is not advanced by this path.
		/// </summary>
		public void HideImmediate()
		{
			if (Phrase != null)
			{
				LeanTween.cancel(Phrase.gameObject);
				LeanTween.scale(Phrase.gameObject, new Vector3(0.5f, 0.5f, 0.5f), 0.25f);

				// The cancel above dropped the show's own hide, so the fade deactivates the sprite.
				Tweeners.TweenUIWidgetAlpha(Phrase, 0, 0.25f).setOnComplete(() => Phrase.gameObject.SetActive(false));
			}
			else if (PhraseSkeleton != null && PhraseSkeleton.state != null)
				PhraseSkeleton.state.SetAnimation(0, PhraseSkeleton.initialSkinName + "2", false);
		}

		public bool IsPhraseActive()
		{
			if (Phrase != null)
				return Phrase.gameObject.activeInHierarchy;
			else if (PhraseSkeleton != null)
				return PhraseSkeleton.gameObject.activeInHierarchy;

			return false;
		}
	}

	public 	WOWPhrase[]								wowPhrases;
	public  UIWidget								targetsSize;

	/// <summary>
	/// The number currently on the label; it trails MPGame.inst.score while a count runs and equals
	/// it once ScoreTick catches up.
	/// </summary>
	private int										shownScore									= 0;
	private int 									scoreStep 									= ScoreStepDefault;
	private const int								ScoreStepDefault							= 3;
	private const float 							ScoreTickLength								= 0.03f;
	private const float								ScoreMaxLength								= 1.8f;
	private float									scoreTickStartTime							= -1;
	/// <summary>
	/// True while a ScoreTick Invoke chain is pending, so UpdateScore does not start a second
	/// chain.
	/// </summary>
	private bool									isScoreTicking								= false;

	private SoundObject.SoundObjectReference		scoreSound									= SoundObject.SoundObjectReference.Empty;

	/// <summary>
	/// Fill amounts of ProgressSprite at zero score and at the three-star score, set by Init from
	/// the star angles.
	/// </summary>
	private float									progressFrom								= 0;
	private float									progressTo									= 1;

	private PlayerInfoModel							player;

	protected Timer									laserTimer;

	public event Action								OnHideBonusTime;

	public enum WOWPhraseType
	{
		None,
		Flowerful,
		Petallific,
	}
	protected Queue<WOWPhraseType>					phrasesQueue = new Queue<WOWPhraseType>();

	protected BonusExecutor[]						executors;
	/// <summary>
	/// Filled in Init by indexer, so when two executors share a bonus type the later one wins here,
	/// while GetExecutor returns the first.
	/// </summary>
	public Dictionary<BonusType, BonusExecutor>		ExecutorsDictionary = new Dictionary<BonusType, BonusExecutor>();

	/// <summary>
	/// Данные экземпляра для того, что бы можно было взять изображение с предыдущего окна
	/// </summary>
	public class GameInterfaceViewTransientData : ViewTransientData
	{
		Dictionary<BonusType, BonusExecutor.TransientData>		bonuses = new Dictionary<BonusType, BonusExecutor.TransientData>();

		public GameInterfaceViewTransientData(ViewController src) : base(src, new GameInterfaceEventsImage(src))
		{
		}

		public override void TakeImage(ViewController src)
		{
			var srcView = src as GameInterfaceViewController;
			// Each non-None bonus type must belong to at most one executor, since Dictionary.Add
			// throws on a duplicate key.
			for (int i = 0; i < srcView.executors.Length; i++)
			if (srcView.executors[i].bonusType != BonusType.None)
				bonuses.Add (srcView.executors [i].bonusType, srcView.executors [i].CurrentTransientData);
		}

		public override void RestoreImage(ViewController dst)
		{
			var resView					= dst as GameInterfaceViewController;

			// Every executor whose type matches a saved entry receives that entry's state;
			// executors of type None are skipped.
			foreach (var bonus in bonuses)
			for (int i = 0; i < resView.executors.Length; i++)
			if (bonus.Key == resView.executors[i].bonusType && resView.executors[i].bonusType != BonusType.None)
				resView.executors[i].CurrentTransientData = bonus.Value;
		}
	}

	/// <summary>
	/// Событие для того, что бы можно было взять изображение с предыдущего окна
	/// </summary>
	public class GameInterfaceEventsImage : ViewController.EventsImage
	{
		protected event Action						OnHideBonusTime;

		public GameInterfaceEventsImage(ViewController src) : base(src)
		{
		}

		public override void TakeImage(ViewController src)
		{
			base.TakeImage(src);

			var srcView								= src as GameInterfaceViewController;
			// Copies the current subscriber list, which RestoreImage hands to the new view.
			OnHideBonusTime							= srcView.OnHideBonusTime;
		}

		public override void RestoreImage(ViewController dst)
		{
			base.RestoreImage(dst);

			var resView								= dst as GameInterfaceViewController;
			resView.OnHideBonusTime					= OnHideBonusTime;
		}
	}

	public override void Init()
	{
		base.Init();

		shownScore									= MPGame.inst.score;
		player										= PlayerController.Instance.PlayerInfo;
		// Кароч, каждый звездный контейнер в диапазоне от 0 до 360 градусов. Случается, что звезды сходятся в одной точке, поэтому левая контроллируемая область этого диапазона находится не в начале 
		// 1 звезды, а относительно разницы углов центрального контейнера и второго слева минус эта разница минус в градусах, прикинь как написано....
		float angle3								= Vector3.Angle (starContainers [2].transform.localPosition, new Vector3 (starContainers [2].transform.localPosition.x, 0, 0));
		float angle1								= angle3 - Vector3.Angle (starContainers [0].transform.localPosition, starContainers [2].transform.localPosition);
		float absAngle								= Mathf.Abs (angle1) / 180;

		// The two angles become fill amounts measured from 270 degrees; for example, angle3 = 30
		// gives (270 + 30) / 360 ≈ 0.83.
		progressTo									= (270 + angle3) / 360;
		progressFrom								= (270 + angle1) / 360;

		// Stars 1 and 2 are placed by their coefficient as a share of Star3Coeff. A share of 1
		// gives angle 0 and a share of 0 gives -π·absAngle; with absAngle 0.5 and a share of 0.5
		// the angle is (-π + π/2)·0.5 = -π/4.
		angle1										= (-Mathf.PI + Mathf.PI * (MPGame.inst.Star1Coeff / MPGame.inst.Star3Coeff)) * absAngle;
		float angle2								= (-Mathf.PI + Mathf.PI * (MPGame.inst.Star2Coeff / MPGame.inst.Star3Coeff)) * absAngle;
		angle3										= angle3 * Mathf.Deg2Rad;

		float starRadius							= starContainers[2].transform.localPosition.magnitude;
		starContainers[0].transform.localPosition	= new Vector2(Mathf.Cos(angle1), Mathf.Sin(angle1)) * starRadius;
		starContainers[1].transform.localPosition	= new Vector2(Mathf.Cos(angle2), Mathf.Sin(angle2)) * starRadius;
		starContainers[2].transform.localPosition	= new Vector2(Mathf.Cos(angle3), Mathf.Sin(angle3)) * starRadius;
		
		for (int i = 0; i < starContainers.Length; ++i)
		{
			starSprites[i].transform.position		= starContainers[i].transform.position;
			starParticles[i].transform.position		= starContainers[i].transform.position;

			starContainers[i].MakePixelPerfect		();
			starSprites[i].MakePixelPerfect			();
		}

		if (player.CurrentLevelNumber>0)
			levelNameLabel.text 					= string.Format(LocalizationManager.GetLocalizedString("ID_Text_Window_Caption_Level", true), player.CurrentLevelNumber);
		else
			levelNameLabel.text						= player.LevelFileName;

		executors									= bonuses.GetComponentsInChildren<BonusExecutor>(true);

		for (int i = 0; i < executors.Length; i++)
			ExecutorsDictionary[executors[i].bonusType]				= executors[i];
		
		// The options button is visible only once the Welcome tutorial is complete.
		ShowOptions(TutorialController.GetByName("Welcome").Complete);

		OnActualSizeInit							+= GameInterfaceViewController_OnActualSizeInit;
		LevelsManager.OnLevelStartEnding			+= OnLevelStartEnding;
	}

    public override ViewTransientData GetTransientData()
    {
		return new GameInterfaceViewTransientData(this);
    }

	public override void OnBackButton()
	{
		// Once a move has been made and lives are not infinite, leaving asks for confirmation, but
		// only while the options collider is enabled. During bonus time the back button therefore
		// does nothing; otherwise the game exits at once.
		if (MPGame.inst.actionWasDone && !PlayerController.Instance.PlayerInfo.IsInfiniteLives)
		{
			if (optionsButton.GetComponent<BoxCollider>().enabled)
				InstancesManager.WindowsManager.CreateWindow(new ExitLevelStarter()).View.Show();
		}
		else
			MPGame.inst.ExitGame();
	}

	private void OnLevelStartEnding()
	{
		LevelsManager.OnLevelStartEnding			-= OnLevelStartEnding;
		// Stops the pending score tick when the level start ends, and ends the count as its last
		// tick would: the count sound stops and a later score change starts a new count.
		CancelInvoke								("ScoreTick");
		if (scoreSound.IsAlive)
			scoreSound.Reference.Stop				(1.5f);
		scoreTickStartTime							= -1;
		isScoreTicking								= false;
	}

	private void GameInterfaceViewController_OnActualSizeInit(ViewController obj)
	{
		OnActualSizeInit							-= GameInterfaceViewController_OnActualSizeInit;

		UpdateScoreImmediate						();
		UpdateStarsCountImmediate					();
		InitTargetCounters							();

		// The previous view's bonus state is restored before the executors' Init runs; without an
		// image, the bonuses stay disabled until the boards appear.
		if (transientData != null)
			transientData.RestoreImage				(this);
		else
			BoardsController.OnBoardsAppeared		+= OnBoardsAppeared;

		for (int i = 0; i < executors.Length; i++)
		{
			executors[i].Init						();
		}

		if (transientData == null)
			DisableBonuses							();

		// First bonus animation comes 50 to 70 seconds from now; AnimateBonuses then reschedules
		// itself, and each executor starts 0.1 s after the previous one.
		Invoke										("AnimateBonuses", Randomizer.GetRandValue(50f, 70f));

		if (InstancesManager.WindowsManager.CurrentOrientation != WindowsManager.DeviceScreenOrientation.Portrait)
		{
			targetsSize.height						= (int)targetsTable.transform.CalculateRelativeWidgetBounds().size.y;
		}

		targetCounters.MakePixelPerfect				();
		
		if (InstancesManager.WindowsManager.CurrentOrientation == WindowsManager.DeviceScreenOrientation.Portrait)
		{
			PositionBonuses							();
			targetsSize.ResetAndUpdateAnchors		();
		}

		ResetAndUpdateAnchors						();
	}

	private void OnBoardsAppeared()
	{
		BoardsController.OnBoardsAppeared			-= OnBoardsAppeared;
		EnableBonuses								();
	}

	private void AnimateBonuses()
	{
		for (int i = 0; i < executors.Length; i++)
			executors[i].AnimateScale				(i * 0.1f);

		Invoke										("AnimateBonuses", Randomizer.GetRandValue(50f, 70f));
	}

	private void InitTargetCounters()
	{
		targetCounters.Init							(MPGame.inst.targets);
		targetCounters.UpdateCountersImmediate		();
	}

	public void UpdateTargetCounters()
	{
		targetCounters.UpdateCounters				();
	}

	private void PositionBonuses()
	{
		// Spreads the executors evenly from the container's left edge to its right edge. With
		// width 400 and five executors, step = 100 and x runs from centre - 200 to centre + 200;
		// integer division drops any remainder.
		int step									= portraitBonusesContainer.width / (executors.Length - 1);
		for (int i = 0; i < executors.Length; i++)
			executors[i].transform.localPosition	= new Vector3(portraitBonusesContainer.transform.localPosition.x - portraitBonusesContainer.width / 2 + step * i, executors[i].transform.localPosition.y, executors[i].transform.localPosition.z);
	}

	public BonusExecutor GetExecutor(BonusType type)
	{
		for (int i = 0; i < executors.Length; i++)
			if (executors[i].bonusType == type)
				return executors[i];

		return null;
	}

	#region events

	public void OnPauseButtonClicked()
	{
		InstancesManager.WindowsManager.CreateWindow(new OptionsWindowStarter()).View.Show();
	}

	public void UpdateScore()
	{
		if (shownScore < MPGame.inst.score)
		{
			if (scoreTickStartTime == -1)
				scoreTickStartTime					= Time.realtimeSinceStartup;

			float time								= Mathf.Clamp(Time.realtimeSinceStartup - scoreTickStartTime, 0, 1.5999999f);

			int difference							= MPGame.inst.score - shownScore;
			// Spreads the remaining difference over the ticks left before ScoreMaxLength. Elapsed
			// time is capped just under 1.6 s, so about 6.7 ticks always remain. For example, 600
			// points at time 0 give 600 / 60 = 10 per tick, and 100 points at 1.5 s give 100 / 10
			// = 10 per tick. Recomputing on every call speeds up a running count.
			scoreStep								= (int)(difference / ((((ScoreMaxLength) - time) / ScoreTickLength)));
			// A difference smaller than the tick count gives 0, so the step is raised to 1.
			scoreStep								= scoreStep > 0 ? scoreStep : 1;

			if (!isScoreTicking)
			{
				if (!scoreSound.IsAlive)
					scoreSound						= InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "point_count_" + Mathf.Clamp(MPGame.inst.seriesCount + 1, 1, 3));

				ScoreTick							();
			}
		}
		UpdateProgressSprite						();
	}

	public void UpdateScoreImmediate()
	{
		ScoreLabel.text								= GetScoreString(MPGame.inst.score);
		UpdateProgressSprite						();
	}

	protected void UpdateProgressSprite()
	{
		// Fill runs linearly from progressFrom at zero score to progressTo at levelNormalScore ×
		// Star3Coeff; with bounds 0.7 and 0.95 and half that score, the fill is 0.825.
		ProgressSprite.fillAmount					= progressFrom + (progressTo - progressFrom) * (MPGame.inst.score / (MPGame.inst.levelNormalScore * MPGame.inst.Star3Coeff));
	}

	private void ScoreTick()
	{
		if (shownScore < MPGame.inst.score)
		{
			shownScore                          = Mathf.Min(shownScore + scoreStep, MPGame.inst.score);

			ScoreLabel.text						= GetScoreString(shownScore);
			Invoke("ScoreTick", ScoreTickLength);
			isScoreTicking						= true;
		}
		else
		{
			// Reached once the label has caught up: the count sound fades out and the fields
			// return to idle, so the next score change starts a new count.
			if (scoreSound.IsAlive)
			{
				scoreSound.Reference.Stop			(1.5f);
				scoreSound							= SoundObject.SoundObjectReference.Empty;
			}

			scoreTickStartTime					= -1;
			isScoreTicking						= false;
		}
	}

	/// <summary>
	/// Pads to at least four digits: 7 gives "0007", 42 gives "0042", and 12345 stays as it is.
	/// </summary>
	private string GetScoreString(int score)
	{
		var scoreText										= score.ToString();
		if (scoreText.Length >= 4)
			return scoreText;
		
		switch (scoreText.Length)
		{
			case 3:
                scoreText								= "0" + scoreText;
				break;
			case 2:
                scoreText								= "00" + scoreText;
				break;
			case 1:
                scoreText                              = "000" + scoreText;
                break;
		}

		return scoreText;
	}

	protected void UpdateStarsCountImmediate()
	{
		// Only makes the earned stars fully opaque; it does not dim the others.
		for (int i = 0; i < MPGame.inst.starsCount; ++i)
		{
			var star								= starSprites[i];

			star.alpha								= 1f;
		}
	}

	public void UpdateStarsCount()
	{
		// Animates the newest star, at index starsCount - 1, so starsCount must be at least 1. The
		// star fades in from 0 and shrinks from 8 times to normal size.
		var star									= starSprites[MPGame.inst.starsCount - 1];
		Tweeners.TweenUIWidgetAlpha(star, 0, 1, 0.5f).setEase(LeanTweenType.easeInExpo);

		star.transform.localScale					= Vector3.one * 8f;
		LeanTween.scale(star.gameObject, Vector3.one, 0.7f).setEase(LeanTweenType.easeInExpo);
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "star_complete");

		StartCoroutine(ShowStarEffect(starParticles[MPGame.inst.starsCount - 1]));
	}

	private IEnumerator ShowStarEffect(ParticleSystem effect)
	{
		effect.Play();
		yield return new WaitForSeconds(5);
		// The particle object is destroyed 5 seconds after it starts playing.
		Destroy(effect.gameObject);
	}

	public void StartBonusTime()
	{
		var bonusTime = InstancesManager.WindowsManager.CreateWindow<MagicTimeSplashViewController>(new MagicTimeSplashStarter());
		bonusTime.View.Show();

		// Pending popups are dropped and shown ones are hidden without advancing the queue; the
		// options collider stays disabled until StopFlowerRain enables it.
		phrasesQueue.Clear();
		for (int i = 0; i < wowPhrases.Length; ++i)
		if (wowPhrases[i].IsPhraseActive())
			wowPhrases[i].HideImmediate();

		EnableOptions(false);
	}

	public void HideBonusTime()
	{
		if (MagicTimeSplashViewController.Instance == null)
			return;
		MagicTimeSplashViewController.Instance.Close();

		if (OnHideBonusTime != null)
			OnHideBonusTime();
	}

	public void StartFlowerRain()
	{
		DisableBonuses();
	}

	public void StopFlowerRain()
	{
		EnableOptions(true);
	}

	public void ThrowStar(int id, Action onComplete)
	{
		// A temporary copy of the star sprite, one depth above it, grows to 8 times its size over
		// 0.7 s and fades out after 0.5 s; the end of the scale destroys it and calls onComplete.
		UISprite star								= NGUITools.AddSprite(starSprites[id].gameObject, starSprites[id].atlas, "Star_complete");
		star.SetDimensions							(starSprites[id].width, starSprites[id].height);
		star.transform.localPosition				= Vector3.zero;
		star.depth									= starSprites[id].depth + 1;
		star.alpha									= 1;

		Tweeners.TweenUIWidgetAlpha(star, 0, 0.2f).setDelay(0.5f);
		LeanTween.scale(star.gameObject, new Vector3(8, 8, 8), 0.7f).setEase(LeanTweenType.easeInExpo).setOnComplete(() =>
		{
			Destroy								(star.gameObject);
			if (onComplete != null)
				onComplete							();
		});

		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "star_complete");
	}

	public void DisableBonuses()
	{
		for (int i = 0; i < executors.Length; i++)
            executors[i].Disable();
	}

	public void EnableBonuses()
	{
		for (int i = 0; i < executors.Length; i++)
			executors[i].Enable();
	}

	public void ShowWOWPhrase(WOWPhraseType phrase)
	{
		// OnPhraseHidden runs at once, so the oldest pending type is taken right away, and any
		// other phrase on screen is cut short by HideImmediate instead of being waited for.
		phrasesQueue.Enqueue(phrase);
		OnPhraseHidden(null);
	}

	private void OnPhraseHidden(WOWPhrase phrase)
	{
		if (phrasesQueue.Count == 0)
			return;

		var phraseType									= phrasesQueue.Dequeue();
		for (int i = 0; i < wowPhrases.Length; ++i)
		if (wowPhrases[i].PhraseType == phraseType)
		{
		    // A type already on screen is not restarted, and its dequeued request is dropped.
		    if (!wowPhrases [i].IsPhraseActive())
		        wowPhrases [i].Show(OnPhraseHidden);
		}
		else
			wowPhrases[i].HideImmediate();
	}

	public TargetCounter GetCounter(int flowerID)
	{
		return targetCounters.GetCounter			(flowerID);
	}

	public bool ScoreAnimationComplete()
	{
		return shownScore == MPGame.inst.score;
	}

	public bool CanBuyBonus(BonusType type)
	{
		for (int i = 0; i < executors.Length; i++)
			if (executors [i].bonusType == type)
				return true;


		return false;
	}

	public void ShowOptions(bool show)
	{
		optionsButton.gameObject.SetActive					(show);
	}

	public void EnableOptions(bool enabled)
	{
		optionsButton.GetComponent<BoxCollider>().enabled	= enabled;
	}


	/// <summary>
	/// Обработка нажатия кнопки cheats
	/// </summary>
	public void OnGameCheatsClicked()
	{
	}

	#endregion

	protected override void OnDestroy()
	{
		base.OnDestroy									();
		
		// Clears subscribers and leaves the static events so they stop calling this destroyed
		// view.
		OnHideBonusTime									= null;

		BoardsController.OnBoardsAppeared				-= OnBoardsAppeared;
		LevelsManager.OnLevelStartEnding				-= OnLevelStartEnding;
	}
}
