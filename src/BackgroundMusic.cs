/*
 * Plays one music clip through an AudioSource that is found on this object or added to it; the
 * clip starts in Start and can be controlled through the public volume, stop and play methods.
 * With dontDestroyOnLoad on, the first instance survives scene loads and later copies destroy
 * themselves, so only one copy keeps playing.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class BackgroundMusic : MonoBehaviour
{
    public AudioClip music;

    [Range(0f, 1f)]
    public float volume = 0.5f;

    public bool loop = true;
    public bool playOnStart = true;

    public bool dontDestroyOnLoad = true;

    /// <summary>
    /// Shared by every copy, but only set or checked when dontDestroyOnLoad is on, so copies with
    /// it off never take part.
    /// </summary>
    private static BackgroundMusic instance;

    private AudioSource source;

    private void Awake()
    {
        if (dontDestroyOnLoad)
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        source = GetComponent<AudioSource>();
        if (source == null)
            source = gameObject.AddComponent<AudioSource>();

        source.playOnAwake = false;
        source.loop = loop;
        source.volume = volume;
        source.clip = music;
    }

    private void Start()
    {
        if (playOnStart && music != null)
            source.Play();
    }

    public void SetVolume(float v)
    {
        // Clamped to 0..1, so 1.5 becomes 1; the value is kept even when no source exists yet.
        volume = Mathf.Clamp01(v);
        if (source != null) source.volume = volume;
    }

    public void StopMusic()
    {
        if (source != null) source.Stop();
    }

    public void PlayMusic()
    {
        if (source == null || music == null) return;

        // Picks up a clip assigned to music after Awake copied it into the source.
        if (source.clip != music)
            source.clip = music;

        if (!source.isPlaying)
            source.Play();
    }
}
