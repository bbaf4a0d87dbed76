/*
 * Completes the counter once Target.IsCompleted holds; immediate updates run the same check, and
 * no target info is set up.
 */
using UnityEngine;

public class ClearBoardTargetCounter : TargetCounter
{
	protected override void InitTargetInfo()
	{
	}

	public override void UpdateCounterImmediate ()
	{
		UpdateCounter ();
	}

	public override void UpdateCounter()
	{
		if(Target.IsCompleted)
		{
			Complete();
		}
	}
}
