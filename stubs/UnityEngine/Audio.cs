// Stands in for Unity's AudioSource and AudioClip as plain holders; Play/PlayOneShot count the plays
// (PlayCount is a stand-in addition).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Stand-in addition: Unity makes clips from assets; here the host makes them.</summary>
        public AudioClip(string name = "clip", float length = 0.2f) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        /// <summary>Stand-in addition: how many times Play or PlayOneShot ran.</summary>
        public int PlayCount;

        public void Play()
        {
            PlayCount++;
        }

        public void PlayOneShot(AudioClip oneShot) => PlayOneShot(oneShot, 1f);

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            PlayCount++;
        }
    }
}
