/*
 * Turns each downloaded list entry's text into an InterstitialDescription.
 */
using UnityEngine;


public class InterstitialList : WebUIItemsList
{
	protected override WebUIItemDescription Deserialize(string data)
	{
		return Serialization.DeSerializeFromData<InterstitialDescription>(data);
	}
}
