/*
 * Runs one level session's countdown, score, special mode and game-over state. It reacts to Unity
 * SendMessage and BroadcastMessage events instead of direct calls. Once canProcede is true, the
 * first Update sends OnLevelStarted_Managers, which finds the camera, player and sound components
 * by tag for later use. NewSession sets the time through InitializeSession and switches to
 * Running. Update then counts the clock down outside the camera slideshow, ends special mode,
 * plays the hurry-up cue and turns a Timeout into HappySad with an OnTimeout broadcast.
 */
using UnityEngine;

public class FR2_GameManager : MonoBehaviour {
	
	/// <summary>
	/// WaitStart makes Update return right after first-frame setup, Running lets the countdown run,
	/// and HappySad follows the timeout broadcast.
	/// </summary>
	public enum GameStates {
		WaitStart,
		Slideshow,
		Running,
		HappySad
	}
	
	/// <summary>
	/// Update only ticks the clock while this is None, so Timeout or Finished stops the countdown.
	/// </summary>
	public enum GameOverTypes {
		None,
		Timeout,
		Finished
	}
	
	protected int score;

	protected bool firstFrame = true;
	protected bool hurryUpPlayed;
	
	protected FR2_CameraManager cameraManager;
	protected FR2_Interface interfaces;
	protected FR2_CameraStates cameraStates;
	protected FR2_SoundsManager soundsManager;
	protected PlayerKinematics kinematics;
	protected GameObject playerRef;
	
	protected GameStates gameState;
	/// <summary>
	/// Clamped at 0 by Update; time bonuses add 15 and respawns take 5.
	/// </summary>
	protected float gameplayTime;		// how much play time is left, in seconds
	/// <summary>
	/// Stays -1 until StartGameplay stores the master clock's total time.
	/// </summary>
	protected float startGameplayTime = -1;
	
	protected GameOverTypes gameOverType = GameOverTypes.None;
	
	protected int packsTaken;		
	
	protected bool specialMode;
	protected float specialModeTimer;
	protected float specialModeMaxTime;
	
	public bool canProcede;
	
	public GameStates GameState
	{
		get { return gameState; }
	}
	
	public float GameplayTime
	{
		get { return gameplayTime; }
	}
	
	public GameOverTypes GameOverType
	{
		get { return gameOverType; }
	}
	
	public int Score
	{
		get { return score; }
		set { score = value; }
	}
	
	public float StartGameplayTime
	{
		get { return startGameplayTime; }
	}
	
	public bool IsSpecialMode
	{
		get { return specialMode; }
	}
	
	public float SpecialModeMaxTime
	{
		get { return specialModeMaxTime; }
	}
	
	public float SpecialModeTimer
	{
		get { return specialModeTimer; }
	}
	
	/// <summary>
	/// Each pack restarts the timer at full length, so a second pack during the mode extends it
	/// rather than stacking.
	/// </summary>
	void OnStartSpecialMode()
	{
		specialMode = true;
		specialModeTimer = specialModeMaxTime;
	}
	
	void OnEndSpecialMode()
	{
		specialMode = false;
		// The -1 keeps Update's positive-timer check from decrementing again after expiry.
		specialModeTimer = -1f;
	}
	
	void OnPackTaken()
	{
		packsTaken++;
		// Broadcast from the level root, so other level objects get the start signal as well.
		LevelRoot.Instance.BroadcastMessage ("OnStartSpecialMode");
	}
	
