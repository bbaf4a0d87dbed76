/*
 * Keeps the drops a player has collected in a shared Drops record and mirrors them as on-screen
 * DropGUIItem objects. Init must come first, since it stores the camera and follow target and
 * hooks the level's ending. ShowDropsWithInit then creates a view for every stored drop and sets
 * initialized, after which new drops are shown as they are added. Adding picks a spot away from
 * existing drops, removal clears both record and view and raises OnDropsCleared when none remain,
 * and DeInit applies and removes every view when the level ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public partial class DropController
{
    /// <summary>
    /// Minimum spacing that PositionIsOccupied enforces between drop positions.
    /// </summary>
    public static float DistanceInPix = 100f;
    public static float RemainTimeInSec = 1.5f;
    public static float InjectionArea = 200f;

    protected static DropController instance = null;
    protected Drops dropsModel;
    protected PlayerInfoModel playerInfoModel;
    protected Camera MainCamera;
    protected GameObject TemplateDrop;
    protected GameObject FollowToObject;
    protected List<DropGUIItem> dropGUIItems = new List<DropGUIItem>();
    /// <summary>
    /// Set by ShowDropsWithInit and cleared by DeInit; it gates ShowDrop and chooses which
    /// collection HasActiveDrops counts.
    /// </summary>
    protected bool initialized = false;
    public static event Action OnDropsCleared;

    public DropController()
    {
        playerInfoModel = PlayerController.Instance.PlayerInfo;
        // Registers an empty record first so the lookup and cast below find one.
        if (!CurrentGameState.Instance.GenericDataStorage.Storage.ContainsDataType(Drops.DataTypeName))
        {
            CurrentGameState.Instance.GenericDataStorage.AddData(Drops.DataTypeName, new Drops());
        }
        dropsModel = CurrentGameState.Instance.GenericDataStorage[Drops.DataTypeName] as Drops;

        TemplateDrop = LoadableResources.Load<GameObject>(LoadableResources.DropTemplate);
    }

    public static DropController Instance
    {
        get
        {
            if (DropController.instance == null)
            {
                DropController.instance = new DropController();
            }
            return DropController.instance;
        }
    }

    public List<DropGUIItem> DropGUIItems
    {
        get
        {
            return dropGUIItems;
        }
        set
        {
            dropGUIItems = value;
        }
    }

    public bool HasActiveDrops
    {
        get
        {
            // Once shown, the view list is the source; before that, the stored records are.
            if (initialized)
                return dropGUIItems.Count != 0;

            return dropsModel.DropItems.Count != 0;
        }
    }

    public void Init(GameObject dropsCenter)
    {
        MainCamera = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.Scene).mainCamera;
        FollowToObject = dropsCenter;
        // One-shot hook: the handler unsubscribes itself before calling DeInit.
        LevelsManager.OnLevelStartEnding += LevelsManager_OnLevelStartEnding;
    }

    private void LevelsManager_OnLevelStartEnding()
    {
        LevelsManager.OnLevelStartEnding -= LevelsManager_OnLevelStartEnding;
        DeInit();
    }

    public void ShowDropsWithInit()
    {
        if (initialized)
            return;
        initialized = true;

        for (int i = 0; i < dropsModel.DropItems.Count; ++i)
        {
            DropData dropData = dropsModel.DropItems[i];

            // Relative drops start from the camera position, the others from their recorded
            // source.
            if (dropData.IsRelative)
            {
                ShowDrop(dropData, MainCamera.transform.position);
            }
            else
            {
                ShowDrop(dropData, dropData.SourcePosition);
            }
        }
    }

    public DropData AddDrop(BonusType dropType, int count, Vector3 position, Vector3 srcPosition, bool relative, ref bool isAdd)
    {
        // Non-positive counts are rejected before the model is touched.
        if (count <= 0)
        {
            return null;
        }

        return dropsModel.AddDrop(dropType, count, position, srcPosition, relative, ref isAdd);
    }

    public DropData AddDrop(BonusType dropType, int count, Vector3 pos, bool relative)
    {
        if (count <= 0)
        {
            return null;
        }
        
        Vector3 randomOffset = Vector3.zero;

        //generating the item's position. 
        int maxLoop = 100;
        // Each pass calls GeneratePosition with randomOffset by ref and tests the returned
        // position; after 100 tries the last candidate is kept even if occupied.
        for (int i = 0; i < maxLoop && PositionIsOccupied(GeneratePosition(pos, ref randomOffset)); ++i)
        {
        }

        bool isAdd = false;
        // Relative drops store only the offset, absolute ones pos plus offset; pos is always kept
        // as the source.
        return AddDrop(dropType, count, relative ? randomOffset : pos + randomOffset, pos, relative, ref isAdd);
    }

    public DropData AddDrop(BonusType dropType, int count)
    {
        // Relative drop with a zero base, so the stored position is just the random offset.
        return AddDrop(dropType, count, Vector3.zero, true);
    }

    public DropGUIItem AddAndShowDrop(BonusType dropType, int count, Vector3 pos, bool relative, bool showManually = false,
        ResourceAnalytics.ItemType resourceOrigin = ResourceAnalytics.ItemType.Unknown, string resourceOriginID = "")
    {
        if (count <= 0)
        {
            return null;
        }

        Vector3 randomOffset = Vector3.zero;

        //generating the item's position. 
        int maxLoop = 100;
        for (int i = 0; i < maxLoop && PositionIsOccupied(GeneratePosition(pos, ref randomOffset)); ++i)
        {
        }

        bool needToAdd = false;
        // The model reports through needToAdd whether a new record was made; the origin fields are
        // written in either case.
        DropData dropData = AddDrop(dropType, count, relative ? randomOffset : pos + randomOffset, pos, relative, ref needToAdd);
        dropData.ResourceOrigin = resourceOrigin;
        dropData.ResourceOriginID = resourceOriginID;
        // No new view is made, and null is returned, when the model added no new record.
        return needToAdd ? ShowDrop(dropData, pos, showManually) : null;
    }

    public DropGUIItem AddAndShowDrop(BonusType dropType, int count, bool showManually = false, ResourceAnalytics.ItemType resourceOrigin = ResourceAnalytics.ItemType.Unknown, string resourceOriginID = "")
    {
        // Uses the camera set by Init, so Init must have run.
        return AddAndShowDrop(dropType, count, MainCamera.transform.position, true, showManually, resourceOrigin, resourceOriginID);
    }

    public void RemoveDrop(BonusType dropType, Vector3 position)
    {
        dropsModel.RemoveDrop(dropType, position);
        // The event fires only when nothing is left after the removal.
        if (!HasActiveDrops && OnDropsCleared != null)
            OnDropsCleared();
    }

    public void RemoveDrop(BonusType dropType)
    {
        dropsModel.RemoveDrop(dropType);
        if (!HasActiveDrops && OnDropsCleared != null)
            OnDropsCleared();
    }

    public void RemoveDrop(DropGUIItem DGUI)
    {
        // Removes the record, the view entry and the interface's copy, so model and screen stay in
        // step.
        dropsModel.DropItems.Remove(DGUI.Data);
        DropGUIItems.Remove(DGUI);

        MapController.Instance.mainInterface.View.RemoveDrop(DGUI);

        if (!HasActiveDrops && OnDropsCleared != null)
            OnDropsCleared();
    }

    public DropGUIItem ShowDrop(DropData data, Vector3 sourcePosition, bool showManually = false)
    {
        // Before ShowDropsWithInit the record stays in the model and is shown later from there.
        if (!initialized)
            return null;

        DropGUIItem dropGUIItem = CreateDropGUIItem(data);

        if (dropGUIItem != null)
        {
            MapController.Instance.mainInterface.View.AddDrop(dropGUIItem);
            DropGUIItems.Add(dropGUIItem);
            // The view is registered with the interface and list before InitDrop binds it to the
            // data, camera and follow target.
            dropGUIItem.InitDrop(data, MainCamera, FollowToObject, sourcePosition);

            if (!showManually)
                dropGUIItem.Show();
        }
        return dropGUIItem;
    }

    protected DropGUIItem CreateDropGUIItem(DropData data)
    {
        // A fresh template instance per drop; Crystals and Life get their own component types,
        // every other type gets ItemDropGUIItem.
        GameObject dropObject = UnityEngine.Object.Instantiate(TemplateDrop) as GameObject;

        if (data.DropType == BonusType.Crystals)
        {
            return dropObject.AddComponent<CrystalsDropGUIItem>();
        }
        if (data.DropType == BonusType.Life)
        {
            return dropObject.AddComponent<LifeDropGUIItem>();
        }
        return dropObject.AddComponent<ItemDropGUIItem>();
    }

    public bool PositionIsOccupied(Vector3 position)
    {
        for (int i = 0; i < dropsModel.DropItems.Count; ++i)
        {
            if (Vector3.Distance(dropsModel.DropItems[i].Position, position) < DistanceInPix)
            {
                return true;
            }
        }
        return false;
    }

    public int GetCountFromDrop(BonusType dropType, Vector3 pos)
    {
        return dropsModel.GetCount(dropType, pos);
    }

    private void HandleOnTimerFinished(Timer obj)
    {
        var dropItem = DropGUIItems.Find(x => { return x.name == obj.Name; });
        if (dropItem != null)
        {
            dropItem.FlyToDestination();
        }
    }

    private void HandleOnDropItemRemove(string name, Vector3 position, int count)
    {
        // Views are matched by a GameObject name built as the drop name, an underscore and the
        // position text; the stored record is not touched here.
        DropGUIItem item = DropGUIItems.Find(x => { return x.name == name + "_" + position.ToString(); });
        if(item != null)
        {
            DropGUIItems.Remove(item);
            UnityEngine.Object.Destroy(item.information.gameObject);
            UnityEngine.Object.Destroy(item.gameObject);
        }
    }

    public bool AreDropsExist()
    {
        return DropGUIItems.Count > 0;
    }

    public bool IsHereDrop(string name)
    {
        // Substring match, so any view whose name contains the text counts.
        return DropGUIItems.Find(x => { return x.name.IndexOf(name) >= 0; } ) != null;
    }

    public void DeInit()
    {
        FollowToObject = null;

        // Each pass applies and then removes the first view; RemoveDrop shrinks the list, which
        // ends the loop, and fires OnDropsCleared when the last one goes.
        while (DropGUIItems.Count > 0)
        {
            DropGUIItems[0].ApplyDrop();
            RemoveDrop(DropGUIItems[0]);
        }

        DropGUIItems.Clear();
        // From here HasActiveDrops counts the stored records again.
        initialized = false;
    }
}
