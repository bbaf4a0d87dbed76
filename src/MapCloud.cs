/*
 * Moves one cloud horizontally to DestinationX at Speed and reports arrival; Restart mirrors its
 * direction and sprite and sends it back at a new height.
 */
using UnityEngine;
using System;

public class MapCloud : MonoBehaviourEx
{    
    public event Action<MapCloud> onMoveComplete;


    [HideInInspector]
    public float Speed;
    [HideInInspector]
    public float DestinationX;
    

    public tk2dSprite CloudSprite;
    
    protected ParallaxObject parallaxObject;

    protected override void Awake()
    {
        base.Awake();
        parallaxObject = CloudSprite.gameObject.GetComponent<ParallaxObject>();
    }

    public void StartMove()
    {
        // Duration is distance over speed, made positive; going from x -200 to 300 at speed 50
        // takes 10 seconds.
        float duration = Mathf.Abs((transform.localPosition.x - DestinationX) / Speed);
        LeanTween.moveLocalX(gameObject, DestinationX, duration).setOnComplete(OnMoveComplete);
    }

    void OnMoveComplete()
    {
        if (onMoveComplete != null) onMoveComplete(this);
    }

    public void Restart(float y)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, y, 0f);
        parallaxObject.SetParallax();

        Flip();
        StartMove();
    }

    public void Flip()
    {
        Speed *= -1;
        DestinationX *= -1;
        // Mirrors the sprite horizontally and resets its y and z scale to 1.
        CloudSprite.scale = new Vector3(-CloudSprite.scale.x, 1f, 1f);
    }
}
