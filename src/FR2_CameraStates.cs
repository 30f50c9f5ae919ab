/*
 * Holds the enter, exec and exit handlers that the camera state machine calls for the slideshow,
 * idle and happy states, plus the camera noise and locking switches driven by messages. The
 * slideshow copies an animated reference object's pose, cycling through clips in a random order
 * until space or the interface play button starts gameplay. The happy state swings the camera
 * around the player, hides some scene props and, three seconds after entry, broadcasts GoToReward
 * once. Scene objects are found in Awake and Start, and gameManager only in OnLevelStarted.
 */
using UnityEngine;
using System.Collections.Generic;

public class FR2_CameraStates : MonoBehaviour {

    public Vector3 happySourceOffset = Vector3.zero;
    public Vector3 happyTargetOffset = Vector3.zero;

    protected FR2_GameManager gameManager;
	protected FR2_Interface interfaces;

	private Animation slideShowRefAnim;

    protected Camera cameraRef;

    /// <summary>
    /// -1 marks "no state entered", which keeps the happy-state reward timer from firing.
    /// </summary>
    protected float stateEnterTime = -1.0f;
    /// <summary>
    /// Default noise strength; OnChangeNoiseFactor overrides it and StartCameraNoise sets it back.
    /// </summary>
    protected float noiseFactor = 0.35f;
    protected float maxFov = 47.0f;
    protected float minFov = 44.5f;

    protected int[] slideShowCameras;
    protected int   slideShowIdx;

	protected GameObject player;
	protected float slideShowEnterTime  = -1.0f;
	protected bool canStart = false;

	protected bool interfacePlayPressed = false;
	
	protected float startRotationX;
	
	protected float startRotationY;
	
	protected bool cameraLocked;
	
	protected bool noiseActive;
	
	protected List<Vector3> zoomNoiseMap;
	
	protected float zoomNoiseTime;
	
	protected int zoomNoiseIndex;
	
	protected bool actionTaken;
	
	protected Transform prevTransform;
	
	protected Transform startTransform;
	
	protected Vector3 prevIdlePosition;
	
	protected Quaternion prevIdleRotation;
	
	protected Transform secondCameraTransform;
	
	protected Quaternion prevTargetRotation;
	
	protected float happyX;

    private void OnChangeNoiseFactor(float newNoiseFactor)
    {
        noiseFactor = newNoiseFactor;
    }

    /// <summary>
    /// Builds the noise offsets: 30 random in-plane vectors of length 0 to 1, and after each group
    /// of three the negated sum of that group, so every group of four adds up to zero and the noise
    /// returns to the start. Trace: v0, v1, v2, -(v0+v1+v2), v3...; the last group is closed after
    /// the loop, giving 40 entries.
    /// </summary>
    private void StartCameraNoise()
    {
        noiseActive = true;
        noiseFactor = 0.35f;

        zoomNoiseMap.Clear();

        Vector3 accuVec = new Vector3(0.0f, 0.0f, 0.0f);

        for (int i = 0; i < 30; ++i)
        {
            if (i > 0 && i % 3 == 0)
            {
                zoomNoiseMap.Add(-accuVec);
                accuVec = new Vector3(0.0f, 0.0f, 0.0f);
            }
            Vector3 newVec = Random.onUnitSphere;
            // Dropping z keeps the offset in the camera's x-y plane before renormalizing to unit
            // length.
            newVec.z = 0.0f;
            newVec.Normalize();

            newVec = newVec * Random.Range(0.0f, 100.0f) * 0.01f;
            zoomNoiseMap.Add(newVec);
            accuVec += newVec;
        }

        zoomNoiseMap.Add(-accuVec);

        zoomNoiseTime = 0.0f;
        zoomNoiseIndex = 0;
    }

    private void StopCameraNoise()
    {
        noiseActive = false;
    }

    /// <summary>
    /// Resets the state timer so a pending happy-state reward cannot fire, and restores the start
    /// transform.
    /// </summary>
    private void OnReset()
    {
        animation.Stop();

        stateEnterTime = -1.0f;

        prevTransform = startTransform;

        Screen.showCursor = true;
    }

