/*
 * Runs the scripts under test on the stub engine: each test loads a named scene, builds the
 * example scene at 120 BPM and steps 1/60-second frames. It then checks what the audio sources
 * were scheduled with, the drummer's state and which controller is current. Load, Start and
 * RunUntil form the shared path. Load loads a new scene first, so the previous test's unkept root
 * objects are destroyed before the new ones are built. Start also runs the first frame, which
 * sends Start. RunUntil steps frames until a condition or a time limit. The clock never resets, so
 * timings are checked relative to AudioSettings.dspTime.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static: the tests share one class, so they run one at a time, each in its own scene.
public class ScriptTests
{
    const double Frame = 1.0 / 60;
    /// <summary>
    /// Seconds per beat at the 120 BPM every test builds with: 60 / 120 = 0.5.
    /// </summary>
    const double Beat = 0.5;

    static MusicController Load(string scene, float intensity = 20)
    {
        SceneManager.LoadScene(scene);
        return ExampleScene.Build(120, intensity);
    }

    /// <summary>
    /// playOnStart is set between building and the first frame, because the stub engine sends Start
    /// only in RunFrame.
    /// </summary>
    static Drummer Start(string scene, float intensity = 20, bool playOnStart = true)
    {
        Drummer drummer = Load(scene, intensity).drummers[0];
        drummer.playOnStart = playOnStart;
        Engine.RunFrame(Frame);
        return drummer;
    }

    /// <summary>
    /// The limit is counted in frames: the default of 10 seconds gives at most 600 frames, and done
    /// is checked before each one.
    /// </summary>
    static void RunUntil(Func<bool> done, double seconds = 10)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++)
        {
            Engine.RunFrame(Frame);
        }
    }

    [Fact]
    public void PlayOnStartSchedulesTheNearestSetOnTheNearestBeat()
    {
        // Starts 0.4 of a beat past one, so the nearest beat is the next.
        Engine.RunFrame(Beat - AudioSettings.dspTime % Beat + 0.4 - Frame);
        // With dspTime % 0.5 = r, the advance above is 0.5 - r + 0.4 - 1/60, and Start's own frame
        // adds 1/60. That leaves the clock 0.4 s past a multiple of 0.5, so the next beat is 0.1 s
        // ahead, as the last assertion checks.
        Drummer drummer = Start("PlayOnStart", 70);
        AudioSource copy = drummer.source0;
        Assert.True(drummer.isPlaying);
        // The built scene has a single source, so the drummer ends up with two distinct ones.
        Assert.NotSame(copy, drummer.source1);
        // Intensity 70 is 10 from the high set's 80 and 50 from the low set's 20.
        Assert.StartsWith("High", copy.scheduledClip.name);
        Assert.Equal(AudioSettings.dspTime + 0.1, copy.scheduledTime, 6);

        // Of two equally near sets the first found wins.
        Assert.StartsWith("Low", Start("Tie", 50).source0.scheduledClip.name);

        // With playOnStart off, a further second of frames still schedules nothing.
        Drummer idle = Start("Idle", 20, false);
        RunUntil(() => false, 1);
        Assert.False(idle.isPlaying);
        Assert.Null(idle.source0.scheduledClip);
    }

    [Fact]
    public void ClipsFollowInOrderOnBeatsAlternatingSources()
    {
        Drummer drummer = Start("KeepingTime");
        DrummerClip[] clips = drummer.currentSampleSet.clips;
        DrummerClip previous = null;
        double previousStart = 0;
        bool rested = false;
        // 720 frames, or 12 seconds, long enough to pass the low set's rest.
        for (int i = 0; i < 12 * 60; i++)
        {
            AudioSource free = drummer.source1;
            bool wasScheduled = drummer.nextClipScheduled;
            Engine.RunFrame(Frame);
            // Only frames where nextClipScheduled has just turned true are checked.
            if (!drummer.nextClipScheduled || wasScheduled) continue;

            DrummerClip clip = drummer.nextClip;
            double start = drummer.nextClipStartTime;
            // A rest leaves its source silent.
            Assert.Same(free, drummer.source0);
            Assert.Same(clip.audioClip, free.scheduledClip);
            Assert.Equal(clip.isRest ? 0 : start, free.scheduledTime);
            // Each clip is scheduled within one frame after the point two beats (1 s) before its
            // start.
            Assert.InRange(AudioSettings.dspTime - (start - 2 * Beat), 0, Frame);
            if (previous != null)
            {
                Assert.Same(clips[(Array.IndexOf(clips, previous) + 1) % clips.Length], clip);
                // A rest advances the start by its beats, so the example's 4-beat rest takes 2 s.
                // Any other clip advances it by its duration.
                Assert.Equal(previousStart + (previous.isRest ? previous.beatsToRest * Beat : previous.duration), start, 9);
            }
            rested |= clip.isRest;
            previous = clip;
            previousStart = start;
        }
        Assert.True(rested);
    }

    [Fact]
    public void AnIntensityOnTheControllerSwitchesSetsAboutABeatLater()
    {
        Drummer drummer = Start("Intensity");
        // This waits until a clip is pending at least a beat ahead, so the intensity change lands
        // while one is already scheduled.
        RunUntil(() => drummer.nextClipScheduled && drummer.nextClipStartTime - AudioSettings.dspTime >= Beat);
        DrummerClip scheduled = drummer.nextClip;

        MusicController.current.intensity = 90;
        Engine.RunFrame(Frame);
        // The controller's intensity reaches the drummer within one frame.
        Assert.Equal(90, drummer.intensity);
        // A clip already scheduled is kept; the change comes once it has started.
        Assert.Same(scheduled, drummer.nextClip);

        RunUntil(() => drummer.currentClip == scheduled);
        Engine.RunFrame(Frame);
        Assert.StartsWith("High", drummer.source0.scheduledClip.name);
        // After the scheduled clip starts, the high set's first clip is due between a quarter and
        // three quarters of a second away.
        Assert.InRange(drummer.nextClipStartTime - AudioSettings.dspTime, Beat / 2, Beat * 1.5);
    }

    [Fact]
    public void StopSilencesBothSourcesForGood()
    {
        Drummer drummer = Start("Stop");
        // By then Low B is scheduled on one source and Low A was on the other.
        RunUntil(() => false, 5.2);
        // At 5.2 s a clip is still pending on source1, so Stop has something to clear.
        Assert.NotNull(drummer.source1.scheduledClip);

        drummer.Stop();
        RunUntil(() => false, 5);
        Assert.False(drummer.isPlaying);
        Assert.Null(drummer.source0.scheduledClip);
        Assert.Null(drummer.source1.scheduledClip);
    }

    [Fact]
    public void FadesMoveTheSourcesVolumes()
    {
        Drummer drummer = Start("Fades");
        // Only one frame of 0.1 s runs. Starting from 0, and from AudioSource's default volume of
        // 1, the results mean the fade-in rose by 0.5 and the fade-out fell by 0.2.
        drummer.fadeSourceIn.volume = 0;
        drummer.fadeSourceOut = drummer.source1;

        Engine.RunFrame(0.1);
        Assert.Equal(0.5f, drummer.fadeSourceIn.volume, 3);
        Assert.Equal(0.8f, drummer.fadeSourceOut.volume, 3);
    }

    [Fact]
    public void OneControllerLivesUntilAnotherSceneLoads()
    {
        // In the engine a new scene's objects wake before the old controller hears of the change.
        MusicController third = null;
        // The handler builds a controller inside the scene-change event, so it exists before any
        // existing controller reacts to scene Three.
        Action<Scene, Scene> wake = (old, scene) => { if (scene.name == "Three") third = ExampleScene.Build(120, 20); };
        SceneManager.activeSceneChanged += wake;
        MusicController first = Load("One");
        // A second controller built in the same scene ends up destroyed, and the first stays
        // current.
        Assert.True(ExampleScene.Build(120, 20) == null);
        Assert.Same(first, MusicController.current);

        SceneManager.LoadScene("One");
        // Reloading the scene of the same name keeps the first controller's hierarchy alive.
        Assert.False(first.drummers[0] == null);

        MusicController next = Load("Two");
        Assert.True(first == null);
        Assert.Same(next, MusicController.current);

        SceneManager.LoadScene("Three");
        // The handler is removed here so that reloading Three below builds nothing new.
        SceneManager.activeSceneChanged -= wake;
        Assert.True(next == null);
        Assert.Same(third, MusicController.current);
        SceneManager.LoadScene("Three");
        Assert.False(third == null);
    }

    [Fact]
    public void StartMovesToTheAssignedSnapshot()
    {
        MusicController controller = Load("Snapshot");
        Engine.RunFrame(Frame);
        // Start moves to the assigned snapshot with a transition time of 1.
        Assert.Same(controller.snapshot, AudioMixerSnapshot.current);
        Assert.Equal(1, AudioMixerSnapshot.current.transitionTime);

        // With no snapshot assigned, the previous one stays current; AudioMixerSnapshot.current is
        // static and outlives the scene.
        Load("NoSnapshot").snapshot = null;
        Engine.RunFrame(Frame);
        Assert.Same(controller.snapshot, AudioMixerSnapshot.current);
    }

    [Fact]
    public void DoTheThingActivatesTheThing()
    {
        MusicController controller = Load("Thing");
        controller.DOTHETHING();
        Assert.True(controller.thing.activeSelf);

        controller.thing = null;
        // With thing unassigned, the test only requires that the call does not throw.
        controller.DOTHETHING();
    }
}
