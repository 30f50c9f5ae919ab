using UnityEngine;
using SBS.Core;

[RequireComponent (typeof(CharacterController))]
[RequireComponent (typeof(PlayerInputs))]
[RequireComponent (typeof(PlayerAnimations))]
[RequireComponent (typeof(PlayerSpecialMoves))]
[AddComponentMenu("Player/Kinematics")]
public class PlayerKinematics : MonoBehaviour {
	protected FiniteStateMachine cameraFsm;
	protected CharacterController controller;		/// The player's CharacterController component.
	protected PlayerContactsHandler contactsHandler;/// The PlayerContactsHandler.
	protected FR2_CameraManager cameraManager;
	protected PlayerInputs inputs;					/// The PlayerInputs.
	protected PlayerAnimations anims;				/// The PlayerAnimations.
	protected PlayerSpecialMoves specialMoves;		/// The PlayerSpecialMoves.
	
	public float gravity = -9.81f;					/// The gravity (acceleration) to apply in world space.
	public float jumpHeight = 1.0f;					/// The jump height
	public float jumpTimeWindowSize = 0.1f;			/// The size of the jump time window (the game interprets the player presses jump before the actually get to the ground).
	public float extraJumpTime = 0.1f;				/// The length of the window in which the player can jump after leaving the ground.
	public float extraJumpTimePlatform = 0.3f;		/// The length of the window in which the player can jump after leaving a falling platform.
	public bool cheatStartPosition = true;			/// The boo enabling/disabling start position cheat
	
	protected float heightSpeed;									/// The height speed (Y Component of the velocity), in vertical direction.
	protected bool isOnGround;										/// Whether the player is on the ground or not.
	protected GroundProperties groundProperties;					/// The ground properties of the underlying ground.
	protected Platform activePlatform;								/// The platform we're currently on, if any.
	protected float groundHeight;									/// The current ground height. If we are jumping, this preserves the ground height from before jumping.
	protected float groundHeightBeforeJump;							/// The ground height we had just before jumping.
	protected bool vaulting;										/// Whether the player is in the vaulting state or not.
	protected bool grabbing;										/// Whether the player is in the grabbing state or not.
	protected Obstacle grabbedObstacle;								/// The grabbed obstacle.
	protected bool sliding;											/// Whether the player is sliding or not.
	protected bool tricking;										/// Whether the player is tricking or not
	protected bool superRunning;									/// Whether the player is super running or not.
	protected BoxCollider vaultCollider;							/// The vault collider when vaulting. If we are not vaulting, this is null.
	protected float vaultTime;										/// The time in the vault animation.
	protected PlayerContactsHandler.Hit instantHit;						/// Current player-based hit.
	protected PlayerContactsHandler.Hit futureHit;						/// Future player-based hit.	
	
	protected Vector3 grabStartPosition;						/// The start position of the grab animation.
	protected Quaternion grabStartRotation;						/// The start orientation of the grab animation.
	
	public enum GrabTypes {										/// enum storing grab types : perfect, bad, climb or none
		perfect,
		bad,
		climb,
		none,
	}
	protected GrabTypes grabType;									/// Player grab type

	protected Vector3 grabVelocity;									/// The velocity during grab.
	protected float lastVaultTime;									/// The last time we started vaulting.
	protected Interval<float> jumpTimeWindow = Interval<float>.CreateUpperBound(0.0f);
																	/// The time at which we pressed jump+tick.
	protected Interval<float> extraJumpTimeWindow = Interval<float>.CreateUpperBound(0.0f);
				
	protected float vaultExitForceTime = -1.0f;
	protected float lastJumpTime = -1.0f;							/// Time at which we last jumped, -1 if no jump.
	protected float maxJumpHeight;									/// The maximum height the player has reached in `air` state. Set to -10000 when on ground.
	public Vector3 velocity = Vector3.zero;							/// The velocity.
	protected ControllerColliderHit controllerColliderHit;			/// The current ControllerColliderHit.
	protected bool hasGroundBelow = true;							/// Whether the player has any ground below his feet.
	protected Vector3 groundNormal = Vector3.up;					/// Normal of the ground under the player.
	protected Obstacle groundObstacle;								/// The ground obstacle, if any.
	protected bool prevCollidedBelow = false;						/// Whether we collided with something below us in the last frame.
	protected float superRunMult = 1;                               /// The superrun enhancements
	protected float lastFallingPlatformTime = -1.0f;                /// The last time the player was over a falling platform

