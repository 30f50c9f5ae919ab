/*
 * Toggles rain on each PlayerCollided call. Because isEntering starts false, the first call stops
 * the particles and ambient sounds, the second restarts them, and the pattern alternates from
 * there.
 */
using UnityEngine;

public class RainIndoorController : MonoBehaviour {
	public GameObject enteringCollider;
	public GameObject exitCollider;
	public GameObject rainObject;
	protected FR2_SoundsManager soundsManager;
	
	protected bool isEntering;
	
	void PlayerCollided()
	{
		isEntering = !isEntering;
		
		if(isEntering)
		{
			rainObject.GetComponent<ParticleSystem>().Stop();
			soundsManager.SendMessage("StopAmbientSounds");
		}
		else
		{
			rainObject.GetComponent<ParticleSystem>().Play();
			soundsManager.SendMessage("PlayAmbientSounds");
		}
	}
	
	// Use this for initialization
	void Start () {
		isEntering = false;
		soundsManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_SoundsManager>();
	}
}
