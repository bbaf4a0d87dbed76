/*
 * Drives a shadow sprite and its parent sprite together: scale, alpha and visibility set here
 * apply to both, with the shadow offset along a shared light direction. The shadow keeps its
 * authored alpha as a ratio of the parent's.
 */
using UnityEngine;

public class Shadow : MonoBehaviourEx 
{
	static public Vector3 LightDirection = new Vector3 (2, -2, 1);

	protected tk2dBaseSprite parentSprite;
	protected tk2dBaseSprite shadowSprite;

	float scale = 1f;
	public float Scale 
	{
		set 
		{
			scale = value;
			parentSprite.scale = Vector3.one * scale;
			shadowSprite.scale = Vector3.one * scale;
			// The offset grows with scale: at scale 2 the shadow sits at (4, -4, 2).
			shadowSprite.transform.localPosition = LightDirection * scale;
		}

		get 
		{
			return scale;
		}
	}

	float shadowAlpha = 0.75f;
	public float Alpha 
	{
		set 
		{
			parentSprite.SetAlpha(value);
			// With an authored shadow alpha of 0.75, Alpha = 0.5 gives the shadow 0.375.
			shadowSprite.SetAlpha(shadowAlpha * value);
		}

		get 
		{
			return parentSprite.color.a;
		}
	}
	
	public bool IsEnabled 
	{
		set{ shadowSprite.gameObject.SetActive(value); }
		get { return shadowSprite.gameObject.activeInHierarchy; }
	}

	protected override void Awake()
	{
		base.Awake ();
		shadowSprite = Sprite;
		parentSprite = transform.parent.gameObject.Sprite ();

		shadowAlpha = shadowSprite.color.a;
		// On platforms needing optimization the shadow is drawn fully opaque.
		if (Platformer.IsOptimizationNeeded())
		{
			shadowAlpha = 1f;
			shadowSprite.SetAlpha(1f);
		}
	}

	public void Init (int spriteId)
	{
		shadowSprite.SetSprite (spriteId);
		shadowSprite.transform.localPosition = LightDirection;
	}

	public void Destroy()
	{
		Destroy(shadowSprite.gameObject);
	}

	public void MakePixelPerfect() 
	{
		if (shadowSprite != null)
		{
			shadowSprite.transform.localPosition = LightDirection * scale;
			shadowSprite.MakePixelPerfect(false);
		}
	}

	public LTDescr AnimateAlpha(float from, float to, float time)
	{
		return LeanTween.value(gameObject, (float val) => {Alpha = val;}, from, to, time);
	}

	public LTDescr AnimateAlpha(float to, float time)
	{
		return AnimateAlpha(Alpha, to, time);
	}
}
