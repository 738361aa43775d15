using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Builds in code what a scene would hold: a MusicController over one Drummer with a low and a high
/// sample set. Children are built before their parents' components, as Awake reads what is below.
/// </summary>
public static class ExampleScene
{
    public static MusicController Build(int bpm, float intensity)
    {
        GameObject root = new GameObject("Music");
        GameObject thing = Child("Thing", root);
        thing.SetActive(false);

        GameObject drummerObject = Child("Drummer", root);
        AudioSource source = Child("Source", drummerObject).AddComponent<AudioSource>();

        GameObject low = Child("Low", drummerObject);
        Clip(low, "Low A", 2);
        Clip(low, "Low B", 1.75f, 0.25);
        DrummerClip rest = Clip(low, "Rest", 0);
        rest.isRest = true;
        rest.beatsToRest = 4;
        low.AddComponent<DrummerSampleSet>().intensity = 20;

        GameObject high = Child("High", drummerObject);
        Clip(high, "High A", 1.5f);
        Clip(high, "High B", 2.5f);
        high.AddComponent<DrummerSampleSet>().intensity = 80;

        Drummer drummer = drummerObject.AddComponent<Drummer>();
        drummer.bpm = bpm;
        drummer.intensity = intensity;
        drummer.source0 = source;

        MusicController controller = root.AddComponent<MusicController>();
        controller.intensity = intensity;
        controller.thing = thing;
        controller.snapshot = new AudioMixerSnapshot();
        return controller;
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// A length of 0 leaves the clip without an AudioSource, as a rest is.
    /// </summary>
    static DrummerClip Clip(GameObject set, string name, float length, double crossfadeTime = 0)
    {
        GameObject clipObject = Child(name, set);
        if (length > 0)
        {
            clipObject.AddComponent<AudioSource>().clip = new AudioClip(name, length);
        }

        DrummerClip clip = clipObject.AddComponent<DrummerClip>();
        clip.crossfadeTime = crossfadeTime;
        return clip;
    }
}
