/*
 * Holds a configured list of popups, each tied to a level number. GetPopup returns the first entry
 * whose Level equals the argument, or null. The constructor taking a node name lets subclasses
 * such as ReplicPopupsModel keep this shape under a different node.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class NewElementsPopupsModel : DataNode
{
    [JsonProperty]
    public List<PopupItem> PopupWindows = new List<PopupItem>();

    public NewElementsPopupsModel() : base("NewElementsPopups") { }

    public NewElementsPopupsModel(string nodeName) : base(nodeName) { }


    public PopupItem GetPopup(int level)
    {
        for(int i = 0; i < PopupWindows.Count; i++)
        {
            if(PopupWindows[i].Level == level)
            {
                return PopupWindows[i];
            }
        }

        return null;
    }

    public class PopupItem : ICloneable
    {
        public string Name = string.Empty;
        /// <summary>
        /// Level defaults to -1, so such an entry is found only by GetPopup(-1).
        /// </summary>
        public int Level = -1;

        public object Clone()
        {
            return new PopupItem { Name = this.Name, Level = this.Level };
        }
    }
}
