/*
 * Makes a collectible bob up and down and, when an object tagged Player enters its trigger, hides
 * it, stops its loop particles and broadcasts OnBonusHit and a type-specific PlayFx request from
 * LevelRoot. Money bonuses swap textures on OnStartSpecialMode and OnEndSpecialMode, and pack
 * bonuses also broadcast a pack number. OnReset undoes the pickup so the same object can be
 * collected again. The money pickup reads the game manager, which only OnLevelStarted assigns.
 */
using UnityEngine;

public class Bonus : MonoBehaviour
{

    public enum BonusTypes
    {
        money,
        trick,
        pack,
        time
    }
	protected FR2_GameManager gameManager;
    public Vector3 startPosition;
	public Vector3 testPos;
	/// <summary>
	/// Start time plus a random 0 to 1 second offset, so bonuses placed near each other bob out of
	/// phase.
	/// </summary>
	protected float startTime;

    protected float floatSpeed = 5.0f;
    /// <summary>
    /// Peak height of the bob in local units; with floatSpeed 5 one full cycle takes about 2π/5 ≈
    /// 1.26 seconds.
    /// </summary>
    protected float floatAmplitude = .015f * 4;		//.06
	
	public BonusTypes bonusType;
	
	public GameObject bonusGO;
	
	public ParticleSystem loopParticles;
	public ParticleSystem changeParticles;
	public ParticleSystem changeBackParticles;
	
	public Texture originalTexture;
	public Texture alternateTexture;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Player") return;

        // Hiding and disabling instead of destroying lets OnReset restore the bonus, and keeps
        // this trigger from firing again for the same pickup.
        bonusGO.renderer.enabled = false;
        gameObject.collider.enabled = false;
		
		if (loopParticles != null)
		{
			loopParticles.Stop();
		}
		
		LevelRoot.Instance.BroadcastMessage("OnBonusHit", bonusType);
		
		switch(bonusType)
		{
		case BonusTypes.money:
		EffectsManager.FxParams paramsFxMoney;
			
			if (gameManager.IsSpecialMode)
			{
				paramsFxMoney = new EffectsManager.FxParams(EffectsManager.FxType.MoneyAlternate, transform.position + new Vector3(0,0,.4f));		
			}
			else
			{
				paramsFxMoney = new EffectsManager.FxParams(EffectsManager.FxType.Money, transform.position + new Vector3(0,0,.4f));
			}

			LevelRoot.Instance.BroadcastMessage("PlayFx", paramsFxMoney);
			
			break;
            case BonusTypes.pack:
                EffectsManager.FxParams paramsFxPack = new EffectsManager.FxParams(EffectsManager.FxType.Pack, transform.position);
                LevelRoot.Instance.BroadcastMessage("PlayFx", paramsFxPack);
                int packNumber = 1;
                // The pack number comes from the object name: a name containing _2 gives 2, one
                // containing _3 gives 3, anything else gives 1.
                if (transform.name.Contains("_2")) packNumber = 2;
                else if (transform.name.Contains("_3")) packNumber = 3;
                LevelRoot.Instance.BroadcastMessage("OnPackTaken", packNumber);
               
                break;
           
            case BonusTypes.time:
                EffectsManager.FxParams paramsFxTime = new EffectsManager.FxParams(EffectsManager.FxType.Time, transform.position);
                LevelRoot.Instance.BroadcastMessage("PlayFx", paramsFxTime);
            break;
		case BonusTypes.trick:
                LevelRoot.Instance.BroadcastMessage("PlayFx", new EffectsManager.FxParams(EffectsManager.FxType.Trick, transform.position));
		break;
            
		}
    }
	
	void OnLevelStarted()
	{
		GameObject gameManagerAux = GameObject.FindGameObjectWithTag("GameManagers");
		gameManager = gameManagerAux.GetComponent<FR2_GameManager>();
	}

	void OnStartSpecialMode()
	{
		if (bonusType == BonusTypes.money && bonusGO.renderer.enabled)
		{	
			// Returning early keeps changeParticles from replaying when the texture has already
			// been swapped.
			if (transform.GetChild(0).renderer.material.mainTexture == alternateTexture) return;
			
			transform.GetChild(0).renderer.material.mainTexture = alternateTexture;
			changeParticles.Play();
		}
	}

	void OnEndSpecialMode()
	{
		if (bonusType == BonusTypes.money && bonusGO.renderer.enabled)
		{
			transform.GetChild(0).renderer.material.mainTexture = originalTexture;
			changeBackParticles.Play();			
		}
	}




    void OnReset()
    {
        bonusGO.renderer.enabled = true;
        gameObject.collider.enabled = true;
        if (bonusType == BonusTypes.money)
        {
            // Puts money bonuses back on their original texture in case the reset arrives during
            // special mode.
            transform.GetChild(0).renderer.material.mainTexture = originalTexture;                    
        }
		
		if (loopParticles != null)	loopParticles.Play();
    }

    void Awake()
    {
    }


    void Start()
    {       
        startPosition = transform.localPosition;
		
		startTime = TimeManager.Instance.MasterSource.TotalTime + Random.Range(0.0f, 1.0f);
    }


    void Update()
    {
		float time	= TimeManager.Instance.MasterSource.TotalTime - startTime;

        // Example: 0.314 seconds after startTime, sin(0.314 × 5) = sin(1.57) ≈ 1, which puts the
        // bonus 0.06 above startPosition.y.
        float valorPosicionY = startPosition.y + floatAmplitude * Mathf.Sin(time * floatSpeed);
        transform.localPosition = new Vector3(startPosition.x, valorPosicionY, startPosition.z);
    }
}
