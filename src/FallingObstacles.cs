using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// When triggered by the player, a group of obstacles fall
/// in a sequence, all in one trigger block.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[AddComponentMenu("Level/FallingObstacles")]
public class FallingObstacles : MonoBehaviour
{
    [System.Serializable]
    public class ScheduledFall
    {
        public GameObject obstacle; 
        public float delay;     // at which time the objects starts falling
        public bool falling;    // is it or has it fall already?
        public float fallInSeconds = 1.0f; // how long it takes to fall

        public ScheduledFall() { }
    }


    protected ObstaclesManager obstaclesManager;

    public List<ScheduledFall> scheduledFalls;

    // private
    protected bool sequenceStarted;
    protected float sequenceStartTime;
    protected bool sequenceEnded;

    /// <summary>
    /// Clears the sequence state and reruns Start, which also resets every falling flag.
    /// </summary>
    public void Reactivate() { sequenceStarted = false; sequenceStartTime = 0; sequenceEnded = false; Start(); }

    void Start()
    {
        GameObject managers = GameObject.FindGameObjectWithTag("GameManagers");
        obstaclesManager = managers.GetComponent<ObstaclesManager>();

        // reset flags (used in AI)
        foreach (var sf in scheduledFalls)
            sf.falling = false;
    }

    void OnTriggerEnter(Collider other)
    {
        // The sequence triggers only once per activation, and only for the Player tag.
        if (sequenceStarted) return;
        if (!other.gameObject.CompareTag("Player")) return;

        sequenceStarted = true;
        sequenceStartTime = TimeManager.Instance.MasterSource.TotalTime;
        obstaclesManager.NotifyTriggerdFalls(this);
    }

    void Update()
    {
        if (!sequenceStarted || sequenceEnded)
            return;

        float time = TimeManager.Instance.MasterSource.TotalTime;

        // Flags are read before they are set, so the sequence ends on the frame after the last
        // fall is issued.
        bool allFalling = true;

        foreach (var f in scheduledFalls)
        {
            allFalling &= f.falling;

            if (f.falling)
                continue;

            // Delays count from the trigger time; with delay 0.5 and a trigger at 10 s, the
            // obstacle drops at 10.5 s.
            if (time >= sequenceStartTime + f.delay)
            {
                obstaclesManager.AddFallingObstacle(f.obstacle, f.fallInSeconds);
                f.falling = true;
            }
        }

        if (allFalling)
            sequenceEnded = true;
    }
}
