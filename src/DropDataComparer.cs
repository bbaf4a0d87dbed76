/*
 * Compares DropData by the same rule as DropData.Equals, adding null handling for LINQ and
 * collections. The same reference or two nulls are equal, and a single null is not. Hashing defers
 * to DropData.GetHashCode, null hashes to 0, and Instance is a shared object.
 */
using System.Collections.Generic;
using UnityEngine;

internal class DropDataComparer : IEqualityComparer<DropData>
{
	public static DropDataComparer Instance = new DropDataComparer();

	public DropDataComparer()
	{
	}

	public bool Equals(DropData x, DropData y)
	{
		if (object.ReferenceEquals(x, y))
		{
			return true;
		}
		if (object.ReferenceEquals(x, null))
		{
			return false;
		}
		if (object.ReferenceEquals(y, null))
		{
			return false;
		}
		return x.DropType == y.DropType && Vector3.Distance(x.Position, y.Position) < DropController.DistanceInPix && x.IsRelative == y.IsRelative;
	}

	public int GetHashCode(DropData data)
	{
		if (object.ReferenceEquals(data, null))
		{
			return 0;
		}
		return data.GetHashCode();
	}
}
