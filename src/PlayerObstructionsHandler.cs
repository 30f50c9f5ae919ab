/*
 * Turns CharacterController contacts into collision messages for obstacles that carry
 * PhysicsRespondingObstacle and a non-kinematic rigidbody, sending each the inward part of the
 * relative velocity along the hit normal plus the contact point.
 */
using UnityEngine;
using SBS.Core;

[RequireComponent (typeof(CharacterController))]
[AddComponentMenu("Player/PlayerObstructionsHandler")]
public class PlayerObstructionsHandler : MonoBehaviour {

	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		// don't interact with non-physical obstacles
		PhysicsRespondingObstacle responding = hit.gameObject.GetComponent<PhysicsRespondingObstacle>();
		if(responding == null) return;

		// pull the hit collider's rigidbody.
		Rigidbody otherBody = hit.collider.attachedRigidbody;
		if(otherBody == null || otherBody.isKinematic) return;
		// Skips mostly downward moves, such as standing on the body, and moves heading away from
		// the surface.
		if(hit.moveDirection.y < -0.5f) return;
		if(Vector3.Dot(hit.moveDirection, hit.normal) > 0.0f) return;
		
		// compute collision properties on other body
		CharacterController characterController = gameObject.GetComponent<CharacterController>();
		Vector3 relativeVelocity = characterController.velocity - otherBody.velocity;
		
		// send a collision message
		responding.SendMessage("OnPlayerCollision", new Tuple<Vector3, Vector3>(Mathf.Min(0, Vector3.Dot(relativeVelocity, hit.normal)) * hit.normal, hit.point));		
	}
}
