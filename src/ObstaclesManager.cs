using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Takes the obstacles of the started falling sequences through their fall on the master clock,
/// and brings them all back on a reset.
/// </summary>
[AddComponentMenu("Managers/ObstaclesManager")]
public class ObstaclesManager : MonoBehaviour {
	protected class FallingObstacle {
		public GameObject obstacle;
		public float fallTime;
		public bool fallen;
		public bool deactivated;
	}

	protected List<FallingObstacles> sequences = new List<FallingObstacles>();
	protected List<FallingObstacle> obstacles = new List<FallingObstacle>();

	public void NotifyTriggerdFalls(FallingObstacles sequence) {
		if (!sequences.Contains(sequence))
			sequences.Add(sequence);
	}

	/// <summary>
	/// The obstacle gets OnReadyToFall and FallInSeconds now, OnFall once those seconds have
	/// passed, then OnDeactivate once its DeactivationTime has passed.
	/// </summary>
	public void AddFallingObstacle(GameObject obstacle, float fallInSeconds) {
		FallingObstacle falling = new FallingObstacle();
		falling.obstacle = obstacle;
		falling.fallTime = TimeManager.Instance.MasterSource.TotalTime + fallInSeconds;
		obstacles.Add(falling);
		obstacle.SendMessage("OnReadyToFall");
		obstacle.SendMessage("FallInSeconds", fallInSeconds);
	}

	/// <summary>
	/// Every obstacle taken in, fallen or still waiting to fall, is reactivated and every started
	/// sequence can start again.
	/// </summary>
	public void ResetObstacles() {
		foreach (FallingObstacle falling in obstacles) {
			if (falling.obstacle != null)
				falling.obstacle.SendMessage("OnReactivate");
		}
		foreach (FallingObstacles sequence in sequences) {
			if (sequence != null)
				sequence.Reactivate();
		}
		obstacles.Clear();
		sequences.Clear();
	}

	private void Update() {
		float now = TimeManager.Instance.MasterSource.TotalTime;
		foreach (FallingObstacle falling in obstacles) {
			if (falling.deactivated || falling.obstacle == null)
				continue;
			if (!falling.fallen) {
				if (now < falling.fallTime)
					continue;
				falling.fallen = true;
				falling.obstacle.SendMessage("OnFall");
			}
			Obstacle obstacle = falling.obstacle.GetComponent<Obstacle>();
			if (obstacle != null && now >= obstacle.DeactivationTime) {
				falling.deactivated = true;
				falling.obstacle.SendMessage("OnDeactivate");
			}
		}
	}
}
