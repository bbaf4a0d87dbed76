/*
 * Rescue targets holding a hostage animal: a bubble made of three or seven circle colliders, with
 * ids 6 to 8 (Bee, Sheep, Parrot). Init sizes the colliders, shows only the hostage matching
 * hostageType and starts a cross-fade blink. When the target is cleared toward a goal, the bubble
 * fades while the hostage is detached and flown to its counter. The flight follows the curved path
 * built by FlyByPath, which the mushroom and spider balls also use. Dropped targets count as drop
 * matches.
 */
using UnityEngine;
using System;

public class TargetBall : BoardActiveBall
{
	public enum BallType
	{
		BubbleCell3,
		BubbleCell7
	}
	public BallType ballType = BallType.BubbleCell3;

	public enum HostageType
	{
		Bee,
		Sheep,
		Parrot
	}
	[NonSerialized]
	public HostageType hostageType = HostageType.Bee;

	[Serializable]
	public class HostageAnimation
	{
		public HostageType type;
		public Spine.Unity.SkeletonAnimation hostageAnim;
	}
	public HostageAnimation[] hostages;

	public tk2dSprite secondBlink;

	public static string GetSpriteName (int bid, bool defaultSprite = false)
	{
		// Id 7 gives "TargetSheep".
		return "Target" + GetHostageNameById(bid);
	}

	public static int TypesCount
	{
		get
		{
			return Enum.GetValues(typeof(HostageType)).Length;
		}
	}
	public static int StartId
	{
		get
		{
			return 6;
		}
	}
	
	public static int LastId
	{
		get
		{
			return StartId + TypesCount;
		}
	}

	public override void Init ()
	{
		base.Init ();
		id = StartId + (int)hostageType;
		// A parrot in a seven-cell bubble is named "TargetBall_Parrot7".
		name = "TargetBall_" + GetHostageNameById(id) + SizePostfix;

	
		secondBlink.SetAlpha(0f);

		InitHostage();
		// Expects at least four circle colliders for three cells and seven for seven cells, with
		// index 0 as the centre.
		CircleCollider2D[] colliders = GetComponents<CircleCollider2D>();

		switch (ballType)
		{
		case BallType.BubbleCell3:
			colliders[0].radius = 14.104f;
			colliders[0].offset = new Vector2(0, 0);
			for (int i = 1; i < 4; i++)
				colliders[i].radius = circleRadius;

			// The first outer circle touches the centre one from above; the other two are that
			// offset rotated by 120 and 240 degrees about z.
			colliders[1].offset = new Vector2(0, colliders[0].radius + colliders[1].radius);
			Quaternion q = Quaternion.AngleAxis(120, Vector3.forward);
			Vector3 pos = q * new Vector3(colliders[1].offset.x, colliders[1].offset.y, 0);
			colliders[2].offset = new Vector2(pos.x, pos.y);
			q = Quaternion.AngleAxis(240, Vector3.forward);
			pos = q * new Vector3(colliders[1].offset.x, colliders[1].offset.y, 0);
			colliders[3].offset = new Vector2(pos.x, pos.y);
			break;
		case BallType.BubbleCell7:
			colliders[0].radius = 42f;
			for (int i = 1; i < 7; i++)
				colliders[i].radius = circleRadius;
			
			// Six circles surround the centre: four at (±33, ±stepY) and two at (±66, 0).
			colliders[1].offset = new Vector2 (-33, stepY);
			colliders[2].offset = new Vector2 (33, stepY);
			colliders[3].offset = new Vector2 (-33, -stepY);
			colliders[4].offset = new Vector2 (33, -stepY);
			colliders[5].offset = new Vector2 (-66, 0);
			colliders[6].offset = new Vector2 (66, 0);
			break;
		}


		// The random start delay of up to two seconds keeps bubbles from blinking in step.
		LeanTween.delayedCall (gameObject, Randomizer.GetRandValue(0f, 2f), StartBlinkAnimation);
	}

