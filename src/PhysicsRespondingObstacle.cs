/*
 * Returns a physics-driven obstacle to its start pose on OnReset and OnRespawn; on
 * OnPlayerCollision it pushes the obstacle and asks for its obstacle sound.
 */
using UnityEngine;
using SBS.Core;

/// <summary>
/// Runs on those special obstacles which enable physics
/// when somebody touches them.
///
/// For example: The rolling barrels.
/// </summary>
[AddComponentMenu("Level/PhysicsRespondingObstacle")]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class PhysicsRespondingObstacle : MonoBehaviour
{
    protected Vector3    startPos;
    protected Quaternion startRot;

    public float playerSlowDownFactor = 1;

	void Awake()
	{
        startPos = gameObject.transform.position;
        startRot = gameObject.transform.rotation;
	}

    void OnReset()
    {
        gameObject.transform.position = startPos;
        gameObject.transform.rotation = startRot;
        // Velocities are cleared too, so a reset obstacle does not keep moving.
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
    }

    void OnRespawn()
    {
        OnReset();
    }

    void OnPlayerCollision(Tuple<Vector3, Vector3> hitData)
    {
        // VelocityChange ignores mass. A playerSlowDownFactor of 1 adds nothing, 0 adds the full
        // hit vector, and 0.25 adds 75% of it.
        rigidbody.AddForceAtPosition(hitData.First * (1 - playerSlowDownFactor), hitData.Second, ForceMode.VelocityChange);
        gameObject.SendMessage("PlayObstacleSound", SendMessageOptions.DontRequireReceiver);
    }
}
