// Stand-in for Unity (not Unity): AudioSource and AudioClip. Nothing is heard; a source keeps its
// settings, plays its clip for the clip's length (or on and on when looping) and keeps the clips
// played as one-shots. Written from the calls in src/.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        float vol = 1f;
        bool playing;
        float playTime;
        List<AudioClip> oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        public float volume
        {
            get => vol;
            set => vol = Mathf.Clamp01(value);
        }

        public bool isPlaying => playing;

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            playing = true;
            playTime = 0f;
        }

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (CanPlay()) oneShots.Add(clip);
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        void OnDisable() => playing = false;

        // Sound runs on real time, not scaled time; pitch speeds it up or slows it down.
        internal override void EngineUpdate()
        {
            if (!playing) return;
            playTime += Time.unscaledDeltaTime * Mathf.Abs(pitch);
            if (!loop && playTime >= clip.length) playing = false;
        }

        internal IReadOnlyList<AudioClip> OneShots => oneShots;
    }
}
