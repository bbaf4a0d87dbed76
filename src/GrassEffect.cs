/*
 * Makes the object sway sideways after a finger passes over it, then spring back to where it
 * started. The first hover sets isMoving and subscribes to touch-end. It then starts a coroutine
 * that each frame moves the object by a square-root-damped amount that follows the finger's
 * horizontal motion. The drag ends when the touch ends, the pointer goes over UI, or the finger
 * leaves the collider-sized bounds. Ending clears isMoving, which stops the loop, and tweens the
 * object back.
 */
using System.Collections;
using UnityEngine;

public class GrassEffect : MonoBehaviourEx
{
    protected Vector3 originalPos;
    protected bool isMoving;

    protected Vector2 lastFingerPosition;
    protected Vector2 maxDelta;

    protected override void Awake()
    {
        base.Awake();

        this.originalPos = this.transform.position;
        // The collider's x and y size set how far the finger may stray from the rest position.
        this.maxDelta = (Vector2)this.GetComponent<BoxCollider>().size;
        
        this.InputSink.OnOver += this.OnOver;
    }

    private void OnOver(GameObject go)
    {
        if (this.isMoving == true) {
            return;
        }

        // Stops any running spring-back tween so it does not fight the finger-driven movement.
        LeanTween.cancel(this.gameObject);

        this.isMoving = true;

        InputManager.OnTouchEnded += this.OnTouchEnded;

        this.lastFingerPosition = this.GetFingerPosition();

        this.StartCoroutine(this.UpdatePositionCorutine());
    }

    private IEnumerator UpdatePositionCorutine()
    {
        while (this.isMoving == true)
        {
            var fingerPosition = this.GetFingerPosition();

            if (InstancesManager.InputManager.IsOverUI || Mathf.Abs(fingerPosition.x - this.originalPos.x) > this.maxDelta.x || (fingerPosition.y - this.originalPos.y) > this.maxDelta.y)
            {
                this.OnMoveComplete();
            }
            else
            {
                // Square roots shrink the response as the finger gets farther away; for example,
                // rest x 0, last x 1, now x 4 gives (2 - 1) * +1 * 3 = 3.
                var mag = Mathf.Abs(Mathf.Sqrt(Mathf.Abs(fingerPosition.x - this.originalPos.x)) - Mathf.Sqrt(Mathf.Abs(this.lastFingerPosition.x - this.originalPos.x))) * Mathf.Sign(fingerPosition.x - this.lastFingerPosition.x) * 3f;

                this.transform.localPosition += Vector3.right * mag;
            }
            
            // Each frame's delta is measured against the previous frame, not the start of the
            // drag.
            this.lastFingerPosition = fingerPosition;
            
            yield return new WaitForEndOfFrame();
        }
        
        yield return null;
    }

    private Vector2 GetFingerPosition()
    {
        var tap = InstancesManager.InputManager.GetFingerPosition(InstancesManager.InputManager.GetObjectFingerID(this.gameObject));

        return MPGame.inst.mCamera.ScreenToWorldPoint(tap);
    }

    private void OnTouchEnded(int fingerID, bool outOfScreen, Vector2 position, GameObject lastObject)
    {
        this.OnMoveComplete();
    }

    private void OnMoveComplete()
    {
        InputManager.OnTouchEnded -= this.OnTouchEnded;

        this.isMoving = false;
        
        LeanTween.moveX(this.gameObject, this.originalPos.x, 1f).setEase(LeanTweenType.easeOutElastic);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Drops the static touch-end handler in case the object is destroyed mid-drag.
        InputManager.OnTouchEnded -= this.OnTouchEnded;
    }
}