	protected Vector3 prevTrickVelocity;
	protected float prevTrickHeightSpeed;
	
	protected float prevGravity;									/// stores the gravity just before sliding is activated
	protected float baseGravity;										/// stores base gravity

	protected bool superJumpReady;                                  /// Whether the player can super jump
	public bool isSuperJump = false;                                /// Whether the player is super jumping
	protected GameObject respawnPoints;                             /// respawn GameObject
	protected bool respawning = false;                              /// whether the player is respawning
	protected bool isTimeout = false;                               /// whether the track is complete even if the player has not been reached the finish line
	protected bool isFinished = false;                              /// whether the player has reached the Finish Line
	protected bool firstTimePositionCheat = true;                   /// whether this is the first time the position cheat is activated
	protected bool shakeCameraActivated = false;                    /// whether the shake camera is activated
	protected Vector3 startPlayerPositionCheat;                     /// the player position at startup, used by the start position cheat
	public bool IsOnGround {
		get {
			return isOnGround;
		}
	}
	public GroundProperties CurrentGroundProperties {
		get {
			return groundProperties;
		}
	}
	public Vector3 GroundNormal {
		get {
			return groundNormal;
		}
	}
	public Obstacle GroundObstacle {
		get {
			return groundObstacle;
		}
	}
	public bool IsVaulting {
		get {
			return vaulting;
		}
	}
	public bool IsGrabbing {
		get {
			return grabbing;
		}
	}
	public bool IsSliding {
		get {
			return sliding;
		}
	}
	public bool IsSuperRunning {
		get {
			return superRunning;
		}
	}
	public Vector3 Velocity {
		get {
			return velocity;
		}
	}
	public Vector3 GrabVelocity {
		get {
			return grabVelocity;
		}
	}
	public float GroundHeight {
		get {
			return groundHeight;
		}
	}
	public float GroundHeightBeforeJump {
		get {
			return groundHeightBeforeJump;
		}
	}
	public bool HasGroundBelow {
		get {
			return hasGroundBelow;
		}
	}
	public float DistanceFromGround {
		get {
			return transform.position.y - groundHeight;
		}
	}
	public float LastRespawnTime {
		get {
			return lastRespawnTime;
		}
	}
	protected float lastRespawnTime = -1.0f;
	public float VaultTime {
		get {
			return vaultTime;
		}
	}
	public float LastVaultTime {
		get {
			return lastVaultTime;
		}
	}
	public GrabTypes GrabType {
		get {
			return grabType;
		}
	}
	public float LastJumpTime {
		get {
			return lastJumpTime;
		}
	}
	public float MaxJumpHeight {
		get {
			return maxJumpHeight;
		}
	}
	public float SuperRunMult {
		get {
			return superRunMult;
		}
	}
	public bool IsSuperJump {
		get {
			return isSuperJump;
		}
	}
	public bool IsRespawning {
		get {
			return respawning;
		}
	}

	protected float slidingEdgeTime = -1; // keep a track of the sliding edge time

