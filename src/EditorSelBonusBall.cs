/*
 * Editor tool that places a bonus container ball of the configured bonus type after the base
 * creation step.
 */
using UnityEngine;

public class EditorSelBonusBall : EditorSelector
{
    public BonusType bonusType;

    public override Ball CreateImpl(EditorCell cell, bool symmerty = false)
    {
        base.CreateImpl(cell);
        return BallsFactory.Instance.InstantiateBonusContainer(bonusType);
    }
}
