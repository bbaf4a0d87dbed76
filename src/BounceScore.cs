using UnityEngine;

/// <summary>
/// Pooled "+N" label for a ball that bounced off a wall: adds ScoresSettings.BounceScore to the
/// level score, then rises and fades like ScoreLabel before it goes back to the pool.
/// </summary>
public class BounceScore : PoolMonoBehaviourEx
{
    protected tk2dTextMesh textMesh;

    protected override void Awake()
    {
        base.Awake();
        textMesh = Text;
    }

    public override void OnPop()
    {
        base.OnPop();
        transform.localScale = Vector3.one;
    }

    public void Init(Ball ball)
    {
        int score = GameController.Instance.ScoresSettings.BounceScore;
        MPGame.inst.StartScoreTransaction();
        MPGame.inst.AddScore(score);
        textMesh.text = "+" + score;
        textMesh.color = ball.model != null ? ball.model.GetFlowerColor() : Color.white;
        textMesh.ZeroAlpha();
        LeanTween.value(gameObject, val => textMesh.SetAlpha(val), 0f, 1f, 0.25f).setEase(LeanTweenType.easeOutSine);
        LeanTween.value(gameObject, val => textMesh.SetAlpha(val), 1f, 0f, 0.5f).setEase(LeanTweenType.easeInSine).setDelay(1f);
        LeanTween.moveY(gameObject, transform.position.y + 80f, 1.5f).setOnComplete(Push);
    }
}
