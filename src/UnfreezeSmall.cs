using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Booster that takes one layer of ice (or the dandelion) off the Count locked balls nearest the gun.
/// </summary>
public class UnfreezeSmall : BonusBall
{
    public static int Count = 5;

    public override void GetBonus()
    {
        base.GetBonus();
        immediate = true;
    }

    protected override void ExecuteBonusImmediateImpl()
    {
        UnlockNearest(Count);
    }

    /// <summary>
    /// Unlocks up to count locked balls of every board, nearest the gun first; balls that cannot be
    /// unlocked now (under a field of force or a dark sector) are left out.
    /// </summary>
    public static void UnlockNearest(int count)
    {
        List<Ball> locked = new List<Ball>();
        List<Board> boards = BoardsController.GetBoards();
        for (int i = 0; i < boards.Count; i++)
        {
            locked.AddRange(boards[i].balls.FindAll(b => b != null && b.IsLocked && !b.IsUnderFieldOfForce && !b.IsUnderDarkSector()));
        }
        Vector2 gunPos = Gun.inst.shellMountPoint.position;
        locked.Sort((a, b) => Vector2.Distance(a.transform.position, gunPos).CompareTo(Vector2.Distance(b.transform.position, gunPos)));
        for (int i = 0; i < locked.Count && i < count; i++)
        {
            locked[i].Unlock();
        }
    }
}
