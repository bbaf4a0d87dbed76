using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Random values from the engine's (seedable) generator.
/// </summary>
public static class Randomizer
{
    /// <summary>
    /// From min to max, max excluded.
    /// </summary>
    public static int GetRandValue(int min, int max)
    {
        return Random.Range(min, max);
    }

    /// <summary>
    /// From min to max, both included.
    /// </summary>
    public static float GetRandValue(float min, float max)
    {
        return Random.Range(min, max);
    }

    public static bool GetRandBool()
    {
        return Random.Range(0, 2) == 1;
    }

    public static int GetRandOneMinusOne()
    {
        return GetRandBool() ? 1 : -1;
    }

    public static T GetRandomElement<T>(List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// The numbers from..to-1 in random order.
    /// </summary>
    public static int[] CreateRandomOrder(int from, int to)
    {
        int[] order = new int[Mathf.Max(0, to - from)];
        for (int i = 0; i < order.Length; i++)
        {
            order[i] = from + i;
        }
        for (int i = order.Length - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            int swap = order[i];
            order[i] = order[j];
            order[j] = swap;
        }
        return order;
    }
}
