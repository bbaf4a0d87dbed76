using UnityEngine;

/// <summary>
/// One playing sound: it lasts as long as its clip (for ever when looped) and can be stopped, at once
/// or fading out. Nothing is heard in this build; the sound keeps its clip, volume and time.
/// </summary>
public class SoundObject : MonoBehaviourEx
{
    /// <summary>
    /// A handle on a sound that may have ended.
    /// </summary>
    public class SoundObjectReference
    {
        private readonly SoundObject reference;

        public SoundObjectReference(SoundObject reference)
        {
            this.reference = reference;
        }

        public static SoundObjectReference Empty
        {
            get { return new SoundObjectReference(null); }
        }

        public SoundObject Reference
        {
            get { return reference; }
        }

        public bool IsAlive
        {
            get { return reference != null && !reference.stopped; }
        }
    }

    public AudioClip clip;
    public bool loop;
    public float volume = 1f;

    /// <summary>
    /// Seconds played.
    /// </summary>
    public float time;

    private float fadeIn;
    private float fadeOut = -1f;
    private float fadeOutLeft;
    private bool stopped;

    internal void Play(AudioClip clip, bool loop, float fadeIn)
    {
        this.clip = clip;
        this.loop = loop;
        this.fadeIn = fadeIn;
        volume = fadeIn > 0f ? 0f : 1f;
    }

    void Update()
    {
        time += Time.deltaTime;
        if (fadeOut > 0f)
        {
            fadeOutLeft -= Time.deltaTime;
            volume = Mathf.Max(0f, fadeOutLeft / fadeOut);
            if (fadeOutLeft <= 0f)
                Stop();
            return;
        }
        if (fadeIn > 0f)
            volume = Mathf.Min(1f, time / fadeIn);
        float length = clip != null ? clip.length : 0f;
        if (!loop && time >= length)
            Stop();
    }

    public void Stop()
    {
        if (stopped)
            return;
        stopped = true;
        Destroy(gameObject);
    }

    /// <summary>
    /// Fades the sound out over the seconds given, then stops it.
    /// </summary>
    public void Stop(float fadeOutTime)
    {
        if (fadeOutTime <= 0f)
        {
            Stop();
            return;
        }
        fadeOut = fadeOutTime;
        fadeOutLeft = fadeOutTime;
    }
}
