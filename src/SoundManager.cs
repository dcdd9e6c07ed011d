using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public AudioSource sound;
    public AudioSource sound2;
    public AudioClip clipClick;
    public AudioClip clipCountdown;
    public AudioClip clipGood;
    public AudioClip clipBad;
    public AudioClip clipEnd;

    private void Awake()
    {
        Global.soundManager = this;
    }

    public void PlaySoundClick()
    {
        sound.clip = clipClick;
        sound.Play();
    }

    /// <summary>
    /// Countdown has its own source, so it is not cut off by click, feedback or end sounds. Those
    /// share a source and stop each other.
    /// </summary>
    public void PlaySoundCountDown()
    {
        sound2.clip = clipCountdown;
        sound2.Play();
    }

    public void PlaySoundGood()
    {
        sound.clip = clipGood;
        sound.Play();
    }

    public void PlaySoundBad()
    {
        sound.clip = clipBad;
        sound.Play();
    }

    public void PlaySoundEnd()
    {
        sound.clip = clipEnd;
        sound.Play();
    }
}
