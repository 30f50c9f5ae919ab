/*
 * Plays whole levels through Play, which sends each command string to the host in turn and reads
 * back the stage lines, state line, sound list and log. The tests cover what follows the end of a
 * level: the finish with its reward page and saved prefs, the page after the last level, running
 * out of time, pausing, quitting with help, and muting. Each test starts its own game and ends
 * with Play.NoErrors, which checks that the log holds no ERROR.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EndTests
{
    /// <summary>From the tutorial popup: the example session's run, ending just after the finish line.</summary>
    static void RunToFinish()
    {
        // Up is held from the second frame, and space is pressed between fixed runs of frames. The
        // tests below expect the finish to have happened by the last "frames 130", so changing any
        // count here moves every finish-based assertion.
        Play.Do("press space", "frames 1", "hold up", "frames 45", "press space", "frames 80",
            "press space", "frames 830", "press space", "frames 130");
    }

    [Fact]
    public void Finish_gives_happy_camera_pose_and_jingle_then_a_saved_reward_page_whose_continue_loads_the_next_level()
    {
        Play.Start();
        Play.Do("frames 5", "click btPlaySP", "frames 60");
        RunToFinish();
        Assert.Equal(FR2_CameraManager.CamStates.happy, Play.Camera);
        Assert.Matches("sounds .*posJingle.*, pose .*Happy", Host.State());
        // The happy camera ends more than 3 units further along z than the player.
        Assert.True(GameObject.FindGameObjectWithTag("MainCamera").transform.position.z > Play.Player.transform.position.z + 3);
        Play.Do("frames 180");
        Assert.Equal(FR2_Interface.RewardPage, Play.Interface.State);
        // The shown scores add up: a run score of 3400, plus 2440 for 2:02 left (122 s at 20
        // points a second), plus 2000 for the gift packs, makes the 7840 total.
        Assert.Equal(new[] { "3400", "2:02", "2440", "2000", "7840" },
            new[] { "tfCurrentScore", "tfTimeSavedTime", "tfTimeSavedScore", "tfGiftBoxScore", "tfTotalScore" }.Select(Play.Shown));
        // In the prefs file's "key=type:value" lines, cl becomes 1 and ts and bs both take the
        // 7840 total, written as one block.
        Assert.Contains("cl=i:1\nts=i:7840\nbs=i:7840", File.ReadAllText(Play.PrefsFile));
        Play.Do("click btContinue", "frames 10");
        Assert.Contains("interface IngamePage", Host.State());
        Assert.Contains("level level_2", Host.State());
        Play.NoErrors();
    }

    [Fact]
    public void After_the_last_level_continue_shows_the_final_page_and_play_again_goes_to_the_start_page()
    {
        string prefs = Path.GetTempFileName();
        // A save with cl at 9 makes Continue load level_10, and finishing that level leads to the
        // final page instead of another level.
        File.WriteAllText(prefs, "cl=i:9\nts=i:50000\nbs=i:60000\n");
        Play.Start("--prefs", prefs);
        Play.Do("frames 5", "click btContinueSP", "frames 60");
        Assert.Contains("level level_10", Host.State());
        RunToFinish();
        Play.Do("frames 180", "click btContinue", "frames 2");
        Assert.Equal(FR2_Interface.FinalRewardPage, Play.Interface.State);
        Assert.Equal("All levels completed!", Play.Shown("tfLevelLabel"));
        Assert.Equal("57640", Play.Shown("tfTotalScore")); // 50000 saved + 3400 + 112 s * 20 + 2000
        // Finishing the last level sets cl and ts back to 0. bs keeps 60000 because the 57640
        // total is lower.
        Assert.Contains("cl=i:0\nts=i:0\nbs=i:60000", File.ReadAllText(prefs));
        Play.Do("click btPlayAgain", "frames 2");
        Assert.Equal(FR2_Interface.StartPage, Play.Interface.State);
        // With cl back at 0, the start page no longer offers Continue.
        Assert.False(Play.Visible("btContinueSP"));
        Play.NoErrors();
    }

    [Fact]
    public void Time_out_warns_with_hurry_up_and_a_red_timer_then_shows_sad_pose_and_retry_page_whose_try_again_restarts()
    {
        Play.StartPlaying();
        Play.Do("hold up", "frames 40", "release up", "press y", "frames 3");
        Assert.Equal("Hurry up!", Play.Shown("tfText"));
        Assert.True(Play.Sounding("hurryUp"));
        // The stage command writes the stage lines into the log, where the timer field's colour
        // reads as pure red rather than the default white.
        Host.Run("stage");
        Assert.Matches("tfTime: .* color RGBA\\(1.000, 0.000, 0.000, 1.000\\)", Play.Log);
        Play.Do("frames 300");
        Assert.Matches("game HappySad, .*, pose .*Sad", Host.State());
        Play.Do("frames 200");
        Assert.Equal(FR2_Interface.NegRewardPage, Play.Interface.State);
        Assert.Equal("200", Play.Shown("tfTotalScore"));
        Play.Do("click btTryAgain", "frames 2");
        // Try again restarts the level fresh: score 0, the full 125 seconds, and the player back
        // at the origin.
        Assert.Contains("interface IngamePage, game Running, score 0, time left 125.0", Host.State());
        Assert.Contains("player (0.00, 0.00, 0.00)", Host.State());
        Play.NoErrors();
    }

    [Fact]
    public void Pause_by_button_p_or_lost_focus_freezes_the_clock_and_flyers_until_resumed()
    {
        Play.StartPlaying();
        Play.Do("press 5", "frames 2", "click btPause", "frames 1");
        var flyer = Play.Interface.Ingame.getChildByName<pumpkin.display.MovieClip>("mcSvolazChristmas");
        (int frame, float time) = (flyer.currentFrame, Play.Game.GameplayTime);
        Play.Do("frames 30");
        Assert.Equal("Paused", Play.Shown("tfPopup"));
        Assert.Equal((frame, time), (flyer.currentFrame, Play.Game.GameplayTime));
        Play.Do("click btPlayPopup", "frames 30");
        Assert.False(Play.Visible("mcPopupIngame"));
        // GameplayTime counts down, so after resuming it must be lower while the flyer's frame is
        // higher.
        Assert.True(flyer.currentFrame > frame && Play.Game.GameplayTime < time);
        Play.Do("press p", "frames 1");
        Assert.Contains("paused yes", Host.State());
        Play.Do("press p", "frames 1");
        Assert.Contains("paused no", Host.State());
        // Losing focus opens the same paused popup as the button, not just a silent pause.
        Play.Do("focus off", "frames 1");
        Assert.Equal("Paused", Play.Shown("tfPopup"));
        Assert.Contains("paused yes", Host.State());
        Play.NoErrors();
    }

    [Fact]
    public void Quit_asks_first_no_goes_back_yes_opens_the_start_page_and_help_shows_the_help_popup()
    {
        Play.StartPlaying();
        Play.Do("click btQuit", "frames 1");
        Assert.Equal("Quit the game?", Play.Shown("tfPopup"));
        // No closes the question and leaves the game running and unpaused.
        Play.Do("click btNo", "frames 1");
        Assert.False(Play.Visible("mcPopupIngame"));
        Assert.Contains("interface IngamePage, game Running", Host.State());
        Assert.Contains("paused no", Host.State());
        Play.Do("click btHelp", "frames 1");
        Assert.Equal("Space or click: jump", Play.Shown("tfHelp2"));
        Assert.Contains("paused yes", Host.State());
        // Help pauses the game. btPlay closes it before the quit is confirmed with yes.
        Play.Do("click btPlay", "frames 1", "click btQuit", "frames 1", "click btYes", "frames 1");
        Assert.Equal(FR2_Interface.StartPage, Play.Interface.State);
        Assert.True(Play.Visible("btPlaySP"));
        Assert.Contains("paused no", Host.State());
        Play.NoErrors();
    }

    [Fact]
    public void Sound_buttons_silence_music_ambient_and_effects_and_bring_back_only_what_still_plays()
    {
        string prefs = Path.GetTempFileName();
        File.WriteAllText(prefs, "cl=i:1\n");
        Play.Start("--prefs", prefs);
        Play.Do("frames 5", "click btContinueSP", "frames 60", "press space", "frames 2");
        Assert.True(Play.Sounding("ingameMusic") && Play.Sounding("rain"));
        // Sound goes off before the run. The score still reaches 200 while the bonusMoney effect
        // is never heard, and both the effects and the music flags are cleared.
        Play.Do("click btSoundOn", "frames 1", "hold up", "frames 30");
        Assert.Equal("200", Play.Shown("tfScore"));
        Assert.False(SoundsManager.Instance.SoundsActive || SoundsManager.Instance.MusicActive);
        Assert.False(Play.Sounding("ingameMusic") || Play.Sounding("rain") || Play.Sounding("bonusMoney"));
        Assert.True(Play.Visible("btSoundOff"));
        Play.Do("click btSoundOff", "frames 1");
        Assert.True(Play.Sounding("ingameMusic") && Play.Sounding("rain"));
        Assert.True(Play.Visible("btSoundOn"));
        // Back on the start page, turning sound on brings back only the interface music; the
        // level's rain and music, ended by quitting, stay off.
        Play.Do("click btSoundOn", "frames 1", "click btQuit", "frames 1", "click btYes", "frames 5", "click btSoundOff", "frames 1");
        Assert.True(Play.Sounding("interfaceMusic"));
        Assert.False(Play.Sounding("rain") || Play.Sounding("ingameMusic"));

        Play.StartPlaying();
        // Sound is cut while the camera is in its slide state. Turning it back on 100 frames later
        // restores the music but not the slide effect.
        Play.Do("hold up", "frames 45", "press space", "frames 80", "press space", "frames 300", "click btSoundOn", "frames 100");
        Assert.Contains("camera slide", Host.State());
        Play.Do("frames 100", "click btSoundOff", "frames 1");
        Assert.False(Play.Sounding("slide"));
        Assert.True(Play.Sounding("ingameMusic"));
        Play.NoErrors();
    }
}