    private void SetSecondCameraTransform(Transform newTransform)
    {
        secondCameraTransform = newTransform;
    }

    private void OnInterfacePlayPressed()
    {
        interfacePlayPressed = true;
    }

    private void LockCamera()
    {
        cameraLocked = true;
    }

    private void UnlockCamera()
    {
        cameraLocked = false;
    }

    float Cube(float num)
    {
        return num * num * num;
    }

    /// <summary>
    /// Cubic Bezier through control points a to d: t=0 gives a, t=1 gives d, and t=0.5 gives (a +
    /// 3b + 3c + d) / 8.
    /// </summary>
    Vector3 CubicInt(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t)
    {
        float omt = 1 - t;
        return a * Cube(omt) + b * 3 * omt * omt * t + c * 3 * t * t * omt + d * Cube(t);
    }

    /// <summary>
    /// Releases the slideshow that OnSlideshowCameraEnter froze: clip speeds return to 1 and
    /// canStart lets the exec handler follow the reference.
    /// </summary>
    private void StartSlideShow()
	{
        canStart = true;
        Debug.Log("StartSlideShow"+slideShowCameras.Length);
        for (int i = 0; i <= slideShowCameras.Length-1; i++)
        {
            slideShowRefAnim["camera_show_" + (i + 1)].speed = 1.0f;
        }
        slideShowRefAnim.Play("camera_show_" + slideShowCameras[slideShowIdx]);
	}

	/// <summary>
	/// Picks one of three clip orders (Random.Range with ints excludes 3) and freezes clips
	/// camera_show_1 to camera_show_N at speed 0. Then it plays and samples the first one, so the
	/// pose holds at the clip start until StartSlideShow.
	/// </summary>
	public void OnSlideshowCameraEnter(float time)
    {
        slideShowIdx = 0;

        switch (Random.Range(0, 3))
        {
            case 0:
                slideShowCameras =  new[] { 1, 2, 3, 4 };
                break;
            case 1:
                slideShowCameras = new[] { 2, 1, 4, 3 };
                break;
            case 2:
                slideShowCameras = new[] { 3, 4, 2, 3 };
                break;
        }
        Debug.Log("SlideShowCamera enter"+slideShowCameras.Length);
        for (int i = 0; i <= slideShowCameras.Length-1; i++)
        {
            slideShowRefAnim["camera_show_" + (i + 1)].speed = 0.0f;
        }
        slideShowRefAnim.Play("camera_show_" + slideShowCameras[slideShowIdx]);
        animation.Sample();

        stateEnterTime = time;
    }

    /// <summary>
    /// Each frame, until canStart and while not paused, copies the reference pose. Once the current
    /// clip is 99% done it plays the next one in the chosen order, wrapping after the last. Space
    /// or play starts gameplay unless the interface is on the start page.
    /// </summary>
    public void OnSlideshowCameraExec(float time)
    {
		if(!canStart || TimeManager.Instance.MasterSource.IsPaused)
		{
			return;
		}
		transform.position = slideShowRefAnim.transform.position;
		transform.rotation = slideShowRefAnim.transform.localRotation;
		if(slideShowRefAnim["camera_show_" + slideShowCameras[slideShowIdx]].normalizedTime >=0.99f)
		{
			++slideShowIdx;
			if(slideShowIdx >= slideShowCameras.Length)
			{
				slideShowIdx = 0;	
			}
			slideShowRefAnim.Play("camera_show_" + slideShowCameras[slideShowIdx]);
		}
		if(Input.GetKeyDown("space") || interfacePlayPressed)
		{
            if (interfaces.State != FR2_Interface.StartPage)
			{
				gameManager.SendMessage("StartGameplay");
                LevelRoot.Instance.BroadcastMessage("OnFollowCamera");

                interfaces.SendMessage("RemovePopup");

			}

		}
    }

