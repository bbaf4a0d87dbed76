/// <summary>
/// A link from one node of the settings tree to another, resolved by path when the game state is set up.
/// </summary>
public interface IModelLink
{
    /// <summary>
    /// Dotted path of the linked node.
    /// </summary>
    string GetLinkPath();

    /// <summary>
    /// Receives the node found at the path (null when there is none).
    /// </summary>
    void SetLinkedModel(DataNode model);
}
