using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// The whole state of a game: the settings tree with the player's data in it, the generic data
/// storage, and the saved timers linked to no node. Made by Settings.GetCGS() from the settings data,
/// then set up new (Init) or from a save (LoadFromFile/LoadFromData).
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CurrentGameState
{
    [JsonProperty]
    protected DataNode root;

    [JsonProperty]
    protected GenericDataStorage genericDataStorage = new GenericDataStorage();

    /// <summary>
    /// Saved timers linked to no node.
    /// </summary>
    [JsonProperty]
    protected List<TimerLinkData> timers = new List<TimerLinkData>();

    /// <summary>
    /// System time (ms) at which the state was last saved.
    /// </summary>
    [JsonProperty]
    protected long savedTime;

    public CurrentGameState() : this(new DataNode()) { }

    public CurrentGameState(DataNode root)
    {
        this.root = root;
    }

    /// <summary>
    /// The state the game runs on.
    /// </summary>
    public static CurrentGameState Instance { get; set; }

    public GenericDataStorage GenericDataStorage
    {
        get { return genericDataStorage; }
        set { genericDataStorage = value; }
    }

    public long SavedTime
    {
        get { return savedTime; }
    }

    /// <summary>
    /// The node at the dotted path, or null.
    /// </summary>
    public DataNode GetModel(string path)
    {
        return root.GetNode(path);
    }

    public T GetModel<T>(string path) where T : DataNode
    {
        return GetModel(path) as T;
    }

    /// <summary>
    /// Puts a new node at the path and sets it up as part of this state.
    /// </summary>
    public void AddModel(string path, SettingsModel model)
    {
        root.AddNode(path, model);
        ResolveLinks(model);
        model.Visit(delegate (DataNode node) { node.OnCloned(); });
    }

    /// <summary>
    /// Sets the state up as a new game.
    /// </summary>
    /// <param name="temporary">Only read the state: it does not become the current one and starts no timers.</param>
    public void Init(bool temporary)
    {
        SetUp(temporary);
    }

    /// <summary>
    /// Loads a save made by SaveToData; nodes the save lacks keep their settings. The nodes and stored
    /// data the game already holds take the saved values in place, so their holders see the loaded
    /// state. False when the data cannot be read (the state is then left as it was).
    /// </summary>
    /// <param name="temporary">Only read the state: it does not become the current one and starts no timers.</param>
    public bool LoadFromData(string data, bool temporary)
    {
        CurrentGameState saved;
        try
        {
            saved = Serialization.DeSerializeFromData<CurrentGameState>(data);
            saved.root.OnTreeLoaded();
        }
        catch (Exception e)
        {
            Debug.Log("Cannot read the game state: " + e.Message);
            return false;
        }
        saved.root.AddMissingNodes(root);
        saved.genericDataStorage = saved.genericDataStorage ?? new GenericDataStorage();
        saved.timers = saved.timers ?? new List<TimerLinkData>();
        LoadInPlace(this, saved);
        SetUp(temporary);
        return true;
    }

    public bool LoadFromFile(string path, bool temporary)
    {
        return File.Exists(path) && LoadFromData(File.ReadAllText(path), temporary);
    }

    public string SaveToData()
    {
        savedTime = Timer.CurSystemTime;
        root.Visit(delegate (DataNode node) { node.StoreLinkedTimers(); });
        if (Instance == this)
        {
            timers.Clear();
            foreach (Timer timer in BaseGameController.Instance.GetSavedTimers())
            {
                if (timer.LinkData != null && !timer.LinkData.Linked)
                {
                    timer.LinkData.Store();
                    timers.Add(timer.LinkData);
                }
            }
        }
        return Serialization.SerializeToData(this);
    }

    public void SaveToFile(string path)
    {
        File.WriteAllText(path, SaveToData());
    }

    /// <summary>
    /// Resumes the saved timers (the previous state's are stopped), links the nodes and runs their
    /// OnCloned hooks.
    /// </summary>
    protected void SetUp(bool temporary)
    {
        if (!temporary)
        {
            foreach (Timer timer in BaseGameController.Instance.GetSavedTimers())
            {
                timer.Stop(false);
            }
            Instance = this;
            root.Visit(delegate (DataNode node) { node.ResumeLinkedTimers(); });
            timers.RemoveAll(delegate (TimerLinkData t) { return t.Resume() == null; });
        }
        ResolveLinks(root);
        root.Visit(delegate (DataNode node) { node.OnCloned(); });
    }

    /// <summary>
    /// Gives the held object the saved one's saved members. A member holding an object (not a value) of
    /// the same type in both is loaded in place, and so is each dictionary entry whose key both hold;
    /// returns the object to keep: the held one, or the saved one when it cannot be loaded in place.
    /// </summary>
    protected static object LoadInPlace(object held, object saved)
    {
        JsonObjectContract contract = held == null || saved == null || held.GetType() != saved.GetType() || held is ValueType ? null
            : Serialization.Settings.ContractResolver.ResolveContract(held.GetType()) as JsonObjectContract;
        if (contract == null || held == saved)
        {
            return saved;
        }
        foreach (JsonProperty property in contract.Properties)
        {
            if (property.Ignored || !property.Readable || !property.Writable)
            {
                continue;
            }
            object heldValue = property.ValueProvider.GetValue(held);
            object savedValue = property.ValueProvider.GetValue(saved);
            IDictionary heldEntries = heldValue as IDictionary;
            IDictionary savedEntries = savedValue as IDictionary;
            if (heldEntries != null && savedEntries != null)
            {
                foreach (object key in new ArrayList(savedEntries.Keys))
                {
                    if (heldEntries.Contains(key))
                    {
                        savedEntries[key] = LoadInPlace(heldEntries[key], savedEntries[key]);
                    }
                }
            }
            if (LoadInPlace(heldValue, savedValue) != heldValue)
            {
                property.ValueProvider.SetValue(held, savedValue);
            }
        }
        return held;
    }

    protected void ResolveLinks(DataNode tree)
    {
        tree.Visit(delegate (DataNode node)
        {
            List<IModelLink> links = node.GetLinks();
            if (links != null)
            {
                foreach (IModelLink link in links)
                {
                    link.SetLinkedModel(GetModel(link.GetLinkPath()));
                }
            }
        });
    }
}
