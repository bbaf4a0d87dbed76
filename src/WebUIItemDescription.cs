using System;

/// <summary>
/// Description of a web item (a pack, a banner): its name and the objects that show it.
/// </summary>
[Serializable]
public class WebUIItemDescription
{
    public string Name = string.Empty;

    public DynamicGUIItemDescription GUIDescription = new DynamicGUIItemDescription();
}
