/*
 * Picking up this bonus immediately enables the laser aim tracer and plays its sound.
 */
using UnityEngine;

public class Laser : BonusBall
{
	public override void GetBonus()
	{
		base.GetBonus();
		immediate = true;
	}

	protected override void ExecuteBonusImmediateImpl()
	{
		LaserTracer.inst.Enable();
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "laser_aim");
	}
}
