/*
 * Describes one drum entry: either a rest lasting beatsToRest beats or the clip of a sibling
 * AudioSource. That source is kept silent so Drummer can play the clip on its own sources.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class DrummerClip : MonoBehaviour
{
    [Header("Rest")]
    public bool isRest;
    [Range(1, 32)] public int beatsToRest = 1;
    
    public double crossfadeTime;

    public double duration
    {
        // Clip length minus overlap. A 4.0 s clip with crossfadeTime 0.25 advances the boundary by
        // 3.75 s.
        get { return audioClip.length - crossfadeTime; }
    }
    
    [Header("DEBUG")]
    public AudioSource source;
    public AudioClip audioClip;
    public double lastPlayedTimestamp;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        
        if (source)
        {
            audioClip = source.clip;
            source.playOnAwake = false;
            // Awake stops the source, and Start stops it again.
            source.Stop();
        }
    }

    void Start()
    {
        if (source)
        {
            source.playOnAwake = false;
            source.Stop();
        }
    }

    public void TagJustPlayed()
    {
        // Records the DSP clock time at which the clip was picked.
        lastPlayedTimestamp = AudioSettings.dspTime;
    }
}
