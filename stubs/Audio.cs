// Stand-in for Unity's audio (the audio device's stand-in writes "sound <clip>" for each sound started):
// AudioClip, AudioSource, AudioListener.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        int samples, frequency;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0; } }

        // A blank clip (the host's sounds), as Unity's AudioClip.Create makes one.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    // A MonoBehaviour here (an engine Behaviour in Unity) so that it gets OnEnable for playOnAwake.
    public class AudioSource : MonoBehaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop, ignoreListenerVolume, playOnAwake = true;
        float endTime = -1;

        public bool isPlaying { get { return endTime >= 0 && (loop || Time.time < endTime); } }

        public void Play()
        {
            if (clip == null) return;
            endTime = Time.time + clip.length;
            Sound(clip, ignoreListenerVolume);
        }

        public void Stop() { endTime = -1; }
        public void PlayOneShot(AudioClip clip) { if (clip != null) Sound(clip, ignoreListenerVolume); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { if (clip != null) Sound(clip, false); }

        static void Sound(AudioClip clip, bool ignoreListener)
        {
            Player.Write("sound " + clip.name + (AudioListener.volume == 0 && !ignoreListener ? " muted" : ""));
        }

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() { Stop(); }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }
}
