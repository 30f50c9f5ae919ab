/*
 * xUnit tests that play the running course by script and check what happens. Most tests start play
 * (often placing the player at a spot along the z axis), feed timed input through Play.Do and then
 * assert on the player's movement flags, animation state, camera state, HUD text and scene
 * objects. Timings are counted in frames from that starting spot, so moving a course piece or
 * changing a speed shifts the frame counts these tests expect. Each test ends with Play.NoErrors.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Running the course: moves, camera, bonuses and hazards.</summary>
public class RunningTests
{
    /// <summary>
    /// These helpers look up Play.Player on every access, so they keep working after a test
    /// restarts play partway through.
    /// </summary>
    static PlayerKinematics Kin => Play.Player.GetComponent<PlayerKinematics>();
    static PlayerAnimations.AnimState Pose => Play.Player.GetComponent<PlayerAnimations>().FSMState;
    static Vector3 Pos => Play.Player.transform.position;
    /// <summary>
    /// Finds the camera by its "MainCamera" tag on every call.
    /// </summary>
    static Transform Cam => GameObject.FindGameObjectWithTag("MainCamera").transform;

    static bool Clip(string name) => Play.Player.GetComponent<Animation>().IsPlaying(name);
    /// <summary>
    /// Builds the object name from the number, so Tile(2) reads the Obstacle on "tile2".
    /// </summary>
    static Obstacle Tile(int n) => GameObject.Find("tile" + n).GetComponent<Obstacle>();
    /// <summary>
    /// Unity names instantiated objects with a "(Clone)" suffix, which is why effect checks pass
    /// names like "FxMoney(Clone)".
    /// </summary>
    static bool Exists(string name) => GameObject.Find(name) != null;
    /// <summary>
    /// True if any line of the overlay stage's description contains the text as a substring.
    /// </summary>
    static bool Shows(string text) => MovieClipOverlayCameraBehaviour.instance.stage.Describe().Exists(l => l.Contains(text));

    /// <summary>Plays, puts the player at one piece (as the developer's teleport) and runs ahead.</summary>
    static void RunFrom(float y, float z)
    {
        // The position is set after StartPlaying, and up stays held until a test releases it.
        Play.StartPlaying();
        Play.Player.transform.position = new Vector3(0, y, z);
        Play.Do("hold up");
    }


    [Fact]
    public void Arrow_keys_move_the_player_and_space_or_a_click_jumps_but_a_HUD_click_does_not()
    {
        Play.StartPlaying();
        Play.Do("hold up", "frames 20");
        Assert.InRange(Pos.z, 3.5f, 5f);
        // The follow camera trails about 4.5 units behind the player on z.
        Assert.InRange(Cam.position.z - Pos.z, -4.6f, -4.4f);
        Play.Do("release up", "hold left", "frames 10", "release left");
        Assert.True(Pos.x < -1.5f);
        // A click with no target makes the player jump.
        Play.Do("click", "frames 10");
        Assert.False(Kin.IsOnGround);
        Assert.Equal(PlayerAnimations.AnimState.Jump, Pose);
        // The player has landed by now, and clicking the btSoundOn HUD button must not start
        // another jump.
        Play.Do("frames 60", "click btSoundOn", "frames 10");
        Assert.True(Kin.IsOnGround);
        Play.Do("press space", "frames 10");
        Assert.True(Pos.y > 0.3f);
        Play.NoErrors();
    }

    [Fact]
    public void The_player_vaults_the_low_box_grabs_and_climbs_the_ledge_and_rolls_on_landing()
    {
        Play.StartPlaying();
        // After 44 frames of running, space lands right at the low box, so it starts a vault and
        // not a plain jump.
        Play.Do("hold up", "frames 44", "press space", "frames 3");
        Assert.True(Kin.IsVaulting);
        Assert.Equal(PlayerAnimations.AnimState.Vault, Pose);
        Play.Do("frames 40");
        Assert.False(Kin.IsVaulting);
        Assert.True(Pos.z > 15.5f && Pos.y < 0.05f);
        // The box's collider is still solid after the vault.
        Assert.False(GameObject.Find("vault").collider.isTrigger);
        // The next space, 37 frames later, reaches the ledge, and the player catches it and plays
        // GrabToRun.
        Play.Do("frames 37", "press space", "frames 25");
        Assert.True(Kin.IsGrabbing);
        Assert.True(Clip("GrabToRun"));
        Play.Do("frames 50");
        Assert.False(Kin.IsGrabbing);
        // The grab ends with the player standing on top at a height of about 2.5.
        Assert.InRange(Pos.y, 2.45f, 2.6f);
        // The player runs off the far side and lands high enough to roll.
        Play.Do("frames 90");
        Assert.Equal(PlayerAnimations.AnimState.Land, Pose);
        Assert.True(Clip("RollToRun"));
        Assert.True(Pos.y < 0.2f);
        Play.NoErrors();
    }

    [Fact]
    public void The_slide_section_slides_crashes_and_ends_with_the_slide_view_blended_in_and_out()
    {
        RunFrom(0, 64);
        Play.Do("frames 30");
        Assert.True(Kin.IsSliding);
        // The camera first blends (interpolate) and only reaches the slide view 30 frames later.
        Assert.Equal(FR2_CameraManager.CamStates.interpolate, Play.Camera);
        Play.Do("frames 30");
        Assert.Equal(FR2_CameraManager.CamStates.slide, Play.Camera);
        Assert.Equal(PlayerAnimations.AnimState.Slide, Pose);
        Play.Do("frames 40");
        Assert.Equal(PlayerAnimations.AnimState.SlideHit, Pose);
        Play.Do("frames 60");
        Assert.False(Kin.IsSliding);
        // The camera is expected back in follow within 60 frames of releasing up.
        Play.Do("release up", "frames 60");
        Assert.Equal(FR2_CameraManager.CamStates.follow, Play.Camera);
        Play.NoErrors();
    }

    [Fact]
    public void Super_run_speeds_up_with_its_view_and_a_super_jump_ends_it_on_landing()
    {
        RunFrom(-2, 101);
        Play.Do("frames 20");
        Assert.True(Kin.IsSuperRunning);
        Assert.Equal(PlayerAnimations.AnimState.SuperRun, Pose);
        Play.Do("frames 29");
        // The super-run view only settles 49 frames in, well after the super-run pose shows at 20.
        Assert.Equal(FR2_CameraManager.CamStates.superRun, Play.Camera);
        float z = Pos.z;
        Play.Do("press space", "frames 3");
        Assert.True(Kin.IsSuperJump);
        // Three frames after the super jump the player has gained more than 0.9 on z, faster than
        // a normal run.
        Assert.True(Pos.z - z > 0.9f);
        Play.Do("frames 30");
        Assert.True(Pos.y > 1.2f);
        Play.Do("frames 40");
        Assert.True(Kin.IsOnGround);
        Assert.False(Kin.IsSuperRunning);
        Assert.Equal(FR2_CameraManager.CamStates.follow, Play.Camera);
        Play.NoErrors();
    }

    [Fact]
    public void The_moving_platform_carries_the_player_standing_on_it()
    {
        Play.StartPlaying();
        // Up is never held here, so any sideways motion comes from the platform carrying the
        // player.
        Play.Player.transform.position = new Vector3(0, -1.75f, 170);
        Play.Do("frames 10");
        float offset = Pos.x - Course.MovingPlatform.transform.position.x;
        Play.Do("frames 100");
        Assert.True(Pos.x < -0.5f);
        // The player's x offset from the platform stays within 0.05 of its value after the first
        // 10 frames.
        Assert.InRange(Pos.x - Course.MovingPlatform.transform.position.x, offset - 0.05f, offset + 0.05f);
        Assert.Contains("OnPlayerOnPlatform", Play.Log);
        Play.NoErrors();
    }

    [Fact]
    public void The_camera_follows_behind_shakes_on_a_tile_about_to_fall_and_blends_into_the_next_grounds_view()
    {
        RunFrom(-2, 175);
        Play.Do("frames 20");
        // While following on the straight, the camera sits at exactly x 0.
        Assert.Equal(0f, Cam.position.x);
        Assert.InRange(Cam.position.z - Pos.z, -4.6f, -4.4f);
        bool shook = false;
        // Each of the 20 frames is sampled, since the shake may pass through x 0 on any single
        // frame; one frame beyond 0.01 is enough.
        for (int i = 0; i < 20; i++) {
            Play.Do("frames 1");
            shook |= Math.Abs(Cam.position.x) > 0.01f;
        }
        Assert.True(shook);
        Play.Do("frames 80");
        // The camera's height above the player is taken before the blend and must rise by over
        // 0.05, ending between 2.6 and 3.0.
        float height = Cam.position.y - Pos.y;
        Play.Do("frames 30");
        Assert.True(Cam.position.y - Pos.y > height + 0.05f);
        Assert.InRange(Cam.position.y - Pos.y, 2.6f, 3.0f);
        Play.NoErrors();
    }

    [Fact]
    public void Money_and_time_bonuses_score_show_their_flyers_and_effects_that_last_five_seconds()
    {
        Play.StartPlaying();
        Play.Do("hold up", "frames 30", "release up");
        // The money bonus is worth 200, shown both in the score and in the flyer text.
        Assert.Equal("200", Play.Shown("tfScore"));
        Assert.Equal("200", Play.Shown("tfText"));
        Assert.True(Exists("FxMoney(Clone)"));
        // The pickup's collider is off once it has been collected.
        Assert.False(GameObject.Find("money").collider.enabled);
        // By 300 frames the money effect has been removed.
        Play.Do("frames 300");
        Assert.False(Exists("FxMoney(Clone)"));
        Play.Player.transform.position = new Vector3(0, 0, 50);
        float time = Play.Game.GameplayTime;
        Play.Do("hold up", "frames 10");
        // The time bonus adds 15 while the clock still counts down over the 10 frames, hence a
        // gain between 14.5 and 15.
        Assert.InRange(Play.Game.GameplayTime - time, 14.5f, 15f);
        Assert.Equal("+ 15''", Play.Shown("tfText"));
        Assert.True(Exists("FxTime(Clone)"));
        Play.NoErrors();
    }

    [Fact]
    public void Trick_bonus_scores_500_with_the_trick_view_and_pose_then_play_goes_on()
    {
        RunFrom(0, 57);
        Play.Do("frames 10");
        // The view is sampled just before the trick starts, to check that the trick camera does
        // not jump away from it.
        Vector3 view = Cam.position;
        Play.Do("frames 1");
        Assert.Equal(FR2_CameraManager.CamStates.trick, Play.Camera);
        Assert.True((Cam.position - view).magnitude < 0.3f);
        Assert.Equal(PlayerAnimations.AnimState.Trick, Pose);
        Assert.Equal("500", Play.Shown("tfScore"));
        Assert.True(Exists("FxTrick(Clone)"));
        float z = Pos.z;
        Play.Do("frames 40");
        // The player stays at exactly the same z during the first 40 frames of the trick.
        Assert.Equal(z, Pos.z);
        Play.Do("frames 60");
        Assert.NotEqual(FR2_CameraManager.CamStates.trick, Play.Camera);
        // Play resumes afterwards: the camera leaves the trick view and the player moves on more
        // than 3 units.
        Assert.True(Pos.z > z + 3);
        Play.NoErrors();
    }

    [Fact]
    public void A_gift_pack_lights_its_HUD_pack_and_starts_special_mode_until_its_time_runs_out()
    {
        RunFrom(-2, 97);
        Play.Do("frames 15", "release up");
        // The gift pack alone scores 600.
        Assert.Equal("600", Play.Shown("tfScore"));
        Assert.True(Play.Game.IsSpecialMode);
        Assert.True(Exists("FxPack(Clone)"));
        Assert.True(GameObject.Find("hat").renderer.enabled);
        Assert.True(Play.Visible("mcSantaBar"));
        Play.Do("frames 5");
        // The HUD pack icon shows its "on" frame 5 frames after the pickup.
        Assert.True(Shows("mcPack1 frame 1 \"on\""));
        Play.Do("frames 600");
        // The special-mode bar's horizontal scale shows the time left; after 600 frames it is
        // about half.
        float bar = Play.Interface.Ingame.getChildByName<pumpkin.display.MovieClip>("mcSantaBar").getChildByName<pumpkin.display.MovieClip>("mcBar").scaleX;
        Assert.InRange(bar, 0.4f, 0.55f);
        // After another 600 frames the mode ends, and the bar and hat are hidden again.
        Play.Do("frames 600");
        Assert.False(Play.Game.IsSpecialMode);
        Assert.False(Play.Visible("mcSantaBar"));
        Assert.False(GameObject.Find("hat").renderer.enabled);
        Play.NoErrors();
    }

    [Fact]
    public void Special_mode_doubles_money_and_trick_scores_and_a_second_pack_restarts_its_time()
    {
        RunFrom(-2, 97);
        Play.Do("frames 40");
        // 1000 is the pack's 600 plus a money bonus doubled from 200 to 400.
        Assert.Equal(1000, Play.Game.Score);
        Assert.True(Exists("FxMoneyAlternate(Clone)"));
        Play.Player.transform.position = new Vector3(0, 0, 57);
        Play.Do("frames 100");
        // The trick adds 1000, twice its usual 500.
        Assert.Equal(2000, Play.Game.Score);
        Play.Player.transform.position = new Vector3(0, -2, 137);
        Play.Do("frames 15");
        // The second pack adds an undoubled 600 (2000 to 2600), and its timer starts over, shortly
        // after pickup reading between 18.5 and 19.
        Assert.Equal(2600, Play.Game.Score);
        Assert.InRange(Play.Game.SpecialModeTimer, 18.5f, 19f);
        Play.NoErrors();
    }

    [Fact]
    public void Tiles_fall_one_after_another_once_crossed_and_come_back_on_reset()
    {
        RunFrom(-2, 175);
        Play.Do("frames 20");
        // Only the first tile is armed after crossing it; the others are still active.
        Assert.Equal(new[] { Obstacle.State.ReadyToFall, Obstacle.State.Active, Obstacle.State.Active },
            new[] { Tile(1).CurrentState, Tile(2).CurrentState, Tile(3).CurrentState });
        Play.Do("frames 60");
        // Sixty frames later tile 1 falls with its collider off, and tiles 2 and 3 are armed, so
        // falls follow one after another.
        Assert.Equal(new[] { Obstacle.State.Falling, Obstacle.State.ReadyToFall, Obstacle.State.ReadyToFall },
            new[] { Tile(1).CurrentState, Tile(2).CurrentState, Tile(3).CurrentState });
        Assert.False(Tile(1).collider.enabled);
        Play.Do("release up", "frames 120");
        Assert.Equal(Obstacle.State.Inactive, Tile(3).CurrentState);
        // Quitting and confirming with btYes resets the course, and the test expects every tile to
        // be active again.
        Play.Do("click btQuit", "frames 2", "click btYes", "frames 2");
        Assert.All(new[] { Tile(1), Tile(2), Tile(3) }, t => Assert.Equal(Obstacle.State.Active, t.CurrentState));
        Play.NoErrors();
    }

    [Fact]
    public void The_glass_pane_shatters_and_is_whole_again_after_a_respawn()
    {
        RunFrom(-2, 196);
        Play.Do("frames 25");
        GameObject piece = GameObject.Find("Piece_1");
        // Crossing the glass turns off its collider and gives Piece_1 a rigidbody, so the piece
        // flies off.
        Assert.False(GameObject.Find("glass").collider.enabled);
        Assert.NotNull(piece.rigidbody);
        Play.Do("frames 20");
        // The piece has left its resting local x of -1.5 and moved past -1.6.
        Assert.True(piece.transform.localPosition.x < -1.6f);
        Play.Do("frames 360");
        // By now the player has respawned in the range 244 to 250, and the glass is rebuilt:
        // collider back on, rigidbody gone, piece back at its resting position.
        Assert.InRange(Pos.z, 244, 250);
        Assert.True(GameObject.Find("glass").collider.enabled);
        Assert.Null(piece.rigidbody);
        Assert.Equal(new Vector3(-1.5f, 0, 0), piece.transform.localPosition);
        Play.NoErrors();
    }

    [Fact]
    public void The_barrel_is_pushed_ahead_and_stands_back_in_place_after_a_respawn()
    {
        RunFrom(-2, 244);
        // Holding right for 12 frames lines the player up with the barrel, which is then pushed
        // past z 250.5.
        Play.Do("hold right", "frames 12", "release right", "frames 30");
        GameObject barrel = GameObject.Find("barrel");
        Assert.True(barrel.transform.position.z > 250.5f);
        float z = Pos.z;
        Play.Do("frames 10");
        // While pushing, the player gains less than 2 units in 10 frames.
        Assert.True(Pos.z - z < 2);
        Play.Do("frames 115");
        Assert.InRange(Pos.z, 244, 246);
        // After the respawn the barrel is back at exactly z 250.
        Assert.Equal(250f, barrel.transform.position.z);
        Play.Do("frames 30");
        Assert.Equal(Quaternion.identity, barrel.transform.rotation);
        // Checks y to two decimal places, since the barrel's height is a float.
        Assert.Equal(-1.4, barrel.transform.position.y, 2);
        Play.NoErrors();
    }

    [Fact]
    public void Snow_stops_under_the_roof_and_indoors_and_resumes_outside()
    {
        RunFrom(-2, 205);
        ParticleSystem snow = GameObject.Find("Snow").GetComponent<ParticleSystem>();
        GameObject local = GameObject.Find("SnowLocal");
        Play.Do("frames 35");
        // Under the roof the global snow stops and the local snow object turns off.
        Assert.False(snow.isPlaying);
        Assert.False(local.activeSelf);
        Play.Do("frames 50");
        Assert.True(snow.isPlaying);
        Assert.True(local.activeSelf);
        // The snow stops again indoors and restarts outside, each change 50 frames apart.
        Play.Do("frames 50");
        Assert.False(snow.isPlaying);
        Play.Do("frames 50");
        Assert.True(snow.isPlaying);
        Play.NoErrors();
    }

    [Fact]
    public void Falling_into_the_gap_fades_out_and_respawns_before_it_five_seconds_poorer()
    {
        RunFrom(-2, 250);
        Play.Do("frames 100");
        // The black fade is visible after the fall, before the respawn.
        Assert.True(Play.Visible("mcBlackFadeSprite"));
        Play.Do("frames 11");
        float time = Play.Game.GameplayTime;
        Play.Do("frames 6");
        Assert.InRange(Pos.z, 244, 245.5f);
        // The clock drops by the 5-second penalty plus the countdown over the 6 frames, hence 5 to
        // 5.2.
        Assert.InRange(time - Play.Game.GameplayTime, 5f, 5.2f);
        Assert.Equal("-5''", Play.Shown("tfText"));
        Assert.Equal(FR2_CameraManager.CamStates.follow, Play.Camera);
        Play.Do("frames 60");
        Assert.False(Play.Visible("mcBlackFadeSprite"));
        Play.NoErrors();
    }

    [Fact]
    public void A_jump_pressed_just_before_landing_or_just_after_leaving_the_ground_still_jumps()
    {
        RunFrom(0, 16);
        // The second press comes 51 frames after the first jump, just before landing, and still
        // starts another jump (logged as "*** Jump1").
        Play.Do("frames 2", "press space", "frames 51", "press space", "frames 8");
        Assert.False(Kin.IsOnGround);
        Assert.Contains("*** Jump1", Play.Log);
        RunFrom(0, 16);
        // A press only 43 frames after the first jump comes too early: the player is on the ground
        // 16 frames later, so that press does not start a jump.
        Play.Do("frames 2", "press space", "frames 43", "press space", "frames 16");
        Assert.True(Kin.IsOnGround);
        RunFrom(2.5f, 37);
        // Running off the raised piece, a press 20 frames in still jumps (above 2.6); one at 28
        // frames does not (below 2.4).
        Play.Do("frames 20", "press space", "frames 10");
        Assert.True(Pos.y > 2.6f);
        RunFrom(2.5f, 37);
        Play.Do("frames 28", "press space", "frames 6");
        Assert.True(Pos.y < 2.4f);
        RunFrom(-2, 177);
        // After 22 frames the player stops on the falling tiles; the press 53 frames later must
        // still lift the player above the ground height of -2.
        Play.Do("frames 22", "release up", "frames 53", "press space", "frames 10");
        Assert.True(Pos.y > -1.9f);
        Play.NoErrors();
    }

    [Fact]
    public void A_vault_needs_the_low_box_within_reach_and_ignores_presses_while_vaulting()
    {
        RunFrom(0, 6);
        // From z 6 the box is too far away after 2 frames, so space makes a plain jump.
        Play.Do("frames 2", "press space", "frames 3");
        Assert.False(Kin.IsVaulting);
        Assert.Equal(PlayerAnimations.AnimState.Jump, Pose);
        RunFrom(0, 8);
        // From z 8 the same press reaches the box; the test expects the press 20 frames later to
        // leave the vault running with y exactly 0.
        Play.Do("frames 2", "press space", "frames 20", "press space", "frames 6");
        Assert.True(Kin.IsVaulting);
        Assert.Equal(0f, Pos.y);
        Play.NoErrors();
    }

    [Fact]
    public void A_grab_needs_a_jump_and_a_ledge_caught_low_is_climbed()
    {
        RunFrom(0, 20);
        // With no jump, the ledge stops the player short of z 29.7 at ground level.
        Play.Do("frames 70");
        Assert.False(Kin.IsGrabbing);
        Assert.True(Pos.z < 29.7f && Pos.y < 0.1f);
        RunFrom(0, 18);
        Play.Do("frames 6", "press space", "frames 60");
        Assert.True(Kin.IsGrabbing);
        // A ledge caught from this lower jump counts as a climb and plays ClimbToRun, ending on
        // top at about 2.5.
        Assert.Equal(PlayerKinematics.GrabTypes.climb, Kin.GrabType);
        Assert.True(Clip("ClimbToRun"));
        Play.Do("frames 60");
        Assert.False(Kin.IsGrabbing);
        Assert.InRange(Pos.y, 2.45f, 2.6f);
        Play.NoErrors();
    }

    [Fact]
    public void Landing_rolls_only_after_a_high_fall_with_a_direction_held_else_it_slows_the_run()
    {
        RunFrom(2.5f, 37);
        // With up released before landing, the fall ends with LandToRun and no roll.
        Play.Do("frames 21", "release up", "frames 50");
        Assert.True(Clip("LandToRun"));
        Assert.False(Clip("RollToRun"));
        float z = Pos.z;
        Play.Do("hold up", "frames 5");
        // After that landing the player gains less than 0.5 in 5 frames with up held.
        Assert.True(Pos.z - z < 0.5f);
        Play.StartPlaying();
        Play.Player.transform.position = new Vector3(0, 0, 16);
        // Here the player stands still for 100 frames and then jumps on the spot, so the fall is
        // too low to roll.
        Play.Do("frames 100", "hold up", "frames 2", "press space", "frames 56");
        Assert.True(Clip("LandToRun"));
        Assert.False(Clip("RollToRun"));
        Play.NoErrors();
    }

    [Fact]
    public void Keys_do_nothing_before_play_or_while_paused_and_the_space_that_starts_play_does_not_jump()
    {
        Play.Start();
        // Play.Start does not begin play; up is held before and after the btPlaySP click, yet the
        // player stays exactly at the origin.
        Play.Do("frames 5", "hold up", "frames 30", "click btPlaySP", "frames 60");
        Assert.Equal(Vector3.zero, Pos);
        // The space pressed here must neither jump nor leave the follow camera.
        Play.Do("release up", "press space", "frames 5");
        Assert.Equal(FR2_CameraManager.CamStates.follow, Play.Camera);
        Assert.True(Kin.IsOnGround);
        Assert.NotEqual(PlayerAnimations.AnimState.Jump, Pose);
        Play.Do("hold up", "frames 10", "click btPause", "frames 2");
        float z = Pos.z;
        Play.Do("frames 30", "press space", "frames 5");
        // While paused, neither time nor space moves the player.
        Assert.Equal(z, Pos.z);
        Play.Do("click btPlay", "frames 10");
        // After btPlay the run resumes (over 1 unit in 10 frames) and the space pressed during the
        // pause has no effect once play resumes.
        Assert.True(Pos.z > z + 1);
        Assert.True(Kin.IsOnGround);
        Play.NoErrors();
    }

    [Fact]
    public void The_follow_camera_turns_at_most_thirty_degrees_and_snaps_to_a_teleported_player()
    {
        Play.StartPlaying();
        Play.Player.transform.position = new Vector3(-3.9f, 0, 16);
        Play.Do("hold right", "frames 35");
        Vector3 look = Cam.rotation * Vector3.forward;
        // The camera's yaw is taken from its forward vector with Atan2(x, z) in degrees; the range
        // allows half a degree over the 30-degree limit.
        Assert.InRange(Mathf.Atan2(look.x, look.z) * Mathf.Rad2Deg, 15f, 30.5f);
        Play.Do("release right");
        Play.Player.transform.position = new Vector3(3, 2.5f, 35);
        Play.Do("frames 1");
        // One frame after the teleport the camera already stands 5 to 5.2 from the player and 2.3
        // to 2.5 above, so it jumps to the new place and does not blend.
        Assert.InRange((Cam.position - Pos).magnitude, 5f, 5.2f);
        Assert.InRange(Cam.position.y - Pos.y, 2.3f, 2.5f);
        Play.NoErrors();
    }

    [Fact]
    public void A_respawn_with_five_seconds_or_less_left_times_out_instead()
    {
        RunFrom(-2, 250);
        // After the y key and 117 frames, the respawn point is reached with a timeout instead of a
        // penalty.
        Play.Do("press y", "frames 117");
        Assert.InRange(Pos.z, 244, 245.5f);
        Assert.Equal(FR2_GameManager.GameOverTypes.Timeout, Play.Game.GameOverType);
        Assert.Equal(0f, Play.Game.GameplayTime);
        // No "-5''" penalty text appears, only "Time's up!".
        Assert.False(Shows("-5''"));
        Assert.True(Shows("Time's up!"));
        Play.Do("frames 240");
        // 240 frames later the interface shows the negative reward page.
        Assert.Equal(FR2_Interface.NegRewardPage, Play.Interface.State);
        Play.NoErrors();
    }

    [Fact]
    public void A_fall_with_a_falling_tile_respawns_at_the_nearest_point_behind_the_player()
    {
        RunFrom(-2, 177);
        Play.Do("frames 22", "release up", "frames 150");
        // Falling from the tiles at 177 puts the player back near z 100 and y -2.
        Assert.InRange(Pos.z, 99.5f, 101f);
        Assert.InRange(Pos.y, -2.1f, -1.9f);
        Play.NoErrors();
    }

    [Fact]
    public void A_reset_midway_through_the_falling_tiles_stops_the_falls_and_lets_them_start_again()
    {
        RunFrom(-2, 175);
        // Key 7 pressed in the middle of the falls resets the tiles, and 80 frames later all three
        // are active.
        Play.Do("frames 30", "press 7", "frames 80");
        Assert.All(new[] { Tile(1), Tile(2), Tile(3) }, t => Assert.Equal(Obstacle.State.Active, t.CurrentState));
        // Up is still held from RunFrom, so running over the first tile again arms it within 20
        // frames.
        Play.Player.transform.position = new Vector3(0, -2, 175);
        Play.Do("frames 20");
        Assert.Equal(Obstacle.State.ReadyToFall, Tile(1).CurrentState);
        Play.NoErrors();
    }
}
