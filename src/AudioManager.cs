using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sounds and music. Clips are loaded from Resources/&lt;group&gt;/&lt;name&gt;; a sound plays as a
/// SoundObject kept across scenes. Sounds and music follow the player's audio settings.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    private SoundObject music;
    private SoundObject levelMusic;

    void Awake()
    {
        LevelsManager.OnLevelEnding += StopLevelMusic;
    }

    private void StopLevelMusic()
    {
        if (levelMusic != null)
            levelMusic.Stop();
        levelMusic = null;
    }

    private static bool SoundEnabled
    {
        get { return SettingsModel.Instance == null || SettingsModel.Instance.SoundEnabled; }
    }

    private static bool MusicEnabled
    {
        get { return SettingsModel.Instance == null || SettingsModel.Instance.MusicEnabled; }
    }

    /// <summary>
    /// The clip, or null when the game has none of that name.
    /// </summary>
    public AudioClip GetSound(string group, string name)
    {
        string path = group + "/" + name;
        AudioClip clip;
        if (!clips.TryGetValue(path, out clip))
        {
            clip = Resources.Load(path) as AudioClip;
            clips[path] = clip;
        }
        return clip;
    }

    public SoundObject.SoundObjectReference PlaySoundInGroup(string group, string name)
    {
        if (!SoundEnabled)
            return SoundObject.SoundObjectReference.Empty;
        return new SoundObject.SoundObjectReference(Play("Sound " + name, GetSound(group, name), false, 0f));
    }

    /// <summary>
    /// Plays the sound; the extra arguments of the sound's effects are not used here.
    /// </summary>
    public void PlaySoundInGroup(string group, string name, object[] args)
    {
        PlaySoundInGroup(group, name);
    }

    public SoundObject.SoundObjectReference PlayMusicInterruptive(AudioClip clip, bool loop)
    {
        return PlayMusicInterruptive(clip, loop, 0f, 0f, false);
    }

    /// <summary>
    /// Plays the clip as music in place of the music playing, which fades out over fadeOut seconds;
    /// the new music fades in over fadeIn seconds; stopOnLevelEnd ends it with the level.
    /// </summary>
    public SoundObject.SoundObjectReference PlayMusicInterruptive(AudioClip clip, bool loop, float fadeIn, float fadeOut, bool stopOnLevelEnd)
    {
        if (music != null)
            music.Stop(fadeOut);
        music = null;
        if (!MusicEnabled)
            return SoundObject.SoundObjectReference.Empty;
        music = Play("Music", clip, loop, fadeIn);
        levelMusic = stopOnLevelEnd ? music : null;
        return new SoundObject.SoundObjectReference(music);
    }

    private SoundObject Play(string name, AudioClip clip, bool loop, float fadeIn)
    {
        var go = new GameObject(name);
        go.transform.parent = transform;
        SoundObject sound = go.AddComponent<SoundObject>();
        sound.Play(clip, loop, fadeIn);
        return sound;
    }
}