	/// Performs the jumping code.
	protected void Jump()
	{
		// Clearing both windows stops a buffered press or coyote-time window from firing a second
		// jump after this one.
		jumpTimeWindow = Interval<float>.CreateUpperBound(0.0f);
		extraJumpTimeWindow = Interval<float>.CreateUpperBound(0.0f);
		
		// Initial speed for a ballistic jump of jumpHeight under gravity: v = sqrt(2·g·h). With
		// gravity -9.81 and height 1.0 that gives about 4.43 units per second upward. Gravity must
		// stay negative or the square root is NaN.
		heightSpeed = Mathf.Sqrt( - gravity * jumpHeight * 2.0f);
		// The 0.75 factor scales speed, so the peak height drops to about 56% (0.75²). While
		// sliding, gravity is also 1.4 times base, which lowers the peak further.
		if(IsSliding) heightSpeed = heightSpeed * 0.75f; // reduce by 25% if player's sliding

		// A super jump needs both super running and a super jump trigger received since the last
		// reset. The 1.3 speed factor gives about 1.69 times the normal peak height.
		if(superRunning && superJumpReady){
			heightSpeed = heightSpeed * 1.3f;
			isSuperJump = true;
			LevelRoot.Instance.BroadcastMessage("OnSuperJump");
		}

		lastJumpTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	private void Awake()
	{
		cameraFsm = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FiniteStateMachine>();
		cameraManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_CameraManager>();
		controller = gameObject.GetComponent<CharacterController>();
		contactsHandler = gameObject.GetComponent<PlayerContactsHandler>();
		inputs = gameObject.GetComponent<PlayerInputs>();
		anims = gameObject.GetComponent<PlayerAnimations>();
		specialMoves = gameObject.GetComponent<PlayerSpecialMoves>();
		respawnPoints = GameObject.FindGameObjectWithTag("RespawnPoints");
		
		startPlayerPositionCheat = gameObject.transform.position;
		
		firstTimePositionCheat = true;
		
		// baseGravity is the reference that sliding, tricking and resets restore from, so it must
		// be captured before anything changes gravity.
		baseGravity = gravity;
	}



	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		controllerColliderHit = hit;
	}

