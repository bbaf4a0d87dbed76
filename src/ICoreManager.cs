/// <summary>
/// A core manager created and initialised by InstancesManager at start.
/// </summary>
public interface ICoreManager
{
    /// <summary>
    /// Initialises the manager; false when it could not start.
    /// </summary>
    bool Init();
}