	void StartBlinkAnimation()
	{
		// Vision fades out while secondBlink fades in, so the two cross-fade every two seconds.
		Vision.AnimateAlpha(0, 2f).setLoopPingPong().setEase(LeanTweenType.easeInOutSine);
		Tweeners.TweenSpriteAlpha(secondBlink, 1f, 2).setLoopPingPong().setEase(LeanTweenType.easeInOutSine);
	}

	void StopBlinkAnimation()
	{
		LeanTween.cancel(Vision.gameObject);
		LeanTween.cancel(secondBlink.gameObject);
	}

	void InitHostage()
	{
		for (int i = 0; i < hostages.Length; i++)
		{
			if (hostages[i].type == hostageType)
			{
				hostages[i].hostageAnim.gameObject.SetActive(true);
			}
			else
			{
				hostages[i].hostageAnim.gameObject.SetActive(false);
			}
		}
	}

	GameObject GetHostage()
	{
		for (int i = 0; i < hostages.Length; i++)
		{
			if (hostages[i].type == hostageType)
			{
				return hostages[i].hostageAnim.gameObject;
			}
		}
		return null;
	}

	public static string GetHostageNameById (int id)
	{
		return GetHostageTypeById(id).ToString ();
	}
	public static HostageType GetHostageTypeById (int id)
	{
		// Any id is cast without a range check: 6 maps to Bee and 8 to Parrot.
		return (HostageType)(id - StartId);
	}

	public int CellsCount
	{
		get
		{
			switch (ballType)
			{
			case BallType.BubbleCell3:
				return 3;
			case BallType.BubbleCell7:
				return 7;
			}

			return 0;
		}
	}

	public string SizePostfix
	{
		get
		{
			switch (ballType)
			{
			case BallType.BubbleCell3:
				return string.Empty;
			case BallType.BubbleCell7:
				return "7";
			}

			return string.Empty;
		}
	}
	
	public override void UpdateRotation()
	{
		GameObject hostage = GetHostage ();
		if (hostage != null)
		{
			// Keeps the hostage upright whatever the bubble's rotation.
			hostage.transform.rotation = Quaternion.identity;
		}
	}

	public override void OnNeighbourWasReacted ()
	{
		base.OnNeighbourWasReacted ();
		GameObject hostage = GetHostage ();
		if (hostage != null)
		{
			Spine.Unity.SkeletonAnimation hostageAnim = hostage.GetComponent<Spine.Unity.SkeletonAnimation>();
			hostageAnim.state.SetAnimation(0, "strike", false);
			hostageAnim.state.AddAnimation(0, "wait", true, 0);
		}
	}
	
	public Vector3 Offset 
	{
		get
		{
			if (ballType == BallType.BubbleCell3)
			{
				CircleCollider2D[] colliders = GetComponents<CircleCollider2D>();
				if (colliders.Length >= 2)
				{
					// The distance from the centre to the top cell's centre, pointing down.
					return Vector3.down * (colliders[0].radius + colliders[1].radius);
				}
			}

			return Vector3.zero;
		}
	}
	
	public override void FlyFromBoardImpl (bool isTarget)
	{
		if (isTarget) {
			MoveToTopLayer ();

			LeanTween.cancel(gameObject);

			GameObject hostage = GetHostage();
			StopBlinkAnimation();
			Vision.AnimateAlpha(0, 0.5f);			
			Tweeners.TweenSpriteAlpha(secondBlink, 0f, 0.5f);
			LeanTween.scale (gameObject, Vector3.one * 2, 0.5f);

			FlyToTarget();
			AchievementsController.Instance.DoForAllAchieves<AchieveCounterData> (AchievementTypes.Rescuer, e => e.AddValue(1).TryShowNextAchieve());
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", GetHostageNameById(id)+"_free");
		} else {
			base.FlyFromBoardImpl (isTarget);
			MPGame.inst.AddFlower (model, MPGame.MatchType.Drop);
		}
	}

