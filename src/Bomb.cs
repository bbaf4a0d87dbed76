/*
 * Loads a bomb into the gun and turns off aim bouncing while it is loaded. ExecuteBonus runs on a
 * hit or on a wall contact. It first lets the nearest Top-board ball within 79.2 units react if it
 * is a DarkSectorBall. It then removes every eligible ball within 132 units on its own board,
 * nearest first. Last, it rechecks mounting, shows the effect prepared in Init, destroys itself
 * and turns aim bouncing back on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Bomb : BonusBall
{
	private GameObject destroyFX;

	public override void Init()
	{
		base.Init();
		// The effect is created once, hidden and parented to the bomb so that it follows it;
		// ExecuteBonus detaches it and shows it.
		destroyFX = UnityEngine.Object.Instantiate<GameObject>(EffectsContainer.Instance.rocketDestroyFX, base.transform.position, base.transform.rotation);
		destroyFX.transform.parent = base.transform;
		destroyFX.SetSceneLayerRecursively();
		destroyFX.SetActive(false);
	}

	public override void GetBonus()
	{
		base.GetBonus();
		LoadBonusToGun();
		// Stays false while the bomb is loaded; the last step of ExecuteBonus sets it back to
		// true.
		AimTracer.inst.CanBounce = false;
	}

	public override void ExecuteBonus(Ball collision)
	{
		Vector2 origin = base.transform.position;
		List<Ball> list = BoardsController.GetBoard(Board.BoardType.Top).OverlapCircleAll(base.transform.position, 79.200005f);
		if (list.Count > 0)
		{
			// Only the closest ball is checked; with balls at distances 20 and 50, the one at 20
			// decides whether a dark sector reacts.
			list.Sort((Ball a, Ball b) => Vector2.Distance(a.transform.position, origin).CompareTo(Vector2.Distance(b.transform.position, origin)));
			DarkSectorBall darkSectorBall = list[0] as DarkSectorBall;
			if (darkSectorBall != null)
			{
				darkSectorBall.StartImpulseAnimation(base.transform);
				darkSectorBall.StartLightningReaction();
			}
		}
		List<Ball> hit = new List<Ball>();
		List<Ball> around = board.OverlapCircleAll(base.transform.position, 132f);
		for (int i = 0; i < around.Count; i++)
		{
			Ball ball = around[i];
			// A ball counts only if it is mounted, is not the bomb, is not fixed, is not under a
			// dark sector or force field cover, and is not already listed.
			if (!(ball == null) && !(ball == this) && ball.isMounted && !ball.IsUnderDarkSector() && !ball.isFixed && !ball.board.CheckIsBallUnderCoverOfFieldOfForce(ball) && !hit.Contains(ball))
			{
				hit.Add(ball);
			}
		}
		hit.Sort((Ball a, Ball b) => Vector2.Distance(a.transform.position, origin).CompareTo(Vector2.Distance(b.transform.position, origin)));
		if (hit.Count != 0 && MPGame.inst.seriesCount == -1)
		{
			MPGame.inst.Match();
		}
		for (int j = 0; j < hit.Count; j++)
		{
			// Flowers are matched in place with no delay; every other hit ball is knocked off the
			// board.
			if (hit[j].isFlower)
			{
				hit[j].Match(0f);
			}
			else
			{
				hit[j].FlyFromBoard();
			}
		}
		// Mounting is rechecked once, after every hit ball has been removed.
		board.CheckObjectsMount();
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bomb", new object[0]);
		// Moved off the bomb before Destroy so the effect is no longer tied to it; Unity removes
		// the effect 4 seconds later.
		destroyFX.transform.parent = SceneLayer.transform;
		destroyFX.SetActive(true);
		UnityEngine.Object.Destroy(destroyFX, 4f);
		Destroy();
		board.CheckFieldOfForce();
		AimTracer.inst.CanBounce = true;
	}

	protected override void OnWallsCollision()
	{
		// A wall contact detonates with no collision ball, and the score transaction is then
		// closed.
		ExecuteBonus(null);
		MPGame.inst.EndScoreTransaction();
	}

	public override void Shoot(Vector2 direct, float speed = 1f, bool isFlowerRain = false)
	{
		base.Shoot(direct, speed, isFlowerRain);
		cachedRigidbody.freezeRotation = false;
		cachedRigidbody.angularDrag = 0f;
		cachedRigidbody.angularVelocity = 200f;
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bomb_throw", new object[0]);
		MPGame.inst.achieveManOfPrinciple = false;
	}

	public override bool IsDestroyByDarkSector()
	{
		return false;
	}
}
