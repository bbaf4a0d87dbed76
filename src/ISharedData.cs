/// <summary>
/// Game data shared across devices through the shared web storage (see SyncAlgorithm).
/// </summary>
public interface ISharedData
{
    /// <summary>
    /// Takes the local game state the shared data is synchronised with.
    /// </summary>
    void Init(CurrentGameState localState);

    /// <summary>
    /// Merges the shared and the local data.
    /// </summary>
    void Sync();

    /// <summary>
    /// Replaces the local data with the shared data (the shared data belongs to another player).
    /// </summary>
    void ReplaceAllFromShared();
}
