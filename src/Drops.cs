/*
 * Holds the JSON-serialized list of drops and merges new ones into it. Every add path builds a
 * DropData and ends in AddDrop(DropData, ref bool), which either appends it or adds its Count to
 * the matching entry. That method reports which happened through isAdd and returns the entry
 * holding the count. Lookups and removals match by type and distance only, ignoring the relative
 * flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class Drops
{
	public static string DataTypeName = "Drops";

	[JsonProperty]
	public List<DropData> DropItems = new List<DropData>();

	public Drops()
	{
	}

	public DropData AddDrop(BonusType dropType, int count, Vector3 position, Vector3 srcPosition, bool relative, ref bool isAdd)
	{
		if (relative)
		{
			return AddDropRelative(dropType, count, position, ref isAdd);
		}
		return AddDrop(new DropData(dropType, count, position, srcPosition), ref isAdd);
	}

	public DropData AddDrop(BonusType dropType, int count, Vector3 position, Vector3 srcPosition, ref bool isAdd)
	{
		return AddDrop(new DropData(dropType, count, position, srcPosition), ref isAdd);
	}

	public DropData AddDropRelative(BonusType dropType, int count, Vector3 position, ref bool isAdd)
	{
		return AddDrop(new DropData(dropType, count, position, relative: true), ref isAdd);
	}

	public DropData AddDrop(DropData dd, ref bool isAdd)
	{
		if (!DropItems.Contains(dd, DropDataComparer.Instance))
		{
			DropItems.Add(dd);
			isAdd = true;
		}
		else
		{
			// Find uses DropData.Equals, the comparer's rule, so it returns the entry Contains
			// matched. For example, adding 2 near an existing same-type entry of 5 leaves one
			// entry of 7 and isAdd false.
			DropData dropData = DropItems.Find((DropData obj) => obj.Equals(dd));
			dropData.Count += dd.Count;
			// The caller gets the stored entry back, not the object it passed in.
			dd = dropData;
			isAdd = false;
		}
		return dd;
	}

	public int GetCount(BonusType dropType, Vector3 position)
	{
		for (int i = 0; i < DropItems.Count; i++)
		{
			if (DropItems[i].DropType == dropType && Vector3.Distance(DropItems[i].Position, position) < DropController.DistanceInPix)
			{
				// Returns the first match's count, or 0 when no entry lies within DistanceInPix.
				return DropItems[i].Count;
			}
		}
		return 0;
	}

	public void RemoveDrop(BonusType dropType, Vector3 position)
	{
		for (int i = 0; i < DropItems.Count; i++)
		{
			if (DropItems[i].DropType == dropType && Vector3.Distance(DropItems[i].Position, position) < DropController.DistanceInPix)
			{
				DropItems.RemoveAt(i);
				// Only the first match is removed, and breaking at once avoids the index shift
				// that RemoveAt causes.
				break;
			}
		}
	}

	public void RemoveDrop(BonusType dropType)
	{
		for (int i = 0; i < DropItems.Count; i++)
		{
			if (DropItems[i].DropType == dropType)
			{
				DropItems.RemoveAt(i);
				// Removes only the first entry of this type, whatever its position.
				break;
			}
		}
	}
}
