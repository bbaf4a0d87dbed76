using System;

/// <summary>
/// Link to the node of type T at a path. Resolved when the game state is set up, or on first use
/// from the current game state.
/// </summary>
public class SimpleModelLink<T> : IModelLink, ICloneable where T : DataNode
{
    protected string path;

    protected T model;

    public SimpleModelLink(string path)
    {
        this.path = path;
    }

    public T Model
    {
        get
        {
            if (model == null && CurrentGameState.Instance != null)
            {
                model = CurrentGameState.Instance.GetModel<T>(path);
            }
            return model;
        }
    }

    public string GetLinkPath()
    {
        return path;
    }

    public void SetLinkedModel(DataNode model)
    {
        this.model = model as T;
    }

    /// <summary>
    /// The copy is unresolved, so it finds the node of the state it ends up in.
    /// </summary>
    public object Clone()
    {
        return new SimpleModelLink<T>(path);
    }
}
