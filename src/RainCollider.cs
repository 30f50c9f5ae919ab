/*
 * Turns the scene's falling weather off while the player is inside this trigger and back on when
 * they leave. OnSlideShow must run before any trigger, since it locates the Rain object, or else
 * Snow and SnowLocal. Start fetches the sounds manager from the MainCamera-tagged object.
 */
using UnityEngine;

public class RainCollider : MonoBehaviour
{
	protected GameObject rainObject;
	protected GameObject rainObjectLocal;
	protected FR2_SoundsManager soundsManager;
	protected bool playerIsIn;
	
	void OnSlideShow ()
	{
		rainObject = GameObject.Find ("Rain");
		
		if (rainObject == null) {
			rainObject = GameObject.Find ("Snow");
			rainObjectLocal = GameObject.Find ("SnowLocal");
		}
		
		Debug.Log ("on slide show" + transform.name);
	}
    void OnTriggerEnter (Collider other)
	{
        // Only the collider named PlayerGO counts. Ambient sounds are stopped only for rain, and
        // rainObjectLocal is set only when the Snow fallback was taken.
        if (other.collider.name == "PlayerGO") {
	        rainObject.GetComponent<ParticleSystem>().Stop();
			if(rainObjectLocal != null)
			{
				rainObjectLocal.active = false;
			}
			
			//Rain effect
			if(rainObject.name.Contains("Rain"))
			{
				soundsManager.SendMessage("StopAmbientSounds");
			}
			playerIsIn = true;
		}
    }
	
	void OnTriggerExit (Collider other)
	{
        if (other.collider.name == "PlayerGO") {
			rainObject.GetComponent<ParticleSystem>().Play();
			
			if(rainObjectLocal != null)
			{
				rainObjectLocal.active = true;
			}
			
			//Rain Effect
			if(rainObject.name.Contains("Rain"))
			{
				soundsManager.SendMessage("PlayAmbientSounds");
			}
			playerIsIn = false;
		}
    }
	
	// Use this for initialization
	void Start ()
	{
		soundsManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<FR2_SoundsManager>();
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
