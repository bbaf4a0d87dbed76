/*
 * Spawns CloudCount clouds in Area with random positions, speeds and sprites, unless Platformer
 * reports that optimization is needed. Each cloud is restarted at a new random height whenever it
 * reaches its destination.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapCloudGenerator : MonoBehaviourEx
{
    public int CloudCount;
    public GameObject CloudPrefab;
    public Rect Area;
    public float MinSpeed;
    public float MaxSpeed;
    public List<string> CloudSpritesNames = new List<string>();

    protected override void Awake()
    {
        base.Awake();

        if (Platformer.IsOptimizationNeeded())
            return;

        for (int i = 0; i < CloudCount; ++i)
        {
            InstantiateCloud();
        }
    }

    private void InstantiateCloud()
    {
        GameObject cloudInst = Instantiate(CloudPrefab);
        cloudInst.transform.parent = gameObject.transform;
        // x spans the area's width centred on this object, and y runs from 0 to the area's height.
        cloudInst.transform.localPosition = new Vector3(Randomizer.GetRandValue(-Area.width / 2, Area.width / 2), Randomizer.GetRandValue(0, Area.height), 0f);
        cloudInst.transform.localScale = Vector3.one;
        MapCloud curCloud = cloudInst.GetComponent<MapCloud>();
        curCloud.onMoveComplete += CloudOnMoveComplete;
        curCloud.Speed = Randomizer.GetRandValue(MinSpeed, MaxSpeed);
        // Every cloud first heads to the right edge; Flip mirrors this to the left edge when
        // GetRandOneMinusOne is positive.
        curCloud.DestinationX = Area.width / 2;
        curCloud.CloudSprite.SetSprite(CloudSpritesNames[Randomizer.GetRandValue(0, CloudSpritesNames.Count)]);
        if (Randomizer.GetRandOneMinusOne() > 0)
        {
            curCloud.Flip();
        }
        curCloud.StartMove();
    }

    private void CloudOnMoveComplete(MapCloud cloud)
    {
        cloud.Restart(Randomizer.GetRandValue(0, Area.height));
    }
}
