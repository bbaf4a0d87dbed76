/*
 * Ball that destroys itself right after the base handling when its field of force breaks.
 */
using UnityEngine;

public class FieldOfForceBall : Ball
{
	public FieldOfForceBall() : base()
	{
	}

    public override void Init()
    {
        base.Init();
    }

    public override void BreakFieldOfForce()
    {
        base.BreakFieldOfForce();
        Destroy();
    }
}
