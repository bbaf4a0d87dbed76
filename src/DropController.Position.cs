using UnityEngine;

public partial class DropController
{
    /// <summary>
    /// Picks a random offset within InjectionArea of pos, hands it back through offset and returns
    /// the position it gives (pos plus offset), the one checked against the stored drops.
    /// </summary>
    protected Vector3 GeneratePosition(Vector3 pos, ref Vector3 offset)
    {
        offset = Random.insideUnitCircle * InjectionArea;
        return pos + offset;
    }
}
