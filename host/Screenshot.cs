// What the start prints for "show": the open windows with their labels' texts, the map's levels, and in a level
// the score, shots, targets, the gun's shells, the balls in flight and the board's balls by kind and their locks.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Prints the screen as text.
/// </summary>
public static class Screenshot
{
    /// <summary>
    /// Writes a line with the scene name and seconds since start, then one line per visible window.
    /// The map summary follows when the active scene is "Map" and a game state exists, and the
    /// level summary when a game with a level is running.
    /// </summary>
    public static void Show(TextWriter output)
    {
        output.WriteLine("scene " + SceneManager.GetActiveScene().name + ", " + Time.time.ToString("0.00") + " s");
        foreach (ViewController view in InstancesManager.WindowsManager.VisibleViews.Where(v => v != null))
        {
            // Only labels with non-empty text are listed, each as its name and quoted text, so a
            // window without such labels prints just its name.
            string labels = string.Join(", ", view.GetComponentsInChildren<UILabel>()
                .Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.name + " \"" + l.text + "\""));
            output.WriteLine("  window " + view.name + (labels.Length > 0 ? ": " + labels : ""));
        }
        if (SceneManager.GetActiveScene().name == "Map" && CurrentGameState.Instance != null)
        {
            ShowMap(output);
        }
        if (MPGame.inst != null && MPGame.inst.Level != null)
        {
            ShowLevel(output, MPGame.inst);
        }
    }

    private static void ShowMap(TextWriter output)
    {
        PlayerInfoModel player = PlayerController.Instance.PlayerInfo;
        string levels = string.Join(", ", Object.FindObjectsOfType<LevelSelector>().OrderBy(l => l.levelNumber).Select(l =>
        {
            LevelInfo info = PlayerController.Instance.GetLevelInfoRaw(l.levelNumber);
            // The checks run in order: a level above the player's max is closed, one whose unlock
            // animation is still locked is locked, the max level is open, and lower levels are
            // done with their stars (0 without level info). With max 5, level 7 is closed, 5 is
            // open and 3 is done.
            string state = l.levelNumber > player.MaxLevelNumber ? "closed" : l.UnlockAnimation != null && l.UnlockAnimation.IsLocked
                ? "locked" : l.levelNumber == player.MaxLevelNumber ? "open" : "done " + (info != null ? info.starsCount : 0) + " stars";
            return l.levelNumber + " " + state;
        }));
        output.WriteLine("  map: lives " + player.LivesCount + ", crystals " + player.Crystals + "; levels " + levels);
    }

    private static void ShowLevel(TextWriter output, MPGame game)
    {
        // Score targets take the game's score as their current count and the others take
        // CurrentCount; an ID above 0 adds " #ID", giving for example "Score 1200/3000".
        string targets = string.Join(", ", game.targets.Select(t => t.TargetType + (t.TargetID > 0 ? " #" + t.TargetID : "")
            + " " + (t.TargetType == LevelModel.TargetModelType.Score ? game.score : t.CurrentCount) + "/" + t.NeededCount
            + (t.IsCompleted ? " done" : "")));
        output.WriteLine("  level: score " + game.score + ", stars " + game.starsCount + ", shots "
            + (game.infiniteShotsCount ? "unlimited" : game.shotsCount.ToString()) + "; targets " + targets);
        Gun gun = game.gun;
        // DeltaAngle(0, a) brings the rotation into -180..180, so 350 prints as -10.0.
        output.WriteLine("  gun: angle " + Mathf.DeltaAngle(0f, gun.CurRotationAngle).ToString("0.0") + ", shell "
            + Name(gun.shell) + ", next " + Name(gun.nextShell) + (gun.SwappingDisabled ? ", swapping blocked" : "")
            + (gun.UseBubbles ? ", bubble mode" : ""));
        foreach (Ball ball in Object.FindObjectsOfType<Ball>())
        {
            Rigidbody2D body = ball.GetComponent<Rigidbody2D>();
            // Only balls with a non-kinematic body count as flying; balls without a body or with a
            // kinematic one are skipped.
            if (body != null && !body.isKinematic)
            {
                output.WriteLine("  flying: " + Name(ball) + " at " + Point(ball.transform.position) + " moving " + Point(body.velocity));
            }
        }
        foreach (Board board in BoardsController.GetBoards())
        {
            // Null entries are skipped here but still counted in board.balls.Count; groups are
            // sorted by name, e.g. "Blue x2, Red x3".
            string balls = string.Join(", ", board.balls.Where(b => b != null).GroupBy(b => Name(b))
                .OrderBy(g => g.Key).Select(g => g.Key + " x" + g.Count()));
            output.WriteLine("  board " + board.type + ": " + board.balls.Count + " balls" + (balls.Length > 0 ? ": " + balls : ""));
            // The key is the lock's text, "FieldOfForce", or both joined by a space when a ball
            // has both.
            string locks = string.Join(", ", board.balls.Where(b => b != null && (b.IsLocked || b.IsUnderFieldOfForce))
                .GroupBy(b => (b.IsLocked ? b.Lock.ToString() : "") + (b.IsUnderFieldOfForce ? (b.IsLocked ? " " : "") + "FieldOfForce" : ""))
                .OrderBy(g => g.Key).Select(g => g.Key + " x" + g.Count()));
            if (locks.Length > 0)
            {
                output.WriteLine("  board " + board.type + " locks: " + locks);
            }
        }
    }

    private static string Name(Ball ball)
    {
        // "Red_Shot(Clone)" becomes "Red", so instantiated and shot copies group under one name.
        return ball == null ? "none" : ball.name.Replace("(Clone)", "").Replace("_Shot", "");
    }

    private static string Point(Vector3 p)
    {
        // Rounds to whole units, so (12.6, -3.2) prints as "(13, -3)".
        return "(" + p.x.ToString("0") + ", " + p.y.ToString("0") + ")";
    }
}
