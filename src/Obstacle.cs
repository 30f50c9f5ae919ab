/*
 * Tracks a level obstacle as it moves from Active through ReadyToFall and Falling to Inactive,
 * driven by messages such as OnReadyToFall, OnFall and OnDeactivate. Awake poses the object on the
 * first frame of its fall clips, FallInSeconds starts the loop clip, and OnFall cross-fades to the
 * end clip and records when the fall should finish. OnReactivate returns the obstacle to Active
 * and re-runs Awake to restore the start pose.
 */
using UnityEngine;

/// <summary>
/// Runs on all obstacles (badges).
/// </summary>
[AddComponentMenu("Level/Obstacle")]
public class Obstacle : MonoBehaviour
{
    // EXPOSED PUBLIC FIELDS.
	
	public enum State
	{
		Active,
		ReadyToFall,
		Falling,
		Inactive
	}
	
    public PlayerSpecialMoves.VaultType validVaults;
    public bool  IsGrab = true;
    public bool  isGrabbed = false;
	
    public AudioClip collapseClip;

    public string fallLoopClip = string.Empty;
    public float  fallLoopSpeed = 1.0f;
    public string fallEndClip = string.Empty;
    public float  fallEndSpeed = 1.0f;

    protected Obstacle.State state = State.Active;
    public Obstacle.State CurrentState { get { return state; } }

    protected AudioSource source;

    // private
    protected float deactivationTime = -1;
    public float    DeactivationTime { get { return deactivationTime; } }

	void Awake()
	{
        if (source == null) source = gameObject.AddComponent<AudioSource>();
        if (fallLoopClip.Length > 0)
        {
            // Sampling at time 0 with speed 0 and then stopping leaves the object posed on the
            // clip's first frame without playing it.
            animation[fallLoopClip].layer      = -1;
            animation[fallLoopClip].normalizedTime      = 0.0f;
            animation[fallLoopClip].speed      = 0.0f;
            animation.Play(fallLoopClip);
            animation.Sample();
            animation.Stop();
        }

        if (fallEndClip.Length > 0)
        {
            animation[fallEndClip].layer      = -1;
            animation[fallEndClip].normalizedTime      = 0.0f;
            animation[fallEndClip].speed      = 0.0f;
            animation.Play(fallEndClip);            
            animation.Sample();            
            animation.Stop();
        }
	}
	
    void OnTriggerEnter(Collider collider)
    {
    }

    void OnTriggerExit(Collider other)
    {
        PlayerKinematics player = other.gameObject.GetComponent<PlayerKinematics>();
        
        // when the player deactivate the vault just before exiting the colision area
        if (player != null && player.IsVaulting)
            player.gameObject.SendMessage("OnEndVault");
    }


    void FallInSeconds(float seconds)
    {
        if (fallLoopClip.Length > 0)
        {
            animation[fallLoopClip].speed = fallLoopSpeed;
            animation.Play(fallLoopClip);
        }
    }

    void OnReadyToFall()
    {
        state = State.ReadyToFall;
    }

    void OnFall()
    {
        state = State.Falling;
        float deactivationTimeout = 0;
        if (fallEndClip.Length > 0)
        {
            animation[fallEndClip].speed = fallEndSpeed;
            animation.CrossFade(fallEndClip, 0.25f);
            // Deactivation waits for the end clip at its playback speed: a 2-second clip at speed
            // 2 gives 1 second, and with no end clip the wait is 0.
            deactivationTimeout = animation[fallEndClip].length / fallEndSpeed;
        }

        // The collider stays off for the fall and is switched back on in OnDeactivate or
        // OnReactivate.
        collider.enabled = false;

        deactivationTime = TimeManager.Instance.MasterSource.TotalTime + deactivationTimeout;
    }

    void OnDeactivate() { 
        collider.enabled = true;
        state = State.Inactive;
    }

    void OnReactivate()
    {
        collider.enabled = true;
        isGrabbed = false;
        deactivationTime = -1;
        state = State.Active;
        Awake();
    }

    void PlayObstacleSound()
    {
        source.clip = collapseClip;
        // Skips playback while the source is already playing, so repeated hits do not restart the
        // collapse sound.
        if (collapseClip != null && !source.isPlaying) SoundsManager.Instance.PlaySource(source);
    }
}
