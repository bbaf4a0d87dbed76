/*
 * Chooses the next shell id so that shots follow a level's predefined flower order. It tracks
 * flower balls that were shot and are still flying. It drops order entries whose board positions
 * no longer all hold flower balls, then compares the remaining entries in order against the flying
 * and loaded shells. Init subscribes to the gun and DeInit unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PredefinedFlowerOrder
{
	private List<LevelModel.PredefinedFlowerItem> predefinedFlowerOrder = new List<LevelModel.PredefinedFlowerItem>();
	private List<Ball> balls = new List<Ball>();

	public void Init(List<LevelModel.PredefinedFlowerItem> predefinedFlowerOrder)
	{
		this.predefinedFlowerOrder = new List<LevelModel.PredefinedFlowerItem>(predefinedFlowerOrder);
		Gun.inst.OnShoot += Gun_OnShoot;
	}

	private void Gun_OnShoot(Ball shell)
	{
        if (shell is FlowerBall)
        {
            shell.OnEndOfShoot += Shell_OnEndOfShoot;
            balls.Add(shell);
        }
	}

	private void Shell_OnEndOfShoot(Ball shell)
	{
		shell.OnEndOfShoot -= Shell_OnEndOfShoot;
		balls.Remove(shell);
	}

	private Ball GetBallByPsition(LevelModel.PredefinedFlowerItem.Coord position)
	{
		var pos = LevelModel.BallModel.ModelToBoardPosition(position.x, position.y);
		// Matches on each ball's original local position after converting from model coordinates;
		// returns null if no ball is there.
		return Board.Main.balls.Find(e => (Vector2)e.OrgLocalPos == pos);
	}

	private bool ClearFunc(LevelModel.PredefinedFlowerItem item)
	{
		for (var idx = 0; idx < item.positions.Count; idx++)
		{
			var ball = GetBallByPsition(item.positions[idx]);
			if (ball == null || !(ball is FlowerBall))
			{
				return true;
			}
		}
		return false;
	}

	public int GetNextShellID()
	{
		if (predefinedFlowerOrder == null || predefinedFlowerOrder.Count == 0)
		{
			return -1;
		}

		// Example: an entry whose second position is empty or holds a non-flower ball is dropped.
		predefinedFlowerOrder.RemoveAll(e => ClearFunc(e));

		if (predefinedFlowerOrder.Count == 0)
		{
			return -1;
		}

		List<Ball> targetBalls = new List<Ball>(balls);
		if (Gun.inst != null && Gun.inst.shell != null)
		{
			targetBalls.Add(Gun.inst.shell);
		}

		// Entry i pairs with the i-th shell already committed; the first entry that has no shell
		// or a different id decides the result, and -1 means every entry is covered.
		for (var orderIdx = 0; orderIdx < predefinedFlowerOrder.Count; orderIdx++)
		{
			var ball = GetBallByPsition(predefinedFlowerOrder[orderIdx].positions[0]);
			if (targetBalls.Count <= orderIdx)
			{
				return ball.id;
			}
			else
			{
				if (targetBalls[orderIdx].id != ball.id)
				{
					return ball.id;
				}
			}
		}
		return -1;
	}

	public void DeInit()
	{
		if (Gun.inst != null)
		{
			Gun.inst.OnShoot -= Gun_OnShoot;
		}
	}
}
