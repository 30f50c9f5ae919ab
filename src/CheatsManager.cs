/*
 * Debug cheats polled every frame: Update calls HandleCheats, which checks a fixed set of number
 * and letter keys and pushes each press into other game objects, either by setting the master time
 * multiplier directly or by sending messages to objects found by tag. The physics step captured in
 * Awake is the baseline that the slow-motion and normal-speed keys scale from.
 */
using UnityEngine;

public class CheatsManager : MonoBehaviour 
{
	/// <summary>
	/// Physics step read once in Awake, before any cheat changes it, so key 2 can restore it and
	/// key 1 always scales from the original rather than compounding.
	/// </summary>
	protected float prevFixedDeltaTime;

	private void Awake()
	{
		prevFixedDeltaTime = Time.fixedDeltaTime;
	}

	void OnGUI() 
	{
	}
	
	private void OnLevelStarted_Managers()
	{
	}
	
	private void HandleCheats()
	{
		if(Input.GetKeyDown("1"))
		{
			// Slow motion at 5% speed; the physics step shrinks by the same factor (e.g. 0.02 s
			// becomes 0.001 s) so physics stays in step with the slowed clock.
			TimeManager.Instance.MasterSource.TimeMultiplier = 0.05f;
			Time.fixedDeltaTime = prevFixedDeltaTime * 0.05f;
		}
		if(Input.GetKeyDown("2"))
		{
			TimeManager.Instance.MasterSource.TimeMultiplier = 1.0f;
			// Restores the step the game started with.
			Time.fixedDeltaTime = prevFixedDeltaTime;
		}
		if(Input.GetKeyDown("3"))
		{			
			// Double speed changes only the time multiplier; the physics step keeps whatever value
			// the last key 1 or 2 press left.
			TimeManager.Instance.MasterSource.TimeMultiplier = 2.0f;
		}
		if(Input.GetKeyDown("4"))
		{
		}
		if(Input.GetKeyDown("5"))
		{			
			GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_Interface>().SendMessage("CreateFlyier",new FR2_Interface.FlyiersOptions(FR2_Interface.FlyiersOptions.FlyierType.ChristmasScore500, "200",350,200));
		}
		if(Input.GetKeyDown("6"))
		{
		}
		if(Input.GetKeyDown("7"))
		{
			GameObject.FindGameObjectWithTag("GameManagers").GetComponent<ObstaclesManager>().ResetObstacles();
		}

		if(Input.GetKeyDown("0"))
		{
			GameObject.FindGameObjectWithTag("Interface").SendMessage("GoToRewardCheat");
		}

		if(Input.GetKeyDown(KeyCode.O))
		{
			// Teleports the player to a fixed world position.
			GameObject.FindGameObjectWithTag("Player").transform.position = new Vector3(39.2482f,13.96253f,315.6993f);
		}
		if(Input.GetKeyDown(KeyCode.T))
		{
			GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>().SendMessage("CheatGamplayBigTime");
		}
		if(Input.GetKeyDown(KeyCode.Y))
		{
			GameObject.FindGameObjectWithTag("GameManagers").GetComponent<FR2_GameManager>().SendMessage("CheatGamplayLittleTime");
		}
		if(Input.GetKeyDown(KeyCode.M))
		{
			GameObject.FindGameObjectWithTag("MainCamera").SendMessage("CheatMusicVolumeOff");		
		}
	}
	
	private void Update ()
	{
		HandleCheats();
	}
}
