using System;
using System.Collections.Generic;

/// <summary>
/// A list whose Clone copies the items too (those that can be cloned).
/// </summary>
public class CloneableList<T> : List<T>, ICloneable
{
    public object Clone()
    {
        CloneableList<T> clone = new CloneableList<T>();
        foreach (T item in this)
        {
            clone.Add(item is ICloneable ? (T)(item as ICloneable).Clone() : item);
        }
        return clone;
    }
}
