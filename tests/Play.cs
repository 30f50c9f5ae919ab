using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the host's own scene and frames as a player would, and reads what the game shows.
/// </summary>
static class Play
{
    public static StringWriter Output;
    public static string PrefsFile;

    /// <summary>A fresh game; a new empty prefs file unless the args name one.</summary>
    public static void Start(params string[] args)
    {
        if (!args.Contains("--prefs")) {
            if (PrefsFile != null) File.Delete(PrefsFile);
            PrefsFile = Path.GetTempFileName();
            args = args.Concat(new[] { "--prefs", PrefsFile }).ToArray();
        }
        Output = new StringWriter();
        Host.Start(args, Output);
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands) {
            Host.Run(command);
        }
    }

    public static string Log => Output.ToString();

    /// <summary>The text of the shown text field of that name, or null when none is shown.</summary>
    public static string Shown(string name)
    {
        string prefix = name + ": \"";
        string line = MovieClipOverlayCameraBehaviour.instance.stage.Describe().Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(prefix));
        return line == null ? null : line.Substring(prefix.Length, line.Length - prefix.Length - 1);
    }

    /// <summary>Whether a clip of that name is shown (clickable).</summary>
    public static bool Visible(string name)
    {
        return MovieClipOverlayCameraBehaviour.instance.stage.Describe().Any(l => l.Trim().StartsWith(name + " ") || l.Trim() == name);
    }

    public static T Get<T>(string tag) where T : Component
    {
        return GameObject.FindGameObjectWithTag(tag).GetComponent<T>();
    }

    public static FR2_Interface Interface => Get<FR2_Interface>("Interface");
    public static FR2_GameManager Game => Get<FR2_GameManager>("GameManagers");
    public static GameObject Player => GameObject.FindGameObjectWithTag("Player");
    public static FR2_CameraManager.CamStates Camera => Get<FR2_CameraManager>("MainCamera").CamState;

    /// <summary>Whether a sound of that clip is heard now, as the state line lists it.</summary>
    public static bool Sounding(string clip)
    {
        return Host.Sounds().Split(' ').Contains(clip);
    }

    public static void NoErrors()
    {
        Assert.DoesNotContain("ERROR", Log);
    }

    /// <summary>From a fresh start: Play on the start page, then close the tutorial with space.</summary>
    public static void StartPlaying(params string[] args)
    {
        Start(args);
        Do("frames 5", "click btPlaySP", "frames 60", "press space", "frames 2");
    }
}
