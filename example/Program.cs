// Does the engine's part for the scripts in src/: builds the example scene, holds each intensity on the
// MusicController for four bars at 60 frames a second and prints each clip as it becomes current.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

int bpm = 0;
float[] intensities = new float[Math.Max(args.Length - 1, 0)];
bool valid = args.Length >= 2 && int.TryParse(args[0], out bpm);
for (int i = 0; valid && i < intensities.Length; i++)
{
    valid = float.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out intensities[i]);
}
if (!valid)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- BPM INTENSITY...");
    return 1;
}

SceneManager.LoadScene("Main");
MusicController controller = ExampleScene.Build(bpm, intensities[0]);
Drummer drummer = controller.drummers[0];
DrummerClip shown = null;
foreach (float intensity in intensities)
{
    Console.WriteLine($"intensity {intensity}");
    MusicController.current.intensity = intensity;
    for (int frame = 0; frame < 16 * 60 * 60 / bpm; frame++)
    {
        Engine.RunFrame(1.0 / 60);
        if (drummer.currentClip != shown)
        {
            shown = drummer.currentClip;
            Console.WriteLine($"{AudioSettings.dspTime,8:F3}  {drummer.currentSampleSet.name,-4}  {shown.name,-6}  start {drummer.prevClipStartTime,7:F3}  next {drummer.nextClipStartTime,7:F3}");
        }
    }
}

controller.DOTHETHING();
Console.WriteLine($"thing active: {controller.thing.activeSelf}");
drummer.Stop();
Engine.RunFrame(1.0 / 60);
Console.WriteLine($"drummer playing: {drummer.isPlaying}");
SceneManager.LoadScene("Other");
Console.WriteLine($"controller exists: {MusicController.current != null}");
return 0;
