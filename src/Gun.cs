/*
 * Runs the player's launcher: a current ball sits on one mount, an optional next ball on a second
 * mount, and a displaced next ball can be held hidden in previousBall. Firing, dropping and
 * swapping each start a Spine rabbit animation, and each Complete handler detaches itself and then
 * carries the reload on. For example, Shoot leads to OnShootComplete, then to Load,
 * CompleteLoadProcess or FinishLoadProcess, which promote the next ball and grow a new one. The
 * isReady, isSwapping, isSwappingAlpha and isDropping flags decide when Shoot may fire. Flower
 * rain speeds up the animations and shoots by itself after every reload.
 */
using UnityEngine;
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Gun : MonoBehaviourEx
{

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened gun.
	/// </summary>
	public static Gun inst;

	public static readonly float maxGunAngle = 80;

	/// <summary>
	/// Local z offsets given to balls on the current and next mounts.
	/// </summary>
	public static readonly float shellZOffset = -5f;
	public static readonly float nextShellZOffset = -5f;

	public enum TouchSector
	{
		NotInit,
		Above,
		Under
	}

	public Transform gunTransform;
	public Transform shellMountPoint;
	public Transform nextShellMountPoint;
	public InputSink swapBallsInputSink;
	public Spine.Unity.SkeletonAnimation rabbit;
	public tk2dSprite swapSprite;
	public tk2dSprite flowerRainShine;
	public BadassGuy badass;
	public ParticleSystem stench;

	protected bool stenchOn;

	public ParticleSystem stenchShowing;
	public tk2dTextMesh ammoCounter;
	public tk2dSprite ammoCounterShine;

	[NonSerialized]
	public bool IsEnabled = false;
	[NonSerialized]
	public bool BlockNextBallLoad = false;
	[NonSerialized]
	public Ball shell;
	[NonSerialized]
	public Ball nextShell;
	[NonSerialized]
	public GameObject shellMountPointPersistent;

	public float shootTime = 0.25f;

	/// <summary>
	/// Starts at infinity so the first SetRotation with any finite angle counts as a change and
	/// raises OnRotate.
	/// </summary>
	private float prevAngle = float.PositiveInfinity;
	private bool isReady = false;
	private bool isTouchInInitSector = true;
	private bool swapMode = false;
	/// <summary>
	/// Divides the next-ball grow time and multiplies the rabbit animation time scale;
	/// StartFlowerRain sets it to 4.
	/// </summary>
	private float speedCoeff = 1f;
	private float ballSpeedCoeff = 1f;
	/// <summary>
	/// True while the swap input sink is pressed; ShowTracers does nothing meanwhile.
	/// </summary>
	private bool onTouchFocused = false;
	private bool flowerRainStarted = false;
	private bool swappingDisabled = false;
	private SoundObject.SoundObjectReference flowerRainMusic = SoundObject.SoundObjectReference.Empty;
	private bool castingStenchSpell = false;
	private bool isDropping = false;
	/// <summary>
	/// isSwapping covers the animated swap and isSwappingAlpha covers the bonus fade swap; both
	/// make Shoot return early.
	/// </summary>
	private bool isSwapping = false;
	private bool isSwappingAlpha = false;
	/// <summary>
	/// A next ball moved aside by LoadBall or LoadNextBall; it is parented to the scene layer and
	/// deactivated until GrowNextShell or SwapBallsAlpha puts it back on the next mount.
	/// </summary>
	private Ball previousBall = null;
	/// <summary>
	/// Static, so shared across gun instances; holds Timer.CurSystemTime from Sleep, and 0 means no
	/// sleep is being timed.
	/// </summary>
	protected static long achieveSealTimer;
	protected static bool achieveSealTimerStarted;
	private bool useBubbles;
	private bool warningShowed = false;
	private bool glassesWearing = false;

	public event Action OnRotate;
	public event Action<Ball> OnShoot;
	public event Action OnShellLoaded;
	public event Action OnDrop;
	public event Action OnPreShoot;
	public event Action OnSwap;

	public bool IsSwapMode
	{
		get
		{
			return swapMode;
		}
	}

	public bool IsTouchInInitSector
	{
		get
		{
			return isTouchInInitSector;
		}
		set
		{
			// Acts only on a real change, so setting the same value again does not show or hide
			// the tracers a second time.
			if (isTouchInInitSector != value)
			{
				isTouchInInitSector = value;
				if (isTouchInInitSector)
				{
					ShowTracers();
				}
				else
				{
					HideTracers(false);
				}
			}
		}
	}

	public bool IsReady
	{
		get
		{
			return isReady;
		}
	}

	public bool SwappingDisabled
	{
		get
		{
			return swappingDisabled;
		}
		set
		{
			swappingDisabled = value;
		}
	}

	public bool UseBubbles
	{
		get
		{
			return useBubbles;
		}
	}

	public float CurRotationAngle
	{
		get
		{
			// Unity reports this in the 0 to 360 range; MakeStraight converts it to a signed
			// angle.
			return gunTransform.eulerAngles.z;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// One-shot subscription: the handler removes itself, and OnDestroy also removes it in case
		// it never fired.
		LevelsManager.OnLevelLoadedAndFadeWasHidden += OnLevelLoadedAndFadeWasHidden;
		inst = this;
	}

	private void Start()
	{
		Board.Main.OnBallTypeCountChanged += OnBallTypeCountChanged;
		Board.Main.OnBoardCleared += DisableShoot;
		Board.Main.OnBoardRecreated += EnableShoot;
		BoardsController.OnBoardsAppeared += EnableShoot;
		BoardsController.OnBoardsDisappeared += DisableShoot;
		swapBallsInputSink.OnDown += swapBallsInputSink_OnDown;
		swapBallsInputSink.OnUpOutside += SwapBallsInputSink_OnUp;
		swapBallsInputSink.OnUp += SwapBallsInputSink_OnUp;
		// Multicast delegates run in the order they were added, so on release
		// SwapBallsInputSink_OnUp first clears focus and swap mode, and only then does SwapBalls
		// try the swap.
		swapBallsInputSink.OnUp += SwapBalls;
		swapBallsInputSink.OnEnter += swapBallsInputSink_OnEnter;
		swapBallsInputSink.OnExit += swapBallsInputSink_OnExit;
	}

	public void Init(GameLevelModel info, LevelModel level)
	{
		// A non-null info takes priority; level is read only when info is null and must then be
		// non-null.
		if (info != null)
		{
			SwappingDisabled = info.BallsSwappingDisabled;
			useBubbles = info.BubbleMode;
		}
		else
		{
			SwappingDisabled = level.swapDisabled;
			useBubbles = level.useBubbleShots;
		}

		badass.gameObject.SetActive(SwappingDisabled);

		// The helper object is placed at the mount's position, then reparented to the mount's
		// parent; assigning transform.parent keeps its world position, so it ends up as a sibling
		// of the mount at the same spot.
		shellMountPointPersistent = new GameObject("ShellPersistent");
		shellMountPointPersistent.transform.parent = shellMountPoint.transform;
		shellMountPointPersistent.transform.localPosition = Vector3.zero;
		shellMountPointPersistent.transform.parent = shellMountPoint.transform.parent;

		// Loads both balls at once without animation, then hides the tracers until shooting is
		// enabled.
		FirstLoad();
		HideTracers(true);

		// The flag is static, so the seal achievement counters are initialised once per run rather
		// than on every level.
		if (!achieveSealTimerStarted)
		{
			achieveSealTimerStarted = true;

			AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueWithCounterData>(
				AchievementTypes.Seal,
				e =>
				{
					e.InitValue();
				});
		}

		ammoCounter.gameObject.SetActive(!MPGame.inst.infiniteShotsCount);
		ammoCounterShine.gameObject.SetActive(false);
		UpdateAmmoCount();
	}

	private void OnLevelLoadedAndFadeWasHidden()
	{	
		LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
		// Only levels with swapping disabled play the spell; castingStenchSpell makes
		// ForceSwapBalls ignore swap presses until the spell's callback clears it.
		if (SwappingDisabled)
		{
			badass.CastSwappingSpell(OnStenchBallShooted);
			castingStenchSpell = true;
		}
	}

	private void OnStenchBallShooted()
	{
		stenchOn = true;
		stench.gameObject.SetActive(true);
		stenchShowing.gameObject.SetActive(true);
		stenchShowing.GetComponent<ParticlesMonitor>().StartMonitor();
		castingStenchSpell = false;
	}

	/// <summary>
	/// Destroys the three balls but leaves the fields pointing at them.
	/// </summary>
	public void Clear()
	{
		if (shell != null)
		{
			shell.Destroy();
		}
		if (nextShell != null)
		{
			nextShell.Destroy();
		}
		if (previousBall != null)
		{
			previousBall.Destroy();
		}
	}

	public void FirstLoad()
	{
		// If no shot is left, nothing is loaded and isReady stays as it was.
		if (!MPGame.inst.IsShootAvailable())
		{
			return;
		}
		InitShell(InstantiateFlowerBall(), true);
		shell.Init();
		if (MPGame.inst.IsNextShootAvailable())
		{
			InitNextShell(InstantiateFlowerBall(), true);
			nextShell.Init();
		}
		LoadCompleted();
	}

	public void EnableShoot()
	{
		IsEnabled = true;
		ShowTracers();
	}

	public void DisableShoot()
	{
		HideTracers(true);
		IsEnabled = false;
	}

	/// <summary>
	/// Returns a scale tween only on the animated path; it returns null for a null ball or when
	/// immediate is true. Callers that chain on the result need a non-null ball and immediate
	/// false.
	/// </summary>
	private LTDescr InitShell(Ball ball, bool immediate = false)
	{
		shell = ball;
		if (shell == null)
		{
			return null;
		}
		// The suffix check keeps a ball that returns to the mount from getting "_Shot" twice.
		if (!shell.name.Contains("_Shot"))
		{
			shell.name += "_Shot";
		}
		shell.transform.parent = shellMountPoint;
		shell.transform.localPosition = new Vector3(0, 0, shellZOffset);
		shell.GetComponent<Collider2D>().enabled = false;
		shell.blockProcessCollisions = false;
		if (immediate)
		{
			shell.transform.localScale = Vector3.one;			
		}
		else
		{
			// Starts at quarter scale and zero alpha, then grows to full size over shootTime (0.25
			// s by default) with a cubic ease-out.
			shell.transform.localScale = new Vector3(0.25f, 0.25f, 1.0f);
			shell.Vision.AnimateAlpha(0, 1, shootTime);
			return LeanTween.scale(shell.gameObject, Vector3.one, shootTime).setEase(LeanTweenType.easeOutCubic);
		}
		return null;
	}

	private LTDescr InitNextShell(Ball ball, bool immediate = false)
	{
		nextShell = ball;
		if (nextShell == null)
		{
			return null;
		}
		if (!nextShell.name.Contains("_Shot"))
		{
			nextShell.name += "_Shot";
		}
		nextShell.transform.parent = nextShellMountPoint;
		nextShell.transform.localPosition = new Vector3(0, 0, nextShellZOffset);
		nextShell.GetComponent<Collider2D>().enabled = false;
		if (immediate)
		{
			nextShell.transform.localScale = Vector3.one;
		}
		else
		{
			nextShell.transform.localScale = new Vector3(0.25f, 0.25f, 1.0f);
			// During flower rain speedCoeff is 4, so the next ball grows in 0.25 / 4 = 0.0625 s.
			nextShell.Vision.AnimateAlpha(0, 1, shootTime / speedCoeff);
			return LeanTween.scale(nextShell.gameObject, Vector3.one, shootTime / speedCoeff).setEase(LeanTweenType.easeOutCubic);
		}
		return null;
	}

	/// <summary>
	/// With loading blocked, the gun only marks itself ready. Otherwise a waiting next ball is
	/// picked by animation, the end of flower rain is handled when no balls are left, or the rabbit
	/// goes idle.
	/// </summary>
	private void Load()
	{	
		if (BlockNextBallLoad)
		{
			isReady = true;
			return;
		}
		if (nextShell != null)
		{
			PickNextShell();
		}
		else if (flowerRainStarted)
		{
			StopFlowerRain();
		}
		else
		{
			rabbit.state.SetAnimation(0, "waiting", true);
		}
	}

	private Ball InstantiateFlowerBall()
	{	
		// Bubble mode overrides everything. Flower rain takes a random id from the 1 to 5 range,
		// and normal play asks the board for an id that exists on it.
		if (useBubbles)
		{
			return BallsFactory.Instance.InstantiateBubbleBall();
		}
		if (flowerRainStarted)
		{
			return BallsFactory.Instance.InstantiateFlowerBall(Randomizer.GetRandValue(1, 5), true);
		}
		else
		{
			int id = TrackableValues.GetValue(Board.Main.GetExistingFlowerID);
			return BallsFactory.Instance.InstantiateFlowerBall(id, true);
		}
	}

	/// <summary>
	/// A held-aside ball is reused only if its flower still exists on the board; otherwise a fresh
	/// ball is made. Either way previousBall is cleared.
	/// </summary>
	private void GrowNextShell()
	{
		if (previousBall != null && Board.Main.IsFlowerExists(previousBall.id, false))
		{
			previousBall.gameObject.SetActive(true);
			InitNextShell(previousBall);
			previousBall = null;
		}
		else
		{
			previousBall = null;
			Ball ball = InstantiateFlowerBall();
			ball.Init();
			InitNextShell(ball);
		}
	}

	private void OnBallTypeCountChanged(int id)
	{
		// When the shell's colour has just disappeared from the board, the shell is dropped. A
		// next ball is grown first if missing, so the reload after the drop has something to pick.
		if (isReady && shell != null && shell.id == id && CheckForShellNonExistance())
		{
			isReady = false;
			if (nextShell == null)
			{
				GrowNextShell();
			}
			Drop();
		}
	}

	/// <summary>
	/// Puts a given ball into the current slot if the gun is ready, or into the next slot if only a
	/// next ball exists. With both slots empty it marks the gun ready and calls itself once, so the
	/// first branch handles it.
	/// </summary>
	public void LoadBall(Ball ball, bool immediate = false)
	{	
		if (previousBall != null)
		{
			// previousBall is kept while the current shell is a bonus that can still be bought,
			// because that bonus is thrown away below and the held ball must come back; in every
			// other case it is destroyed and forgotten.
			if (!(shell is BonusBall) || !MPGame.GameInterface.CanBuyBonus(((BonusBall)shell).bonusType))
			{
				previousBall.Destroy();
				previousBall = null;
			}
		}
		if (isReady)
		{
			// Detaches any pending shoot completion so it cannot start a reload over the ball
			// being loaded now.
			rabbit.state.Complete -= OnShootComplete;
			if (shell != null)
			{
				if (shell is BonusBall && MPGame.GameInterface.CanBuyBonus(((BonusBall)shell).bonusType))
				{
					shell.Throw();
					shell.Destroy();
				}
				else
				{
					// Example: current A, next B, loading C gives previousBall B, next A, current
					// C.
					previousBall = nextShell;
					InitNextShell(shell);
				}
			}
			isReady = false;
			if (immediate)
			{
				InitShell(ball, true);
				LoadCompleted();
			}
			else
			{
				InitShell(ball).setOnComplete(LoadCompleted);
			}
		}
		else if (nextShell != null)
		{
			previousBall = nextShell;
			if (immediate)
			{
				InitNextShell(ball, true);
				LoadCompleted();
			}
			else
			{
				// The animated path here never calls LoadCompleted, so isReady is left unchanged.
				InitNextShell(ball, immediate);
			}		
		}	
		else if (shell == null && nextShell == null)
		{
			isReady = true;
			LoadBall(ball, immediate);
			return;
		}
		// With another shot available, the displaced ball is hidden for later reuse; otherwise it
		// goes straight back into the next slot.
		if (previousBall != null)
		{
			if (MPGame.inst.IsNextShootAvailable())
			{
				previousBall.transform.parent = SceneLayer.transform;
				previousBall.gameObject.SetActive(false);
			}
			else
			{
				InitNextShell(previousBall, immediate);
				previousBall = null;
			}	
		}
	}

	/// <summary>
	/// Ends pending animations and restores the shot count, then puts the ball into the next slot,
	/// holding any existing next ball aside. With no current ball it defers to LoadBall.
	/// </summary>
	public void LoadNextBall(Ball ball)
	{
		QuickPreShoot();
		MPGame.inst.RestoreShootCount();
		if (previousBall != null)
		{
			if (!(shell is BonusBall) || !MPGame.GameInterface.CanBuyBonus(((BonusBall)shell).bonusType))
			{
				previousBall.Destroy();
				previousBall = null;
			}
		}
		if (shell == null)
		{
			LoadBall(ball);
			return;
		}
		if (nextShell != null)
		{
			previousBall = nextShell;
			previousBall.transform.parent = SceneLayer.transform;
			previousBall.gameObject.SetActive(false);
		}	
		InitNextShell(ball);
	}

	private void PickNextShell()
	{
		rabbit.state.SetAnimation(0, "pick", false);
		rabbit.state.TimeScale = 1f * speedCoeff;
		rabbit.state.Complete += OnPicked;
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_change");
	}

	public bool CheckForShellNonExistance()
	{
		// True only for a flower shell whose id no longer appears on a non-empty board while the
		// level is still running.
		return shell != null && shell.isFlower && !Board.Main.IsEmpty() && !Board.Main.IsFlowerExists(shell.id, true) && !MPGame.inst.IsLevelEnd();
	}

	private void OnPicked(TrackEntry trackEntry)
	{
		rabbit.state.Complete -= OnPicked;
		// If a ball was loaded during the pick animation, that load has taken over and nothing
		// more happens here.
		if (shell == null)
		{
			CompleteLoadProcess();
		}
	}

	/// <summary>
	/// Needs a non-null nextShell. The promotion must run before FinishLoadProcess, because that
	/// step replaces nextShell with a newly grown ball.
	/// </summary>
	protected void CompleteLoadProcess()
	{	
		OnSwapDuringShoot();
		FinishLoadProcess();
	}

	private void LoadCompleted()
	{
		isReady = true;
		AimTracer.inst.UpdateTraceColor();
		if (OnShellLoaded != null)
		{
			OnShellLoaded();
		}
	}

	/// <summary>
	/// Needs a non-null shell. Plays the drop at 1.25 times the current speed; OnDropped then
	/// destroys the shell, raises OnDrop and reloads through Load.
	/// </summary>
	public void Drop()
	{
		isDropping = true;
		rabbit.state.SetAnimation(0, "drop", false);
		rabbit.state.TimeScale = speedCoeff * 1.25f;
		rabbit.state.Complete += OnDropped;
		shell.Throw();
		HideTracers();
	}

	private void OnDropped(TrackEntry trackEntry)
	{
		CompleteDrop();
	}

	private void CompleteDrop()
	{	
		rabbit.state.Complete -= OnDropped;
		rabbit.state.TimeScale = speedCoeff;

		isDropping = false;

		if (shell != null)
		{
			shell.Destroy();
		}
		shell = null;
		if (OnDrop != null)
		{
			OnDrop();
		}
		Load();
	}

	public void PreShoot()
	{
		// When loading is blocked, Load only marks the gun ready, and listeners are told even if
		// the gun is disabled.
		if (BlockNextBallLoad)
		{
			Load();
			if (OnPreShoot != null)
			{
				OnPreShoot();
			}
			return;
		}
		if (OnPreShoot != null)
		{
			OnPreShoot();
		}
		if (!IsEnabled)
		{
			return;
		}
		if (flowerRainStarted)
		{
			return;
		}
		QuickPreShoot();
	}
	
	/// <summary>
	/// Jumps the rabbit to the end of its current animation, then finishes a pending fade swap or
	/// drop directly, so the next shot does not wait for them.
	/// </summary>
	private void QuickPreShoot()
	{
		StopCurrentRabbitAnimation();
		if (isSwappingAlpha)
		{
			OnSwapBallsAlphaComplete();
		}
		else if (isDropping)
		{
			CompleteDrop();
		}
	}

	public void Shoot()
	{
		if (!IsEnabled)
		{
			return;
		}
		if (!isReady)
		{
			return;
		}
		if (isSwapping || isSwappingAlpha || isDropping)
		{
			return;
		}
		if (shell == null)
		{
			return;
		}
		// In flower rain the aim is random, within -25 to 25 degrees.
		if (flowerRainStarted)
		{	
			SetRotation(Randomizer.GetRandValue(-25f, 25f));
		}
		shell.gameObject.layer = LayerMask.NameToLayer("Phys1");
		shell.Shoot(gunTransform.up, ballSpeedCoeff, flowerRainStarted);
		// Only flowers in normal mode, or bubbles in bubble mode, are reported to
		// MPGame.inst.Shoot; every shot is reported to Action.
		if (!useBubbles && shell.isFlower || useBubbles && shell is BubbleBall)
		{
			MPGame.inst.Shoot();
		}
		MPGame.inst.Action();
		isReady = false;
		Ball ball = shell;
		// The slot is cleared before the animation, so OnShootComplete sees no shell and promotes
		// the next ball.
		shell = null;
		AnimateShoot();
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "shot");
		HideTracers();
		if (OnShoot != null)
		{
			OnShoot(ball);
		}

	}

	private void AnimateShoot()
	{	
		// "shoot and pick" also moves the next ball across; plain "shoot" is used when there is
		// nothing to pick or loading is blocked.
		if (nextShell == null || BlockNextBallLoad)
		{
			rabbit.state.SetAnimation(0, "shoot", false);
		}
		else
		{
			rabbit.state.SetAnimation(0, "shoot and pick", false);
		}
		rabbit.state.TimeScale = 1f * speedCoeff;
		rabbit.state.Complete += OnShootComplete;
	}

	private void OnSwapDuringShoot()
	{	
		// Cancels any unfinished grow tween on the next ball and snaps it to full scale and alpha
		// on the current mount.
		LeanTween.cancel(nextShell.gameObject);
		nextShell.Vision.CancelTweens();

		shell = nextShell;
		shell.transform.parent = shellMountPoint;
		shell.transform.localPosition = new Vector3(0, 0, shellZOffset);
		shell.transform.localScale = Vector3.one;
		shell.Vision.SetScale(1);
		shell.Vision.Alpha = 1;
	}

	protected void FinishLoadProcess()
	{
		if (!flowerRainStarted)
		{
			// In normal play, a promoted ball whose colour is gone gets a new next ball and is
			// dropped straight away.
			if (CheckForShellNonExistance())
			{
				GrowNextShell();
				Drop();
				return;
			}
			else
			{
				rabbit.state.SetAnimation(0, "waiting", true);
				rabbit.state.TimeScale = 1.0f;
				rabbit.Update(0);
			}
		}
		if (MPGame.inst.IsNextShootAvailable())
		{
			GrowNextShell();
		}
		else
		{
			// Example: in bubble mode with a flower shell and shotsCount of 1, a next ball is
			// still grown even though no next shot is available.
			nextShell = null;
			if (useBubbles && shell != null && shell.isFlower && MPGame.inst.shotsCount == 1)
			{
				GrowNextShell();
			}
		}
		isReady = true;
		ShowTracers();
		if (OnShellLoaded != null)
		{
			OnShellLoaded();
		}
		if (flowerRainStarted)
		{
			// The automatic shot is tied to this gameObject, so LeanTween.cancel(gameObject) in
			// MakeStraight also cancels it.
			LeanTween.delayedCall(gameObject, () => {Shoot(); }, 1);
		}
	}

	private void OnShootComplete(TrackEntry trackEntry)
	{
		rabbit.state.Complete -= OnShootComplete;

		// With no next ball, or loading blocked, the ordinary Load path runs. Otherwise the next
		// ball is promoted, or, if a ball was loaded during the animation, only the reload is
		// finished.
		if (nextShell == null || BlockNextBallLoad)
		{
			Load();
		}
		else
		{
			if (shell == null)
			{
				CompleteLoadProcess();
			}
			else
			{
				FinishLoadProcess();
			}
		}
	}

	public void ForceSwapBalls()
	{
		// A bonus that can still be bought is swapped by fading rather than by animation.
		if (shell is BonusBall && MPGame.GameInterface.CanBuyBonus(((BonusBall)shell).bonusType))
		{
			SwapBallsAlpha();
		}
		else
		{
			// With swapping disabled the press shows the popup once per player, plays the reaction
			// and returns without touching isReady or the tracers. While the spell is being cast
			// it does nothing at all.
			if (SwappingDisabled)
			{
				if (!castingStenchSpell)
				{
					if (!PlayerController.Instance.PlayerInfo.SwappingPopupWasShown)
					{
						MessagesController.Instance.ShowMessage(new NewElementsPopupStarter("SwappingMessage"));
						MessagesController.Instance.OnLastMessageClosed += OnSwappingMessageClosed;
						PlayerController.Instance.PlayerInfo.SwappingPopupWasShown = true;
					}
					rabbit.state.SetAnimation(0, "smelly", false);
					rabbit.state.AddAnimation(0, "waiting", true, 0f);
					badass.OnSwap();
				}
				return;
			}
			rabbit.state.SetAnimation(0, "swap", false);
			rabbit.state.TimeScale = 1f * speedCoeff;
			rabbit.state.Complete += OnSwapPicked;
			shell.Throw();
			isSwapping = true;
		}
		isReady = false;
		HideTracers(); 
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_change");
	}

	/// <summary>
	/// The old current ball is moved to the next mount at once, at full scale.
	/// </summary>
	private void OnSwapped ()
	{	
		Ball buf = shell;
		shell = nextShell;
		shell.transform.parent = shellMountPoint;
		shell.transform.localScale = Vector3.one;
		shell.transform.localPosition = new Vector3(0, 0, shellZOffset);
		InitNextShell(buf, true);
	}

	public bool IsCanBeSwapped()
	{
		if (flowerRainStarted)
		{
			return false;
		}
		if (!IsEnabled)
		{
			return false;
		}
		if (shell != null && !shell.IsCanBeSwapped)
		{
			return false;
		}
		// Swapping needs a ready gun with both balls and a shell whose colour still exists on the
		// board.
		if (!isReady || shell == null || nextShell == null || CheckForShellNonExistance())
		{
			return false;
		}
		return true;
	}

	public void SwapBalls(GameObject sender)
	{	
		if (!IsCanBeSwapped())
		{
			return;
		}	
		ForceSwapBalls();
		if (OnSwap != null)
		{
			OnSwap();
		}
	}

	/// <summary>
	/// Throws away the bonus shell and fades the next ball, or a fresh one, into the current slot.
	/// OnSwapBallsAlphaComplete runs only when InitShell returned a tween, which happens whenever
	/// the ball is non-null.
	/// </summary>
	private void SwapBallsAlpha()
	{	
		isSwappingAlpha = true;
		shell.Throw();
		shell.Destroy();

		LTDescr tween;

		if (nextShell != null)
		{
			tween = InitShell(nextShell);
		}
		else
		{
			tween = InitShell(InstantiateFlowerBall());
		}

		if (tween != null)
		{
			tween.setOnComplete(OnSwapBallsAlphaComplete);
		}

		// A held-aside ball takes the next slot first; otherwise the same next-slot rules as
		// FinishLoadProcess apply.
		if (previousBall != null)
		{
			previousBall.gameObject.SetActive(true);
			InitNextShell(previousBall);
			previousBall = null;
		}
		else
		{	
			if (MPGame.inst.IsNextShootAvailable())
			{
				GrowNextShell();	
			}
			else 
			{
				nextShell = null;
				if (useBubbles && shell != null && shell.isFlower && MPGame.inst.shotsCount == 1)
				{
					GrowNextShell();
				}
			}
		}
	}

	private void OnSwapBallsAlphaComplete()
	{
		ShowTracers();
		isSwappingAlpha = false;
		LoadCompleted();
	}

	private void OnSwapPicked(TrackEntry trackEntry)
	{
		SwapPicked();
	}

	protected void SwapPicked()
	{
		isSwapping = false;
		rabbit.state.Complete -= OnSwapPicked;
		StopCurrentRabbitAnimation();
		OnSwapped();
		rabbit.state.SetAnimation(0, "waiting", true);
		rabbit.state.TimeScale = 1f;
		isReady = true;
		ShowTracers();
		// If the swapped-in ball's colour is gone, it is dropped instead of announced as loaded.
		if (!flowerRainStarted && CheckForShellNonExistance())
		{
			Drop();
			return;
		}
		if (OnShellLoaded != null)
		{
			OnShellLoaded();
		}
	}

	private void StopCurrentRabbitAnimation()
	{
		// Sets the track time to the animation's duration and applies it with a zero-time update,
		// so the skeleton shows the final pose.
		TrackEntry current = rabbit.state.GetCurrent(0);
		if (current != null)
		{
			current.TrackTime = current.Animation.Duration;
			rabbit.Update(0);
		}
	}

	public void SetRotation(float angle)
	{
		gunTransform.eulerAngles = new Vector3(0, 0, angle);
		// Listeners are notified only when the angle actually changes.
		if (angle != prevAngle && OnRotate != null)
		{
			OnRotate();
		}
		prevAngle = angle;
	}

	public void ShowTracers()
	{
		if (onTouchFocused)
		{
			return;
		}
		// The laser is shown outside swap mode. The aim tracer is also shown only while a touch is
		// down, not over UI and inside the initial sector.
		if (!swapMode)
		{	
			LaserTracer.inst.Show();
		}
		if (InstancesManager.InputManager.GetTouchCount() == 0 || InstancesManager.InputManager.IsOverUI || !IsTouchInInitSector)
		{
			return;
		}
		if (!swapMode)
		{
			AimTracer.inst.Show(false);
		}
	}

	public void HideTracers(bool hideLaser = true)
	{
		// Does nothing while the player is actively aiming, so the aim tracer stays visible during
		// a touch.
		if (IsTouchInInitSector && !swapMode && InstancesManager.InputManager.GetTouchCount() != 0 && !InstancesManager.InputManager.IsOverUI)
		{
			return;
		}
		AimTracer.inst.Hide(false);
		if (hideLaser)
		{
			LaserTracer.inst.Hide();
		}
	}

	public void swapBallsInputSink_OnDown(GameObject sender)
	{
		onTouchFocused = true;
	}

	public void SwapBallsInputSink_OnUp(GameObject sender)
	{
		onTouchFocused = false;
		swapBallsInputSink_OnExit(sender);
	}

	private void swapBallsInputSink_OnEnter(GameObject sender)
	{
		LeanTween.cancel(swapSprite.gameObject);
		// The swap hint appears only when a swap is currently possible, but swap mode is entered
		// either way.
		if (!swappingDisabled && IsCanBeSwapped())
		{
			swapSprite.gameObject.SetActive(true);
			swapSprite.TweenSpriteAlpha(0.82f, 0.5f);
		}
		swapMode = true;
		HideTracers();
	}

	private void swapBallsInputSink_OnExit(GameObject sender)
	{
		LeanTween.cancel(swapSprite.gameObject);
		if (!swappingDisabled)
		{
			swapSprite.TweenSpriteAlpha(0, 0.5f).setOnComplete( () => { swapSprite.gameObject.SetActive(false); }); 
		}
		swapMode = false;
		// Tracers come back only when a ball is ready to fire.
		if (isReady)
		{
			ShowTracers();
		}
	}

	private void OnSwappingMessageClosed()
	{
		MessagesController.Instance.OnLastMessageClosed -= OnSwappingMessageClosed;
		swapBallsInputSink_OnExit(null);
	}

	public void UpdateAmmoCount()
	{
		ammoCounter.text = MPGame.inst.shotsCount.ToString();
		// The pulsing warning starts once per gun, the first time five or fewer shots remain; it
		// keeps looping after that.
		if (MPGame.inst.shotsCount <= 5 && !warningShowed)
		{
			LeanTween.scale(ammoCounter.gameObject, Vector3.one * 1.1f, 0.25f).setEase(LeanTweenType.easeInOutSine).setLoopPingPong();
			LeanTween.value(ammoCounter.gameObject, (Color val) => { ammoCounter.color = val; ammoCounter.Commit(); },
					ammoCounter.color, Color.red, 0.5f).setEase(LeanTweenType.easeInOutExpo).setLoopPingPong();
			warningShowed = true;
		}
	}

	public void ShowAmmoShine()
	{
		ammoCounterShine.gameObject.SetActive(true);
		ammoCounterShine.TweenSpriteAlpha(0, 1, 0.25f);
		LeanTween.rotateAroundLocal(ammoCounterShine.gameObject, Vector3.forward, -360, 4).setLoopClamp();
		// The scale pulse ping-pongs twice, then fades out and deactivates the shine; the rotation
		// loop is not stopped here.
		ammoCounterShine.TweenSpriteScale(Vector3.one * 2, 0.35f).setEase(LeanTweenType.easeInCirc).setLoopPingPong().setRepeat(2).setOnComplete(() => {
			ammoCounterShine.TweenSpriteAlpha(0, 0.25f).setOnComplete(() => {
				ammoCounterShine.gameObject.SetActive(false);
			});
		});
	}

	public void PrepareForFlowerRain()
	{
		HideTracers();
		swapBallsInputSink_OnExit(gameObject);
		swapBallsInputSink.GetComponent<Collider>().enabled = false;
		// A bonus shell is dropped, so the rain starts with a flower or bubble.
		if (shell != null && !shell.isFlower && !(shell is BubbleBall))
		{	
			Drop();
		}
		rabbit.GetComponent<RabbitCustomizator>().AddSkin("glasses");
		rabbit.state.SetAnimation(0, "shower begin", false);
		// When the glasses animation completes, flower rain starts and its music plays.
		rabbit.state.Complete += OnGlassesComplete;
		rabbit.GetComponent<RabbitCustomizator>().RotateGlasses();
		swapBallsInputSink.GetComponent<Collider>().enabled = false;
		glassesWearing = true;
	}

	private void OnGlassesComplete(TrackEntry trackEntry)
	{
		rabbit.state.Complete -= OnGlassesComplete;
		glassesWearing = false;
		StartFlowerRain();
		flowerRainMusic = InstancesManager.AudioManager.PlayMusicInterruptive(InstancesManager.AudioManager.GetSound("Sounds", "flowerShower" + Randomizer.GetRandValue(0, 2)), false, 0, 0.5f, false);
	}

	public void StartFlowerRain()
	{
		flowerRainStarted = true;
		IsEnabled = true;
		speedCoeff = 4f;
		ballSpeedCoeff = 2f;
		// The glasses flag is cleared just before this call from OnGlassesComplete, so that path
		// shoots at once. Other callers wait for the running animation to complete.
		if (!glassesWearing)
		{
			FirstFlowerRainShoot(null);
		}
		else
		{
			rabbit.state.Complete += FirstFlowerRainShoot;
		}
	}

	private void FirstFlowerRainShoot(TrackEntry trackEntry)
	{
		rabbit.state.Complete -= FirstFlowerRainShoot;
		// Only the first shot is fired here; later shots come from the delayed call in
		// FinishLoadProcess.
		if (isReady)
		{
			Shoot();
		}
		if (!Platformer.IsOptimizationNeeded())
		{
			flowerRainShine.gameObject.SetActive(true);
			flowerRainShine.TweenSpriteAlpha(0, 1, 0.5f);
			LeanTween.rotateAroundLocal(flowerRainShine.gameObject, Vector3.forward, 360, 4).setLoopClamp();
		}
	}

	/// <summary>
	/// Reached from Load once no next ball remains. It straightens the gun, stops the rain music
	/// and fades out, then destroys the shine object.
	/// </summary>
	private void StopFlowerRain()
	{
		if (!flowerRainStarted)
		{
			return;
		}
		flowerRainStarted = false;
		MakeStraight();
		if (flowerRainMusic.IsAlive)
		{
			flowerRainMusic.Reference.Stop();
		}
		if (!Platformer.IsOptimizationNeeded())
		{
			flowerRainShine.TweenSpriteAlpha(0, 0.5f).setOnComplete(() => {
				Destroy(flowerRainShine.gameObject);
			});
		}
	}

	public void Sleep()
	{
		rabbit.state.SetAnimation(0, "zzz", true);
		achieveSealTimer = Timer.CurSystemTime;
	}

	public void ResetSleep()
	{
		rabbit.state.SetAnimation(0, "waiting", true);
		if (achieveSealTimer != 0)
		{
			// The difference is divided by 60000 using integer division; for example, a difference
			// of 150000 gives 2, and anything under 60000 adds nothing.
			int minutesAsleep = (int)(Timer.CurSystemTime - achieveSealTimer) / 60000;
			if (minutesAsleep > 0)
			{
				AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueWithCounterData>(
					AchievementTypes.Seal,
					e =>
					{
						e.AddValue(minutesAsleep).TryShowNextAchieve();
					});
			}
		}
		achieveSealTimer = 0;
	}

	public void UpdateShell()
	{
		StartCoroutine(UpdateShellCoroutine());
	}

	/// <summary>
	/// Waits until the end of the frame, then loads only if the gun is ready, has no current ball,
	/// holds a next ball and flower rain is not running.
	/// </summary>
	private IEnumerator UpdateShellCoroutine()
	{
		yield return new WaitForEndOfFrame();
		if (shell == null && nextShell != null && isReady && !MPGame.inst.isFlowerRain)
		{
			Load();
		}
	}

	public void MakeStraight()
	{
		LeanTween.cancel(gameObject);
		// DeltaAngle turns 350 into -10, so the tween rotates 10 degrees back to 0 instead of 350.
		float angle = Mathf.DeltaAngle(0, CurRotationAngle);
		LeanTween.value(gameObject, (float a) => { SetRotation(a);}, angle, 0, 0.4f).setEase(LeanTweenType.easeInQuad);
	}

	/// <summary>
	/// Releases the static reference and detaches the listeners of four events and the level-loaded
	/// subscription.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		inst = null;
		OnRotate = null;
		OnShoot = null;
		OnShellLoaded = null;
		OnDrop = null;
		LevelsManager.OnLevelLoadedAndFadeWasHidden -= OnLevelLoadedAndFadeWasHidden;
	}
}
