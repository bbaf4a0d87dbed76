/*
 * Reuses the per-level popup list from NewElementsPopupsModel under the node name "ReplicPopups".
 */
using Newtonsoft.Json;

public class ReplicPopupsModel : NewElementsPopupsModel
{
    public ReplicPopupsModel() : base("ReplicPopups") { }
}
