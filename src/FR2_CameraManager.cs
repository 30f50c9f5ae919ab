/*
 * Drives the gameplay camera through a finite state machine whose integer states are the CamStates
 * values. Game events arrive as messages and choose the next state, either directly or through the
 * interpolate state, which blends to a pending target state over a given time. gameManager is only
 * found in OnLevelStarted, so the handlers that read the game-over type rely on that message
 * arriving first. isFinished and isOnGround together delay the happy camera until the player has
 * landed once the level ends or time runs out.
 */
using UnityEngine;

public class FR2_CameraManager : MonoBehaviour {
	
    public enum CamStates
    {
        follow = 0,
        trick,
        happy,
		slideshow,
        slide,
        superRun,
        interpolate,
        respawn
    };

    protected FiniteStateMachine camFsm;
    protected CameraInterpolator cameraInterpolator;
    protected FR2_CameraStates cameraStates;
    protected FR2_GameManager gameManager;
    protected PlayerKinematics kinematics;
    protected InterpolateState interpolateState;
    protected PlayerSounds playerSounds;
    
    protected PlayerInputs playerInputs;

    protected bool isFinished;

    /// <summary>
    /// Set by OnPlayerOnGround and cleared only when the happy camera is entered.
    /// </summary>
    protected bool isOnGround = false;  // Verify if player is on ground.

    /// <summary>
    /// Current FSM state read back as the enum; this relies on the FSM using the CamStates values
    /// as its state ids.
    /// </summary>
    public CamStates CamState
    {
        get
        {
            return (CamStates)camFsm.State;
        }
    }

    private void Awake()
    {

        camFsm = gameObject.GetComponent<FiniteStateMachine>();
        cameraInterpolator = gameObject.GetComponent<CameraInterpolator>();
        interpolateState = gameObject.GetComponent<InterpolateState>();
        cameraStates = gameObject.GetComponent<FR2_CameraStates>();

        kinematics = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerKinematics>();
        playerInputs = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerInputs>();
		playerSounds = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerSounds>();
    }

