/*
 * Character customizer that picks a pot skin from the newYear flag in Awake. In Start it applies
 * that skin, the plant skin and, on New Year, a hat. It can also spin both glasses endlessly in
 * opposite directions.
 */
using UnityEngine;

public class RabbitCustomizator : CharacterCustomizator
{
    public GameObject leftGlass;
    public GameObject rightGlass;

    override protected void Awake()
	{
        base.Awake();
        defaultSkin = newYear ? new Spine.Skin("pot005") : new Spine.Skin("pot002");
    }

	void Start()
	{
		AddSkin(defaultSkin.name);
		AddSkin("plant");
		if (newYear)
		{
			AddSkin("XMas_hat");
		}
	}
	
	public void RotateGlasses()
	{
		LeanTween.rotateAroundLocal(leftGlass, Vector3.forward, 360f, 1f).setLoopClamp();
		LeanTween.rotateAroundLocal(rightGlass, Vector3.forward, -360f, 1f).setLoopClamp();
	}
}
