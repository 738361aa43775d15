/*
 * Plays a continuous drum track by choosing clips from child sample sets whose intensity is
 * nearest the current intensity, and scheduling each clip on the audio DSP clock so it starts on a
 * beat boundary. Two AudioSources take turns. Update puts the next clip on the idle source up to
 * two beats before the boundary, then swaps the two. Once DSP time passes the boundary, the
 * pending clip becomes current and the next boundary is worked out from its length or rest beats.
 * Start must run before Play, because it fills sampleSets and beatDuration.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class Drummer : MonoBehaviour
{
    public bool playOnStart = true;
    
    public bool isPlaying;

    [Header("SETUP")]
    [Range(1, 420)] public int bpm = 60;

    [Header("KNOBS")]
    [Range(0, 100)] public float intensity = 50;

    [Header("GAME STATE KNOBS")] 
    public bool playerIsDead;

    [Header("DEBUGGER")]
    public AudioSource source0;
    public AudioSource source1;
    public AudioSource fadeSourceOut;
    public AudioSource fadeSourceIn;
    public double dspTime;
    public double prevClipStartTime;
    public double nextClipStartTime;
    public bool nextClipScheduled;
    [Range(0, 1)] public float currentSampleTime;
    public double beatDuration;
    public DrummerSampleSet currentSampleSet;
    DrummerSampleSet[] sampleSets;
    public DrummerClip currentClip;
    public DrummerClip nextClip;
    
    void Start()
    {
        // Seconds per beat, for example 60 / 120 bpm = 0.5.
        beatDuration = 60.0 / bpm;
        // Instantiate clones the whole GameObject, so the second source has the same settings as
        // the first. The pair can then overlap clips.
        source1 = Duplicate(source0);
        
        sampleSets = GetComponentsInChildren<DrummerSampleSet>();
        
        if (playOnStart)
        {
            Play();
        }
    }

    public void Play()
    {
        // The random clip only becomes currentClip. Sound starts with the clip that the first
        // Update schedules at nextClipStartTime, because nextClipScheduled is false and that
        // boundary is already within the two-beat lead.
        DrummerSampleSet set = GetClosestIntensitySampleSet(intensity);
        currentSampleSet = set;

        DrummerClip startClip = set.GetRandomClip();
        startClip.TagJustPlayed();
        currentClip = startClip;
        nextClip = null;
        
        nextClipScheduled = false;
        isPlaying = true;
        
        double time = AudioSettings.dspTime;
        double roundedTime = RoundToNearest(time, beatDuration);
        
        // Puts the previous boundary eight beats back, so currentSampleTime begins near 1 rather
        // than dividing by a zero-length span.
        prevClipStartTime = roundedTime - beatDuration * 8; 
        nextClipStartTime = roundedTime;
    }

    double RoundToNearest(double n, double x)
    {
        // Snaps to the beat grid. With x = 0.5, n = 10.3 gives Round(20.6) = 21, which times 0.5
        // is 10.5. Math.Round sends exact midpoints to the even integer.
        return Math.Round(n / x) * x;
    }

    public void Stop()
    {
        // Stopping both sources cuts any clip already scheduled. Clearing isPlaying makes Update
        // return early.
        source0.Stop();
        source1.Stop();
        isPlaying = false;
    }

    DrummerSampleSet GetClosestIntensitySampleSet(float intensity)
    {
        DrummerSampleSet closestSampleSet = null;
        float minDiff = float.MaxValue;

        for (int i = 0; i < sampleSets.Length; i++)
        {
            DrummerSampleSet set = sampleSets[i];
            // On ties the strict < keeps the earliest set in hierarchy order. With sets at 20 and
            // 60 and intensity 45, the diffs are 25 and 15, so 60 wins. An empty array returns
            // null.
            float diff = Mathf.Abs(intensity - set.intensity);

            if (diff < minDiff)
            {
                minDiff = diff;
                closestSampleSet = set;
            }
        }

        return closestSampleSet;
    }

    void ScheduleNextClip(AudioSource s, double scheduleTime)
    {
        DrummerSampleSet set = GetClosestIntensitySampleSet(intensity);
        currentSampleSet = set;

        // Advances the chosen set's round-robin position, so consecutive calls walk through its
        // clips.
        DrummerClip nextClip = set.GetNextClip();
        nextClip.TagJustPlayed();
        this.nextClip = nextClip;
            
        // Stopping matters because this source may still hold an older clip. The swap in Update
        // keeps it from being the one currently sounding.
        s.Stop();
        s.clip = nextClip.audioClip;

        fadeSourceIn = s;
            
        // A rest clip with no AudioSource has a null clip, so nothing plays and the rest stays
        // silent.
        if (s.clip != null)
        {
            s.PlayScheduled(scheduleTime);
        }
    }
    
    void Update()
    {
        if (!isPlaying) return;
        
        dspTime = AudioSettings.dspTime;
        
        // Progress from 0 to 1 between the previous and next boundaries, computed in float
        // precision.
        currentSampleTime = Mathf.InverseLerp((float)prevClipStartTime, (float)nextClipStartTime, (float)dspTime);

        bool sampleSetHasChanged = false;
        if (GetClosestIntensitySampleSet(intensity) != currentSampleSet && !nextClipScheduled)
        {
            // When the nearest set changes and nothing is pending, the boundary moves to the next
            // beat. At 0.5 s per beat and DSP 10.3, 10.8 / 0.5 = 21.6 rounds to 22, giving 11.0.
            nextClipStartTime = RoundToNearest(AudioSettings.dspTime + beatDuration, beatDuration);
            sampleSetHasChanged = true;
        }
        
        if (!nextClipScheduled)
        {
            double beforeEndThreshold = beatDuration * 2;
            // Schedules two beats ahead, for example 1.0 s ahead at 120 bpm, so PlayScheduled has
            // lead time.
            bool newClipScheduleThreshold = dspTime >= nextClipStartTime - beforeEndThreshold;
            
            if (sampleSetHasChanged)
            {
                newClipScheduleThreshold = true;
                sampleSetHasChanged = false;
            }
            
            if (newClipScheduleThreshold)
            {
                ScheduleNextClip(source1, nextClipStartTime);
                nextClipScheduled = true;
                
                // After the swap, source0 names the source just given the upcoming clip. The next
                // schedule then reuses the other one.
                AudioSource temp = source0;
                source0 = source1;
                source1 = temp;
            }
        }

        if (dspTime > nextClipStartTime)
        {
            prevClipStartTime = nextClipStartTime;
            currentClip = nextClip;
            nextClip = null;
            
            if (currentClip.isRest)
            {
                // A rest lasts beatsToRest beats from now. At 60 bpm, 4 beats from 20.02 gives
                // 24.02, which rounds to 24.
                nextClipStartTime = RoundToNearest(dspTime + currentClip.beatsToRest * beatDuration, beatDuration);
            }
            else
            {
                // duration subtracts crossfadeTime, so the following clip starts that much before
                // this one ends. The result is snapped to the beat.
                nextClipStartTime = RoundToNearest(dspTime + currentClip.duration, beatDuration);
            }
            
            nextClipScheduled = false;
        }
        
        if (fadeSourceOut)
        {
            // Falls at 2 per second, so full volume reaches 0 in 0.5 s.
            fadeSourceOut.volume = Mathf.MoveTowards(fadeSourceOut.volume, 0, Time.deltaTime * 2);
        }
        
        if (fadeSourceIn)
        {
            // Rises at 5 per second, so silence reaches full volume in 0.2 s.
            fadeSourceIn.volume = Mathf.MoveTowards(fadeSourceIn.volume, 1, Time.deltaTime * 5);
        }
    }

    static T Duplicate<T>(T component) where T : Component
    {
        T newComp = Instantiate(component).GetComponent<T>();
        // Passing false keeps the local transform values instead of preserving the world position.
        newComp.transform.SetParent(component.transform.parent, false);
        return newComp;
    }
}
