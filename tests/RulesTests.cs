/*
 * Checks game rules reached by key presses and by the scores shown, along with small library types
 * used on their own: two state machines, an interval and the time format. The game tests build
 * each run from fresh starts with fixed frame counts. The library tests build their objects
 * directly and record every callback in a list, so that order of calls can be compared whole.
 */
using System.Collections.Generic;
using System.Linq;
using com.norronor;
using SBS.Core;
using UnityEngine;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// From a fresh start, this plays to the third space press of the run, which lands the player
    /// on the ledge. The tests add their own frames after it.
    /// </summary>
    static readonly string[] ToLedgeJump = { "frames 5", "click btPlaySP", "frames 60", "press space", "frames 1",
        "hold up", "frames 45", "press space", "frames 80", "press space" };

    /// <summary>
    /// Read in this order each time the property is used, so the states reflect the moment of the
    /// check.
    /// </summary>
    static Obstacle.State[] Tiles => new[] { "tile1", "tile2", "tile3" }.Select(n => GameObject.Find(n).GetComponent<Obstacle>().CurrentState).ToArray();

    [Fact]
    public void Cheat_keys_scale_time_with_the_physics_step_and_set_the_clock_and_music()
    {
        Play.StartPlaying();
        Play.Do("press 2", "frames 1");
        // Key 2 is normal speed with a 0.02 physics step. Key 1 pressed twice gives a time scale
        // of 0.05 with a step of 0.001, keeping the step at 0.02 of scaled time (0.001 / 0.05).
        // Key 3 doubles the time scale but leaves the step at 0.02.
        Assert.Equal((1f, 0.02f), (Time.timeScale, Time.fixedDeltaTime));
        Play.Do("press 1", "frames 1", "press 1", "frames 1");
        Assert.Equal((0.05f, 0.001f), (Time.timeScale, Time.fixedDeltaTime));
        Play.Do("press 2", "frames 1");
        Assert.Equal((1f, 0.02f), (Time.timeScale, Time.fixedDeltaTime));
        Play.Do("press 3", "frames 1");
        Assert.Equal((2f, 0.02f), (Time.timeScale, Time.fixedDeltaTime));
        Play.Do("press t", "frames 1");
        // Key t sets the clock to 600 seconds. A frame later it is just under that, because the
        // clock keeps running.
        Assert.InRange(Play.Game.GameplayTime, 599.9f, 600f);
        Play.Do("press m", "frames 1");
        var music = GameObject.FindGameObjectWithTag("MainCamera").GetComponentsInChildren<AudioSource>().Single(s => s.isPlaying && s.clip.name == "ingameMusic");
        // Key m mutes the playing ingame music by setting its volume to 0, rather than stopping
        // it.
        Assert.Equal(0f, music.volume);
        Play.NoErrors();
    }

    [Fact]
    public void Cheat_keys_reset_obstacles_show_a_flyer_teleport_and_open_the_reward_page()
    {
        Play.Start();
        Play.Do(ToLedgeJump);
        Play.Do("frames 840");
        // After 840 frames past the ledge jump all three tiles are inactive. Key 7 makes them
        // active again.
        Assert.All(Tiles, s => Assert.Equal(Obstacle.State.Inactive, s));
        Play.Do("press 7", "frames 1");
        Assert.All(Tiles, s => Assert.Equal(Obstacle.State.Active, s));
        Play.Do("press 5", "frames 1");
        Assert.True(Play.Visible("mcSvolazChristmas"));
        Play.Do("press o", "frames 1");
        // Key o puts the player at x = 39.25.
        Assert.Equal(39.25f, Play.Player.transform.position.x, 0.01f);
        Play.Do("press 0", "frames 1");
        Assert.Equal(FR2_Interface.RewardPage, Play.Interface.State);
        Play.NoErrors();
    }

    class Door : IStateable
    {
        public readonly List<string> Log = new List<string>();
        public StateMachine StateMachine { get; } = new StateMachine();
        public Door() { StateMachine.AddState(new Step("open", Log)); StateMachine.AddState(new Step("shut", Log)); }
    }

    class Step : IState
    {
        readonly List<string> log;
        public Step(string id, List<string> log) { Id = id; this.log = log; }
        public string Id { get; }
        public void Enter() { log.Add("enter " + Id); }
        public void Update() { log.Add("update " + Id); }
        public void Exit() { log.Add("exit " + Id); }
    }

    [Fact]
    public void A_callers_states_run_through_the_state_machine_it_reaches_by_IStateable()
    {
        var door = new Door();
        // The machine is reached only through the interface the door implements.
        StateMachine machine = ((IStateable)door).StateMachine;
        machine.ChangeState("open");
        machine.Update();
        machine.ChangeState("shut");
        // An unknown id throws before the current state is left, so the log gains no "exit shut"
        // and shut stays current.
        Assert.Throws<KeyNotFoundException>(() => machine.ChangeState("ajar"));
        Assert.Equal(new[] { "enter open", "update open", "exit open", "enter shut" }, door.Log);
        Assert.Equal("shut", machine.CurrentState.Id);
    }

    [Fact]
    public void Setting_a_state_runs_exit_then_enter_even_to_the_same_state_and_enter_sees_the_previous_state()
    {
        Play.Start();
        var log = new List<string>();
        var fsm = new FSMObject();
        foreach (int s in new[] { 1, 2 }) {
            // The enter callback reads State and PrevState from the object it is given. The first
            // entry therefore sees PrevState 0, the value before any state was set.
            fsm.AddState(s, (f, t) => log.Add("enter " + f.State + " from " + f.PrevState), (f, t) => log.Add("exec " + s), (f, t) => log.Add("exit " + s));
        }
        fsm.State = 1;
        fsm.Update();
        fsm.State = 2;
        // Setting the state it already holds still runs exit 2 and then enter 2 from 2.
        fsm.State = 2;
        Assert.Equal(new[] { "enter 1 from 0", "exec 1", "exit 1", "enter 2 from 1", "exit 2", "enter 2 from 2" }, log);
    }

    [Fact]
    public void An_upper_bound_at_zero_holds_no_positive_time()
    {
        Interval<float> closed = Interval<float>.CreateUpperBound(0f);
        // The bound holds only values up to 0; the test checks -1 in range and 0.001 and 125 out
        // of it. An interval from 0.5 to 2 therefore shares no point with it.
        Assert.False(closed.IsInRange(0.001f) || closed.IsInRange(125f));
        Assert.True(closed.IsInRange(-1f));
        Assert.False(Interval<float>.Create(0.5f, 2f).Overlaps(closed));
    }

    [Fact]
    public void Pauses_nest_so_two_popups_need_two_resumes_and_p_over_the_tutorial_keeps_it()
    {
        Play.Start();
        // P over the tutorial hides the tutorial behind the pause popup. A second p brings the
        // tutorial back, unpaused.
        Play.Do("frames 5", "click btPlaySP", "frames 2", "press p", "frames 1");
        Assert.Equal("Paused", Play.Shown("tfPopup"));
        Assert.False(Play.Visible("btPlayTutorial"));
        Play.Do("press p", "frames 1");
        Assert.Contains("paused no", Host.State());
        Assert.True(Play.Visible("btPlayTutorial"));
        Play.Do("press space", "frames 2", "click btPause", "frames 1", "click btQuit", "frames 1", "click btNo", "frames 1");
        // Pause and then quit make two pauses. No closes only the quit question, so the game stays
        // paused until the pause popup's own button is pressed.
        Assert.Contains("paused yes", Host.State());
        Assert.Equal("Paused", Play.Shown("tfPopup"));
        Play.Do("click btPlayPopup", "frames 1");
        Assert.Contains("camera follow, paused no", Host.State());
        Play.NoErrors();
    }

    [Fact]
    public void Gift_pack_bonus_is_all_or_nothing_so_two_packs_give_zero_and_the_take_all_hint()
    {
        Play.Start();
        Play.Do(ToLedgeJump);
        Play.Do("frames 640", "press 0", "frames 1");
        // Shown here, 2300 plus 2540 makes the 4840 total. The gift pack line is left out, and a
        // hint shows in its place.
        Assert.Equal(new[] { "2300", "2540", "4840" }, new[] { "tfCurrentScore", "tfTimeSavedScore", "tfTotalScore" }.Select(Play.Shown));
        Assert.Null(Play.Shown("tfGiftBoxScore"));
        Assert.Equal("Take all 3 gift packs for a 2000 bonus!", Play.Shown("tfGiftBoxScoreText"));
        Play.NoErrors();
    }

    [Fact]
    public void A_time_bonus_taken_in_the_air_with_the_clock_at_zero_keeps_the_level_going()
    {
        Play.Start();
        Play.Do("frames 5", "click btPlaySP", "frames 59", "press y", "frames 1", "press space", "frames 1", "hold up",
            "frames 45", "press space", "frames 80", "press space", "frames 108", "press space", "frames 66");
        // Key y runs the clock out while the player is in the air after the later jumps. The level
        // does not end at zero.
        Assert.Equal(0f, Play.Game.GameplayTime);
        Assert.False(Play.Player.GetComponent<PlayerKinematics>().IsOnGround);
        Play.Do("frames 30");
        // Thirty frames later the time bonus has raised the clock to between 14 and 15 seconds,
        // and the game is still running.
        Assert.InRange(Play.Game.GameplayTime, 14f, 15f);
        Assert.Contains("interface IngamePage, game Running", Host.State());
        Play.NoErrors();
    }

    [Fact]
    public void Times_show_minutes_and_two_digit_whole_seconds()
    {
        // Seconds are cut, not rounded: 125.9 gives 2:05 and 9.99 gives 0:09. Negative time shows
        // 0:00.
        Assert.Equal(new[] { "2:05", "1:00", "0:09", "0:00" }, new[] { 125.9f, 60f, 9.99f, -3f }.Select(StringUtils.SecondsToTime));
        Play.StartPlaying();
        // After two frames of play the clock is a little under 125 seconds, so it already shows
        // 2:04.
        Assert.Equal("2:04", Play.Shown("tfTime"));
    }
}