    private void Start()
    {
    }

    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>();
    }

    private void Update()
    {
    }

    private void OnSlideShow()
    {
        camFsm.State = (int)CamStates.slideshow;
    }

    /// <summary>
    /// Same landing handshake as OnFinished: if the player is already grounded the happy camera
    /// starts now, otherwise isFinished stays set until OnPlayerOnGround arrives.
    /// </summary>
    private void OnTimeout()
    {
        isFinished = true;

        if (isOnGround)
        {
            isOnGround = false;
            isFinished = false;
            camFsm.State = (int)CamStates.happy;
        }
    }
    /// <summary>
    /// If the player is airborne, isFinished stays set and OnPlayerOnGround calls back here on
    /// landing; both flags are cleared when the happy state is entered.
    /// </summary>
    private void OnFinished()
    {
        isFinished = true;

        if (isOnGround)
        {
            isOnGround = false;
            isFinished = false;
            camFsm.State = (int)CamStates.happy;
        }
    }
    private void OnStartSlideShow()
    {
        cameraStates.SendMessage("StartSlideShow");
    }
    private void OnSlideTrigger()
    {
        // Slide camera is skipped once any game-over type is set, so the end-of-game camera is not
        // overridden.
        if (gameManager.GameOverType == FR2_GameManager.GameOverTypes.None)
        {
            InterpolateToState(CamStates.slide, 0.5f);
        }
    }
    private void OnSlideTriggerFast()
    {
        if (gameManager.GameOverType == FR2_GameManager.GameOverTypes.None)
        {
            InterpolateToState(CamStates.slide, 0.2f);
        }
    }
    private void OnFollowCamera()
    {
        camFsm.State = (int)CamStates.follow;
    }
    /// <summary>
    /// Pivot is reset before blending back to follow so the blend targets the default pivot.
    /// </summary>
    private void OnGrabDuringSlide()
    {
		gameObject.SendMessage("OnResetPivot");		
        InterpolateToState(CamStates.follow, 0.2f);
    }
    private void OnPlayerOnGround()
    {
        isOnGround = true; // Player is on ground

        // A finish or timeout was waiting for the landing, so the happy camera takes over instead
        // of the slide check.
        if (isFinished)
        {
            OnFinished();
            return;
        }

        // Covers the slide state and an interpolation still heading to slide: if the player is no
        // longer sliding on landing, the camera goes back to follow.
        if (camFsm.State == (int)CamStates.slide || (camFsm.State == (int)CamStates.interpolate && interpolateState.NextStateId == (int)CamStates.slide))
        {

            if (!kinematics.IsSliding)
            {
                gameObject.SendMessage("OnResetPivot");
                InterpolateToState(CamStates.follow, 0.5f);
            }
        }
    }
    private void OnSuperRunTrigger()
    {
        InterpolateToState(CamStates.superRun, 0.5f);
    }
    private void OnEndSuperRun()
    {
        // Only leaves super-run if nothing else has changed the state in the meantime.
        if (camFsm.State == (int)CamStates.superRun)
        {
            camFsm.State = (int)CamStates.follow;
        }
    }
    private void OnStartCamera()
    {
        if (camFsm.State != camFsm.startState)
        {
            camFsm.State = camFsm.startState;
        }
    }

    private void OnBonusHit(Bonus.BonusTypes bonusType)
    {
        if (bonusType == Bonus.BonusTypes.trick)
        {
            // Trick camera starts from the current pose through CameraInterpolator over 10.5 s,
            // not through the interpolate state.
            StartInterpolation(CamStates.trick, 10.5f);
        }
    }
    private void OnSuperJump()
    {
    }

    /// <summary>
    /// Returns to slide if the player is still sliding, otherwise resets the pivot and goes back to
    /// follow.
    /// </summary>
    private void OnEndTrickCamera()
    {   
        if (kinematics.IsSliding)
        {
            InterpolateToState(CamStates.slide, 0.25f);
        }
        else
        {
			gameObject.SendMessage("OnResetPivot");
            InterpolateToState(CamStates.follow, 0.3f);
        }
    }

    private void OnRespawnTrigger()
    {
		// Fall voice, then a 0.7 s fade-out; the respawn camera and OnRespawn wait for the fade to
		// complete.
		playerSounds.SendMessage("PlayPlayerVoice",PlayerSounds.PlayerVoicesType.fall);
		
        GameObject.FindGameObjectWithTag("Interface").SendMessage("StartFade", new UIFader.FadeMessage(UIFader.FadeType.FadeOut, 0.7f,
                                                                    delegate()
                                                                    {
                                                                        onFadeOutCompleted();
                                                                    }));
    }

    private void onFadeOutCompleted()
    {
        // Respawn camera only while no game-over type is set; OnRespawn and the fade-in run in
        // every case.
        if (gameManager.GameOverType == FR2_GameManager.GameOverTypes.None)
        {
            InterpolateToState(CamStates.respawn, 0.3f);
        }

        LevelRoot.Instance.BroadcastMessage("OnRespawn");
        GameObject.FindGameObjectWithTag("Interface").SendMessage("StartFade", new UIFader.FadeMessage(UIFader.FadeType.FadeIn, 0.5f, null));
    }

    /// <summary>
    /// Requests a blend to camState. If a blend is already running, the FSM first jumps to that
    /// blend's pending target, so the new blend starts from a settled state. Example: heading to
    /// slide, then OnGrabDuringSlide: state becomes slide, next target follow, time 0.2 s, then
    /// interpolate.
    /// </summary>
    protected void InterpolateToState(CamStates camState, float interpolateInTime)
    {
        if (camFsm.State == (int)CamStates.interpolate)
        {
            camFsm.State = interpolateState.NextStateId;
        }

        interpolateState.NextStateId = (int)camState;
        interpolateState.InterpolateInTime = interpolateInTime;
        camFsm.State = (int)CamStates.interpolate;
    }

    /// <summary>
    /// Pose is captured before the state switch so the interpolator blends from where the camera
    /// actually was.
    /// </summary>
    public void StartInterpolation(CamStates camState, float interTime)
    {
        Vector3 startPosition = gameObject.transform.position;
        Quaternion startRotation = gameObject.transform.rotation;
        camFsm.State = (int)camState;
        cameraInterpolator.StartInterpolation(startPosition, startRotation, interTime);
    }
}
