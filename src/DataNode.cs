using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Named node of the settings tree. Child nodes are reached by dotted path ("Settings.PlayerSettings").
/// Besides its settings a node carries dynamic data (the player's state kept next to the settings)
/// and the timers linked to it; all of it is saved with the node. Only members marked JsonProperty
/// are saved, in subclasses too.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class DataNode : IModelLinksProvider
{
    /// <summary>
    /// Child nodes by name.
    /// </summary>
    [JsonProperty("Nodes")]
    public Dictionary<string, DataNode> Nodes = new Dictionary<string, DataNode>();

    /// <summary>
    /// Data attached to the node at run time, by path. Saved with the node.
    /// </summary>
    [JsonProperty("DynamicData")]
    public Dictionary<string, object> AttachedDynamicData = new Dictionary<string, object>();

    [JsonProperty("LinkedTimers")]
    protected List<TimerLinkData> linkedTimers = new List<TimerLinkData>();

    public DataNode() : this(string.Empty) { }

    public DataNode(string name)
    {
        Name = name;
    }

    [JsonProperty]
    public string Name { get; set; }

    #region Tree

    /// <summary>
    /// The node at the dotted path below this one, or null.
    /// </summary>
    public DataNode GetNode(string path)
    {
        DataNode node = this;
        foreach (string part in path.Split('.'))
        {
            if (node == null || !node.Nodes.TryGetValue(part, out node))
            {
                return null;
            }
        }
        return node;
    }

    /// <summary>
    /// Puts the node at the dotted path, creating plain group nodes on the way; the node takes the
    /// last part of the path as its name.
    /// </summary>
    public void AddNode(string path, DataNode model)
    {
        string[] parts = path.Split('.');
        DataNode parent = this;
        for (int i = 0; i < parts.Length - 1; i++)
        {
            DataNode next;
            if (!parent.Nodes.TryGetValue(parts[i], out next))
            {
                next = new DataNode(parts[i]);
                parent.Nodes.Add(parts[i], next);
            }
            parent = next;
        }
        model.Name = parts[parts.Length - 1];
        parent.Nodes[model.Name] = model;
    }

    /// <summary>
    /// Calls the action for every node below this one (including nodes kept as dynamic data), then
    /// for this node.
    /// </summary>
    public void Visit(Action<DataNode> action)
    {
        foreach (DataNode child in new List<DataNode>(Nodes.Values))
        {
            child.Visit(action);
        }
        foreach (object data in new List<object>(AttachedDynamicData.Values))
        {
            if (data is DataNode)
            {
                (data as DataNode).Visit(action);
            }
        }
        action(this);
    }

    /// <summary>
    /// Adds the nodes of the given tree that this tree lacks (a save made before the settings got
    /// new nodes).
    /// </summary>
    public void AddMissingNodes(DataNode defaults)
    {
        foreach (KeyValuePair<string, DataNode> pair in defaults.Nodes)
        {
            DataNode own;
            if (Nodes.TryGetValue(pair.Key, out own))
            {
                own.AddMissingNodes(pair.Value);
            }
            else
            {
                Nodes.Add(pair.Key, pair.Value);
            }
        }
    }

    /// <summary>
    /// Called once the tree was read: names the nodes after their keys and runs the Deserialized hooks.
    /// </summary>
    public void OnTreeLoaded()
    {
        NameChildren();
        Visit(delegate (DataNode node) { node.Deserialized(); });
    }

    protected void NameChildren()
    {
        foreach (KeyValuePair<string, DataNode> pair in Nodes)
        {
            pair.Value.Name = pair.Key;
            pair.Value.NameChildren();
        }
    }

    /// <summary>
    /// A deep copy of the tree (everything saved is copied, the rest by the InitClone hooks). The copy's
    /// OnCloned hooks run when a game state sets it up.
    /// </summary>
    public DataNode CloneTree()
    {
        DataNode clone = Serialization.DeSerializeFromData<DataNode>(Serialization.SerializeToData(this, typeof(DataNode)));
        clone.OnTreeLoaded();
        InitCloneTree(clone);
        return clone;
    }

    protected void InitCloneTree(DataNode clone)
    {
        foreach (KeyValuePair<string, DataNode> pair in Nodes)
        {
            DataNode childClone;
            if (clone.Nodes.TryGetValue(pair.Key, out childClone))
            {
                pair.Value.InitCloneTree(childClone);
            }
        }
        InitClone(clone);
    }

    #endregion

    #region Hooks

    /// <summary>
    /// Runs after the node was read from data.
    /// </summary>
    public virtual void Deserialized() { }

    /// <summary>
    /// Copies into a fresh clone what is not saved.
    /// </summary>
    protected virtual void InitClone(DataNode clone) { }

    /// <summary>
    /// Runs when the node has become part of a game state (a clone of the settings or a loaded save),
    /// after its links were resolved and its timers resumed.
    /// </summary>
    public virtual void OnCloned() { }

    /// <summary>
    /// Links to other nodes the node wants resolved; null when none.
    /// </summary>
    public virtual List<IModelLink> GetLinks()
    {
        return null;
    }

    #endregion

    #region Dynamic data

    public T GetDynamicModelData<T>(string path)
    {
        object data;
        if (AttachedDynamicData.TryGetValue(path, out data) && data is T)
        {
            return (T)data;
        }
        return default(T);
    }

    /// <summary>
    /// The data at the path; created with creator and attached when missing.
    /// </summary>
    public T GetSafeDynamicModelData<T>(string path, Func<T> creator)
    {
        object data;
        if (AttachedDynamicData.TryGetValue(path, out data) && data is T)
        {
            return (T)data;
        }
        T created = creator();
        AttachedDynamicData[path] = created;
        return created;
    }

    public void AddDynamicModel(string path, object model)
    {
        AttachedDynamicData[path] = model;
    }

    public void RemoveDynamicModelData(string path)
    {
        AttachedDynamicData.Remove(path);
    }

    #endregion

    #region Linked timers

    /// <summary>
    /// Links a started timer to the node: it is saved with the node and resumed when the node is
    /// loaded again. A timer linked under the same name before is replaced.
    /// </summary>
    public void AddLinkedTimer(TimerLinkData link)
    {
        if (link == null)
        {
            return;
        }
        linkedTimers.RemoveAll(delegate (TimerLinkData l) { return l.Name == link.Name; });
        link.Linked = true;
        linkedTimers.Add(link);
    }

    /// <summary>
    /// The running timer linked under the name, or null once it has finished or was stopped.
    /// </summary>
    public Timer GetLinkedTimer(string name)
    {
        RemoveFinishedTimers();
        TimerLinkData link = linkedTimers.Find(delegate (TimerLinkData l) { return l.Name == name; });
        return link == null ? null : link.Timer;
    }

    protected void RemoveFinishedTimers()
    {
        linkedTimers.RemoveAll(delegate (TimerLinkData l) { return l.Timer != null && l.Timer.IsFinished; });
    }

    /// <summary>
    /// Resumes the linked timers from the saved system time; those that ran out meanwhile are dropped.
    /// </summary>
    public void ResumeLinkedTimers()
    {
        linkedTimers.RemoveAll(delegate (TimerLinkData l) { l.Linked = true; return l.Timer == null && l.Resume() == null; });
    }

    /// <summary>
    /// Writes the linked timers' current state into their link data before saving.
    /// </summary>
    public void StoreLinkedTimers()
    {
        RemoveFinishedTimers();
        linkedTimers.ForEach(delegate (TimerLinkData l) { l.Store(); });
    }

    #endregion
}
