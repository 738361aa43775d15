/*
 * Groups child clips under one intensity value and hands them out either at random or in a
 * wrapping sequence.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class DrummerSampleSet : MonoBehaviour
{
    [Range(0, 100)] public float intensity;
    
    public DrummerClip[] clips { get; private set; }

    int index = 0;

    void Awake()
    {
        clips = GetComponentsInChildren<DrummerClip>();
    }

    public DrummerClip GetRandomClip()
    {
        return clips[UnityEngine.Random.Range(0, clips.Length)];
    }

    public DrummerClip GetNextClip()
    {
        // Increments before reading, so the first call returns clips[1], or clips[0] when there is
        // only one clip.
        index++;
        if (index >= clips.Length)
        {
            index = 0;
        }

        return clips[index];
    }
}