	/// <summary>
	/// During special mode, money pays 200+200=400 and a trick 500+500=1000, each with its own
	/// flyer; a pack always pays 600. A time bonus adds 15 s and clears gameOverType, so a pending
	/// Timeout is cancelled and the countdown resumes.
	/// </summary>
	void OnBonusHit(Bonus.BonusTypes bonusType)
	{
		switch (bonusType) {
			case Bonus.BonusTypes.money:
				AddToScore (200);
				interfaces.SendMessage ("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.Bonus, "200", 350, 200));
				if (specialMode) 
				{
					AddToScore(200);
					interfaces.SendMessage("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.ChristmasScore200, "200",410, 250));
				}
				break;
			case Bonus.BonusTypes.pack:
				AddToScore (600);
				interfaces.SendMessage("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.Bonus, "600", 350, 200));
				break;
			case Bonus.BonusTypes.trick:
				AddToScore (500);
				interfaces.SendMessage("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.Bonus, "500", 350, 200));
				if (specialMode) {
					AddToScore(500);
					interfaces.SendMessage("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.ChristmasScore500, "500", 410, 250));
				}
				break;
			case Bonus.BonusTypes.time:
				gameplayTime += 15.0f;
				gameOverType = GameOverTypes.None;
				interfaces.SendMessage("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.MoreTime, "+ 15''", 350, 200));
				break;
		}
	}
	
	/// <summary>
	/// Sends the new total to the interface after each addition, so the shown score stays current.
	/// </summary>
	void AddToScore(int scoreToAdd)
	{
		score += scoreToAdd;
		interfaces.SendMessage("UpdateScore", score); 
	}	
	
	void CheatGamplayLittleTime()
	{
		gameplayTime = 5.0f;
	}
	
	void CheatGamplayBigTime()
	{
		gameplayTime = 600.0f;
	}

	
	void StartGameplay()
	{
		startGameplayTime = TimeManager.Instance.MasterSource.TotalTime;
		
		interfaces.SendMessage ("HideShowIngame", true);
		LevelRoot.Instance.BroadcastMessage ("OnStartGameplay", SendMessageOptions.DontRequireReceiver);
	}
	
	void InitializeSession()
	{
		// Reset every session so level_9's 20.1 does not carry into other levels.
		specialModeMaxTime = 19;
		// Any unlisted scene name falls to the 200 s default; for example level_5 gives 100 + 5 =
		// 105 s.
		switch (Application.loadedLevelName)
		{
		case "level_1":
			gameplayTime = 120;
			break;
		case "level_2":
			gameplayTime = 120;
			break;
		case "level_3":
			gameplayTime = 120;
			break;
		case "level_4":
			gameplayTime = 120;
			break;
		case "level_5":
			gameplayTime = 100;
			break;
		case "level_6":
			gameplayTime = 120;
			break;
		case "level_7":
			gameplayTime = 120;
			break;
		case "level_8":
			gameplayTime = 125;
			break;
		case "level_9":
			gameplayTime = 120;
			specialModeMaxTime = 20.1f;
			break;
		case "level_10":
			gameplayTime = 110;
			break;
			
		//XMAS LEVEL
		case "level_christmas":
			gameplayTime = 120;
			break;
			
		default:
			gameplayTime = 200;
			break;
		}
		
		//ADD 5 more seconds to compensate lost time for Start Page.
		gameplayTime += 5;
		// Clears special-mode and hurry-up leftovers so a replayed level starts fresh; a timer of
		// 0 keeps Update's expiry check idle.
		specialMode = false;
		hurryUpPlayed = false;
		packsTaken = 0;
		specialModeTimer = 0.0f;
		
		LevelRoot.Instance.BroadcastMessage ("OnInitSession", SendMessageOptions.DontRequireReceiver);
	}
	
	void NewSession()
	{
		InitializeSession();
		LevelRoot.Instance.BroadcastMessage("OnSlideShow");
		
		// Running is set at once, but Update skips the countdown while the camera is in slideshow,
		// so the clock waits for the slideshow to end.
		gameState = GameStates.Running;
		gameOverType = GameOverTypes.None;
		
		cameraManager.SendMessage("OnStartSlideShow");
		
	}
	
	void OnReset()
	{
		 
		// WaitStart makes Update return early, freezing the clock until a new session.
		gameState = GameStates.WaitStart;
		gameOverType = GameOverTypes.None;
		
		SoundsManager.Instance.SendMessage("StopMusicSource");

		LevelRoot.Instance.BroadcastMessage("OnSlideShow");
		gameObject.GetComponent<ObstaclesManager>().ResetObstacles();
	}
	
	void OnRespawn() 
	{
		// With 12 s left the player drops to 7 s and sees a -5 flyer; with 4 s left time becomes 0
		// and Timeout is set at once, without Update's on-ground check.
		if (gameplayTime > 5.0f)
		{
			gameplayTime -= 5.0f;
			interfaces.SendMessage("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.Malus,"-5''", 350, 200));
		}
		else
		{
			gameplayTime = 0;
			gameOverType = GameOverTypes.Timeout;
		}
	}
	void Freeze()
	{
		gameState = GameStates.WaitStart;
	}
	
	void OnFinished()
	{
		// Finished stops the countdown; during special mode the finish also pays 500.
		gameOverType = GameOverTypes.Finished;
		
		if (specialMode) {
			AddToScore(500);
			interfaces.SendMessage("CreateFlyier", new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.ChristmasText, "{santa_finish_move}",350, 250));
		}
	}
	
	void OnLevelStarted_Managers(FR2_Interface.StartLevelMessage message)
	{
		LevelRoot.Instance.Initialize();
		Debug.Log("GAME MAnAGER ONLEVEL STARTED"+ message.goToStartPage + "interfaces");
		LevelRoot.Instance.gameObject.BroadcastMessage ("OnLevelStarted");
		// Update's running branch uses cameraManager, kinematics and soundsManager, so these tag
		// lookups must find their objects.
		cameraManager = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<FR2_CameraManager> ();
		cameraStates = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<FR2_CameraStates> ();
		playerRef = GameObject.FindGameObjectWithTag("Player");
		kinematics = playerRef.GetComponent<PlayerKinematics>();
		soundsManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_SoundsManager>();
	}
	
	void Awake()
	{
		// Done in Awake so interfaces exists before the first Update reads CurrentLevel from it.
		interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_Interface>();
	}
	
	void Start()
	{
		// On that platform Update stays blocked until outside code sets canProcede.
		if(NorronorAPIManager.IsOnNorronor())
		{
			canProcede = false;
		}
		else
		{
			canProcede = true;
		}
	}
	
	void Update()
	{
		// When running on Norronor nothing ticks until canProcede is set to true from outside this
		// class.
		if(!canProcede)
			return;
		
		// One-time setup; clearing the flag keeps it from running again.
		if (firstFrame) {
			SendMessage ("OnLevelStarted_Managers", new FR2_Interface.StartLevelMessage (interfaces.CurrentLevel, true));
			GameObject.FindGameObjectWithTag("Interface").SendMessage ("StartInterface");
			firstFrame = false;
		}
		
		if (gameState == GameStates.WaitStart) {
			return;
		}
		
		
		if (gameOverType == GameOverTypes.None && cameraManager.CamState != FR2_CameraManager.CamStates.slideshow) {
			// Uses the master clock's delta, so pausing that source also pauses the timer.
			gameplayTime -= TimeManager.Instance.MasterSource.DeltaTime;
			gameplayTime = Mathf.Max (0, gameplayTime);
			
			// Timeout waits while the player grabs, vaults or is airborne; the clock sits at 0
			// until they land.
			bool canTimeOut = !kinematics.IsGrabbing && !kinematics.IsVaulting && kinematics.IsOnGround;
			
			// SPECIAL MODE END
			if (specialModeTimer > 0) {
				specialModeTimer -= TimeManager.Instance.MasterSource.DeltaTime;
				if (specialModeTimer <= 0.0f) {
					LevelRoot.Instance.BroadcastMessage ("OnEndSpecialMode");	
				}
			}
			if (gameplayTime <= 0.0f && canTimeOut) {
				Debug.Log ("TIME OUT!!");
				gameOverType = GameOverTypes.Timeout;
			}
			
			// Fires once per session at 16 s; InitializeSession clears hurryUpPlayed.
			if (gameplayTime <= 16.0f && !hurryUpPlayed) {
				Debug.Log ("HURRY UP!");
				interfaces.SendMessage ("CreateFlyier", new FR2_Interface.FlyiersOptions (FR2_Interface.FlyiersOptions.FlyierType.HurryUp, "{ingame_hurryup}", 340, 50));
				soundsManager.SendMessage ("PlayGeneralGameSound", FR2_SoundsManager.GeneralGameSounds.hurry_up);
				hurryUpPlayed = true;
			}

		}
		// Placed outside the countdown block so a Timeout set by OnRespawn is also handled; the
		// Running check makes the broadcast happen once.
		if (gameOverType == GameOverTypes.Timeout) {
			if (gameState == GameStates.Running) {
				LevelRoot.Instance.gameObject.BroadcastMessage ("OnTimeout");
				gameState = GameStates.HappySad;
			}
		}
		
	}
}
