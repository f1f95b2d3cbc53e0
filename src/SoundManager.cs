using UnityEngine;

/// <summary>
/// Plays the music and the sounds on two sources of its own; sound and music can each be switched off, and both
/// switches are kept across runs.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private const string MuteKey = "SoundMuted";
    private const string MusicOffKey = "MusicOff";

    [Header("Clips")]
    public AudioClip background;
    public AudioClip button;
    public AudioClip scored;
    public AudioClip coin;
    public AudioClip bonusScore;
    public AudioClip item;
    public AudioClip obstacle;
    public AudioClip fall;

    private AudioSource musicSource;
    private AudioSource soundSource;

    public static SoundManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;

        musicSource = gameObject.AddComponent<AudioSource>();
        soundSource = gameObject.AddComponent<AudioSource>();

        musicSource.mute = IsMusicOff();
        soundSource.mute = IsMuted();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void PlayMusic(AudioClip clip, bool loop)
    {
        musicSource.clip = clip;
        musicSource.loop = loop;
        musicSource.Play();
    }

    public void StopMusic()
    {
        musicSource.Stop();
    }

    /// <summary>
    /// A one-shot sound plays over whatever is sounding; otherwise the clip takes the sound source's place.
    /// </summary>
    public void PlaySound(AudioClip clip, bool oneShot = false)
    {
        if (oneShot)
        {
            soundSource.PlayOneShot(clip);
        }
        else
        {
            soundSource.clip = clip;
            soundSource.Play();
        }
    }

    public void ToggleMute()
    {
        PlayerPrefs.SetInt(MuteKey, IsMuted() ? 0 : 1);
        soundSource.mute = IsMuted();
    }

    public bool IsMuted()
    {
        return PlayerPrefs.GetInt(MuteKey, 0) == 1;
    }

    public void ToggleMusic()
    {
        PlayerPrefs.SetInt(MusicOffKey, IsMusicOff() ? 0 : 1);
        musicSource.mute = IsMusicOff();
    }

    public bool IsMusicOff()
    {
        return PlayerPrefs.GetInt(MusicOffKey, 0) == 1;
    }
}
