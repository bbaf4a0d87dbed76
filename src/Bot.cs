/*
 * Plays levels automatically in level-editor auto-play mode and records how many shots each run
 * needed. For each turn, Calc simulates shots across the gun's angle range with both the loaded
 * and the next shell, scores them, and picks an angle. The bot then fakes a touch drag toward that
 * angle and waits for the board to stop rotating before calculating again. Board events, a
 * LeanTween fallback timer and the shared fields maxAngle, pos, petalific and reactList carry
 * state from one step to the next. At level end it logs the shot count and either replays or
 * returns to the editor.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class Bot : MonoBehaviourExSingleton<Bot>
{
    /// <summary>
    /// Balls that would react to the simulated shot; Shoot rebuilds it and mountedFunc reads it.
    /// </summary>
    List<Ball> reactList;

    float maxAngle;
    float maxShot;
    /// <summary>
    /// Counts consecutive turns whose best score exceeded 1; reset to 0 on any weaker turn.
    /// </summary>
    int petalific = 0;
    /// <summary>
    /// Static shot counter for the current run; Calc saves it to LevelEditor.trys and zeroes it at
    /// level end.
    /// </summary>
    public static int shotsFired = 0;
    float radius = Ball.circleRadius;

    private class ShootResult
    {
        public float angle;
        public float Score;
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    /// <summary>
    /// Does nothing outside auto-play mode. Each run started in that mode uses up one of the
    /// remaining NumAutoPlay runs.
    /// </summary>
    private void Start()
    {
        if (LevelEditor.IsAutoPlayMode)
        {
            LevelEditor.NumAutoPlay--;
            BoardsController.OnBoardsAppeared += Calc;
            Gun.inst.OnShoot += OnShoot;
        }
    }

    void OnShoot(Ball ball)
    {
        // Only the shots fired before the level ends are counted; the flower rain's are not.
        if (!MPGame.inst.IsLevelEnd())
        {
            shotsFired++;
        }
    }

    /// <summary>
    /// Unsubscribes from board appearance first, so only the first appearance starts the loop;
    /// after that, OnBoardRotationEnded drives each turn.
    /// </summary>
    public void Calc()
    {
        BoardsController.OnBoardsAppeared -= Calc;
        if (MPGame.inst.IsLevelEnd())
        {
            LevelEditor.trys.Add(shotsFired);

            if (LevelEditor.NumAutoPlay > 0)
            {
                MPGame.inst.ReplayLevel();
            }
            else
            {
                MPGame.StartLevelEditor();
            }
            petalific = 0;
            shotsFired = 0;
            return;
        }
        // The angle grid is sampled in half-degree steps; dict maps each angle to its result so
        // that neighbouring angles can be looked up.
        float step = 0.5f;

        Dictionary<float, ShootResult> dict = new Dictionary<float, ShootResult>();
        List<ShootResult> results = new List<ShootResult>();
        // -1 stands for a shell that is not a flower, so no neighbour can match it in Shoot.
        int flowerType = Gun.inst.shell is FlowerBall ? (Gun.inst.shell as FlowerBall).flowerId : -1;

        // Covers the whole range, centred on straight up. For example, if Gun.maxGunAngle were 60,
        // it would test 30 to 149.5, which is 240 samples.
        for (float i = 90 - Gun.maxGunAngle; i < 90 + Gun.maxGunAngle; i += step)
        {
            var res = Shoot(i, flowerType);
            results.Add(res);
            dict.Add(i, res);
        }
        // Swap candidates are stored with 180 added to their angle, so one sorted list holds both
        // shells. The 0.05 penalty makes an equal score without a swap rank higher.
        if (Gun.inst.IsCanBeSwapped() && !Gun.inst.SwappingDisabled)
        {
            flowerType = Gun.inst.nextShell is FlowerBall ? (Gun.inst.nextShell as FlowerBall).flowerId : -1;
            for (float i = 90 - Gun.maxGunAngle; i < 90 + Gun.maxGunAngle; i += step)
            {
                var res = Shoot(i, flowerType);
                res.angle += 180;
                res.Score -= 0.05f;
                results.Add(res);
                dict.Add(180 + i, res);
            }
        }
        // Sorts by descending score.
        results.Sort((x, y) => -1 * x.Score.CompareTo(y.Score));
        var maxRes = 0;
        for (var i = 0; i < results.Count; i++)
        {
            // Picks the best angle whose two neighbours give the same score; if none qualify, index
            // 0 is used.
            if (dict.ContainsKey(results[i].angle - step) && dict.ContainsKey(results[i].angle + step))
            {
                if (dict[results[i].angle - step].Score == dict[results[i].angle + step].Score)
                {
                    maxRes = i;
                    break;
                }
            }
        }
        // Uses the chosen result, which the neighbour check above may have moved off index 0.
        if (results[maxRes].Score > 1)
        {
            petalific++;
        }
        else
        {
            petalific = 0;
        }
        // An angle above 180 marks a swap candidate. After removing the offset, firing waits for
        // the swapped shell to load; otherwise it fires at once.
        if (results[maxRes].angle > 180)
        {
            maxAngle = results[maxRes].angle - 180;
            Gun.inst.OnShellLoaded += OnShellLoaded;
            SwapBalls();
        }
        else
        {
            maxAngle = results[maxRes].angle;
            OnShellLoaded();
        }
    }

    /// <summary>
    /// Fakes the swap input as a press, a release and then the swap call, with no source object.
    /// </summary>
    void SwapBalls()
    {
        Gun.inst.swapBallsInputSink_OnDown(null);
        Gun.inst.SwapBallsInputSink_OnUp(null);
        Gun.inst.SwapBalls(null);
    }

    /// <summary>
    /// Subscribes for the end of board rotation before firing, so the next Calc runs after this
    /// shot settles.
    /// </summary>
    void OnShellLoaded()
    {
        Gun.inst.OnShellLoaded -= OnShellLoaded;
        BoardsController.GetBoard(Board.BoardType.Main).OnBoardRotationEnded += OnBoardRotationEnded;

        stillRotate = true;
        // Fallback: if no rotation-ended event arrives within 5 seconds, CheckRotation calls the
        // handler anyway.
        var t = LeanTween.delayedCall(gameObject, 5, CheckRotation);
        checkRotation = t.uniqueId;

        // Aim point: 250 screen units from the gun's screen position, rotated by maxAngle.
        pos = MPGame.inst.mCamera.WorldToScreenPoint(Gun.inst.gunTransform.position);
        var delta = Quaternion.Euler(0, 0, maxAngle) * new Vector3(250, 0, 0);
        pos += delta;
        StartCoroutine(RealShoot());
    }

    int checkRotation = -1;
    bool stillRotate = false;
    Vector3 pos;

    /// <summary>
    /// Reached only through the delayed call; stillRotate stops it when the real event came first.
    /// </summary>
    void CheckRotation()
    {
        if(stillRotate)
        {
            OnBoardRotationEnded();
        }
    }

    /// <summary>
    /// Cancels the pending fallback so the handler does not run twice, then unsubscribes and starts
    /// the next turn.
    /// </summary>
    void OnBoardRotationEnded()
    {
        if(checkRotation!=-1)
        {
            LeanTween.cancel(gameObject, checkRotation, false);
            checkRotation = -1;
            stillRotate = false;
        }
        stillRotate = false;
        BoardsController.GetBoard(Board.BoardType.Main).OnBoardRotationEnded -= OnBoardRotationEnded;

        // After five strong turns in a row, waits 2 seconds before calculating again and resets
        // the streak.
        if (petalific == 5)
        {
            petalific = 0;
            LeanTween.delayedCall(gameObject, 2f, Calc);
            return;
        }

        Calc();
    }

    /// <summary>
    /// Simulates a drag: a touch starts at pos, is held over pos for 20 end-of-frame steps, and
    /// then ends without being cancelled.
    /// </summary>
    IEnumerator RealShoot()
    {
        yield return new WaitForEndOfFrame();
        MPGame.inst.OnTouchStarted(0, pos, null);

        for (var i = 0; i < 20; i++)
        {
            MPGame.inst.OnOver((GameObject)null, pos);
            yield return new WaitForEndOfFrame();
        }

        MPGame.inst.OnTouchEnded(0, false, pos, null);
    }

    /// <summary>
    /// Traces a circle of ball radius from the gun and returns a score for the angle. Side and top
    /// walls reflect it, ground gives 0, a collider that is not a ball gives -1, a ball that is not
    /// a flower gives 0, and a flower is scored by the board around it.
    /// </summary>
    ShootResult Shoot(float angle, int shellID)
    {
        // Bit mask that combines physics layers 8 and 17 for the cast.
        var layers = (1 << 8) + (1 << 17);
        var pos = (Vector2) Gun.inst.gunTransform.position;
        var dir = (Vector2) (Quaternion.Euler(0, 0, angle) * Vector3.right);

        while (true)
        {
            // Each bounce starts a new cast from the contact point, pushed out by one radius along
            // the normal so it does not hit the same wall again.
            var hit = Physics2D.CircleCast(pos, radius, dir, Mathf.Infinity, layers);

            var hitName = hit.collider.gameObject.name;
            // Blade colliders take their parent's name, so they follow the parent's case.
            if (hitName == "Blade")
            {
                hitName = hit.collider.transform.parent.name;
            }
            switch (hitName)
            {
                case "Top":
                case "Right":
                case "Left":
                    pos = hit.point + hit.normal * radius;
                    dir = Vector2.Reflect(dir, hit.normal);
                    break;
                case "Ground":
                    return new ShootResult()
                    {
                        Score = 0,
                        angle = angle
                    };
                default:
                    var ball = hit.collider.GetComponent<Ball>();
                    if (ball == null)
                    {
                        return new ShootResult()
                        {
                            Score = -1,
                            angle = angle
                        };
                    }
                    else
                    {
                        if (ball.isFlower)
                        { 
                            reactList = new List<Ball>();
                            var hitballPos = ball.transform.parent.InverseTransformPoint(hit.point).ToVector2();

                            var mountPoint = GetNearestMountPoint(ball, hitballPos);
                            var worldMountPoint = BoardsController.GetBoard(Board.BoardType.Main).transform.TransformPoint(mountPoint);

                            // Each locked neighbour adds 0.7. Unlocked flowers of the shell's id,
                            // unless under a field of force, add their React results to reactList.
                            var neighbours = BoardsController.GetBoard(Board.BoardType.Main).OverlapCircleAll(worldMountPoint, 54.999996f);
                            float score = 0;
                            for(int i = 0; i < neighbours.Count; i++)
                            {
                                if(neighbours[i].IsUnderFieldOfForce)
                                {
                                    continue;
                                }
                                if(neighbours[i].IsLocked)
                                {
                                    score += 0.7f;
                                }
                                if(neighbours[i].isFlower && (neighbours[i] as FlowerBall).flowerId == shellID&& !neighbours[i].IsLocked)
                                {
                                    reactList.AddRange(neighbours[i].React());
                                }
                            }
                            // Removes duplicates, since neighbouring reactions can return the same
                            // ball.
                            reactList = reactList.Distinct().ToList();

                            List<Ball> mountedBalls = new List<Ball>();
                            // mountedFunc filters out balls in reactList, so mountedBalls holds
                            // only those still reached from fixedBall. The board's ball count
                            // minus that number is added to the score.
                            BoardsController.GetBoard(Board.BoardType.Main).fixedBall.ReactBaseNoAlloc(mountedFunc, ref mountedBalls);
                            score += BoardsController.GetBoard(Board.BoardType.Main).balls.Count - mountedBalls.Count;

                            return new ShootResult()
                            {
                                Score = score,
                                angle = angle
                            };
                        }
                        else
                        {
                            return new ShootResult()
                            {
                                Score = 0,
                                angle = angle
                            };
                        }
                    }
            }
        }
    }

    /// <summary>
    /// Snaps a board-local hit point to the hex grid, then checks that cell and its six neighbours.
    /// It returns the one closest to the hit that is empty but next to a mounted ball, or the
    /// snapped point if none qualifies.
    /// </summary>
    protected Vector2 GetNearestMountPoint(Ball target, Vector2 pos)
    {
        var hitPos = new Vector2(pos.x, pos.y);
        var board = BoardsController.GetBoard(Board.BoardType.Main);

        var offset = new Vector2[7] { new Vector2(0, 0),
                                          new Vector2(-Ball.stepX, 0),
                                          new Vector2(-Ball.stepX / 2, Ball.stepY),
                                          new Vector2(Ball.stepX / 2, Ball.stepY),
                                          new Vector2(Ball.stepX, 0),
                                          new Vector2(Ball.stepX / 2, -Ball.stepY),
                                          new Vector2(-Ball.stepX / 2, -Ball.stepY)};

        // Rows sit at multiples of stepY, and odd rows (by absolute row index) shift half a step
        // in x. The board's local x position is added before rounding x.
        var baseY = Mathf.RoundToInt(pos.y / Ball.stepY);
        var baseX = Mathf.RoundToInt(pos.x / Ball.stepX + board.transform.localPosition.x);

        pos.y = (baseY) * Ball.stepY;
        pos.x = (baseX) * Ball.stepX + ((Mathf.Abs(baseY) % 2 == 1) ? Ball.stepX / 2 : 0);

        var best = pos;
        var result = pos;
        var closestDist = float.MaxValue;

        for (int i = 0; i < offset.Length; i++)
        {
            var mountPoint = best + offset[i];
            var mountPointWP = board.transform.TransformPoint(mountPoint);

            var currentDist = Vector2.Distance(mountPoint, hitPos);

            // freeSpace is set when a mounted ball lies within half a step, which means the cell
            // is taken, and such cells are rejected. existCollider requires a mounted ball within
            // a full step.
            var freeSpace = false;
            var existCollider = false;
            var nearBalls = board.OverlapCircleAll(mountPointWP, Ball.stepX / 2);
            for (int j = 0; j < nearBalls.Count; j++)
            {
                var ball = nearBalls[j];
                if (ball != null && ball != this && ball.isMounted)
                {
                    freeSpace = true;
                }
            }

            nearBalls = board.OverlapCircleAll(mountPointWP, Ball.stepX);
            for (int j = 0; j < nearBalls.Count; j++)
            {
                var ball = nearBalls[j];
                if (ball != null && ball != this && ball.isMounted)
                {
                    existCollider = true;
                }
            }

            if (currentDist < closestDist && existCollider && !freeSpace)
            {
                closestDist = currentDist;
                result = mountPoint;
            }
        }
        return result;
    }

    /// <summary>
    /// Keeps only balls that are not in reactList, the list the last Shoot built.
    /// </summary>
    bool mountedFunc(Ball arg1)
    {
        return !reactList.Contains(arg1);
    }
}
