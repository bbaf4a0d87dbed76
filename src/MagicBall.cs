/*
 * Loads a spinning magic ball into the gun and moves it to the GroundBouncer layer when it is
 * shot. Every contact with a ball blasts eligible balls within 85.8 units, nearest first. Any
 * contact other than a kill zone spawns a detached explosion. Three counters decide what each
 * contact does: it may do nothing more, split the ball into a smaller, slower pair, or use up the
 * ball's remaining life. A ball whose life runs out is destroyed and closes a score transaction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MagicBall : BonusBall
{
	public tk2dSprite front;

	public tk2dSprite node1;

	public tk2dSprite node2;

	public tk2dSprite back;

	/// <summary>
	/// Base period; the four layers turn at 2.5, 1.11, 1.11 and 3.34 times it, in alternating
	/// directions.
	/// </summary>
	public float rotationTime = 1.2f;

	public int BeforeDuplicateCounter = 1;

	public int DuplicateCounter = 3;

	public int AfterLastDuplicateLifeCounter = 1;

	public ParticleSystem tail;

	public ParticleSystem explosion;

	protected bool wasHit;

	public override void GetBonus()
	{
		base.GetBonus();
		LoadBonusToGun();
	}

	public override void InitBonusSprite()
	{
		StartAnimation();
	}

	protected override void OnCollisionEnter2D(Collision2D collision)
	{
		// Set once the ball is spent, so contacts that arrive before destruction completes are
		// ignored.
		if (blockProcessCollisions)
		{
			return;
		}
		if (collision.collider.tag == "Ball")
		{
			// Only the ball at the contact point on the highest-priority board is checked; if it
			// is a DarkSectorBall it reacts.
			DarkSectorBall darkSectorBall = BoardsController.GetTheMostPriorityBallByPos(collision.collider.transform.position) as DarkSectorBall;
			if (darkSectorBall != null)
			{
				darkSectorBall.StartImpulseAnimation(base.transform);
				darkSectorBall.StartLightningReaction();
			}
			List<Ball> list = new List<Ball>();
			List<Ball> around = board.OverlapCircleAll(base.transform.position, 85.799995f);
			for (int i = 0; i < around.Count; i++)
			{
				Ball ball = around[i];
				// Uses the same eligibility rules as the bomb: mounted, not this ball, not fixed,
				// and not under a dark sector or force field cover.
				if (!(ball == null) && !(ball == this) && ball.isMounted && !ball.isFixed && !ball.IsUnderDarkSector() && !ball.board.CheckIsBallUnderCoverOfFieldOfForce(ball) && !list.Contains(ball))
				{
					list.Add(ball);
					wasHit = true;
				}
			}
			Vector2 origin = base.transform.position;
			list.Sort((Ball a, Ball b) => Vector2.Distance(a.transform.position, origin).CompareTo(Vector2.Distance(b.transform.position, origin)));
			if (list.Count != 0 && MPGame.inst.seriesCount == -1)
			{
				MPGame.inst.Match();
			}
			for (int j = 0; j < list.Count; j++)
			{
				if (list[j].isFlower)
				{
					list[j].Match(0f);
				}
				else
				{
					list[j].FlyFromBoard();
				}
			}
			board.CheckObjectsMount();
			board.CheckFieldOfForce();
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bomb", new object[0]);
		}
		if (!(explosion == null) && collision.collider.tag != "KillZone")
		{
			GameObject burst = UnityEngine.Object.Instantiate<GameObject>(explosion.gameObject, explosion.transform.position, Quaternion.identity);
			SceneLayer.AddNewGameObject(burst);
			DetachParticleSystemAndPlay(burst.GetComponent<ParticleSystem>());
		}
		// With the defaults 1, 3 and 1, contact 1 only spends BeforeDuplicateCounter, contacts 2
		// to 4 each split the ball, and contact 5 destroys it.
		if (BeforeDuplicateCounter > 0)
		{
			BeforeDuplicateCounter--;
		}
		else if (DuplicateCounter > 0)
		{
			DuplicateCounter--;
			Duplicate();
		}
		else
		{
			AfterLastDuplicateLifeCounter--;
			if (AfterLastDuplicateLifeCounter <= 0)
			{
				Destroy();
				MPGame.inst.EndScoreTransaction();
				// Set after Destroy so later contacts return early.
				blockProcessCollisions = true;
			}
		}
	}

	protected void Duplicate()
	{
		// Instantiate copies the public counters as they stand, so with the defaults the first
		// copy, made after DuplicateCounter has dropped to 2, can itself split twice more.
		MagicBall magicBall = UnityEngine.Object.Instantiate(this);
		magicBall.transform.parent = base.transform.parent;
		magicBall.Init();
		magicBall.name = base.name + "_copy" + DuplicateCounter.ToString();
		// An impulse of 800 along this ball's current heading pushes the copy forward.
		magicBall.GetComponent<Rigidbody2D>().AddForce(base.GetComponent<Rigidbody2D>().velocity.normalized * 800f, ForceMode2D.Impulse);
		// Each split opens another score transaction; each ball calls EndScoreTransaction when its
		// life runs out.
		MPGame.inst.StartScoreTransaction();
		DuplicateChange(this, 15f);
		DuplicateChange(magicBall, -15f);
	}

	protected void DuplicateChange(MagicBall mb, float degree)
	{
		// Turns the velocity by degree and divides both speed and scale by 1.33, so the pair
		// separates by 30 degrees; a speed of 1330 drops to 1000.
		mb.GetComponent<Rigidbody2D>().velocity = (Quaternion.Euler(0f, 0f, degree) * mb.GetComponent<Rigidbody2D>().velocity / 1.33f);
		mb.transform.localScale /= 1.33f;
	}

	public override void Shoot(Vector2 direct, float speed = 1f, bool isFlowerRain = false)
	{
		base.Shoot(direct, speed, isFlowerRain);
		cachedRigidbody.freezeRotation = false;
		cachedRigidbody.angularDrag = 0f;
		cachedRigidbody.angularVelocity = 200f;
		base.gameObject.layer = LayerMask.NameToLayer("GroundBouncer");
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "superball_shot");
		AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(AchievementTypes.MagicBaller, delegate(AchieveCounterData e)
		{
			e.AddValue(1).TryShowNextAchieve();
		});
		MPGame.inst.achieveManOfPrinciple = false;
	}

	public void DetachTail()
	{
		DetachParticleSystemAndStop(tail);
		tail = null;
	}

	public void StartAnimation()
	{
		// setLoopClamp repeats each full turn without end.
		LeanTween.rotateAroundLocal(front.gameObject, Vector3.forward, 360f, rotationTime * 2.5f).setLoopClamp();
		LeanTween.rotateAroundLocal(node1.gameObject, Vector3.forward, -360f, rotationTime * 1.11f).setLoopClamp();
		LeanTween.rotateAroundLocal(node2.gameObject, Vector3.forward, 360f, rotationTime * 1.11f).setLoopClamp();
		LeanTween.rotateAroundLocal(back.gameObject, Vector3.forward, -360f, rotationTime * 3.34f).setLoopClamp();
	}

	public override void Destroy()
	{
		DetachTail();
		base.Destroy();
	}
}
