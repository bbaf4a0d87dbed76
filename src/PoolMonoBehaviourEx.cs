/// <summary>
/// An object kept in a PoolManagerEx pool: popped (shown) for use and pushed back when done.
/// </summary>
public class PoolMonoBehaviourEx : MonoBehaviourEx
{
    internal PoolManagerEx pool;
    internal PoolMonoBehaviourEx prefab;

    /// <summary>
    /// Called when the object is taken from its pool.
    /// </summary>
    public virtual void OnPop()
    {
    }

    /// <summary>
    /// Called when the object goes back to its pool.
    /// </summary>
    public virtual void OnPush()
    {
    }

    /// <summary>
    /// Returns the object to its pool (destroys it when it has none).
    /// </summary>
    public void Push()
    {
        if (pool == null)
        {
            Destroy(gameObject);
            return;
        }
        pool.Push(this);
    }
}
