/*
 * Builds one prize target with a row of locks. Init replaces each Lock0, Lock1… child with a fresh
 * object of the same name and position that carries a PickemBonusGameTargetLock, so the
 * targetLocks order follows the child indices. progress counts opened locks: setting it unlocks
 * the first progress locks, relocks the rest, and spawns an effect once all are open. nextLock is
 * the lock at index progress, and SetPrize updates the coin label with a particle burst.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class PickemBonusGameTarget : MonoBehaviour {

	#region CONSTANTS
	#endregion
	#region EVENT
	#endregion
	#region PROPERTIES
	int _progress = 0;
	public int progress {
		get { return _progress; }
		set {
			_progress = value;
			for (int i = 0; i < targetLocks.Count; i++) {
				// With 3 locks and progress 2, locks 0 and 1 are open and lock 2 stays closed.
				// Setting 3 opens all of them.
				if (i < _progress) {
					targetLocks[i].locked = false;
				} else {
					targetLocks[i].locked = true;
				}
			}
			// The effect spawns on every set at or past the lock count, including progress 0 when
			// there are no locks.
			if (_progress >= targetLocks.Count) {
				GameObject targetGangStyleParticleSystemPrefab = bonusGame.slotMachine.assetsManager.GetAsset<GameObject>("TargetUnlockedParticleSystem.prefab");
				GameObject newGangStyleParticleSystem = Instantiate(targetGangStyleParticleSystemPrefab);
				newGangStyleParticleSystem.transform.parent = transform;
				newGangStyleParticleSystem.transform.position = transform.position+new Vector3(0f, 0f, -10f);
			}
		}
	}

	public PickemBonusGameTargetLock nextLock {
		get {
			// Returns null once every lock is open; CoOnPicked checks for this before flying a
			// key.
			if (progress < targetLocks.Count) {
				return targetLocks[progress];
			} else {
				return null;
			}
		}
	}
	#endregion
	#region VARIABLES
	#region INSPECTOR
	#endregion
	public PickemBonusGame bonusGame;
	public Transform keySymbolPrefab;
	public GameObject targetPrizeParticleSystemPrefab;
	public TextMeshPro coinsText;
	#endregion
	
	public List<PickemBonusGameTargetLock> targetLocks = new List<PickemBonusGameTargetLock>();

	#region INIT, UPDATE
	public void Init(PickemBonusGame p_bonusGame){
		bonusGame = p_bonusGame;

		// Requires a CoinsText child with a TextMeshPro; without it, GetComponent is called on
		// null.
		coinsText = transform.FindChild("CoinsText").GetComponent<TextMeshPro>();

		targetPrizeParticleSystemPrefab = bonusGame.slotMachine.assetsManager.GetAsset<GameObject>("TargetPrizeParticleSystem.prefab");

		int lockIndex = 0;
		while (true) {
			Transform lockTransform = transform.FindChild("Lock"+lockIndex);
			if (lockTransform == null) {
				break;
			}
			GameObject nameHolder = new GameObject("Lock"+lockIndex);
			nameHolder.transform.parent = lockTransform.parent;
			nameHolder.transform.position = lockTransform.position;
			// The original child is removed right away, within this call, rather than at the end
			// of the frame.
			DestroyImmediate(lockTransform.gameObject);
			PickemBonusGameTargetLock targetLock = nameHolder.AddComponent<PickemBonusGameTargetLock>();
			targetLock.Init(bonusGame, this);
			targetLocks.Add(targetLock);
			lockIndex++;
		}
	}
	
	
	public void SetPrize(long p_prize) {
		coinsText.text = p_prize.ToString();
		GameObject targetPrizeParticleSystem = Instantiate(targetPrizeParticleSystemPrefab);
		targetPrizeParticleSystem.transform.position = coinsText.transform.position+new Vector3(0, 0, -1);
		targetPrizeParticleSystem.transform.parent = transform;
	}
	#endregion
}
