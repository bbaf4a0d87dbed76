/*
 * Holds a recorded play session: a list of actions, each with the real-time pause since the
 * previous one, plus a queue of integers drawn during play. Recording adds actions together with
 * their elapsed time. PlayCorutine waits out each pause in turn and then performs the action
 * against the gun or bonus systems. Init must run first so that the first pause is measured from
 * that moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class TrackInfo
{
	public abstract class CommonAction
	{
		public abstract void DoAction();
		public float pauseTime;
	}

	public class PreShootAction: CommonAction
	{
		public override void DoAction()
		{
			Gun.inst.PreShoot();
		}
	}

	public class ShootAction : CommonAction
	{
		public float rotationAngle;

		public override void DoAction()
		{
			Gun.inst.SetRotation(rotationAngle);
			// The shot fires one second after the rotation is set.
			LeanTween.delayedCall(TrackController.instance.gameObject, Gun.inst.Shoot, 1);
		}
	}
	
	public class ExecuteBonus: CommonAction
	{
		public BonusType bonusType;

		public override void DoAction()
		{
			bool complexBonus = false;
			// A bonus with its own executor in the game interface is triggered through that
			// executor; any other bonus is taken from the player and run through BonusFactory.
			BonusExecutor[] bonusExecutor = MPGame.GameInterface.bonuses.GetComponentsInChildren<BonusExecutor>();
			for (int i = 0; i < bonusExecutor.Length; i++)
			{
				if (bonusExecutor[i].bonusType == bonusType)
				{
					bonusExecutor[i].Execute();
					complexBonus = true;
					break;
				}
			}

			if (!complexBonus)
			{
				PlayerController.Instance.PlayerInfo.UseBonus(bonusType);
				BonusFactory.Inst.Execute(bonusType);

				// Replaying extra steps also closes every open out-of-shots window.
				if (bonusType == BonusType.AdditionalSteps)
				{
					var list = InstancesManager.WindowsManager.GetAllWindows(WindowsManager.GetFullWindowTypeName(new OutOfShotsStarter()));
					if (list != null)
					{
						for (int i = 0; i < list.Count; i++)
						{
							list[i].Close();
						}
					}
				}
			}
		}
	}

	public class Swap : CommonAction
	{
		public override void DoAction()
		{
			Gun.inst.SwapBalls(null);
		}
	}

	public int levelNumber;

	public bool levelComplete = false;
	protected float curTime;

	public List<CommonAction> actions = new List<CommonAction>();
	public List<int> intValues = new List<int>();

	public void Init()
	{
		curTime = Time.realtimeSinceStartup;
		levelNumber = PlayerController.Instance.PlayerInfo.CurrentLevelNumber;
	}


	public int GetInt()
	{
		// Values are consumed in the order they were recorded; an empty queue throws.
		int val = intValues[0];
		intValues.RemoveAt(0);
		return val;
	}

	public void AddInt(int val)
	{
		intValues.Add(val);
	}

	protected void AddAction(CommonAction action)
	{
		// Example: with Init at 9.0 seconds, actions at 10.0 and 12.5 seconds get pauses of 1.0
		// and 2.5.
		action.pauseTime = Time.realtimeSinceStartup - curTime;
		curTime = Time.realtimeSinceStartup;
		actions.Add(action);
	}

	public void AddPreShootAction()
	{
		var action = new PreShootAction();
		AddAction(action);
	}

	public void AddShootAction()
	{
		var action = new ShootAction();
		action.rotationAngle = Gun.inst.CurRotationAngle;
		AddAction(action);
	}

	public void AddExecuteBonus(BonusType bonusType)
	{
		var action = new ExecuteBonus();
		action.bonusType = bonusType;
		AddAction(action);
	}

	public void AddSwap()
	{
		var action = new Swap();
		AddAction(action);
	}

	public IEnumerator PlayCorutine()
	{
		for (int i = 0; i < actions.Count; i++)
		{
			var action = actions[i];
			yield return new WaitForSeconds(action.pauseTime);
			action.DoAction();
		}
	}
}
