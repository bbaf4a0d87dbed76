/*
 * Runs the rocket booster. When the bonus is taken it is set to run at once but its object is kept
 * alive. When it runs, it finds the nearest eligible mounted ball on the main board, tweens its
 * object there with a flame attached, and then blasts every eligible ball in BlastRadius. All
 * score changes from launch to blast fall inside one score transaction, and the object is
 * destroyed either at the end or, with no effect, when there is no target.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pre-level booster: a rocket flies from the gun to the main board's ball nearest the gun and blows
/// up the balls around it the way a bomb does (fixed, dark-sector and shielded balls stay).
/// </summary>
public class RocketOnStart : BonusBall
{
    public static float BlastRadius = 132f;
    public static float FlightTime = 0.5f;

    public override void GetBonus()
    {
        base.GetBonus();
        immediate = true;
        // The object carries the flame until the blast; Explode destroys it.
        immediateDestroy = false;
    }

    protected override void ExecuteBonusImmediateImpl()
    {
        Ball target = FindTarget();
        // With no eligible ball the booster is used up without a score transaction being opened.
        if (target == null)
        {
            Destroy();
            return;
        }
        MPGame.inst.StartScoreTransaction();
        cachedTransform.position = Gun.inst.shellMountPoint.position;
        GameObject fire = Instantiate(EffectsContainer.Instance.rocketFireFX, cachedTransform.position, Quaternion.identity);
        fire.transform.parent = cachedTransform;
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bomb_throw");
        Vector3 aim = target.transform.position;
        // The target may be destroyed during the flight; the engine's null check then makes the
        // blast happen at the aimed point instead.
        LeanTween.move(gameObject, aim, FlightTime).setOnComplete(() => Explode(target != null ? target.transform.position : aim));
    }

    protected Ball FindTarget()
    {
        Ball target = null;
        Vector2 gunPos = Gun.inst.shellMountPoint.position;
        List<Ball> balls = Board.Main.balls;
        for (int i = 0; i < balls.Count; i++)
        {
            Ball ball = balls[i];
            // Distances are measured in 2D, so depth is ignored; with a strict less-than, a tie
            // keeps the ball found first.
            if (ball != null && ball.isMounted && !ball.isFixed && !ball.IsUnderDarkSector()
                && (target == null || Vector2.Distance(ball.transform.position, gunPos) < Vector2.Distance(target.transform.position, gunPos)))
            {
                target = ball;
            }
        }
        return target;
    }

    protected void Explode(Vector3 position)
    {
        Board main = Board.Main;
        List<Ball> hit = new List<Ball>();
        List<Ball> around = main.OverlapCircleAll(position, BlastRadius);
        for (int i = 0; i < around.Count; i++)
        {
            Ball ball = around[i];
            // The rocket itself is skipped, and the Contains check keeps a ball listed twice by
            // OverlapCircleAll from being hit twice.
            if (ball != null && ball != this && ball.isMounted && !ball.isFixed && !ball.IsUnderDarkSector()
                && !main.CheckIsBallUnderCoverOfFieldOfForce(ball) && !hit.Contains(ball))
            {
                hit.Add(ball);
            }
        }
        if (hit.Count != 0 && MPGame.inst.seriesCount == -1)
        {
            MPGame.inst.Match();
        }
        for (int i = 0; i < hit.Count; i++)
        {
            // Flower balls are matched in place instead of flying off the board.
            if (hit[i].isFlower)
            {
                hit[i].Match(0f);
            }
            else
            {
                hit[i].FlyFromBoard();
            }
        }
        // Once balls are removed, mounting and force-field cover are checked again for the balls
        // left.
        main.CheckObjectsMount();
        main.CheckFieldOfForce();
        GameObject blast = Instantiate(EffectsContainer.Instance.rocketDestroyFX, position, Quaternion.identity);
        blast.SetSceneLayerRecursively();
        UnityEngine.Object.Destroy(blast, 4f);
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "bomb");
        // Closes the transaction opened in ExecuteBonusImmediateImpl before the object goes.
        MPGame.inst.EndScoreTransaction();
        Destroy();
    }
}
