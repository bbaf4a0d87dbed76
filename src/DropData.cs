/*
 * Records one drop: its bonus type, how many, where it is and where it came from. Two drops are
 * equal when their type and relative flag match and their positions are closer than
 * DropController.DistanceInPix. Count and source position play no part, which lets Drops merge
 * nearby drops of one type into a single entry.
 */
using Newtonsoft.Json;
using UnityEngine;

[JsonObject]
public sealed class DropData
{
	public BonusType DropType = BonusType.None;

	public int Count;

	public Vector3 Position = Vector3.zero;

	public bool IsRelative;

	public Vector3 SourcePosition = Vector3.zero;

	public ResourceAnalytics.ItemType ResourceOrigin;

	public string ResourceOriginID = string.Empty;

	[JsonIgnore]
	public string Name => DropType.ToString();

	public DropData()
	{
	}

	public DropData(BonusType dropType, int count, Vector3 position)
	{
		DropType = dropType;
		Count = count;
		Position = position;
		// The source defaults to the drop position unless the overload taking srcPosition replaces
		// it.
		SourcePosition = position;
	}

	public DropData(BonusType dropType, int count, Vector3 position, Vector3 srcPosition)
		: this(dropType, count, position)
	{
		SourcePosition = srcPosition;
	}

	public DropData(BonusType dropType, int count, Vector3 offset, bool relative)
		: this(dropType, count, offset)
	{
		// Equality checks this flag, so a relative drop never matches an absolute one at the same
		// point.
		IsRelative = relative;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}
		// An object that is not a DropData casts to null, so the comparison returns false.
		return Equals(obj as DropData);
	}

	public bool Equals(DropData y)
	{
		if (y == null)
		{
			return false;
		}
		return DropType == y.DropType && (Vector3.Distance(Position, y.Position) < DropController.DistanceInPix && IsRelative == y.IsRelative);
	}

	public override int GetHashCode()
	{
		// Only what equality compares exactly goes in: equality ignores Count and allows nearby
		// positions, so equal drops hash the same.
		return DropType.GetHashCode() ^ IsRelative.GetHashCode();
	}

	public override string ToString()
	{
		string sDropType = DropType.ToString();
		sDropType += "_";
		sDropType += Position.ToString();
		sDropType = sDropType + "_" + IsRelative;
		return sDropType;
	}
}
