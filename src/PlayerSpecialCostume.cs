/*
 * Switches the player between the normal look and a special costume in response to session and
 * special-mode messages. ShowSpecialCostume enables every addon renderer, puts swapTexture on the
 * shared swapMaterial and starts both particle effects. HideSpecialCostume reverses that: it
 * restores originalTexture and stops the looping effect. Both methods re-enable blinkingRender and
 * reset nextBlinkTime to -1.
 */
using UnityEngine;

public class PlayerSpecialCostume : MonoBehaviour {

	#region Attributes
	
	protected FR2_GameManager gameManager;
	protected bool blinking = false;
	
	public GameObject[] addons;
	public Material swapMaterial;
	public Texture swapTexture;
	public Texture originalTexture;
	public ParticleSystem alternateFx;
	public ParticleSystem alternateFxStart;
	
	// Blinking
	public SkinnedMeshRenderer blinkingRender; 
	protected float nextBlinkTime = -1.0f;

	#endregion
	
	#region Methods

	/// <summary>
	/// playFxs is false for the reset at session start, so the start burst plays only when special
	/// mode ends and not on that first reset.
	/// </summary>
	protected void HideSpecialCostume(bool playFxs) {
		foreach (GameObject addon in addons) {
			addon.renderer.enabled = false;
		}
		
		swapMaterial.mainTexture = originalTexture;
		this.blinkingRender.enabled = true;
		nextBlinkTime = -1.0f;
		
		alternateFx.Stop();
		if (playFxs) {
			alternateFxStart.Play();
		}	
	}
	
	protected void ShowSpecialCostume() {
		foreach (GameObject addon in addons) {
			addon.renderer.enabled = true;
		}
		
		swapMaterial.mainTexture = swapTexture;
		this.blinkingRender.enabled = true;
		nextBlinkTime = -1.0f;
		
		alternateFx.Play();		
		alternateFxStart.Play();
	}

	#endregion
	
	#region Listeners

	private void OnLevelStarted() {
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>();
	}
	
	private void OnInitSession() {
		HideSpecialCostume(false);
	}
	
	private void OnStartSpecialMode() {
		ShowSpecialCostume();
	}
	
	private void OnEndSpecialMode() {
		HideSpecialCostume(true);
	}
	
	#endregion

	#region Unity Implementation
	
	private void Awake() {

	}
	
	private void Start () {

	}
	
	// Update is called once per frame
	private void Update () {

	}
	
	#endregion
	
}
