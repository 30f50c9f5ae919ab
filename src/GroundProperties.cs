/*
 * Inspector settings for a piece of ground: whether the player may roll there, optional camera
 * source and target, and a metallic flag.
 */
using UnityEngine;

[AddComponentMenu("Level/GroundProperties")]
public class GroundProperties : MonoBehaviour
{
    public bool playerCanRoll = true;

    // camera properties
    public bool changeCameraProperties;
    public Vector3 cameraSource = Vector3.zero;
    public Vector3 cameraTarget = Vector3.zero;
	
	//metallic bool
	public bool metallicGround;
}