	private void FixedUpdate()
	{
				// While respawning, facing is forced to the level root's forward every physics
				// step.
				if(respawning)
			gameObject.transform.forward = LevelRoot.Instance.gameObject.transform.forward;
	
		// cache stuff
		float delta = Time.fixedDeltaTime;
		float timer = TimeManager.Instance.MasterSource.TotalTime;
		bool prevOnGround = isOnGround;
		GroundProperties prevGroundProperties = groundProperties;
		Obstacle prevGroundObstacle = groundObstacle;
		
		// update kinematics.
		if(!isOnGround && !vaulting && !grabbing)
			heightSpeed += gravity * delta;

		if(vaulting)
		{
			// This is a fallback exit: if no animation ends the vault, it is forced to end 0.9 s
			// after it began (see OnVault).
			if(timer > vaultExitForceTime)
				gameObject.SendMessage("OnEndVault");
			// Vertical speed is capped at 1 during a vault so a jump's upward speed does not
			// launch the player over the obstacle.
			if(heightSpeed > 1.0)
				heightSpeed = 1.0f;
		}

		velocity = inputs.wantedVelocity;

		// add a slight gravity pull (improves stability on slopes).
		Vector3 groundForward = Vector3.Cross(Vector3.Cross(groundNormal, velocity), groundNormal).normalized;
		if(isOnGround)
			velocity = groundForward * velocity.magnitude;

		
		if(!grabbing)
			velocity.y += heightSpeed + 0.5f * gravity * delta;
		else
			velocity.y = 0.0f;
		
		if(vaulting)
			velocity *= anims.VaultVelocityMultiplier;

		// Landing slows the player to 20% of speed unless super running.
		if(anims.IsLanding() && !superRunning)
			velocity *= 0.2f;

		// stop moving if tricking
		if(tricking) velocity *= 0.0f;
		else prevTrickVelocity = velocity;
		
		float airMultiplier = 0.11f;
		float airTime = 0.3f;
		if(superRunning){
			// The multiplier ramps by 1.4 per second from 1 and is clamped at 2.4, so it reaches
			// its cap after 1 s of super running.
			superRunMult = superRunMult + delta * 1.4f;
			superRunMult = Mathf.Clamp(superRunMult, 1.0f, 2.4f);
			velocity *= superRunMult;
		}
		
		if(!isOnGround)
		{
	
			if(transform.position.y > maxJumpHeight)
			{
				maxJumpHeight = transform.position.y;
			}
			
			Vector3 horizontalVel = velocity;
			horizontalVel.y = 0.0f;
			// For the first 0.3 s after a jump, if horizontal speed is below 2, a forward push of
			// 11% of max speed is forced so that a standing jump still travels.
			if(timer - lastJumpTime < airTime && horizontalVel.magnitude < 2)
			{
				// if we're falling or jumping with a stopped character, force moving forward.
				float verticalSpeed = velocity.y;
				velocity =  transform.forward * inputs.maxVelocity * airMultiplier;
				velocity.y = verticalSpeed;
			}
		}
		
		if(anims.IsRolling()  && !superRunning)
		{
			// While rolling, input below 10% of max speed is replaced by a forward roll at half
			// max speed.
			if(inputs.wantedVelocity.magnitude >= inputs.maxVelocity * 0.1f)
			{
				velocity = inputs.wantedVelocity;
			}
			else
			{
				velocity =  transform.forward * inputs.maxVelocity * 0.5f;
			}
		}
	
		
		Debug.DrawRay(transform.position, velocity, Color.red);
		Debug.DrawRay(transform.position, groundNormal * 10, Color.green);
		
		// This is the delta move that we'll be doing.
		Vector3 move = velocity * delta;
		
		// if we're on a platform, it adds its deltaMovement.
		if(activePlatform != null) {
			// The platform's per-step movement is added to the move and to the grab anchor, so a
			// grab on a moving platform does not drift.
			move += activePlatform.deltaMovement;
			if(grabbing)
				grabStartPosition += activePlatform.deltaMovement;
		}
			
		CollisionFlags flags = controller.Move(move);
		
		// Ground data is rebuilt from scratch each step. The -2000 value is a sentinel for "no
		// ground found" that any real hit will exceed through Max. While grabbing, groundHeight
		// keeps the ledge height set in OnGrab.
		if(!grabbing) {
			hasGroundBelow = false;
			groundHeight = -2000.0f;
		}

		float newGroundHeightBeforeJump = groundHeightBeforeJump;
		bool collidedBelow = (CollisionFlags.CollidedBelow == (flags & CollisionFlags.CollidedBelow));

		if(collidedBelow) {
			if(!grabbing) {
				groundHeight = Mathf.Max(groundHeight, transform.position.y);
				hasGroundBelow = true;
				newGroundHeightBeforeJump = groundHeight;
			}
			
			// If we are grabbing something, is it a hint of the surface that we're grabbing? Or an obstacle?
			groundProperties = controllerColliderHit.collider.gameObject.GetComponent<GroundProperties>();

		}
		
		// Cast a ray to test if we're on the ground.
		// We must substract the offset (which is the difference between
		// the top of the character's capsule and the feet).
		if(!grabbing) {
			isOnGround = collidedBelow;
			float dist = 10000.0f;
			bool closest = false;
			// The ray starts 0.25 above the pivot so that ground slightly penetrated by the
			// capsule is still hit. It reaches 100 units down.
			RaycastHit[] hits = Physics.RaycastAll(transform.position + Vector3.up * 0.25f, Vector3.down, 100.0f);
			foreach(RaycastHit hit in hits)
			{
				
				// update ground height so you don't fall flat to the ground if an obstacle pops out from underneath.
				groundHeight = Mathf.Max(groundHeight, hit.point.y);
				hasGroundBelow = true;
				
				// The player counts as on the ground when the ray's hit distance is under this
				// threshold. Because the ray starts 0.25 up, 0.38 means about 0.13 below the feet.
				// Sliding widens the threshold to 0.8.
				float groundHitDistance = 0.38f;
				if(sliding)
				{
					groundHitDistance = 0.8f; // slide && jump interpolation start point
				}
					
				// RaycastAll returns hits in no fixed order, so the normal and height-before-jump
				// are taken only from the nearest hit seen so far.
				closest = hit.distance < dist;
				if(closest) {
					dist = hit.distance;
				}
				
				if(hit.distance < groundHitDistance)
				{
					isOnGround = true;
					if(closest)
					{
						groundNormal = hit.normal;
					}
					groundObstacle = hit.collider.gameObject.GetComponent<Obstacle>();
					
					if(groundObstacle != null)
					{
						// Standing on an obstacle about to fall shakes the camera once and records
						// the time, which lengthens the coyote-time window in OnPlayerOffGround.
						if(groundObstacle.CurrentState == Obstacle.State.ReadyToFall) {
							if(!shakeCameraActivated) {
								FollowCharacter.ShakeData data = new FollowCharacter.ShakeData(3.0f, 0.3f, 0.01f);
								GameObject.FindGameObjectWithTag("MainCamera").SendMessage("StartShakeCamera", data);
								shakeCameraActivated = true;
							}
							lastFallingPlatformTime = TimeManager.Instance.MasterSource.TotalTime;
						}
						groundProperties = groundObstacle.gameObject.GetComponent<GroundProperties>();
					}
									
					if(closest)
						newGroundHeightBeforeJump = groundHeight;
				}
			}
			
			// correction of position if we haven't moved much in z.
			if(collidedBelow && isOnGround && inputs.wantedVelocity.magnitude < 0.1f && dist > 0.55f) {
				Vector3 posDelta = controllerColliderHit.point - transform.position;
				Vector3 velDir = velocity;
				velDir.y = 0;
				velDir.Normalize();
				posDelta.Normalize();
				bool oppo = Vector3.Dot(posDelta, velDir) < -float.Epsilon || Vector3.Dot(velDir, velDir) < float.Epsilon;
				posDelta *= 0.01f;
				if(activePlatform != null) posDelta += activePlatform.deltaMovement;
				
				if(oppo)
				{
					transform.position = controllerColliderHit.point + posDelta + Vector3.up * 0.03f;
				}
			}

			// A dist still at its 10000 start value means the ray hit nothing below during a
			// slide. The first such time is recorded once, while slidingEdgeTime is not positive.
			if(IsSliding && dist >= 10000 && slidingEdgeTime <= 0) {
				slidingEdgeTime = timer;

				Debug.Log("hit the edge of sliding" + dist + "vel" + velocity);
			}


		}
		
		// notify of state changes
		if(prevOnGround != isOnGround)
			LevelRoot.Instance.BroadcastMessage(isOnGround ? "OnPlayerOnGround" : "OnPlayerOffGround");
		if(prevGroundProperties != groundProperties)
			gameObject.SendMessage("OnGroundPropertiesChanged", SendMessageOptions.DontRequireReceiver);
		if(prevGroundObstacle != groundObstacle)
			gameObject.SendMessage("OnGroundObstacleChanged", SendMessageOptions.DontRequireReceiver);

		
		if(shakeCameraActivated && !isOnGround) {
			shakeCameraActivated = false;
			GameObject.FindGameObjectWithTag("MainCamera").SendMessage("StopShakeCamera");
		}


		// save state
		groundHeightBeforeJump = newGroundHeightBeforeJump;
		prevCollidedBelow = collidedBelow;
		// Peak tracking is reset to a very low value on the ground, so the first airborne step
		// records the real height.
		if(isOnGround)
			maxJumpHeight = -10000.0f;

		// The camera FSM is updated after the move so that it reads this step's position.
		cameraFsm.ForceUpdate();

	}
	
