/*
 * Keeps Target.CurrentCount and the shown count equal to the game's score and completes when the
 * target is met; TickCounter is overridden to do nothing.
 */
using UnityEngine;

public class ScoreTargetCounter : TargetCounter
{
	protected override void InitTargetInfo()
	{
		if(Target != null)
		{
			Target.CurrentCount = MPGame.inst.score;
			ShowCount = Target.CurrentCount;
		}

		base.InitTargetInfo ();
	}

	public override void UpdateCounter()
	{
		Target.CurrentCount = MPGame.inst.score;
		ShowCount = Target.CurrentCount;
		
		if(Target.IsCompleted)
		{
			Complete();
		}
	}

	protected override void TickCounter()
	{
	}
}
