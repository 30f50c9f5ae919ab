/*
 * Starts fresh games with chosen prefs files, page languages and page addresses, and checks the
 * start page and everything reached from it. The checks read the stage lines for texts, visible
 * clips and clip frames, the prefs file for what was saved, and WebPage.Requests for calls out to
 * the page. Each test writes its own temporary prefs file, so saved progress never leaks between
 * tests. Two of the checks call game objects directly: the saved-data object, and
 * LocalizationUtils with Localizations.
 */
using System.IO;
using System.Linq;
using pumpkin.text;
using UnityEngine;
using Xunit;

/// <summary>The start page and what it leads to: new game, Continue, languages, highscores, links, saved progress, the portal.</summary>
public class MenuTests
{
    /// <summary>
    /// With this page address the game uses the portal: it waits for the portal, and the highscore
    /// button calls it. Without the address, neither happens.
    /// </summary>
    const string PortalUrl = "http://www.norronor.com/game";
    /// <summary>
    /// The exact eval request that the publisher buttons send. Comparing the whole string counts
    /// only these opens among all the requests.
    /// </summary>
    const string PublisherPage = "eval window.open('http://www.publisher.example','_blank')";

    /// <summary>A prefs file holding these "key=type:value" lines.</summary>
    static string Prefs(params string[] lines)
    {
        // GetTempFileName makes the file, and WriteAllLines then fills it. Calling Prefs() with no
        // lines leaves an empty file, which the game treats as no saved progress.
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, lines);
        return file;
    }

    /// <summary>The stage line of the shown clip of that name, trimmed; null when none is shown.</summary>
    static string Line(string name)
    {
        // Matching the name plus a space stops, say, "mcLoading" from matching a longer name that
        // begins the same way. The rest of a clip's line is MovieClip.Describe's frame and quoted
        // current label.
        return MovieClipOverlayCameraBehaviour.instance.stage.Describe().Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(name + " "));
    }

    [Fact]
    public void First_frame_opens_the_start_page_over_the_slideshow_with_music()
    {
        Play.Start();
        Play.Do("frames 1");
        Assert.Equal(FR2_Interface.StartPage, Play.Interface.State);
        Assert.True(Play.Visible("btPlaySP"));
        Assert.Equal("Play", Play.Shown("tfLabel"));
        // At start the camera runs the slideshow behind the menu.
        Assert.Equal(FR2_CameraManager.CamStates.slideshow, Play.Camera);
        Assert.True(Play.Sounding("interfaceMusic"));
        Play.NoErrors();
    }

    [Theory]
    [InlineData("click btPlayTutorial")]
    [InlineData("press space")]
    public void Play_resets_progress_opens_the_hud_and_tutorial_whose_closing_starts_the_clock(string close)
    {
        // The saved progress sits at a later level, so Play is shown to wipe it.
        string prefs = Prefs("cl=i:2", "ts=i:5000", "bs=i:5000");
        Play.Start("--prefs", prefs);
        Play.Do("frames 5", "click btPlaySP", "frames 1");
        Assert.Equal(FR2_Interface.IngamePage, Play.Interface.State);
        Assert.Equal("level_christmas", Application.loadedLevelName);
        Assert.Equal(0, Play.Game.Score);
        // Play clears cl and ts in the file at once, before any level is finished.
        Assert.Contains("cl=i:0", File.ReadAllLines(prefs));
        Assert.Contains("ts=i:0", File.ReadAllLines(prefs));
        Assert.True(Play.Visible("btPlayTutorial"));
        Assert.False(Play.Sounding("interfaceMusic"));
        // While the tutorial is up the clock stays at its full 125 seconds, even after 59 more
        // frames.
        Play.Do("frames 59");
        Assert.Equal(125f, Play.Game.GameplayTime);
        Play.Do(close, "frames 30");
        Assert.False(Play.Visible("btPlayTutorial"));
        Assert.Equal(FR2_CameraManager.CamStates.follow, Play.Camera);
        // After the tutorial closes, 30 frames take the clock only slightly below 125 seconds, so
        // it stays within 124 to 124.9. The same range holds whether the tutorial is closed by its
        // button or by space.
        Assert.InRange(Play.Game.GameplayTime, 124f, 124.9f);
        Assert.Equal("0", Play.Shown("tfScore"));
        Assert.Equal("1", Play.Shown("tfLevel"));
        Play.NoErrors();
    }

    [Fact]
    public void Continue_loads_the_saved_level_through_the_loading_bar_then_plays_it()
    {
        Play.Start("--prefs", Prefs("cl=i:1", "ts=i:7440", "bs=i:7440"));
        Play.Do("frames 5", "click btContinueSP", "frames 1");
        Assert.Equal(FR2_Interface.Loading, Play.Interface.State);
        // The loading bar stands at frame 80 one frame after Continue. Two frames later it reads
        // 90, and two frames after that the level is loaded.
        Assert.Equal("mcLoading frame 80", Line("mcLoading"));
        Play.Do("frames 2");
        Assert.Equal("mcLoading frame 90", Line("mcLoading"));
        Play.Do("frames 2");
        Assert.Equal(FR2_Interface.IngamePage, Play.Interface.State);
        Assert.Equal("level_2", Application.loadedLevelName);
        Assert.True(Play.Visible("btPlayTutorial"));
        Play.Do("press space", "frames 30");
        Assert.True(Play.Game.GameplayTime < 125f);
        // The level opens with the saved ts of 7440 as its score, not 0.
        Assert.Equal("7440", Play.Shown("tfScore"));
        Assert.Equal("2", Play.Shown("tfLevel"));
        Play.NoErrors();

        string prefs = Prefs("cl=i:9", "ts=i:50000", "bs=i:60000");
        Play.Start("--prefs", prefs);
        // Key 0 jumps straight to the end of level_10, which is the last level. The total shown
        // there is checked again after a detour through the menu.
        Play.Do("frames 5", "click btContinueSP", "frames 60", "press 0", "frames 2");
        string total = Play.Shown("tfTotalScore");
        Play.Do("click btMenu", "frames 2", "click btContinueSP", "frames 2");
        Assert.Equal(FR2_Interface.FinalRewardPage, Play.Interface.State);
        Assert.Equal(total, Play.Shown("tfTotalScore"));
        // Reaching the final page clears cl and ts but keeps bs, so Continue afterwards leads back
        // to the final page.
        Assert.Contains("cl=i:0\nts=i:0\nbs=i:60000", File.ReadAllText(prefs));
        Play.NoErrors();
    }

    [Fact]
    public void Flag_switches_the_texts_between_the_page_language_and_English()
    {
        Play.Start("--lang", "it");
        Play.Do("frames 1");
        Assert.Equal("Gioca", Play.Shown("tfLabel"));
        // The flag clip's current label names the other language, here EN while the texts are
        // Italian. MovieClip.Describe puts that label in quotes at the end of the line.
        Assert.EndsWith("\"EN\"", Line("mcLangFlags"));
        Play.Do("click mcLangFlags", "frames 1");
        Assert.Equal("Play", Play.Shown("tfLabel"));
        Assert.EndsWith("\"IT\"", Line("mcLangFlags"));
        Play.Do("click mcLangFlags", "frames 1");
        Assert.Equal("Gioca", Play.Shown("tfLabel"));
        Assert.EndsWith("\"EN\"", Line("mcLangFlags"));
        Play.NoErrors();
    }

    [Fact]
    public void Highscore_button_shows_the_portal_board_and_locks_input_until_it_closes()
    {
        Play.Start();
        Play.Do("frames 5", "click btHighscore", "frames 1");
        // Without the portal address, the highscore button makes no portal call and input stays
        // enabled.
        Assert.DoesNotContain(WebPage.Requests, r => r.Contains("norronorShowHighscores"));
        Assert.True(Play.Interface.InputEnabled);

        Play.Start("--url", PortalUrl);
        Play.Do("frames 5", "click btHighscore", "frames 1");
        // With the portal, the call names the object that will be called back and its close
        // handler. Input is then locked, so the Play click just after it is ignored.
        Assert.Contains("call norronorShowHighscores(GameManagers, OnHighscoresClosed, 0, )", WebPage.Requests);
        Assert.Contains("portal board: (empty)", Play.Log);
        Assert.False(Play.Interface.InputEnabled);
        Play.Do("click btPlaySP", "frames 1");
        Assert.Equal(FR2_Interface.StartPage, Play.Interface.State);
        Play.Do("frames 10");
        // Ten frames later the board has closed and input is back, so the same click now starts
        // the game.
        Assert.True(Play.Interface.InputEnabled);
        Play.Do("click btPlaySP", "frames 1");
        Assert.Equal(FR2_Interface.IngamePage, Play.Interface.State);
        Play.NoErrors();
    }

    [Fact]
    public void More_games_and_the_portal_logo_open_the_publisher_page_but_not_in_play()
    {
        Play.Start();
        Play.Do("frames 5", "click btMoreGames", "frames 1");
        Assert.Equal(new[] { PublisherPage }, WebPage.Requests.Where(r => r.StartsWith("eval")));
        Play.Do("click mcNorronor", "frames 1");
        // The mcNorronor clip on the start page opens the same publisher page. The logo shown
        // during play opens nothing, so the count stays at 2.
        Assert.Equal(2, WebPage.Requests.Count(r => r == PublisherPage));
        Play.Do("click btPlaySP", "frames 1", "click mcNorronorLogo", "frames 1");
        Assert.Equal(2, WebPage.Requests.Count(r => r == PublisherPage));
        Play.NoErrors();
    }

    [Fact]
    public void Level_total_and_best_score_survive_a_restart()
    {
        string prefs = Prefs();
        Play.StartPlaying("--prefs", prefs);
        Play.Do("hold up", "frames 45", "press space", "frames 80", "press space", "frames 830", "press space", "frames 400");
        Assert.Equal(FR2_Interface.RewardPage, Play.Interface.State);
        // Finishing level 1 from an empty prefs file leaves exactly three lines in the file.
        Assert.Equal(new[] { "cl=i:1", "ts=i:7840", "bs=i:7840" }, File.ReadAllLines(prefs));

        Play.Start("--prefs", prefs);
        Play.Do("frames 5");
        Assert.True(Play.Visible("btContinueSP"));
        // On restart the saved total is loaded into the score before Continue is pressed.
        Assert.Equal(7840, Play.Game.Score);
        Play.Do("click btContinueSP", "frames 5", "press space", "frames 2");
        Assert.Equal("level_2", Application.loadedLevelName);
        Assert.Equal("7840", Play.Shown("tfScore"));
        Play.NoErrors();
    }

    [Fact]
    public void On_the_portal_nothing_starts_until_the_portal_is_ready()
    {
        Play.Start("--url", PortalUrl);
        Play.Do("frames 3");
        Assert.Contains("call norronorInit(GameManagers, OnPortalReady)", WebPage.Requests);
        Assert.False(Play.Visible("btPlaySP"));
        // For the first three frames the game waits for the portal: no buttons, no music, and the
        // game state stays at WaitStart. It starts on the next frame.
        Assert.Equal(FR2_GameManager.GameStates.WaitStart, Play.Game.GameState);
        Assert.False(Play.Sounding("interfaceMusic"));
        Play.Do("frames 1");
        Assert.True(Play.Visible("btPlaySP"));
        Assert.Equal(FR2_Interface.StartPage, Play.Interface.State);
        Assert.True(Play.Sounding("interfaceMusic"));
        Play.NoErrors();
    }

    [Fact]
    public void New_game_keeps_the_best_score_which_only_rises()
    {
        string prefs = Prefs("cl=i:3", "ts=i:5000", "bs=i:9000");
        Play.Start("--prefs", prefs);
        Play.Do("frames 5", "click btPlaySP", "frames 1");
        // Play clears cl and ts but keeps bs at 9000.
        Assert.Equal(new[] { "cl=i:0", "ts=i:0", "bs=i:9000" }, File.ReadAllLines(prefs));
        FR2_Interface.PlayerPersistentData data = Play.Interface.PlayerData;
        data.SetTotalScore(12000);
        data.SetTotalScore(100);
        data.Save();
        // Setting 12000 and then 100 leaves ts at the last value, 100. bs stays at 12000 because
        // it only takes a total higher than the one it holds.
        Assert.Equal(new[] { "cl=i:0", "ts=i:100", "bs=i:12000" }, File.ReadAllLines(prefs));
        Play.NoErrors();
    }

    [Fact]
    public void Plain_text_is_shown_as_given_and_not_retranslated_while_keys_follow_the_language()
    {
        Play.Start();
        Play.Do("frames 1");
        LocalizationUtils utils = Play.Get<LocalizationUtils>("GameManagers");
        TextField plain = new TextField(), keyed = new TextField(), unknown = new TextField();
        utils.AddTranslationText(plain, "{sp_play}");
        // A second call on the same field replaces its key with plain text. The language change
        // then leaves "200" as it is.
        utils.AddTranslationText(plain, "200");
        utils.AddTranslationText(keyed, "{back}");
        utils.AddTranslationText(unknown, "{no_such_key}");
        Localizations.Instance.changeLanguage("it");
        Assert.Equal("200", plain.text);
        Assert.Equal("Indietro", keyed.text);
        // An unknown key is shown as given, braces included, and a warning names it in the log.
        Assert.Equal("{no_such_key}", unknown.text);
        Assert.Contains("WARNING: No translation for {no_such_key}", Play.Log);
    }

    [Fact]
    public void Unknown_page_language_falls_back_to_English_with_the_selector_hidden()
    {
        Play.Start("--lang", "fr");
        Play.Do("frames 1");
        Assert.Equal("en", Localizations.Instance.currentLanguage);
        // A null language check also yields English.
        Assert.Equal("en", Localizations.Instance.CheckValidLanguage(null));
        Assert.False(Play.Visible("mcLangFlags"));
        Assert.Equal("Play", Play.Shown("tfLabel"));
        Play.NoErrors();
    }

    [Fact]
    public void Continue_is_hidden_on_a_fresh_start_and_Play_from_a_later_level_loads_the_first()
    {
        Play.Start();
        Play.Do("frames 5");
        Assert.False(Play.Visible("btContinueSP"));

        Play.Start("--prefs", Prefs("cl=i:1", "ts=i:7440", "bs=i:7440"));
        Play.Do("frames 5", "click btContinueSP", "frames 5", "click btQuit", "frames 1", "click btYes", "frames 1");
        Assert.Equal(FR2_Interface.StartPage, Play.Interface.State);
        // Quitting to the start page leaves level_2 loaded.
        Assert.Equal("level_2", Application.loadedLevelName);
        Play.Do("click btPlaySP", "frames 1");
        Assert.Equal(FR2_Interface.Loading, Play.Interface.State);
        Play.Do("frames 4");
        Assert.Equal(FR2_Interface.IngamePage, Play.Interface.State);
        // Play from a later level goes through the loading page, reloads the first level and sets
        // the current level to 0.
        Assert.Equal("level_christmas", Application.loadedLevelName);
        Assert.Equal(0, Play.Interface.PlayerData.GetCurrentLevel());
        Play.NoErrors();
    }
}