	private void Update()
	{
		Vector3 velNoVert = new Vector3(velocity.x, 0, velocity.z);
		if(sliding)
		{
			// Halving x while sliding tilts facing toward z without changing the actual motion.
			velNoVert.x = velNoVert.x/2;
		}
		// Rotation is skipped for near-zero horizontal speed, since LookAt on a zero direction
		// would give an undefined facing.
		if(Vector3.Dot(velNoVert,velNoVert) > float.Epsilon)
		{
			transform.LookAt(transform.position + velNoVert, Vector3.up);  
		}
	}
	
	private void OnActionButtonDown()
	{
		// ignore jump command if we just jumped less than 0.3 secs ago
		if(TimeManager.Instance.MasterSource.TotalTime - lastJumpTime < 0.3f) return;
		if(IsVaulting) return;
		TimeSource timeSource = TimeManager.Instance.MasterSource;
		
		// we're on the ground or in the jump - jump
		if((isOnGround && !grabbing) || extraJumpTimeWindow.IsInRange(timeSource.TotalTime))
		{
			PlayerSpecialMoves.VaultType vaultType;
			if(!grabbing && !vaulting && specialMoves.CanVaultObstacle(out vaultCollider, out vaultTime, out vaultType)) {
				gameObject.SendMessage("OnVault", vaultType);
			} else if(!grabbing) {
 				Jump();
			}
		}
		
		// we're in the air - we have a time window during which we can jump
		// if we reach the legde during that time we automatically jump again
		else
		{
			// In the air or in a grab the press is buffered for jumpTimeWindowSize seconds.
			// Landing or finishing the grab within that window triggers the jump.
			jumpTimeWindow = Interval<float>.Create(timeSource.TotalTime, timeSource.TotalTime + jumpTimeWindowSize);
		}
	}
	
