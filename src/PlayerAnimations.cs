/*
 * Drives the player's character animations from gameplay events through a state machine. Other
 * components call the private On* callbacks by name, and each callback sets the AnimationsFSM
 * state. The FSM's enter, exec and exit handlers cross-fade and blend clips on the Animation, play
 * sounds, and move to the next state by sending OnRun, OnIdle or OnSlide back to this GameObject.
 * The outer component owns the ground, timeout and finish flags, the trick order and the
 * slide-from-hit flag, and the nested FSM reads and writes them. The FSM is built in Start, so
 * callbacks that touch fsm only work after Start has run.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerInputs))]
[AddComponentMenu("Player/Animations")]
public class PlayerAnimations : MonoBehaviour {
	/// <summary>
	/// The integer values matter only as keys for the FSM's states. Void is registered with empty
	/// handlers, so it is a state that does nothing.
	/// </summary>
	public enum AnimState {
		Void = -1,

		Idle = 0,
		Run = 1,
		Jump = 2,
		Land = 3,
		Grab = 4,
		Vault = 5,
		Slide = 6,
		SlideHit = 7,
		SlideCrashToSlide = 8,
		SuperRun = 9,
		Trick = 10,
    	AngelBackFlip = 11,
        HappySad = 12,
	};

	
	/// <summary>
	/// Every clip name indexed in the FSM constructor must exist on this Animation. Indexing a
	/// missing name gives null, and setting layer or speed on it then throws.
	/// </summary>
	public Animation playerAnimation;
	public bool isPlayingRun = false;
	public bool isPlayingRun2 = false;
	public bool isPlayingSuperRun = false;
	public bool isPlayingIdle = false;
	public bool isPlayingGrab = false;
	public bool isPlayingSlideHit = false;
	
	/// <summary>
	/// Set by OnTimeout and cleared by OnReset and OnInitSession. When it is set, a landing goes to
	/// HappySad, and HappySad plays Sad instead of Happy.
	/// </summary>
	protected bool isTimeout = false;
    protected bool isFinished = false;

    /// <summary>
    /// Holds the trick number order, cycled by OnTrickEnter. Each value n plays the clip "Trick" +
    /// n, so the values must stay within the six Trick clips set up in the FSM constructor.
    /// </summary>
    protected int[] trickIdxs = null;
    protected int currentTrickIdx = 0;
    
    /// <summary>
    /// When true, OnSlideEnter skips the JumpLoopToSlide intro, because the crash sequence has
    /// already left the body in the slide pose. OnSlideEnter clears it each time.
    /// </summary>
    protected bool slideFromHit = false;
	
	public AnimState FSMState { get { return fsm.State; } }

	public bool IsTimeout { get { return isTimeout; } }
    public bool IsFinished { get { return isFinished; } }

	public float VaultVelocityMultiplier { get { return 1f; } }
	
	public bool IsLanding() {
		// True only in the first 34% of the LandToRun clip. OnLandExec allows a switch to running
		// from the same point.
		return (fsm.State == AnimState.Land) && (playerAnimation.IsPlaying("LandToRun")) && (playerAnimation["LandToRun"].normalizedTime < 0.34f);
	}
	public bool IsRolling() {
		// Same check as IsLanding, but for the roll clip, with a cutoff at 52% of RollToRun.
		return (fsm.State == AnimState.Land) && (playerAnimation.IsPlaying("RollToRun")) && (playerAnimation["RollToRun"].normalizedTime < 0.52f);
	}

    protected PlayerInputs inputs = null;
    protected bool isOnGround = false;
    protected AnimationsFSM fsm = null;
    protected PlayerKinematics kinematics = null;
    protected FR2_GameManager gameManager = null;
    protected int lastVaultId = -1;

	private void Start() {
		inputs = gameObject.GetComponent<PlayerInputs>();
        kinematics = gameObject.GetComponent<PlayerKinematics>();
       	// Needs an object tagged GameManagers with the game manager in its children. Otherwise
       	// this line throws and fsm is never built.
       	gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponentInChildren<FR2_GameManager>();
		// The constructor sets up clips, registers states and enters Idle, so the Animation must
		// be assigned before Start.
		fsm = new AnimationsFSM(this, playerAnimation, inputs);
        RandomizeTricks();

		isTimeout = false;
	}

	private void RandomizeTricks() {
		// The int overload of Random.Range excludes its upper bound, so this picks one of the five
		// cases, 0 to 4.
		switch (Random.Range(0, 5)) {
			case 0:
		        trickIdxs = new int[] { 1, 2, 3, 4, 5, 6, 1, 2, 4 };
			    break;
			case 1:
		        trickIdxs = new int[] { 2, 4, 6, 1, 5, 2, 3, 4, 1 };
			    break;
			case 2:
		        trickIdxs = new int[] { 5, 1, 2, 4, 6, 2, 3, 5, 1 };
			    break;
			case 3:
		        trickIdxs = new int[] { 4, 1, 6, 2, 1, 4, 3, 5, 1 };
			    break;
			case 4:
		        trickIdxs = new int[] { 5, 1, 4, 2, 3, 6, 1, 2, 4 };
			    break;
		}
	}

    private void Update() {
        // The FSM runs its current state's exec handler first, so the flags below show the clips
        // as they are after this frame's transitions.
        fsm.Update();

        isPlayingRun = playerAnimation.IsPlaying("SuperJumpStretch");
        isPlayingRun2 = playerAnimation.IsPlaying("Run2");
        isPlayingIdle = playerAnimation.IsPlaying("Idle");
        isPlayingGrab = playerAnimation.IsPlaying("GrabToRun");
        isPlayingSuperRun = playerAnimation.IsPlaying("SuperRun");
        isPlayingSlideHit = playerAnimation.IsPlaying("SlideHit");
    }
    
    //////////////////////////////////////////////////////////////////////////
    //////////////////////////////// CALLBACKS ///////////////////////////////
    //////////////////////////////////////////////////////////////////////////
    private void OnPlayerOffGround() {
    	// A crash and its recovery are not interrupted by leaving the ground. The Jump state takes
    	// over only from other states.
    	if (fsm.State != AnimState.SlideHit && fsm.State != AnimState.SlideCrashToSlide) {
	        fsm.State = AnimState.Jump;
	    }
    	isOnGround = false;
    }
    private void OnPlayerOnGround() {
        isOnGround = true;
        
        // isOnGround is set first, so the FSM still knows the player is grounded while waiting to
        // start, even though no landing animation runs.
        if (gameManager.GameState == FR2_GameManager.GameStates.WaitStart) {
        	Debug.Log("DONT HAPPY");
        	return;
        }
        
        // Grab and the slide-crash states keep running when ground contact comes back. Every other
        // state goes through Land.
        if (fsm.State != AnimState.Grab && fsm.State != AnimState.SlideHit && fsm.State != AnimState.SlideCrashToSlide) {
	        fsm.State = AnimState.Land;
	    }
	    // Checked after the Land assignment, so a finish or timeout reached in the air shows its
	    // end pose on touchdown instead of the landing.
	    if (isTimeout || isFinished) {
	        fsm.State = AnimState.HappySad;
	    }
    }
	private void OnRun() {
    	// A vault is not cut short by run or idle requests. Only OnEndVault, or another explicit
    	// callback, leaves the Vault state.
    	if (fsm.State != AnimState.Vault) {
	        fsm.State = AnimState.Run;
	    }
	}
	private void OnIdle() {
    	if (fsm.State != AnimState.Vault) {
	        fsm.State = AnimState.Idle;
	    }
	}
	private void OnGrab() {
        fsm.State = AnimState.Grab;
	}
	private void OnHappySad() {
        fsm.State = AnimState.HappySad;
	}
    private void OnVault(PlayerSpecialMoves.VaultType vaultType) {
    	switch (vaultType) {
    	case PlayerSpecialMoves.VaultType.Vault1:
			// Gives 1 or 2. If it repeats the last vault, it is rerolled once, so a repeat is less
			// likely but still possible.
			int vaultId = Random.Range(0,2)+1;
			if (lastVaultId == vaultId) {
				vaultId = Random.Range(0,2)+1;
			}
			fsm.vaultAnimName = "Vault" + vaultId;
			lastVaultId = vaultId;
    		// Fraction of the clip that OnVaultEnter tries to fit into the time left before the
    		// vault. With a 1-second Vault1 clip, 0.6 seconds must fit.
    		fsm.vaultAnimPerc = 0.6f;
    		break;
    	case PlayerSpecialMoves.VaultType.VaultLong1:
    		fsm.vaultAnimName = "VaultLong1";
    		fsm.vaultAnimPerc = 0.8f;
    		break;
    	}
    	
    	// vaultAnimName and vaultAnimPerc must be set before this assignment, because OnVaultEnter
    	// reads them. A vault type outside both cases keeps the previous values.
    	fsm.State = AnimState.Vault;
    }
    private void OnEndVault() {
        fsm.State = AnimState.Land;
    }
    private void OnSlide() {
    	fsm.State = AnimState.Slide;
    }
    private void OnSlideObstacleHit() {
    	fsm.State = AnimState.SlideHit;
    }
    private void OnSlideCrashToSlide() {
    	fsm.State = AnimState.SlideCrashToSlide;
    }
	private void OnSuperRunTrigger() {
		fsm.State = AnimState.SuperRun;
	}
    private void OnRespawn() {
        fsm.State = AnimState.Jump;
    }
    private void OnFinished() {
    	isFinished = true;
        // If the player is airborne, the flag alone is enough, because OnPlayerOnGround switches
        // to HappySad on touchdown.
        if (kinematics.IsOnGround) {
            fsm.State = AnimState.HappySad;
        }
    }
	private void OnBonusHit(Bonus.BonusTypes bonusType) {
		switch (bonusType) {
			// Only the trick bonus changes the animation. All other bonus types are ignored here.
			case Bonus.BonusTypes.trick:
				fsm.State = AnimState.Trick;
				break;
			default:
				break;
		}
	}
    private void OnTimeout() {
    	isTimeout = true;
        if (kinematics.IsOnGround) {
            fsm.State = AnimState.HappySad;
        }
    }
    
    //////////////////////////////////////////////////////////////////////////
    // RESPAWN, RESET
    //////////////////////////////////////////////////////////////////////////
    private void OnReset() {
        isTimeout = false;
        // Unlike OnInitSession, a reset also clears the finish flag and draws a new trick order.
        // currentTrickIdx is not reset, and it stays in range because every order has nine
        // entries.
        isFinished = false;
        fsm.State = AnimState.Idle;

        RandomizeTricks();
    }
    
    private void OnInitSession() {
        isTimeout = false;
        fsm.State = AnimState.Idle;
    }
    

	//////////////////////////////////////////////////////////////////////////
	//                           ANIMATIONS FSM                        
	//////////////////////////////////////////////////////////////////////////
	protected class AnimationsFSM : SBS.Core.FSM.Object<AnimationsFSM, AnimState> {
		protected PlayerAnimations playerAnimComp = null;
		protected Animation playerAnim = null;
        protected PlayerSounds playerSounds = null;
        protected FR2_OffgameSoundsManager offgameSoundsManager = null;
        
        /// <summary>
        /// Every vault clip the component can name. InitVaultAnimations and BlendOutVaults loop
        /// over this list, so a new vault clip must be added here too.
        /// </summary>
        protected string[] vaultAnimations = new string[] { "Vault1", "Vault2", "VaultLong1" };
        
        /// <summary>
        /// Time stamp, in the clock each handler uses, taken when Jump, SlideHit or
        /// SlideCrashToSlide is entered. Together with actionTaken it makes a time-delayed action
        /// fire once per state entry.
        /// </summary>
        protected float stateEnterTime = 0f;
        protected bool actionTaken = false;
        
		protected FR2_GameManager gameManager = null;
		protected FR2_CameraManager cameraManager = null;
        protected PlayerInputs inputs = null;
        protected PlayerKinematics kinematics = null;
        protected FR2_SoundsManager soundsManager = null;
        
        internal string vaultAnimName = "";
        internal float vaultAnimPerc = 0f;
        /// <summary>
        /// Time at which OnVaultExec may start blending the vault clip in. It is delayed when the
        /// vault window is longer than the clip part that must play.
        /// </summary>
        protected float vaultAnimTime = 0f;
        
        protected bool forcedRoll = false;
        
        /// <summary>
        /// Alternates between the two footstep windows of a run cycle, so each window plays one
        /// sound per loop, even across several frames.
        /// </summary>
        protected bool footstepMessage = false;

        public AnimationsFSM(PlayerAnimations _playerAnimComp, Animation _playerAnim, PlayerInputs _inputs) : base() {
            playerAnimComp = _playerAnimComp;
			playerAnim = _playerAnim;
			
			inputs = _inputs;
			kinematics = _inputs.gameObject.GetComponent<PlayerKinematics>();
			playerSounds = _inputs.gameObject.GetComponent<PlayerSounds>();
			// Looks up components on objects tagged Interface and MainCamera, so both tagged
			// objects must exist when Start builds the FSM.
			offgameSoundsManager = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_OffgameSoundsManager>();
    		soundsManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_SoundsManager>();

			// Layer 0 holds ground clips such as idle, run, land and grab. Jump and vault clips
			// sit on layer 1, so while they have weight they take precedence over the ground clips
			// beneath. Happy on layer 2 overrides both.
			playerAnim["Idle"].layer = 0;
			
			playerAnim["Run1"].layer = 0;
			playerAnim["Run1"].speed = 0.85f;
			playerAnim["Run2"].layer = 0;
			playerAnim["Run2"].speed = 1.1f;
			playerAnim["SuperRun"].layer = 0;
			playerAnim["SuperRun"].speed = 1.0f;
			
			playerAnim["GrabToRun"].layer = 0;
			playerAnim["GrabToRun"].speed = 1.23f;
			playerAnim["GrabToIdle"].layer = 0;
			playerAnim["GrabToIdle"].speed = 1.23f;
			
			playerAnim["LandToRun"].layer = 0;
			playerAnim["LandToRun"].speed = 1.2f;
			
			playerAnim["RollToRun"].layer = 0;
			playerAnim["RollToRun"].speed = 1.1f;
			
			playerAnim["JumpToClimbLoop"].layer = 0;
			playerAnim["ClimbToRun"].layer = 0;
			playerAnim["ClimbToRun"].speed = 1.19f;
			playerAnim["ClimbToIdle"].layer = 0;
			playerAnim["ClimbToIdle"].speed = 1.19f;
			
			playerAnim["Jump"].layer = 1;
			playerAnim["Jump"].speed = 0.6f; //LONG JUMP
			playerAnim["JumpLoop"].layer = 1;
			playerAnim["JumpLoopTurnArms"].layer = 1;
			playerAnim["JumpLoopTurnArms"].speed = 1.5f;
			playerAnim["SuperJumpAirWalk"].layer = 1;
			playerAnim["SuperJumpAirWalk"].speed = 3.5f;
			playerAnim["SuperJumpStretch"].layer = 1;
			playerAnim["SuperJumpStretch"].speed = 1.9f;
			
			playerAnim["JumpLoopToSlide"].layer = 0;
			playerAnim["JumpLoopToSlide"].speed = 1.3f;
			playerAnim["SlideLoop"].layer = 0;
			playerAnim["SlideLoop"].speed = 2.0f;
			playerAnim["SlideLoopToJump"].layer = 1;
			playerAnim["SlideCrash"].layer = 0;
			playerAnim["SlideCrash"].speed = 1.8f;
			
			playerAnim["Happy"].layer = 2;
			playerAnim["Happy"].speed = 1.0f;
			playerAnim["Sad"].layer = 0;
			
			playerAnim["Trick1"].speed = 1.7f;
			playerAnim["Trick2"].speed = 2.2f;
            playerAnim["Trick3"].speed = 2.0f;
            playerAnim["Trick4"].speed = 3.2f;
            playerAnim["Trick5"].speed = 2.25f;
            playerAnim["Trick6"].speed = 2.2f;
			
			playerAnim["SlideCrashToSlide"].speed = 3.65f;
			playerAnim["SlideCrashToSlide"].layer = 0;

			InitVaultAnimations();
			
			// Unity's SyncLayer keeps the layer 0 clips at matching playback speeds, so blends
			// between run cycles stay in step.
			playerAnim.SyncLayer(0);

            // Void does nothing in enter, exec or exit. It gives the machine a valid state that
            // plays no animation.
            AddState
            (
                AnimState.Void,
                (self, time) => {  },
                (self, time) => {  },
                (self, time) => {  }
            );

            AddState
            (
                AnimState.Idle,
                OnIdleEnter,
                OnIdleExec,
                OnIdleExit
            );

            AddState
            (
                AnimState.Run,
                OnRunEnter,
                OnRunExec,
                OnRunExit
            );
            
 			AddState
            (
                AnimState.Jump,
                OnJumpEnter,
                OnJumpExec,
                OnJumpExit
            );
 
			AddState
            (
                AnimState.Vault,
                OnVaultEnter,
                OnVaultExec,
                OnVaultExit
            );

            AddState
            (
                AnimState.Land,
                OnLandEnter,
                OnLandExec,
                OnLandExit
            );

			AddState
            (
                AnimState.Grab,
                OnGrabEnter,
                OnGrabExec,
                OnGrabExit
            );

			AddState
            (
                AnimState.Slide,
                OnSlideEnter,
                OnSlideExec,
                OnSlideExit
            );
            
            AddState
            (
                AnimState.SlideHit,
                OnSlideHitEnter,
                OnSlideHitExec,
                OnSlideHitExit
            );
            
            AddState
            (
                AnimState.SlideCrashToSlide,
                OnSlideCrashToSlideEnter,
                OnSlideCrashToSlideExec,
                OnSlideCrashToSlideExit
            );

            AddState
            (
                AnimState.SuperRun,
                OnSuperRunEnter,
                OnSuperRunExec,
                OnSuperRunExit
            );

            AddState
            (
                AnimState.AngelBackFlip,
                OnAngelBackFlipEnter,
                OnAngelBackFlipExec,
                OnAngelBackFlipExit
            );

            AddState
            (
                AnimState.Trick,
                OnTrickEnter,
                OnTrickExec,
                OnTrickExit
            );
            
            AddState
            (
                AnimState.HappySad,
                OnHappySadEnter,
                OnHappySadExec,
                OnHappySadExit
            );

			// Looked up after the states are registered but before the first State assignment, so
			// the Idle enter handler can already use them.
			gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponentInChildren<FR2_GameManager>();
			cameraManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_CameraManager>();

  			// Entering Idle here runs OnIdleEnter at once, so the character starts cross-fading to
  			// Idle as soon as the FSM exists.
  			State = AnimState.Idle;
		}
		
		protected void InitVaultAnimations() {
			for (int i = 0; i < vaultAnimations.Length; i++) {
				playerAnim[vaultAnimations[i]].layer = 1;
				playerAnim[vaultAnimations[i]].speed = 1.0f;
			}
		}
		/// <summary>
		/// Fades every vault clip to zero weight over 0.15 s. Landing calls it so a vault blend
		/// still in progress cannot stay on top of the landing clip.
		/// </summary>
		protected void BlendOutVaults() {
			for (int i = 0; i < vaultAnimations.Length; i++) {
				playerAnim.Blend(vaultAnimations[i], 0f, 0.15f);
			}
		}

		public Animation PlayerAnim { get { return playerAnim; } }

        private void OnIdleEnter(AnimationsFSM self, float time) {
            // Happy sits on layer 2 and would override Idle, so it is stopped explicitly when
            // returning to Idle after a reset.
            playerAnim.Stop("Happy");
            playerAnim.CrossFade("Idle", 0.3f);
        }
        
        private void OnIdleExec(AnimationsFSM self, float time) {
			// Requires ground contact as well as input, so pressing a direction in the air does
			// not start the run cycle.
			if ((playerAnimComp.isOnGround) && (inputs.wantedVelocity.sqrMagnitude > float.Epsilon)) {
            	playerAnimComp.gameObject.SendMessage("OnRun");
			}
        }
        
        private void OnIdleExit(AnimationsFSM self, float time) {

		}

        private void OnRunEnter(AnimationsFSM self, float time) {
            // A super run replaces the normal run. The message re-enters the FSM as SuperRun, and
            // the return stops Run1 or Run2 from being cross-faded in as well.
            if (kinematics.IsSuperRunning) {
	            playerAnimComp.gameObject.SendMessage("OnSuperRunTrigger");
            	return;
            }
        
        	// Near-full input starts the faster cycle. With maxVelocity 10, a wanted speed of 9 or
        	// more picks Run2, and 8.9 picks Run1.
        	if (inputs.wantedVelocity.magnitude >= inputs.maxVelocity * 0.9f) {
	            playerAnim.CrossFade("Run2", 0.2f);
            }
            else {
	            playerAnim.CrossFade("Run1", 0.2f);
            }
        }
        
        private void OnRunExec(AnimationsFSM self, float time) {
        	if (inputs.wantedVelocity.sqrMagnitude <= float.Epsilon) {
            	playerAnimComp.gameObject.SendMessage("OnIdle");
			}
			// The switch to Run2 happens only at the end of a Run1 loop. The fractional part must
			// be at least 0.98, so a normalizedTime of 4.99 qualifies and 4.5 does not. This keeps
			// the foot pose continuous.
			if ((inputs.wantedVelocity.magnitude >= inputs.maxVelocity) && (playerAnim["Run1"].normalizedTime % 1.0f >= 0.98f)) {
	            playerAnim.CrossFade("Run2", 0.25f);
			}
			
			// Footsteps follow whichever run clip is playing, so the sound stays in step after the
			// Run1 to Run2 switch.
			float runClipTime = playerAnim.IsPlaying("Run2") ? playerAnim["Run2"].normalizedTime : playerAnim["Run1"].normalizedTime;
			PlayRunFootsteps(runClipTime);
        }
        
        private void OnRunExit(AnimationsFSM self, float time) {

		}
		
		private void PlayRunFootsteps(float time) {
			// Uses the fractional part of the looping clip time. At normalizedTime 3.25 the
			// fraction is 0.25, inside the first window, so the first footstep plays and the flag
			// is set. The next sound waits for the 0.7 to 0.8 window.
			if (time - (int)time >= 0.2f && time - (int)time <= 0.3f && !footstepMessage) {
				playerSounds.SendMessage("PlayPlayerSound", PlayerSounds.PlayerSoundType.footstep);
				footstepMessage = true;
			}
			if (time - (int)time >= 0.7f && time - (int)time <= 0.8f && footstepMessage) {
				playerSounds.SendMessage("PlayPlayerSound", PlayerSounds.PlayerSoundType.footstep);
				footstepMessage = false;
			}
		}

        private void OnJumpEnter(AnimationsFSM self, float time) {
			// The clip times are rewound and the air clips stopped so that a jump started straight
			// after another jump replays its takeoff from the start.
			playerAnim["Jump"].normalizedTime = 0f;
			playerAnim["SlideLoopToJump"].normalizedTime = 0f;
			playerAnim["SuperJumpStretch"].normalizedTime = 0f;
        	playerAnim.Stop("SuperJumpStretch");
        	playerAnim.Stop("JumpLoopTurnArms");
        	playerAnim.Stop("SuperJumpAirWalk");
        	playerAnim.Stop("JumpLoop");
        	playerAnim.Stop("Jump");
        	// Picks the takeoff clip: a jump from a slide, a super jump, or a normal jump. During
        	// the first half of a roll the normal takeoff is skipped and OnJumpExec blends Jump in
        	// later.
        	if (kinematics.IsSliding) {
				playerAnim.Blend("SlideLoopToJump", 1.0f, 0.15f);
			}
			else if (kinematics.IsSuperJump) {
				playerAnim.Blend("SuperJumpStretch", 1.0f, 0.15f);
        	}
        	else {
				bool isEarlyInRoll = ((playerAnim.IsPlaying("RollToRun")) && (playerAnim["RollToRun"].normalizedTime < 0.5f));
                if (!isEarlyInRoll) {
					playerAnim.Blend("Jump", 1.0f, 0.15f);
				}
        	}
        	// Fades out the ground and slide clips, so the layer 1 jump clips are not mixed with a
        	// running pose.
        	playerAnim.Blend("Run1", 0f, 0.15f);
        	playerAnim.Blend("Run2", 0f, 0.15f);
			playerAnim.Blend("SlideLoop", 0f, 0.15f);
			playerAnim.Blend("JumpLoopToSlide", 0f, 0.15f);
			playerAnim.Blend("Idle", 0f, 0.15f);
			
			stateEnterTime = TimeManager.Instance.MasterSource.TotalTime;
			actionTaken = false;
			
			playerSounds.SendMessage("PlayPlayerSound", PlayerSounds.PlayerSoundType.jump);
        }
        
        private void OnJumpExec(AnimationsFSM self, float time) {
        	float timeNow = TimeManager.Instance.MasterSource.TotalTime;
        	
        	// After 0.75 s in the air with JumpLoop playing, the arm-wheel loop is cross-faded in
        	// once per jump. actionTaken is reset in OnJumpEnter.
        	if (((timeNow - stateEnterTime) > 0.75f) && (playerAnim.IsPlaying("JumpLoop")) && (!actionTaken)) {
        		actionTaken = true;
        		playerAnim.CrossFade("JumpLoopTurnArms", 0.25f);
        	}
        	
        	// Each takeoff clip hands over to JumpLoop once it has played through, so the air pose
        	// loops until landing.
        	if ((playerAnim.IsPlaying("SuperJumpStretch")) && (playerAnim["SuperJumpStretch"].normalizedTime >= 1f)) {
        		playerAnim.CrossFade("JumpLoop", 0.25f);
        	}
        	if ((playerAnim.IsPlaying("Jump")) && (playerAnim["Jump"].normalizedTime >= 1f)) {
				playerAnim.CrossFade("JumpLoop", 0.25f);
        	}
        	if ((playerAnim.IsPlaying("SlideLoopToJump")) && (playerAnim["SlideLoopToJump"].normalizedTime >= 1f)) {
				playerAnim.CrossFade("JumpLoop", 0.25f);
        	}
        	// A jump entered early in a roll skipped the Jump clip. It is blended in here once the
        	// roll is past 75%.
        	if ((playerAnim.IsPlaying("RollToRun")) && (playerAnim["RollToRun"].normalizedTime > 0.75f)) {
				playerAnim.Blend("Jump", 1.0f, 0.15f);
			}
        }
        
        private void OnJumpExit(AnimationsFSM self, float time) {

		}

        private void OnLandEnter(AnimationsFSM self, float time) {
			playerAnim.Blend("Jump", 0f, 0.1f);
        	playerAnim.Blend("JumpLoop", 0f, 0.1f);
        	playerAnim.Blend("JumpLoopTurnArms", 0f, 0.1f);
        	playerAnim.Blend("SuperJumpAirWalk", 0f, 0.1f);
			playerAnim.Blend("SuperJumpStretch", 0f, 0.1f);
        	BlendOutVaults();

        	// A descent slower than 2.5 units per second counts as stepping down rather than
        	// landing. The state goes straight to Run with no landing clip or landing sound.
        	if (kinematics.velocity.y > -2.5f) {
        		playerAnimComp.gameObject.SendMessage("OnRun");
        		return;
        	}
        	
        	playerAnim.Stop("Run1");
        	playerAnim.Stop("Run2");
       		playerAnim["RollToRun"].normalizedTime = 0f;
       		playerAnim["LandToRun"].normalizedTime = 0f;
       		playerAnim["JumpLoopToSlide"].normalizedTime = 0f;
        	
        	float timeNow = TimeManager.Instance.MasterSource.TotalTime;
            // A vault ends through Land, but it resumes running without the landing clip.
            if (PrevState == AnimState.Vault) {
        		playerAnimComp.gameObject.SendMessage("OnRun");
        		return;
            }
        	if (kinematics.IsSliding) {
        		playerAnimComp.gameObject.SendMessage("OnSlide");
        		return;
        	}

        	// Fall height is the peak jump height above the ground landed on. Below 0.6 the player
        	// goes to Idle with no landing clip.
        	float jumpHeight = kinematics.MaxJumpHeight - kinematics.GroundHeight;
        	if (jumpHeight < 0.6f) {
        		playerAnimComp.gameObject.SendMessage("OnIdle");
        		return;
        	}
			bool isHighFall = (jumpHeight > 1.38f);
            GroundProperties groundProps = kinematics.CurrentGroundProperties;
            // Example: a height of 1.5 with directions pressed, on ground whose properties allow
            // rolling or are null, rolls. Without directions it plays LandToRun. Above 10 a roll
            // is forced whatever the input or ground. Within 2 s of a respawn there is never a
            // roll.
            bool useRoll = (inputs.IsPressingDirections()) && (isHighFall) && ((null == groundProps) || (groundProps.playerCanRoll));
			forcedRoll = false;
			bool isAfterRespawn = ((timeNow - kinematics.LastRespawnTime) < 2f);
			if (jumpHeight > 10f) {
			    useRoll = true;
			    forcedRoll = true;
			}
			if (isAfterRespawn) {
			    useRoll = false;
			    forcedRoll = false;
			}
			
        	if (useRoll) {
                playerAnim.Play("RollToRun");
        	}
        	else {
		        playerAnim.Play("LandToRun");
        	}
		
		    playerSounds.SendMessage("PlayPlayerSound", PlayerSounds.PlayerSoundType.landing);
        }
        
        private void OnLandExec(AnimationsFSM self, float time) {
		    if (playerAnim.IsPlaying("LandToRun")) {
				float neededTime = 1f;
				// When LandToRun completes, the state goes to Idle. Later in the same frame the
				// run check can still override it with OnRun.
				if (playerAnim["LandToRun"].normalizedTime >= neededTime) {
				    playerAnimComp.gameObject.SendMessage("OnIdle");
				}
				// After 34% of the landing, any wanted speed above 10% of max hands over to
				// running. With maxVelocity 10, that means more than 1.
				if ((playerAnim["LandToRun"].normalizedTime > 0.34f) && (inputs.wantedVelocity.magnitude > (inputs.maxVelocity * 0.1f))) {
			        playerAnimComp.gameObject.SendMessage("OnRun");
				}
			}
			if (playerAnim.IsPlaying("RollToRun")) {
				// Letting go of the directions in the first 15% of a roll that was not forced
				// turns it into a standing landing. LandToRun starts at 20% so the pose stays
				// close to the roll.
				if ((!inputs.IsPressingDirections()) && (playerAnim["RollToRun"].normalizedTime < 0.15f) && (!forcedRoll)) {
            		playerAnim.CrossFade("LandToRun", 0.1f);
					playerAnim["LandToRun"].normalizedTime = 0.2f;
				}
				else  {
				    float neededTime = 1f;
				    // Below full speed, the roll hands over at 75% of the clip instead of at its
				    // end.
				    if ((inputs.wantedVelocity.magnitude < inputs.maxVelocity)) {
				        neededTime = 0.75f;
				    }
					if (playerAnim["RollToRun"].normalizedTime >= neededTime) {
					    if (neededTime < 0.5f) {
					        playerAnimComp.gameObject.SendMessage("OnIdle");
					    }
					    else {
                            playerAnimComp.gameObject.SendMessage("OnRun");
                        }
					}
				}
			}
        }
        
        private void OnLandExit(AnimationsFSM self, float time) {

		}

        private void OnGrabEnter(AnimationsFSM self, float time) {
			playerAnim.Blend("Jump", 0f, 0.2f);
        	playerAnim.Blend("JumpLoop", 0f, 0.2f);
        	playerAnim.Blend("JumpLoopTurnArms", 0f, 0.2f);
        	playerAnim.Blend("SuperJumpAirWalk", 0f, 0.2f);
			playerAnim.Blend("SuperJumpStretch", 0f, 0.2f);

			// A perfect grab uses the quicker vault-over clip. Any other grab climbs.
			if (kinematics.GrabType == PlayerKinematics.GrabTypes.perfect) {
        		playerAnim.Play("GrabToRun");
			}
			else {
        		playerAnim.Play("ClimbToRun");
			}
			
			playerSounds.SendMessage("PlayPlayerSound", PlayerSounds.PlayerSoundType.grab);
			playerSounds.SendMessage("PlayPlayerVoice", PlayerSounds.PlayerVoicesType.effort);
        }
        
        private void OnGrabExec(AnimationsFSM self, float time) {
			// If the grab ends on a slide surface, the grab is closed near the end of either clip
			// and the state goes straight to Slide. The camera is told to use its fast slide
			// transition.
			if (kinematics.IsSliding) {
				if (playerAnim["GrabToRun"].normalizedTime >= 0.95) {
    				playerAnim.Stop("GrabToRun");
    				playerAnimComp.transform.SendMessage("OnEndGrab", true);
    				cameraManager.SendMessage("OnSlideTriggerFast");
					playerAnimComp.gameObject.SendMessage("OnSlide");
				}
				if (playerAnim["ClimbToRun"].normalizedTime >= 0.95) {
    				playerAnim.Stop("ClimbToRun");
    				playerAnimComp.transform.SendMessage("OnEndGrab", true);
    				cameraManager.SendMessage("OnSlideTriggerFast");
					playerAnimComp.gameObject.SendMessage("OnSlide");
				}
				return;
			}
			
			// GRAB TO RUN
			if (playerAnim.IsPlaying("GrabToRun")) {
				// After 60% with no forward input, the run-out is swapped for the idle ending at
				// the same normalized time, so the pose does not jump.
				if ((playerAnim["GrabToRun"].normalizedTime > 0.6f) && (!inputs.IsPressingForward(kinematics.GrabVelocity))) {
					float grabTime = playerAnim["GrabToRun"].normalizedTime;
    				playerAnim.Stop("GrabToRun");
    				playerAnim.Play("GrabToIdle");
    				playerAnim["GrabToIdle"].normalizedTime = grabTime;
				}
				// Completing the run-out starts Run2 directly, then tells the grab logic it ended
				// while running (true) and moves the FSM to Run.
				if (playerAnim["GrabToRun"].normalizedTime >= 1) {
    				playerAnim.Stop("GrabToRun");
    				playerAnim.Play("Run2");
    				playerAnimComp.transform.SendMessage("OnEndGrab", true);
					playerAnimComp.gameObject.SendMessage("OnRun");
				}
			}
			
			// GRAB TO IDLE
			if ((playerAnim.IsPlaying("GrabToIdle")) && (playerAnim["GrabToIdle"].normalizedTime >= 1f)) {
    			playerAnim.Stop("GrabToIdle");
    			playerAnim.Play("Idle");
    			playerAnimComp.transform.SendMessage("OnEndGrab", false);
   				playerAnimComp.gameObject.SendMessage("OnIdle");
			}
			
			// CLIMB TO RUN
			if (playerAnim.IsPlaying("ClimbToRun")) {
				if ((playerAnim["ClimbToRun"].normalizedTime > 0.6f) && (!inputs.IsPressingForward(kinematics.GrabVelocity))) {
					float climbTime = playerAnim["ClimbToRun"].normalizedTime;
    				playerAnim.Stop("ClimbToRun");
    				playerAnim.Play("ClimbToIdle");
    				playerAnim["ClimbToIdle"].normalizedTime = climbTime;
				}
				if (playerAnim["ClimbToRun"].normalizedTime >= 1) {
    				playerAnim.Stop("ClimbToRun");
    				playerAnim.Play("Run2");
    				playerAnimComp.transform.SendMessage("OnEndGrab", true);
					playerAnimComp.gameObject.SendMessage("OnRun");
				}
			}
			
			// CLIMB TO IDLE
			if ((playerAnim.IsPlaying("ClimbToIdle")) && (playerAnim["ClimbToIdle"].normalizedTime >= 1f)) {
    			playerAnim.Stop("ClimbToIdle");
    			playerAnim.Play("Idle");
    			playerAnimComp.transform.SendMessage("OnEndGrab", false);
   				playerAnimComp.gameObject.SendMessage("OnIdle");
			}
        }
        
        private void OnGrabExit(AnimationsFSM self, float time) {

		}

        private void OnVaultEnter(AnimationsFSM self, float time) {
			// kinematics.VaultTime minus the state time gives the seconds left before the vault. A
			// negative result counts as zero.
			float leftVaultTime = Mathf.Max(0f, kinematics.VaultTime - time);
			float originalVaultAnimLength = playerAnim[vaultAnimName].length * vaultAnimPerc;
			// If the needed part of the clip fits, the blend-in is delayed by the spare time and
			// the clip plays at normal speed. Example: with 1.0 s left and 0.6 s needed, it starts
			// 0.4 s later at speed 1.
			if (leftVaultTime >= originalVaultAnimLength) {
				vaultAnimTime = time + (leftVaultTime - originalVaultAnimLength);
				playerAnim[vaultAnimName].speed = 1f;
				playerAnim[vaultAnimName].normalizedTime = 0f;
			}
			else {
				vaultAnimTime = time;
				if (leftVaultTime > 0f) {
					// If it does not fit, the clip is sped up. 0.6 s needed in 0.4 s gives speed
					// 1.5. Above the 2.5 cap, the first quarter is skipped: 0.6 s needed in 0.2 s
					// becomes 0.45 s from 25% at speed 2.25.
					float newVaultAnimSpeed = originalVaultAnimLength / leftVaultTime;
					if (newVaultAnimSpeed <= 2.5f) {
						playerAnim[vaultAnimName].speed = newVaultAnimSpeed;
						playerAnim[vaultAnimName].normalizedTime = 0f;
					}
					else {
						originalVaultAnimLength *= 0.75f;
						newVaultAnimSpeed = originalVaultAnimLength / leftVaultTime;
						playerAnim[vaultAnimName].speed = Mathf.Min(2.5f, newVaultAnimSpeed);
						playerAnim[vaultAnimName].normalizedTime = 0.25f;
					}
				}
				else {
					// With no time left, the clip jumps in at 25% and plays at the 2.5 cap.
					playerAnim[vaultAnimName].speed = 2.5f;
					playerAnim[vaultAnimName].normalizedTime = 0.25f;
				}
			}

            playerSounds.SendMessage("PlayPlayerSound", PlayerSounds.PlayerSoundType.swish);
        }
        
        private void OnVaultExec(AnimationsFSM self, float time) {
        	// The vault clip is blended in only while it has no weight and the delay from
        	// OnVaultEnter has passed, so the blend starts once.
        	if ((playerAnim[vaultAnimName].weight < float.Epsilon) && (time >= vaultAnimTime)) {
	        	playerAnim.Blend(vaultAnimName, 1f, 0.15f);
        		playerAnim.Blend("Run1", 0f, 0.15f);
      			playerAnim.Blend("Run2", 0f, 0.15f);
      			playerAnim.Blend("Idle", 0f, 0.15f);
        	}
        	// A sped-up vault drops back to normal speed at the midpoint, so the second half,
        	// after the body clears the obstacle, plays at speed 1.
        	if (playerAnim[vaultAnimName].speed > 1f) {
				if (playerAnim[vaultAnimName].normalizedTime >= 0.5f) {
					playerAnim[vaultAnimName].normalizedTime = 0.5f;
					playerAnim[vaultAnimName].speed = 1f;
				}
			}
        	// The clip fades out during its last 10%. Layer 0 takes over while the state waits for
        	// OnEndVault.
        	if ((playerAnim[vaultAnimName].weight == 1f) && (playerAnim[vaultAnimName].normalizedTime >= 0.9f)) {
	        	playerAnim.Blend(vaultAnimName, 0f, 0.15f);
        	}
        }
        
        private void OnVaultExit(AnimationsFSM self, float time) {

		}		
		
        private void OnSlideEnter(AnimationsFSM self, float time) {
        	Debug.Log("ON SLIDE ENTER");
			// A slide entered from a jump plays the intro and clears the air clips. After a crash,
			// SlideLoop is already playing, so the intro is skipped.
			if (!playerAnimComp.slideFromHit) {
				playerAnim.Blend("Jump", 0f, 0.1f);
				playerAnim.Blend("SlideLoopToJump", 0f, 0.1f);
				playerAnim.Blend("JumpLoop", 0f, 0.1f);
				
				playerAnim.Play("JumpLoopToSlide");
        	}
        	playerAnimComp.slideFromHit = false;
        	
        	playerSounds.SendMessage("PlayPlayerLoopSource");
        }
        
        private void OnSlideExec(AnimationsFSM self, float time) {
        	if ((playerAnim.IsPlaying("JumpLoopToSlide")) && (playerAnim["JumpLoopToSlide"].normalizedTime >= 1)) {
				playerAnim.Play("SlideLoop");
        	}
        	if (!playerAnimComp.isOnGround) {
				// Losing ground contact mid-slide sets the state directly, not through
				// OnPlayerOffGround. OnSlideExit still stops the slide sound loop.
				playerAnimComp.fsm.State = PlayerAnimations.AnimState.Jump;
        	}
        }
        
        private void OnSlideExit(AnimationsFSM self, float time) {
        	playerSounds.SendMessage("StopPlayerLoopSource");
        }

        private void OnSlideHitEnter(AnimationsFSM self, float time) {
        	Debug.Log("ON SLIDEHIT");
        	// Stops all clips on all layers, so the crash is not blended with any air or run pose.
        	playerAnim.Stop();
			playerAnim.Play("SlideCrash");
			
			playerSounds.SendMessage("PlayPlayerVoice", PlayerSounds.PlayerVoicesType.ouch);
			
			actionTaken = false;
			stateEnterTime = time;
        }
        
        private void OnSlideHitExec(AnimationsFSM self, float time) {
        	if (!actionTaken) {
        		// When the crash clip ends, the state moves to the recovery. slideFromHit is set
        		// right after the message, once the recovery has already been entered.
        		if ((playerAnim.IsPlaying("SlideCrash")) && (playerAnim["SlideCrash"].normalizedTime >= 1f)) {
        			playerAnimComp.gameObject.SendMessage("OnSlideCrashToSlide");
        			playerAnimComp.slideFromHit = true;
        		}
        	}
        }
        
        private void OnSlideHitExit(AnimationsFSM self, float time) {
        	playerAnim.Stop("SlideCrash");
        }

        private void OnSlideCrashToSlideEnter(AnimationsFSM self, float time) {
        	Debug.Log("ON SlideCrashToSlide");
        	playerAnim.Stop();
			playerAnim.Play("SlideCrashToSlide");
			
			actionTaken = false;
			stateEnterTime = time;
        }
        
        private void OnSlideCrashToSlideExec(AnimationsFSM self, float time) {
        	if (!actionTaken) {
        		// actionTaken makes the hand-off fire once. SlideLoop is started here, the
        		// obstacle-hit end is announced even if no component listens, and OnSlide is
        		// called directly with slideFromHit set, so OnSlideEnter keeps SlideLoop instead
        		// of playing the intro.
        		if ((playerAnim.IsPlaying("SlideCrashToSlide")) && (playerAnim["SlideCrashToSlide"].normalizedTime >= 1f)) {
					actionTaken = true;
					playerAnim.Play("SlideLoop");
        			playerAnimComp.gameObject.SendMessage("OnEndSlideObstacleHit", SendMessageOptions.DontRequireReceiver);
        			playerAnimComp.slideFromHit = true;
					playerAnimComp.OnSlide();
        		}
        	}
        }
        
        private void OnSlideCrashToSlideExit(AnimationsFSM self, float time) {
        	playerAnim.Stop("SlideCrashToSlide");
        }
        
        private void OnHappySadEnter(AnimationsFSM self, float time) {
        	Debug.Log("ON HappySad ENTER");
        	// A timeout plays Sad on layer 0. Otherwise it plays Happy on layer 2, which
        	// OnIdleEnter stops after a reset.
        	playerAnim.CrossFade(playerAnimComp.IsTimeout ? "Sad" : "Happy", 0.25f);
        }
        private void OnHappySadExec(AnimationsFSM self, float time) {

        }
        private void OnHappySadExit(AnimationsFSM self, float time) {

        }
        
        private void OnTrickEnter(AnimationsFSM self, float time) {
        	playerAnim.Stop("JumpLoop");
        	playerAnim.Stop("SlideLoopToJump");
        	playerAnim.Stop("JumpLoopTurnArms");
        	playerAnim.Stop("Jump");
        	playerAnim.Stop("SuperJumpStretch");
        	// Plays the next trick in the shuffled order and wraps to the start after the last
        	// entry. With nine entries, index 8 is used and then set back to 0.
        	playerAnim.Play("Trick" + playerAnimComp.trickIdxs[playerAnimComp.currentTrickIdx]);
			playerAnimComp.currentTrickIdx++;
			if (playerAnimComp.currentTrickIdx >= playerAnimComp.trickIdxs.Length) {
				playerAnimComp.currentTrickIdx = 0;
			}
			
			soundsManager.SendMessage("FadeOutMusic", 0.3f);
        }
        
        private void OnTrickExec(AnimationsFSM self, float time) {
        }
        
        private void OnTrickExit(AnimationsFSM self, float time) {
        }
        
        private void OnAngelBackFlipEnter(AnimationsFSM self, float time) {
        	Debug.Log("OnANGEL BACK FLIP ENTER");
			playerAnim.Stop("JumpLoop");
        	playerAnim.Stop("SlideLoopToJump");
        	playerAnim.Stop("JumpLoopTurnArms");
        	playerAnim.Stop("Jump");
        	playerAnim.Stop("SuperJumpStretch");
        	// Stops the air clips first, so the flip is not mixed with the jump pose, and plays it
        	// at normal speed.
        	playerAnim.Play("AngelBackFlip");
        	playerAnim["AngelBackFlip"].speed = 1.0f;
	        
	        soundsManager.SendMessage("FadeOutMusic", 0.1f);
        }
        
        private void OnAngelBackFlipExec(AnimationsFSM self, float time) {
        }
        
        private void OnAngelBackFlipExit(AnimationsFSM self, float time) {
	        soundsManager.SendMessage("FadeInMusic", 2f);
        }
        
        private void OnSuperRunEnter(AnimationsFSM self, float time) {
        	playerAnim.CrossFade("SuperRun", 0.2f);
        	playerAnim["SuperRun"].speed = 1f;
			soundsManager.SendMessage("PlaySuperRunAnimationSound");
        }
        
        private void OnSuperRunExec(AnimationsFSM self, float time) {
        	// Playback speeds up with the super-run multiplier. A multiplier of 5 gives speed 1.5,
        	// so the footsteps, which follow this clip's time, come faster as well.
        	playerAnim["SuperRun"].speed = 1f + kinematics.SuperRunMult * 0.1f;
			PlayRunFootsteps(playerAnim["SuperRun"].normalizedTime);
        }
        
        private void OnSuperRunExit(AnimationsFSM self, float time) {
        	soundsManager.SendMessage("FadeOutAnimationSounds");
        }
	}
}
