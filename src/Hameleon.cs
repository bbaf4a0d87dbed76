/*
 * Loads a chameleon ball into the gun. Shoot gives it spin and a tail, and records the ball the
 * aim tracer targets. On impact that target replaces the collided ball if it lies within 66 units.
 * A flower target makes every flower with the same id in that radius either unlock or start a
 * reaction chain, and a locked non-flower target only unlocks. Afterwards the ball dismounts,
 * plays its effect, scales up and fades out. Destroy runs when the fade ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class Hameleon : BonusBall
{
	protected ParticleSystem tail;

	/// <summary>
	/// The ball the aim tracer pointed at when the shot was fired; it is used instead of the actual
	/// collision while it stays within the radius.
	/// </summary>
	protected Ball targetBall;

	protected override bool IsMakeBounceScore
	{
		get
		{
			return true;
		}
	}

	public override void Init()
	{
		base.Init();
		Vision.VisionShadow = null;
	}

	public override void GetBonus()
	{
		base.GetBonus();
		LoadBonusToGun();
	}

	public override void ExecuteBonus(Ball collision)
	{
		List<Ball> list = board.OverlapCircleAll(base.transform.position, 66f);
		if (targetBall != null && targetBall != collision && list.Contains(targetBall))
		{
			collision = targetBall;
		}
		float match_delay = 0f;
		bool hit = false;
		List<Ball> reacted = new List<Ball>();
		// Collision must not be null here, because its flower flag is read directly.
		if (collision.isFlower)
		{
			int id = (collision as FlowerBall).id;
			for (int i = 0; i < list.Count; i++)
			{
				Ball ball = list[i];
				if (!(ball == null) && !(ball == this) && ball.isFlower && (ball as FlowerBall).id == id)
				{
					hit = true;
					// Locked flowers are only unlocked; they neither react nor match on this hit.
					if (ball.IsLocked)
					{
						ball.Unlock();
						continue;
					}
					// Skips flowers already reached by an earlier React call, so this loop matches
					// no ball twice.
					if (reacted.Contains(ball))
					{
						continue;
					}
					List<Ball> reactList = ball.React();
					// The delay restarts at 0 for each chain and grows 0.075 s per matched ball,
					// so a chain of three matches at 0, 0.075 and 0.15.
					match_delay = 0f;
					reacted.AddRange(reactList);
					for (int j = 0; j < reactList.Count; j++)
					{
						Ball reactedBall = reactList[j];
						if (!(reactedBall == null) && !(reactedBall == this) && reactedBall.isMounted)
						{
							reactedBall.Match(match_delay);
							match_delay += 0.075f;
						}
					}
				}
			}
		}
		else if (collision.IsLocked)
		{
			collision.Unlock();
			hit = true;
		}
		DismountFromBoard(false, true);
		DetachTail();
		ParticleSystem particleSystem = UnityEngine.Object.Instantiate<GameObject>(EffectsContainer.Instance.matchHameleonEffect, base.transform.position, Quaternion.identity).GetComponent<ParticleSystem>();
		DetachParticleSystemAndPlay(particleSystem);
		AnimateScale(1.5f, 0.3f).setEase(LeanTweenType.easeInBack);
		// Destroy runs only when the 0.3 s fade completes.
		Vision.AnimateAlpha(0f, 0.3f).setOnComplete(delegate
		{
			Destroy();
		});
		if (hit)
		{
			// A hit that only unlocked balls still ends in NoMatch for this ball; MPGame.Match
			// runs only when at least one chain reacted.
			if (reacted.Count > 0)
			{
				MPGame.inst.Match();
				Match(0f);
			}
			else
			{
				NoMatch();
			}
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_expl_" + Randomizer.GetRandValue(1, 3), new object[0]);
			Board.Main.CheckObjectsMount();
			Board.Main.CheckFieldOfForce();
		}
		else
		{
			NoMatch();
			MPGame.inst.NoMatch();
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_new", new object[0]);
		}
	}

	protected void DetachTail()
	{
		if (tail != null)
		{
			DetachParticleSystemAndStop(tail);
			tail = null;
		}
	}

	public override void Shoot(Vector2 direct, float speed = 1f, bool isFlowerRain = false)
	{
		base.Shoot(direct, speed, isFlowerRain);
		cachedRigidbody.freezeRotation = false;
		cachedRigidbody.angularDrag = 0f;
		cachedRigidbody.angularVelocity = -1000f;
		GameObject tailObject = UnityEngine.Object.Instantiate<GameObject>(EffectsContainer.Instance.hameleonTail.gameObject, base.transform.position, Quaternion.identity);
		tailObject.transform.parent = base.transform;
		tailObject.transform.localPosition = new Vector3(0f, 0f, 15f);
		LayerHelper.SetLayerRecursive(tailObject.gameObject, base.gameObject.layer);
		tail = tailObject.GetComponent<ParticleSystem>();
		// Read at shot time, so later aim changes do not affect this shot.
		targetBall = AimTracer.inst.traceBallTarget;
	}

	protected override void OnKillZone()
	{
		base.OnKillZone();
		DetachTail();
	}

	public override void Destroy()
	{
		// DetachTail checks for null, so it can run here even after OnKillZone has already
		// detached the tail.
		DetachTail();
		base.Destroy();
	}
}