	private void OnActionButtonUp()
	{
	}
	
	private void OnPlayerOnGround()
	{
		heightSpeed = 0;
		lastJumpTime = -1;
		float timer = TimeManager.Instance.MasterSource.TotalTime;
		// This consumes a buffered press from the air: landing inside the window jumps at once and
		// skips the super-run and finish handling below.
		if(jumpTimeWindow.IsInRange(timer) && !IsVaulting)
		{
			Debug.Log("*** Jump1");
			Jump();
			return;
		}
		
		if(isSuperJump)
		{
			LevelRoot.Instance.BroadcastMessage("OnEndSuperRun");
		}

		// A finish or timeout reached mid-air is deferred until landing, when OnFinished can stop
		// the player.
		if(isTimeout || isFinished) 
			OnFinished();
	}
	
	private void OnPlayerOffGround()
	{
		if(!grabbing) {
			TimeSource timeSource = TimeManager.Instance.MasterSource;
			extraJumpTimeWindow = Interval<float>.Create(timeSource.TotalTime, timeSource.TotalTime + extraJumpTime);
		
			// Leaving ground that was about to fall within the last 0.5 s gives the longer
			// platform window (0.3 s by default instead of 0.1 s).
			if(timeSource.TotalTime - lastFallingPlatformTime < 0.5f)
				extraJumpTimeWindow = Interval<float>.Create(timeSource.TotalTime, timeSource.TotalTime + extraJumpTimePlatform);
		}
	}
	
	private void OnGroundPropertiesChanged()
	{
		if(null == groundProperties || !groundProperties.changeCameraProperties) {
			GameObject.FindGameObjectWithTag("MainCamera").SendMessage("RestoreDefaultCamera");
		} else {
			GameObject.FindGameObjectWithTag("MainCamera").SendMessage("InterpolateTo",
				new Tuple<Vector3, Vector3>(groundProperties.cameraSource, groundProperties.cameraTarget));
		}
	}
	
	private void OnInstantHit(PlayerContactsHandler.Hit hit)
	{
		instantHit = hit;
		
		if(!grabbing && !vaulting && !isOnGround) {
			grabType = specialMoves.CheckGrabAttachment(instantHit);
			if(grabType != GrabTypes.none) {
				// The player is lifted so the ledge top sits at a fixed height above the pivot:
				// 2.015 for a perfect or bad grab, 2.7 for a climb. velocity points into the wall.
				float yOffset = hit.heights.End - 2.015f;
				if(grabType == GrabTypes.climb)
					yOffset = hit.heights.End - 2.7f;
				velocity = -hit.normal;
				transform.position += Vector3.up * yOffset;
				grabVelocity = velocity;
				gameObject.SendMessage("OnGrab", hit.collider.gameObject.GetComponent<Obstacle>());
			}
		}
	}
	
	private void OnFutureHit(PlayerContactsHandler.Hit hit)
	{
		if(hit.collider == null) return;
		futureHit = hit;
	}
	
	private void OnGrab(Obstacle onObstacle)
	{
		grabbing = true;
		grabbedObstacle = onObstacle;
		// Marking the player as on the ground lets ground logic treat the grab as support and
		// skips gravity.
		grabbedObstacle.isGrabbed = true;
		isOnGround = true;
		
		jumpTimeWindow = Interval<float>.CreateUpperBound(0.0f);
		extraJumpTimeWindow = Interval<float>.CreateUpperBound(0.0f);
		
		// Force update of our velocity vector so we have a clear idea of where we're going when grabbing.
		
		
		Update();
		
		grabStartPosition = transform.position;
		grabStartRotation = transform.rotation;
		
		// These heights match the end positions in OnEndGrab (2.04 perfect, 2.72 otherwise), so
		// groundHeight is the ledge top.
		if(grabType == GrabTypes.perfect)
			groundHeight = grabStartPosition.y + 2.04f;
		else
			groundHeight = grabStartPosition.y + 2.72f;
		
		
		Platform p = onObstacle.GetComponent<Platform>();
		if (IsSliding) { // send OnGrabDuringSlide to force camera reset to slide target because when you jump out the end of a slide you will reset the camera back to original target
			cameraManager.SendMessage("OnGrabDuringSlide"); 
		}

		if(p != null)
		{
			gameObject.SendMessage("OnPlayerOnPlatform", p);
		}
	}
	
