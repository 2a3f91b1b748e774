// Stands in for Unity's AudioSource and AudioClip as plain holders; Play/PlayOneShot count the plays
// (PlayCount is a stand-in addition) and isPlaying stays true for the clip's length (or until Stop).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;

        /// <summary>Stand-in addition: Unity makes clips from assets; here the host makes them.</summary>
        public AudioClip(string name = "clip", float length = 0.2f) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        /// <summary>Stand-in addition: how many times Play or PlayOneShot ran.</summary>
        public int PlayCount;

        double playingUntil = -1;

        public bool isPlaying => playingUntil >= 0 && (loop || UnityHost.timeNow < playingUntil);

        public void Play()
        {
            PlayCount++;
            playingUntil = UnityHost.timeNow + (clip != null ? clip.length : 0f);
        }

        public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            PlayCount++;
        }

        public void Stop() => playingUntil = -1;
    }
}
