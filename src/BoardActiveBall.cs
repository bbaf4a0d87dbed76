/*
 * Base for balls on the board that react when matched or knocked off. Match unlocks locked
 * neighbours and runs the base match. After the given delay, it opens a score transaction and
 * calls MatchImpl, which subclasses fill in. FlyFromBoard disables the shadow, unlocks the ball,
 * opens a score transaction and shows the drop score. It then starts an endless spin, whose id
 * StopRotation uses to stop it, and hands off to FlyFromBoardImpl. The default FlyFromBoardImpl
 * throws the ball outward while it fades and pulses.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BoardActiveBall : Ball 
{
    /// <summary>
    /// Id of the spin loop started in FlyFromBoard; StopRotation sets it back to -1.
    /// </summary>
    protected int rotationTweenID = -1;

    public override void Match(float delay = 0f)
    {
        // Locked neighbours in next are unlocked before base.Match runs.
        for (int i = 0; i < next.Count; i++)
        {
            if (next[i].IsLocked)
            {
                next[i].Unlock();
            }
        }

        base.Match(delay);
        StartCoroutine(MatchImplCoroutine(delay));
    }

    protected IEnumerator MatchImplCoroutine(float delay)
    {
        // The transaction opens immediately, but MatchImpl runs only after the delay; a delay of
        // 0.3 waits 0.3 s.
        MPGame.inst.StartScoreTransaction();    
        yield return new WaitForSeconds(delay);
        MatchImpl();
    }

    protected virtual void MatchImpl()
    {
    }

    public override void FlyFromBoard()
    {
        base.FlyFromBoard();

        if (Vision.VisionShadow != null)
        {
            Vision.VisionShadow.IsEnabled = false;
        }
        if (IsLocked)
        {
            Unlock();
        }

        MPGame.inst.StartScoreTransaction();

        bool isTarget = MPGame.inst.IsFlowerGoal(id);
        ShowScoreLabel(MPGame.inst.GetFutureScore(model, MPGame.MatchType.Drop), gameObject, model.GetFlowerColor()); 

        // One full turn per loop, each loop lasting a random 0.5 to 2 s.
        rotationTweenID = LeanTween.rotateAroundLocal(gameObject, Vector3.forward, -360, Randomizer.GetRandValue(.5f, 2f)).setLoopClamp().uniqueId;
        FlyFromBoardImpl(isTarget);
    }

    public void StopRotation()
    {                      
        LeanTween.cancel(gameObject, rotationTweenID);
        rotationTweenID = -1;
    }

    public virtual void FlyFromBoardImpl(bool isTarget)
    {
        // Direction from the board centre to this ball, flattened to XY and normalised. The ball
        // travels 600 units along it over 3 s with an expo ease-out and is destroyed on
        // completion.
        var direct = new Vector3(transform.position.x - board.transform.position.x, transform.position.y - board.transform.position.y, 0).normalized;

        FadeOut(1.5f);

        // Up to 1.1 over 0.75 s, then back to 1 after a 0.75 s delay, so the pulse spans the 1.5 s
        // fade.
        LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1.1f), 3f / 4.0f);
        LeanTween.scale(gameObject, Vector3.one, 3f / 4.0f).setDelay(3f / 4.0f);

        LeanTween.move(gameObject, transform.position + direct * 600, 3).setEase(LeanTweenType.easeOutExpo).setOnComplete(Destroy);
    }

    protected virtual void OnFlightCompleted()
    {
        MPGame.inst.AddFlower(model, MPGame.MatchType.Drop);
        Destroy();
    }

    protected void MoveToTopLayer()
    {
        var topLayer = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.TopMost);
        // The world position is converted from the scene camera to the top layer's camera at 10
        // beyond that layer's z, then the ball is reparented, so it stays on the same spot on
        // screen but draws in the top layer.
        transform.position = Extensions.CamToCam_ConvertPosition(transform.position, SceneLayer.mainCamera, topLayer.mainCamera, topLayer.transform.position.z + 10);
        topLayer.AddNewGameObject(gameObject);
    }

    protected Vector3 GetTargetCounterPosition(TargetCounter tcounter)
    {
        // A missing counter yields Vector3.zero.
        if (tcounter == null)
        {
            return Vector3.zero;
        }

        var topLayer = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.TopMost);
        var currentLayer = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.GUI);

        // Converts the icon's GUI-camera position into top-layer space with the same z offset,
        // giving a point a ball in the top layer can fly to.
        return Extensions.CamToCam_ConvertPosition(tcounter.Icon.transform.position, currentLayer.mainCamera, topLayer.mainCamera, topLayer.transform.position.z + 10f);
    }

    public static void ShowScoreLabel(int scoreValue, GameObject source, Color color)
    {
        // A zero score shows no label.
        if (scoreValue == 0)
        {
            return;
        }

        var sl = EffectsContainer.Instance.CreateScoreLabel(source.transform.position + new Vector3(0, stepY, 0));
        // The label spawns stepY above the source, with its z set to BoardsController.MinZ minus
        // 10.
        sl.gameObject.transform.position = sl.gameObject.transform.position.Z(BoardsController.MinZ - 10);
        sl.color = color;
        sl.score = scoreValue;
        sl.Execute(false, 1.2f);
    }
}