	private void OnEndGrab(bool moveForward)
	{
		grabbedObstacle.isGrabbed = false;
		grabbedObstacle = null;
		
		// Move to the end position.
		grabbing = false;
		
		
		Vector3 endPosition;
		if(grabType == GrabTypes.perfect) {
			if(moveForward) {
				inputs.wantedVelocity = transform.forward * inputs.maxVelocity;
				endPosition = new Vector3(0, 2.04f, 1.28f);
			} else {
				endPosition = new Vector3(0, 2.04f, 0.79f);
			}
		} else {
			if(moveForward) {
				inputs.wantedVelocity = transform.forward * inputs.maxVelocity;
				endPosition = new Vector3(0, 2.72f, 1.25f);
			} else {
				endPosition = new Vector3(0, 2.72f, 0.79f);
			}		
		}
		
		// The end offset is local to the stored grab rotation: y lifts onto the ledge, and z steps
		// forward. The forward step is 1.28 or 1.25 when moving on, and 0.79 when stopping.
		Vector3 newPosition = grabStartPosition +  grabStartRotation * endPosition;
		
		transform.position = newPosition;
		
		float timer = TimeManager.Instance.MasterSource.TotalTime;
		// A jump buffered during the grab fires as the player comes up.
		if(jumpTimeWindow.IsInRange(timer) && !IsVaulting)
		{
			Debug.Log("*** Jump3");
			Jump();
			return;
		}
	}
	
	
	private void OnPlayerOnPlatform(Platform platform)
	{
		Debug.Log("OnPlayerOnPlatform");
		activePlatform = platform;
		// Landing on a platform from the air raises the on-ground event itself, because the
		// FixedUpdate comparison would miss the change.
		if(!isOnGround) {
			isOnGround = true;
			gameObject.SendMessage("OnPlayerOnGround");
			maxJumpHeight = 0;
		}
	}
	
	private void OnPlayerOffPlatform(Platform platform)
	{
		Debug.Log("OnPlayerOffPlatform");
		activePlatform = null;
	}
	
	private void OnVault(PlayerSpecialMoves.VaultType vaultType) {
		vaulting = true;
		// The vaulted collider becomes a trigger so the controller passes through it. OnEndVault
		// restores it, so every vault must end through OnEndVault.
		vaultCollider.isTrigger = true;
		vaultExitForceTime = TimeManager.Instance.MasterSource.TotalTime + 0.9f;
	}
	
	private void OnEndVault() {
		vaultCollider.isTrigger = false;
		vaultCollider = null;
		vaultTime = 0;
		vaulting = false;
		lastVaultTime = TimeManager.Instance.MasterSource.TotalTime;
	}

	private void OnFinished(){
		isFinished = true;
		// The player is stopped and turned to world +z only on the ground. The flags are cleared
		// only then, so an airborne finish repeats on landing.
		if(isOnGround) {
			velocity = Vector3.zero;
			transform.LookAt(transform.position + new Vector3(0, 0, 1));
			isFinished = false;
			isTimeout = false;
		}
	}

	private void OnTimeout(){
		isTimeout = true;
		OnFinished();
	}
	private void OnInitSession() {
		SetReset("init");
	}
		
