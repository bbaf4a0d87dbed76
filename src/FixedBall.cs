/*
 * Anchor ball. Init marks it fixed, registers it as the board's fixedBall and starts two sprite
 * layers spinning. React and GetMountedBalls both run the base reaction with no filter;
 * GetMountedBalls fills a list supplied by the caller. UpdateRotation does nothing, and Hide
 * disables the collider and fades both sprites out.
 */
using System.Collections.Generic;
using UnityEngine;

public class FixedBall : Ball
{
    public tk2dSprite front;
    public tk2dSprite back;
    public float rotationTime = 4;

    public override void Init ()
    {
        base.Init ();
        name = "FixedBall";
        isFixed = true;
        board.fixedBall = this;
        StartAnimation();
    }

	public void GetMountedBalls(ref List<Ball> mountSet)
	{
		ReactBaseNoAlloc(null, ref mountSet);
	}
    	
    public override List<Ball> React()
    {
        return ReactBase(null);
    }

    public override void UpdateRotation()
    {
        
    }

    public override void MakePixelPerfect()
    {
        front.MakePixelPerfect(false);
        back.MakePixelPerfect(false);
        // Moves the ball to where front ended up after snapping, keeping its own z, then recentres
        // both sprites on the new origin.
        transform.position = new Vector3(front.transform.position.x, front.transform.position.y, transform.position.z);
        front.transform.localPosition = new Vector3(0, 0, front.transform.localPosition.z);
        back.transform.localPosition = new Vector3(0, 0, back.transform.localPosition.z);
    }

    public void Hide()
    {
        GetComponent<Collider2D>().enabled = false;
        Tweeners.TweenSpriteAlpha(front, 0, 0.5f);
        Tweeners.TweenSpriteAlpha(back, 0, 0.5f);
    }

    public void StartAnimation()
    {
        // back turns at half the speed of front: with rotationTime 4, front makes a turn every 4 s
        // and back every 8 s.
        LeanTween.rotateAroundLocal(front.gameObject, Vector3.forward, -360, rotationTime * 1)
            .setLoopClamp();
        LeanTween.rotateAroundLocal(back.gameObject, Vector3.forward, -360, rotationTime * 2)
            .setLoopClamp();
    }
}
