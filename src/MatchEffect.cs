/*
 * Plays the particle system with its children, then after 5 seconds stops and clears it and
 * returns itself to the pool with Push.
 */
using UnityEngine;

public class MatchEffect : PoolMonoBehaviourEx
{
	public ParticleSystem effect;
	
	public void Execute()
	{
		if (effect == null) {
			effect = GetComponent<ParticleSystem>();
		}
		effect.Play(true);
		Invoke("Stop" , 5f);
	}

	private void Stop()
	{
		effect.Stop(true);
		effect.Clear(true);
		Push();
	}
	
}