	private void SetReset(string type){
		float nearestRespawnZ = -10000.0f;
		Vector3 nearestPosition = Vector3.zero;
		Transform respawnPoint;
		// Child 0 is the start candidate. In the loop, it is replaced by the lowest-z respawn
		// point behind the player.
		Vector3 firstPosition = respawnPoints.transform.GetChild(0).position;
		float respawnZ = 0f;
		groundHeight = 0f;
		groundHeightBeforeJump = 0f;
		lastRespawnTime = TimeManager.Instance.MasterSource.TotalTime;
		groundProperties = null;
		hasGroundBelow = true;
		bool respawnZFound = false;

		OnGroundPropertiesChanged();
		cheatStartPosition = false;
		for(int i=0; i < respawnPoints.transform.childCount; i++) {
			respawnPoint = respawnPoints.transform.GetChild(i);
			respawnZ = respawnPoint.position.z;
			// Only points behind the player in z count. A respawn picks the nearest of them, and
			// with none found it falls back to the earliest point.
			if(respawnZ < transform.position.z) {
				if(respawnZ > nearestRespawnZ && type == "respawn") {
					nearestRespawnZ = respawnZ;
					nearestPosition = respawnPoint.position;
					respawnZFound = true;
				}
				if(respawnPoint.position.z < firstPosition.z)
					firstPosition = respawnPoint.position;	
			}	
		}
		
		if(!respawnZFound) {
			nearestPosition = firstPosition;
		}
		
		if(type == "init") {
			nearestPosition = firstPosition;
		}
		
		// cheatStartPosition is cleared above, so this branch never runs from here.
		if(cheatStartPosition && firstTimePositionCheat) {
			nearestPosition = startPlayerPositionCheat;
			firstTimePositionCheat = false;
		}
			
		transform.position = nearestPosition;
		velocity = new Vector3(0,0,1);
		if(sliding)
		{
			sliding=false;
			// The gravity saved before the slide is restored, so a respawn does not keep the
			// slide's stronger gravity.
			gravity = prevGravity;
		}
		grabbing = false;
		superRunning = false;
		superJumpReady = false;
		respawning = false;
		
		RopePhysics[] ropes = gameObject.GetComponentsInChildren<RopePhysics>();
		foreach(RopePhysics rope in ropes){
			rope.Reset();
		}

		// Follow camera is restored unless the camera is in its happy state.
		if(cameraManager.CamState != FR2_CameraManager.CamStates.happy) { 
			LevelRoot.Instance.BroadcastMessage("OnFollowCamera");
		}

	}	
	
	private void OnReset()
	{
		if(vaulting)
			vaultCollider.isTrigger = false;
		vaulting = false;
		isOnGround = false;
		superRunning = false;
		sliding = false;
		superJumpReady = false;
		isSuperJump = false;
		respawning = false;
		isTimeout = false;
		isFinished = false;
		activePlatform = null;
		groundProperties = null; 
		gravity = baseGravity;
		prevGravity = baseGravity;
		lastRespawnTime = -1; // reset respawn time
		vaultExitForceTime = -1; 
	}
	
	private void OnSlideTrigger() {
		Debug.Log("*** OnSlideTrigger ***");
		// Each trigger toggles the slide. Entering it raises gravity to 1.4 times base, and
		// leaving it returns to base, not to prevGravity.
		sliding = !sliding;
		if(sliding)
		{
			prevGravity = gravity;
			gravity = baseGravity * 1.4f;
		}
		else
		{
			gravity = baseGravity;
		}
	}
	
	private void OnSuperRunTrigger() {
		// A repeated trigger during a super run does not reset the ramping multiplier.
		if(!superRunning)
		{
			superRunning = true;
			superRunMult = 1.0f;
		}
	}
	
	private void OnSuperJumpTrigger() {
		superJumpReady = true;
	}
	
	private void OnEndSuperRun() {
		superRunning = false;
		isSuperJump = false;
	}
	
	private void OnRespawnTrigger() {
		respawning = true;
	}
	
	private void OnRespawn() {
		SetReset("respawn");
	}
	
	private void OnBonusHit(Bonus.BonusTypes bonusType) {
		switch(bonusType)
		{
		case Bonus.BonusTypes.trick:
			// A trick freezes the player: velocity and vertical speed are saved, gravity is set to
			// zero, and FixedUpdate zeroes movement until OnEndTrickCamera restores everything.
			prevTrickVelocity = velocity;
			prevTrickHeightSpeed = heightSpeed;
			prevGravity = gravity;
			heightSpeed = 0.0f;
			gravity *= 0;
			tricking = true;
			break;
		}
	}
	
	private void OnEndTrickCamera() {
		tricking = false;
		heightSpeed = prevTrickHeightSpeed;
		velocity = prevTrickVelocity;
		gravity = prevGravity;
	}
}
