/// <summary>
/// Saves the battery: the game runs at its full frame rate only while something needs it (a touch, an
/// animation, a loading screen has acquired the resources), and at the profile's idle rate otherwise.
/// </summary>
public class BatteryManager
{
    public enum EnergyProfiles
    {
        Normal,
        Saving
    }

    private int acquired;

    public EnergyProfiles CurProfile = EnergyProfiles.Normal;

    /// <summary>
    /// Frames a second wanted now.
    /// </summary>
    private int FrameRate
    {
        get { return acquired > 0 ? 60 : CurProfile == EnergyProfiles.Normal ? 30 : 15; }
    }

    public void AcquireResources()
    {
        acquired++;
    }

    public void ReleaseResources()
    {
        if (acquired > 0)
            acquired--;
    }
}
