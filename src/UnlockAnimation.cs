using System;
using UnityEngine;

/// <summary>
/// The lock on a level marker: shown while the level is behind a blocker, and blown away when it
/// opens.
/// </summary>
public class UnlockAnimation : MonoBehaviourEx
{
    public GameObject lockIcon;

    /// <summary>
    /// Seconds the lock takes to grow and vanish.
    /// </summary>
    public float unlockTime = 0.5f;

    public bool IsLocked
    {
        get
        {
            return lockIcon != null && lockIcon.activeSelf;
        }
    }

    public void SetLocked(bool locked)
    {
        if (lockIcon == null)
        {
            return;
        }
        LeanTween.cancel(lockIcon);
        lockIcon.transform.localScale = Vector3.one;
        lockIcon.SetActive(locked);
    }

    /// <summary>
    /// Plays the unlock when the lock is shown; onComplete runs in either case.
    /// </summary>
    public void Play(Action onComplete)
    {
        if (!IsLocked)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }
        LeanTween.cancel(lockIcon);
        LeanTween.scale(lockIcon, Vector3.one * 1.5f, unlockTime).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            lockIcon.SetActive(false);
            lockIcon.transform.localScale = Vector3.one;
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }
}
