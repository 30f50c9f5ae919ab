/*
 * At Start, moves the mouth particle effect under the head bone of the Player-tagged object, found
 * by a fixed hierarchy path, and places it at a set local offset and rotation.
 */
using UnityEngine;

public class SnowSmokeMouth : MonoBehaviour
{
		public ParticleSystem SnowMouthEffect;
	
		void Awake ()
		{
			
		}
	
		// Use this for initialization
		void Start ()
		{
				SnowMouthEffect.transform.parent = GameObject.FindGameObjectWithTag ("Player").transform.FindChild ("player/ROOT/pelvis/spine1/spine2/spine3/neck/head");
				SnowMouthEffect.transform.localPosition = new Vector3 (-0.04380485f, -0.08327953f, -0.01192672f);
				SnowMouthEffect.transform.localEulerAngles = new Vector3 (82.13358f, 89.99988f, 179.9999f);
		}
	
		// Update is called once per frame
		void Update ()
		{
			
		}
}
