using UnityEngine;

/// <summary>
/// Makes the description kind fitting a component (scanning a web item's look).
/// </summary>
public class DynamicComponentFactory
{
    public virtual DynamicGUIItemComponent Create(Component source)
    {
        return new DynamicGUIItemComponent();
    }
}
