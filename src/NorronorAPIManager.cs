using System;
using UnityEngine;

/// <summary>
/// Glue between the game and the portal's API, reached through the web page around the game.
/// The page answers by SendMessage to this object. Off the portal there is no page API: the game
/// runs at once, nothing is sent and there is no highscore board.
/// </summary>
public class NorronorAPIManager : MonoBehaviour
{
	public class HighscoreData
	{
		public int score;
		public string playerName;

		public HighscoreData(int score, string playerName)
		{
			this.score = score;
			this.playerName = playerName;
		}
	}

	protected FR2_GameManager gameManager;
	protected FR2_Interface interfaces;

	/// <summary>
	/// The game is on the portal when the host name of the page URL contains "norronor".
	/// </summary>
	public static bool IsOnNorronor()
	{
		Uri url;
		if(!Uri.TryCreate(Application.absoluteURL, UriKind.Absolute, out url))
			return false;
		return url.Host.ToLowerInvariant().Contains("norronor");
	}

	void Start()
	{
		gameManager = GetComponent<FR2_GameManager>();
		interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<FR2_Interface>();

		if(IsOnNorronor())
			Application.ExternalCall("norronorInit", gameObject.name, "OnPortalReady");
	}

	private void OnPortalReady()
	{
		gameManager.canProcede = true;
	}

	/// <summary>
	/// Input stays locked while the portal shows its board. Off the portal there is no board to show.
	/// </summary>
	private void ShowHighscores(HighscoreData data)
	{
		if(IsOnNorronor())
		{
			interfaces.LockInput();
			Application.ExternalCall("norronorShowHighscores", gameObject.name, "OnHighscoresClosed", data.score, data.playerName);
		}
	}

	private void OnHighscoresClosed()
	{
		interfaces.UnlockInput();
	}

	private void SaveHighscore(int score)
	{
		if(IsOnNorronor())
			Application.ExternalCall("norronorSaveHighscore", gameObject.name, "OnHighscoreSaved", score);
		else
			interfaces.ShowContinueButtons();
	}

	private void OnHighscoreSaved()
	{
		interfaces.ShowContinueButtons();
	}
}