    /// <summary>
    /// Clears the play request so a later slideshow does not start gameplay at once.
    /// </summary>
    public void OnSlideshowCameraExit(float time)
    {
		interfacePlayPressed = false;
    }

    public void OnIdleCameraEnter(float time)
    {
        stateEnterTime = TimeManager.Instance.MasterSource.TotalTime;
    }

    public void OnIdleCameraExec(float time)
    {
    }

    public void OnIdleCameraExit(float time)
    {
    }
	
	/// <summary>
	/// Hides the barrel and moves it 100 units along z, and stops two particle systems;
	/// OnHappyCameraExit undoes these steps in reverse.
	/// </summary>
	public void OnHappyCameraEnter(float time)
	{
		Debug.Log("Happy enter");
		actionTaken = false;
		stateEnterTime = time;
		
		happyX = happySourceOffset.x;
		if(gameManager.GameOverType == FR2_GameManager.GameOverTypes.Timeout)
		{
			interfaces.SendMessage("CreateFlyier",new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.BadEnd, "{time_s_up}",270,170));
		}
		
		GameObject.Find("barrel").renderer.enabled = false;
		GameObject.Find("barrel").transform.position+=new Vector3(0.0f,0.0f,100.0f);
		ParticleSystem particleSystem2 = (ParticleSystem)GameObject.Find("Particle System 2").GetComponent(typeof(ParticleSystem));
		particleSystem2.Stop();
		ParticleSystem smokePillar = (ParticleSystem)GameObject.Find("FxSmokePillarRed").GetComponent(typeof(ParticleSystem));
		smokePillar.Stop();
	}
	
	public void OnHappyCameraExec(float time)
	{
		float logicTime = TimeManager.Instance.MasterSource.TotalTime;
        float deltaTime = Time.deltaTime;		
		float waitTime = 3.0f;
		
		// Fires GoToReward once, 3 s after entry; stateEnterTime > 0 blocks it after OnReset has
		// set -1.
		if(logicTime-stateEnterTime > waitTime && !actionTaken && stateEnterTime > 0.0f)
		{
			actionTaken = true;
            LevelRoot.Instance.BroadcastMessage("GoToReward");
		}
		
		// The x offset moves toward the player at 2 units per second and is held within 0.83 to 3.
		// Example: starting at 3.0, it is 2.0 after 0.5 s and stops at 0.83 after about 1.1 s.
		happyX-=deltaTime*2.0f;
		happyX = Mathf.Clamp(happyX,0.83f,3.0f);
		Vector3 altHappySourceOffset = happySourceOffset;
		altHappySourceOffset.x = happyX;
		transform.position = (player.transform.position+altHappySourceOffset);
        transform.LookAt(player.transform.position + happyTargetOffset, Vector3.up);
	}
	
	public void OnHappyCameraExit(float time)
	{
		GameObject.Find("barrel").renderer.enabled = true;
		GameObject.Find("barrel").transform.position-=new Vector3(0.0f,0.0f,100.0f);
		ParticleSystem particleSystem2 = (ParticleSystem)GameObject.Find("Particle System 2").GetComponent(typeof(ParticleSystem));
		particleSystem2.Play();
		ParticleSystem smokePillar = (ParticleSystem)GameObject.Find("FxSmokePillarRed").GetComponent(typeof(ParticleSystem));
		smokePillar.Play();
	}
	
    private void Awake()
    {
        cameraRef = gameObject.GetComponent<Camera>();
		
		slideShowRefAnim = GameObject.FindGameObjectWithTag("SlideshowRef").GetComponent<Animation>();
		
        // Starting angles and pose are taken before any state moves the camera.
        startRotationX = this.transform.localEulerAngles.x;
        startRotationY = this.transform.localEulerAngles.y;

        zoomNoiseMap = new List<Vector3>();

        prevIdlePosition = transform.position;
        prevIdleRotation = transform.rotation;
    }

    private void Start()
    {
		interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_Interface>();
        player = GameObject.FindGameObjectWithTag("Player");
    }
    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>();
    }
}
