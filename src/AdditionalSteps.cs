/*
 * Picking up this bonus immediately adds steps through MPGame.inst.AddSteps.
 */
using UnityEngine;

public class AdditionalSteps : BonusBall
{
	public override void GetBonus()
	{
		base.GetBonus();
		immediate = true;
	}

	protected override void ExecuteBonusImmediateImpl()
	{
		MPGame.inst.AddSteps();
	}
}
