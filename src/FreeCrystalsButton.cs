/*
 * Opens the bank when clicked.
 */
using UnityEngine;

public class FreeCrystalsButton : MonoBehaviourEx
{
	public void OnClick()
	{
		GameController.ShowBank();
	}
}
