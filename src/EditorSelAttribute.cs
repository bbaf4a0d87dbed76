/*
 * Editor tool that changes the lock attributes of a ball already on a cell. If the cell is empty,
 * it can first spawn a flower ball there.
 */
using UnityEngine;

public class EditorSelAttribute : EditorSelector
{
	public bool IsFrozen;
    public bool IsFrozenDouble;
    public bool IsSmoked;
    public bool IsFaded;

    public bool UpdateFreeze;
    public bool UpdateFade;
    public bool GenerateNewBalls;

    public override void Create(EditorCell cell, bool symmerty = false)
    {      
		Ball ball = cell.GetBall(GetBoardType());
		if (ball != null)
		{
            if (ball.isFixed) {
                return;
            }

            // The lock assignments run in the order smoked, frozen, double frozen, so the last
            // true flag wins: IsSmoked and IsFrozen both set gives Frozen.
            if (UpdateFreeze)
		    {
			    if (IsSmoked)
			    {
					ball.Lock = Ball.LockType.Dandelion;
			    }
    
			    if (IsFrozen)
			    {
					ball.Lock = Ball.LockType.Frozen;
			    }

                if (IsFrozenDouble)
                {
                    ball.Lock = Ball.LockType.FrozenDouble;
                }
            }
			ball.InitVision();
		}
        else if (GenerateNewBalls)
        {
            var newBall = BallsFactory.Instance.InstantiateFlowerBall(5, false);
            newBall.Init();
            newBall.MountToBoard(cell.transform.position - Board.Main.transform.position);
            cell.SetBall(newBall, GetBoardType());
            // Calling Create again now finds the new ball and applies the attribute flags to it.
            Create(cell);
        }
    }

    protected override void InitBall(Ball ball, EditorCell cell)
    {
    }
}
