/*
 * Decides whether and how the player can vault or grab an obstacle. OnFutureHit receives a
 * predicted contact and keeps the vault types that the Obstacle permits and whose VaultRanges
 * match the hit's shape. It caches the collider and an estimated vault time, which
 * CanVaultObstacle later reads before picking one permitted type at random. CheckGrabAttachment
 * works independently and sorts a hit's top height, relative to the controller height, into a grab
 * type. Awake must run first, since it fetches the sibling components and fills the range table.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SBS.Core;

//PlayerSpecialMoves: controller for the Player special moves
[RequireComponent(typeof(PlayerInputs))]
[RequireComponent(typeof(PlayerContactsHandler))]
[AddComponentMenu("Player/SpecialMoves")]
public class PlayerSpecialMoves : MonoBehaviour {
	
	#region Attributes

	protected PlayerInputs inputs;
	protected CharacterController controller;
	protected PlayerKinematics kinematics;
	
	protected BoxCollider colliderToVault = null;
 	protected VaultType validVaults;
	protected float vaultTime;
	
	// Attributes
	[Flags]
	public enum VaultType {
		None		= 0,
		Vault1		= (1 << 0),
		VaultLong1	= (1 << 1) 			
	}
	
	/// <summary>
	/// Shape limits for one vault type: the hit's lateral extent must overlap widths, its top may
	/// not exceed maxHeight, and its depth along the run must lie within jumpDistance.
	/// </summary>
	public struct VaultRanges{
		public VaultRanges(Interval<float> _widths, float _maxHeight, Interval<float> _jumpDistance) {
			widths = _widths;
			maxHeight = _maxHeight;
			jumpDistance = _jumpDistance;
		}
		
		public Interval<float> widths;
		public float maxHeight;
		public Interval<float> jumpDistance;
		
		public bool IsInRange(PlayerContactsHandler.Hit hit) {
			return widths.Overlaps(hit.widths) && (hit.heights.End <= maxHeight) && jumpDistance.IsInRange(hit.depths.End - hit.depths.Start);
		}
	}
	
	protected Dictionary<VaultType, VaultRanges> vaultsValidRange = new Dictionary<VaultType, VaultRanges>();
	
	#endregion
	
	// Methods
	public bool CanVaultObstacle(out BoxCollider collider, out float time, out VaultType vaultType) {
		if (null == colliderToVault) {
			collider = null;
			time = -1.0f;
			vaultType = VaultType.None;
			return false;
		}
		
		collider = colliderToVault;
		time = vaultTime;
		vaultType = VaultType.None;
		
		// validCount is the number of VaultType bits, and start is 0 or 1, so with both bits
		// allowed either type is tried first with about equal odds. colliderToVault is non-null
		// only after OnFutureHit found at least one bit, so the loop stops on an allowed type.
		int validCount = 2;
		int start = UnityEngine.Random.Range(0,100) % validCount;
		for (int i = 0; i < validCount; ++i) {
			vaultType = (VaultType)(1 << ((start + i) % validCount));
			if (vaultType == (vaultType & validVaults)) {
				break;	
			}
		}
		return true;
	}
	
	public PlayerKinematics.GrabTypes CheckGrabAttachment(PlayerContactsHandler.Hit hit) {
		// Positive when the obstacle top is above the controller height. For example, a top at 2.5
		// with height 2.0 gives 0.5, which falls in the climb band below.
		float heightAttachment = hit.heights.End - controller.height;
		float currentTime = TimeManager.Instance.MasterSource.TotalTime;
		bool isFacingWall = hit.widths.IsInRange(controller.center.x);
		PlayerKinematics.GrabTypes grabType = PlayerKinematics.GrabTypes.none;
		
		Obstacle obstacle = hit.collider.gameObject.GetComponent<Obstacle>();
		if (null == obstacle) {
			return grabType;
		}
		if (!obstacle.IsGrab) {
			return grabType;
		}
		
		// The obstacle must reach past a quarter of the radius on both sides of the player's
		// center. With radius 0.4 the border is 0.1, so widths from -0.05 to 0.3 are rejected
		// because Start is greater than -0.1.
		float borderWidth = controller.radius * 0.25f;
		if ((hit.widths.End < borderWidth) || (hit.widths.Start > -borderWidth)) {
			return grabType;
		}
		
		// when are we too deep?
		if (heightAttachment < -0.42f)
		{
			return grabType;
		}
		// Bands are: below -0.42 none, up to 0.165 perfect, up to 0.98 climb, and anything higher
		// stays none.
		if(heightAttachment < 0.165f) {
			grabType = PlayerKinematics.GrabTypes.perfect;	
		} else if (heightAttachment < 0.98f) {
			// Climb needs a recorded jump more than 0.22 s old, or sliding; otherwise a mid-band
			// hit yields none.
			if ((currentTime - kinematics.LastJumpTime > 0.22f && kinematics.LastJumpTime > 0.0f) || kinematics.IsSliding) {
				grabType = PlayerKinematics.GrabTypes.climb;	
			}	
		}
		
		return grabType;
	}

	#region Unity Implementation
	
	private void Awake() {
		inputs = gameObject.GetComponent<PlayerInputs>();
		controller = gameObject.GetComponent<CharacterController>();
		kinematics = gameObject.GetComponent<PlayerKinematics>();
		
		// Both types share a 1.2 height cap. Vault1 accepts widths overlapping 0.2 to 0.6 and
		// depths 0 to 3, while VaultLong1 accepts widths overlapping -0.6 to 0.6 and depths 1 to
		// 5, so depths between 1 and 3 can qualify for both.
		vaultsValidRange.Add(VaultType.Vault1, new VaultRanges(Interval<float>.Create(0.2f, 0.6f), 1.2f, Interval<float>.Create(0f, 3f)));
		vaultsValidRange.Add(VaultType.VaultLong1, new VaultRanges(Interval<float>.Create(-0.6f, 0.6f), 1.2f, Interval<float>.Create(1f, 5f)));		
	}
	
	#endregion
	
	#region Listeners
	
	private void OnFutureHit(PlayerContactsHandler.Hit futureHit) {
		
		// A hit with no collider or no Obstacle clears the cache, so CanVaultObstacle reports
		// false until a usable hit arrives.
		Obstacle obs = (null == futureHit.collider) ? null : futureHit.collider.gameObject.GetComponent<Obstacle>();
		if (null == obs) {
			colliderToVault = null;
			vaultTime = 0f;
			this.validVaults = VaultType.None;
			return;
		}
		
		this.validVaults = VaultType.None;
		//Identify possible vaults according to the obstacle
		foreach (KeyValuePair<VaultType,VaultRanges> vaultRange in vaultsValidRange) {
			// A type counts only if its bit is set in the obstacle's own validVaults and the hit
			// fits that type's ranges.
			if (vaultRange.Key == (obs.validVaults & vaultRange.Key)) {
				if (vaultRange.Value.IsInRange(futureHit)) {
					this.validVaults |= vaultRange.Key;
				}
			}
		}
		if (this.validVaults == VaultType.None) {
			colliderToVault = null;
			vaultTime = 0f;
			this.validVaults = VaultType.None;
			return;
		}
		
		colliderToVault = futureHit.collider;
		// Missing enter and exit times are predicted from distance at maxVelocity, and vaultTime
		// is their midpoint. For example, time 10, distance 4, depth 2 and maxVelocity 8 give a
		// start of 10.5, an end of 10.75 and a vaultTime of 10.625.
		float jumpStart = (futureHit.collideEnterTime > 0.0f) ? futureHit.collideEnterTime : TimeManager.Instance.MasterSource.TotalTime + futureHit.distance / inputs.maxVelocity;
		float obsDepth = futureHit.depths.End - futureHit.depths.Start;
		float jumpEnd = (futureHit.collideExitTime > 0.0f) ? futureHit.collideExitTime : TimeManager.Instance.MasterSource.TotalTime + (futureHit.distance + obsDepth) / inputs.maxVelocity;
		vaultTime = (jumpStart + jumpEnd) * 0.5f;
	}
	
	#endregion
}
