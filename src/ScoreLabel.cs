/*
 * Pooled floating "+score" label that fades in, drifts up 120 units over 3 seconds and then
 * returns itself to the pool.
 */
using System;
using UnityEngine;


public class ScoreLabel : PoolMonoBehaviourEx
{
	[NonSerialized]
	public int score;

	[NonSerialized]
	public Color color;

	protected tk2dTextMesh textMesh;

	protected override void Awake()
	{
		base.Awake();
		gameObject.layer = InstancesManager.SceneLayersManager.SceneLayer.gameObject.layer;
		textMesh = Text;
		// Awake runs once per pooled object, so the 1.3 enlargement is applied once rather than on
		// every reuse.
		textMesh.scale *= 1.3f;
	}

	public override void OnPop()
	{
		base.OnPop();
		// Resets the scale because Execute may have scaled a previous use up to coeff.
		transform.localScale = Vector3.one;
	}

	public void Execute(bool scale = false, float coeff = 1.2f)
	{
		textMesh.text = "+" + score;
		textMesh.color = color;
		textMesh.ZeroAlpha();
		LeanTween.value(gameObject, val =>
		{
			textMesh.SetAlpha(val);
		}, 0f, 1f, 0.5f).setEase(LeanTweenType.easeOutSine);
		LeanTween.value(gameObject, val =>
		{
			textMesh.SetAlpha(val);
		}, 1f, 0f, 0.5f).setEase(LeanTweenType.easeInSine).setDelay(1.5f);

		LeanTween.moveY(gameObject, transform.position.y + 120f, 3f).setOnComplete(Push);

		if (scale)
		{
			LeanTween.scale(gameObject, Vector3.one * coeff, 3f);
		}
	}
}