	public static LTDescr FlyByPath(GameObject src, Vector3 boardPos, Vector3 targetPosition, float time)
	{
		Vector3 startPos = src.transform.position;
		// vDir points from the board centre to the object in the XY plane. The path first heads
		// out along it, 30 and 60 units, before turning toward the target, whose z is replaced
		// with the start z.
		Vector3 vDir = new Vector3(startPos.x - boardPos.x, startPos.y - boardPos.y, 0).normalized;
		Vector3 defPos = startPos + vDir * 30;
		Vector3 cp2 = startPos + vDir * 60;
		Vector3 localTarget = targetPosition.Z(startPos.z);
		Vector3 med = cp2 + (localTarget - cp2) * 0.5f;
		// The side detour is 150 units perpendicular to the straight leg from cp2 toward the
		// target, on a side chosen by the sign of vDir.x.
		Vector3 med_right = Vector3.Cross(med - cp2, vDir.x >= 0 ? Vector3.forward : Vector3.back);
		med_right = med_right.Z(0).normalized;

		med_right *= 150f;
		Vector3 [] path;

		// When moving upward with the target within 30 degrees ahead, a simple spline is enough;
		// LTSpline uses its first and last points as control points, hence the repeats.
		if (vDir.y > 0 && Vector3.Angle(vDir, localTarget - startPos) < 30)
		{
			path = new Vector3 [] { startPos, startPos, defPos, localTarget, localTarget };
			return LeanTween.moveSpline (src, path, time);
		}
		Vector3 med_r = med + med_right;
		// Twelve points, read in groups of four, give three Bezier segments: out to cp2, a swing
		// out to med_r, then into the target.
		Vector3[] path1 = new Vector3[] {
			startPos,
			defPos,
			defPos, cp2,
			cp2,
			med_r - (med - cp2) * 0.5f,
			cp2 + vDir * 120,
			med_r,
			med_r, localTarget + Vector3.down * 100,
			med_r + (med - cp2) * 0.5f,
			localTarget,
		};

		return LeanTween.move (src, new LTBezierPath(path1), time);
	}

	private void FlyToTarget()
	{
		StopRotation();
 		TargetCounter counter = MPGame.GameInterface.GetCounter (id);
		if (counter != null)
		{
			if (counter.IsFlyTarget)
			{
				Vector3 targetLocalPos = GetTargetCounterPosition (counter);
				GameObject hostage = GetHostage();
				// Reparented so the hostage leaves the fading, growing bubble.
				hostage.transform.parent = this.transform.parent;
			
				FlyByPath(hostage, board.transform.position, targetLocalPos, 1.5f)
					.setEase(LeanTweenType.easeInQuad).setOnComplete(OnFlightCompleted);
			}
			else
			{
				GameObject hostage = GetHostage();

				Vector3 vDir = new Vector3(hostage.transform.position.x - board.transform.position.x, hostage.transform.position.y - board.transform.position.y, 0).normalized;

				LeanTween.move(hostage, hostage.transform.position + vDir * 500f, 2.5f)
					.setEase(LeanTweenType.easeOutExpo).setOnComplete(OnFlightCompleted);
			}
		}																
	}

	protected override void OnFlightCompleted()
	{
		base.OnFlightCompleted ();
		GameObject host = GetHostage();
		Tweeners.TweenSkeletonAlpha(host.GetComponent<Spine.Unity.SkeletonAnimation>(), 0, 1f)
			.setOnComplete(()=> 
			{
				Destroy (host);
			});		
	}

	public override float GetRadiusMultipler ()
	{
		switch (ballType)
		{
		case BallType.BubbleCell3:
			return 2f;
		case BallType.BubbleCell7:
			return 3f;
		default:
			break;
		}
		
		return 1f;
	}

	public static bool IsTargetBall (int id)
	{
		return id >= StartId && id < StartId + TypesCount;
	}

	public override bool IsUnderDarkSector()
	{
		CircleCollider2D[] cols = GetComponents<CircleCollider2D>();
		for (int i = 0; i < cols.Length; ++i)
		{
			// Each collider's world centre is the position plus its rotated offset; scale is not
			// applied.
			Vector2 mainPos = (Vector2)transform.position + (Vector2)(transform.rotation * cols[i].offset);
			
			if (IsUnderDarkSector(mainPos))
			{
				return true;
			}
		}
		return false;
	}
}
