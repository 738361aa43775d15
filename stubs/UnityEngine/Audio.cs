// Stands in for the Unity engine's audio: clips are blank placeholders, and a source keeps what it was
// scheduled to play instead of playing it.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; }

        /// <summary>
        /// Unity's AudioClip has no public constructor; clips there come from assets or
        /// AudioClip.Create, while this one only records a name and a length.
        /// </summary>
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool playOnAwake = true;

        public AudioClip scheduledClip { get; private set; }
        public double scheduledTime { get; private set; }

        public void PlayScheduled(double time)
        {
            scheduledClip = clip;
            scheduledTime = time;
        }

        public void Stop()
        {
            scheduledClip = null;
            scheduledTime = 0;
        }
    }

    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        public static AudioMixerSnapshot current { get; private set; }
        public float transitionTime { get; private set; }

        public void TransitionTo(float timeToReach)
        {
            current = this;
            transitionTime = timeToReach;
        }
    }
}
