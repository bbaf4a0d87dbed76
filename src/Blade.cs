/*
 * Knocks any mounted ball that enters this trigger off the board.
 */
using UnityEngine;

public class Blade : MonoBehaviour
{
	void OnTriggerEnter2D(Collider2D other)
	{
		Ball ball = other.GetComponent<Ball>();
		if (ball != null && ball.isMounted)
		{
			ball.FlyFromBoard();
		}
	}
}
