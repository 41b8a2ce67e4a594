// Stand-in for Unity's AudioSource and AudioListener: no sound is made; a source plays its clip for the clip's length in game time (a blank clip ends at once).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _started;

        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying => _playing;

        public void Play()
        {
            _started = true;
            _playing = clip != null;
            time = 0f;
        }

        /// <summary>
        /// The delay is ignored and play starts at once, while Unity first waits that many samples.
        /// </summary>
        public void Play(ulong delay) => Play();

        public void Stop()
        {
            _started = true;
            _playing = false;
            time = 0f;
        }

        public void Pause() => _playing = false;

        private void Start()
        {
            if (!_started && playOnAwake && clip != null)
            {
                Play();
            }
            _started = true;
        }

        private void Update()
        {
            if (!_playing)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            time += Time.deltaTime * pitch;
            if (time >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    time %= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
