using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of copies of prefabs, one pool a prefab; pooled copies wait inactive under this object.
/// </summary>
public class PoolManagerEx : MonoBehaviour
{
    private readonly Dictionary<PoolMonoBehaviourEx, Stack<PoolMonoBehaviourEx>> pools = new Dictionary<PoolMonoBehaviourEx, Stack<PoolMonoBehaviourEx>>();

    private Stack<PoolMonoBehaviourEx> GetPool(PoolMonoBehaviourEx prefab)
    {
        Stack<PoolMonoBehaviourEx> pool;
        if (!pools.TryGetValue(prefab, out pool))
            pools[prefab] = pool = new Stack<PoolMonoBehaviourEx>();
        return pool;
    }

    private T NewCopy<T>(T prefab) where T : PoolMonoBehaviourEx
    {
        T copy = Instantiate(prefab);
        copy.pool = this;
        copy.prefab = prefab;
        copy.transform.parent = transform;
        return copy;
    }

    /// <summary>
    /// Makes count waiting copies of the prefab; returns the prefab.
    /// </summary>
    public T CreatePool<T>(T prefab, int count) where T : PoolMonoBehaviourEx
    {
        Stack<PoolMonoBehaviourEx> pool = GetPool(prefab);
        for (int i = 0; i < count; i++)
        {
            T copy = NewCopy(prefab);
            copy.gameObject.SetActive(false);
            pool.Push(copy);
        }
        return prefab;
    }

    /// <summary>
    /// A waiting copy of the prefab, or a new one, placed and shown.
    /// </summary>
    public T PopOrCreate<T>(T prefab, Vector3 position, Quaternion rotation) where T : PoolMonoBehaviourEx
    {
        Stack<PoolMonoBehaviourEx> pool = GetPool(prefab);
        T copy = null;
        while (copy == null && pool.Count > 0)
            copy = pool.Pop() as T;
        if (copy == null)
            copy = NewCopy(prefab);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        copy.gameObject.SetActive(true);
        copy.OnPop();
        return copy;
    }

    internal void Push(PoolMonoBehaviourEx copy)
    {
        copy.OnPush();
        copy.gameObject.SetActive(false);
        copy.transform.parent = transform;
        GetPool(copy.prefab).Push(copy);
    }

    /// <summary>
    /// Destroys the prefab's waiting copies; returns the prefab.
    /// </summary>
    public T ClearPool<T>(T prefab) where T : PoolMonoBehaviourEx
    {
        Stack<PoolMonoBehaviourEx> pool = GetPool(prefab);
        while (pool.Count > 0)
        {
            PoolMonoBehaviourEx copy = pool.Pop();
            if (copy != null)
                Destroy(copy.gameObject);
        }
        return prefab;
    }
}
