/*
 * Trigger at the end of a level: when the player's object enters it, OnFinished is broadcast from
 * the level root to every listener.
 */
using UnityEngine;

public class EndGameBehaviour : MonoBehaviour {

    protected GameObject player;
    protected PlayerKinematics playerKin;
    protected FR2_CameraManager cameraManager;

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player");
        playerKin = player.GetComponent<PlayerKinematics>();
        cameraManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_CameraManager>();
    }
    void OnTriggerEnter(Collider other)
    {
        // Matches by object name, so any collider whose object shares the player's name also ends
        // the level.
        if (other.gameObject.name == player.name)
        {
            Debug.Log("Fine Livello!!");
            LevelRoot.Instance.BroadcastMessage("OnFinished");

        }
    }
}
