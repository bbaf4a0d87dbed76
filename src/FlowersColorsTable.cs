/*
 * Asset mapping flower ids to colors: special ids get specialFlower, ids 1..colors.Length get
 * colors[id-1], all others white.
 */
using UnityEngine;

[CreateAssetMenu]
public class FlowersColorsTable : ScriptableObject 
{
	public Color[] colors;
	public Color specialFlower;

	public Color GetColor(int flowerID)
	{
		if(SpecialFlowerBall.IsSpecialBall(flowerID))
		{
			return specialFlower;
		}
		if((flowerID < 1) || (flowerID > colors.Length))
		{
			return Color.white;
		}
		return colors[flowerID - 1];
	}
}
