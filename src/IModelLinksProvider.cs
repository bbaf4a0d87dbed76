using System.Collections.Generic;

/// <summary>
/// A node that asks for links to other nodes.
/// </summary>
public interface IModelLinksProvider
{
    List<IModelLink> GetLinks();
}
