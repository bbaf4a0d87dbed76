/// <summary>
/// One QuickShooter window: runs Seconds from a shot and counts the shots made while it runs.
/// Not saved, so an unfinished window ends with the session.
/// </summary>
public class AchieveQuickShooterTimer : Timer
{
    private static int created;

    public int Shoots;

    /// <summary>
    /// Every window gets its own timer name, so several can run at once.
    /// </summary>
    public AchieveQuickShooterTimer(int seconds) : base("AchieveQuickShooter" + (++created), seconds)
    {
        DontSave = true;
    }
}
