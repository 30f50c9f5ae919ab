/*
 * Runs the game from text: Main passes the arguments to Host.Start, then feeds each standard input
 * line to Host.Run until input ends or a quit. Start parses option pairs, resets the engine,
 * applies the prefs file, URL and seed, sends game logging to the writer, and builds the
 * persistent objects and first level in one scene build. Run steps frames, sends input and answers
 * stage and state queries. It shares the writer and the count of printed page requests, both of
 * which Start resets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the engine's part: builds the first scene, steps frames of 1/60 s, feeds typed input and
/// prints what the game logs, asks of its page, and shows.
/// </summary>
public static class Host
{
    public const string Usage = "options: [--prefs FILE] [--url URL] [--lang CODE] [--seed N]";

    /// <summary>
    /// Indexed by the interface state plus 2, so state -2 is Void and 4 is FinalRewardPage; State
    /// prints other values as numbers.
    /// </summary>
    static readonly string[] interfaceStates = {
        "Void", "Loading", "StartPage", "IngamePage", "RewardPage", "NegRewardPage", "FinalRewardPage"
    };

    static TextWriter output;
    /// <summary>
    /// How many entries of WebPage.Requests have already been printed, so each request is printed
    /// once.
    /// </summary>
    static int requestsShown;

    /// <summary>Starts a fresh game with the page's settings; throws ArgumentException on a bad option.</summary>
    public static void Start(string[] args, TextWriter writer)
    {
        string prefs = "PlayerPrefs.txt", url = "http://localhost/", lang = null;
        int seed = 1;
        // Options come in pairs; an option with no value, such as a trailing --seed, throws before
        // its name is checked.
        for (int i = 0; i < args.Length; i += 2) {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            // TryParse here stores the seed itself, which is why the --seed case below does
            // nothing; a non-number throws as a bad option.
            if (value == null || (args[i] == "--seed" && !int.TryParse(value, out seed))) {
                throw new ArgumentException("bad option " + args[i] + "; " + Usage);
            }
            switch (args[i]) {
                case "--prefs": prefs = value; break;
                case "--url": url = value; break;
                case "--lang": lang = value; break;
                case "--seed": break;
                default: throw new ArgumentException("unknown option " + args[i] + "; " + Usage);
            }
        }
        if (lang != null) {
            url += (url.Contains("?") ? "&" : "?") + "lang=" + lang;
        }

        output = writer;
        Engine.Reset();
        requestsShown = 0;
        PlayerPrefs.FilePath = prefs;
        Application.absoluteURL = url;
        UnityEngine.Random.seed = seed;
        if (NorronorAPIManager.IsOnNorronor()) {
            Portal.NorronorPortal.Install();
        }
        // From here on, every line the game logs goes to the same writer as the command replies.
        Debug.LogHandler = line => output.WriteLine(line);
        // The first level is built directly inside BuildScene, after the persistent objects.
        Engine.LevelBuilder = Course.BuildLevel;
        // This is set before building, so BuildLevel receives the first level name and builds the
        // snow variant.
        Application.loadedLevelName = FR2_Interface.LevelNames[0];
        Engine.BuildScene(() => {
            Course.BuildPersistent();
            Course.BuildLevel(Application.loadedLevelName);
        });
    }

    /// <summary>Runs one input line; false after "quit".</summary>
    public static bool Run(string commandLine)
    {
        string line = commandLine.Trim();
        // Blank lines and lines starting with # do nothing and keep the loop going.
        if (line.Length == 0 || line.StartsWith("#")) {
            return true;
        }
        // Splits at the first space only: 'press Left Shift' gives command press and arg 'Left
        // Shift'.
        string[] words = line.Split(' ', 2);
        string command = words[0];
        string arg = words.Length > 1 ? words[1].Trim() : "";
        int count;
        switch (command) {
            case "frames":
                if (!int.TryParse(arg, out count) || count < 0) {
                    output.WriteLine("usage: frames N");
                    break;
                }
                for (int i = 0; i < count; i++) {
                    // Each frame runs the engine step, then the platform move, then prints any
                    // page requests the frame made.
                    Engine.Step();
                    Course.MovePlatform();
                    ShowRequests();
                }
                break;
            case "press":
            case "hold":
            case "release":
                if (arg.Length == 0) {
                    output.WriteLine("usage: " + command + " KEY");
                } else if (command == "press") {
                    Input.Press(arg);
                } else if (command == "hold") {
                    Input.Hold(arg);
                } else {
                    Input.Release(arg);
                }
                break;
            case "click":
                // With no argument this is a bare mouse click; with a clip name, the mouse clicks
                // only if stage.Click returns true for it.
                if (arg.Length == 0 || MovieClipOverlayCameraBehaviour.instance.stage.Click(arg)) {
                    Input.ClickMouse();
                } else {
                    output.WriteLine("no visible clip " + arg);
                }
                break;
            case "focus":
                if (arg != "on" && arg != "off") {
                    output.WriteLine("usage: focus on|off");
                } else {
                    Engine.SetFocus(arg == "on");
                }
                break;
            case "stage":
                foreach (string shown in MovieClipOverlayCameraBehaviour.instance.stage.Describe()) {
                    output.WriteLine(shown);
                }
                break;
            case "state":
                output.WriteLine(State());
                break;
            case "quit":
                return false;
            default:
                output.WriteLine("unknown command: " + command);
                break;
        }
        return true;
    }

    /// <summary>One line: interface state, game state, score, time left, camera, pause, player, level, sounds heard, player's pose.</summary>
    public static string State()
    {
        FR2_Interface ui = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_Interface>();
        FR2_GameManager game = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>();
        GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
        string camera = cam != null ? cam.GetComponent<FR2_CameraManager>().CamState.ToString() : "-";
        string player = "-";
        if (Course.Player != null) {
            Vector3 p = Course.Player.transform.position;
            player = string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z);
        }
        // Shows '-' until the interface has PlayerData; otherwise it shows the state's name from
        // the table, or the raw number when it is out of range.
        string uiState = ui.PlayerData == null ? "-" : ui.State + 2 >= 0 && ui.State + 2 < interfaceStates.Length ? interfaceStates[ui.State + 2] : ui.State.ToString();
        return string.Format(CultureInfo.InvariantCulture,
            "state: interface {0}, game {1}, score {2}, time left {3:0.0}, camera {4}, paused {5}, player {6}, level {7}, sounds {8}, pose {9}",
            uiState, game.GameState, game.Score, game.GameplayTime, camera,
            TimeManager.Instance.MasterSource.IsPaused ? "yes" : "no", player, Application.loadedLevelName, Sounds(), Pose());
    }

    /// <summary>The clips of the audio sources heard now, persistent ones first; "-" for none.</summary>
    public static string Sounds()
    {
        // Sources under Persistent come before those under LevelRoot; only playing, unmuted
        // sources count, listed by clip name.
        return Names(new[] { "Persistent", "LevelRoot" }
            .SelectMany(root => GameObject.Find(root).GetComponentsInChildren<AudioSource>())
            .Where(source => source.isPlaying && !source.mute).Select(source => source.clip.name));
    }

    /// <summary>The player's animation clips playing now; "-" for none.</summary>
    static string Pose()
    {
        // Only enabled states with a weight above zero count as playing.
        return Course.Player == null ? "-" : Names(Course.Player.GetComponent<Animation>().Cast<AnimationState>()
            .Where(state => state.enabled && state.weight > 0f).Select(state => state.name));
    }

    static string Names(IEnumerable<string> names)
    {
        string joined = string.Join(" ", names);
        return joined.Length == 0 ? "-" : joined;
    }

    static void ShowRequests()
    {
        // Prints only the requests added since the last call and moves the counter past them.
        for (; requestsShown < WebPage.Requests.Count; requestsShown++) {
            output.WriteLine("page: " + WebPage.Requests[requestsShown]);
        }
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        try {
            Host.Start(args, Console.Out);
        } catch (ArgumentException e) {
            // A bad option prints its message to standard error and exits with code 2 before any
            // input is read.
            Console.Error.WriteLine(e.Message);
            return 2;
        }
        string line;
        // Runs until input ends or Run returns false for quit; both exit with 0.
        while ((line = Console.ReadLine()) != null && Host.Run(line)) {
        }
        return 0;
    }
}
