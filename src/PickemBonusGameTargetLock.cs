using UnityEngine;

public class PickemBonusGameTargetLock : MonoBehaviour
{

	#region CONSTANTS
	#endregion
	#region EVENT
	#endregion
	#region PROPERTIES
	bool _locked;
	public bool locked {
		get { return _locked; }
		set {
			_locked = value;
			lockedSymbol.gameObject.SetActive(_locked);
			unlockedSymbol.gameObject.SetActive(!_locked);
		}
	}
	#endregion
	#region VARIABLES
	#region INSPECTOR
	#endregion
	public PickemBonusGame bonusGame;
	public PickemBonusGameTarget target;
	public string lockName;
	GameObject lockedSymbolPrefab;
	GameObject unlockedSymbolPrefab;
	GameObject lockedSymbol;
	GameObject unlockedSymbol;
	#endregion
	
	#region INIT, UPDATE
	/// <summary>
	/// Creates two symbols at this lock's position and rotation: the open one from the target name
	/// plus "Lock.prefab" (Target0 gives Target0Lock.prefab), and the closed one from
	/// DisabledLock.prefab. The locked setter shows one and hides the other, so it needs both
	/// symbols. When either prefab is not found, Init returns early and never sets locked.
	/// </summary>
	public void Init(PickemBonusGame p_bonusGame, PickemBonusGameTarget p_target) {
		
		bonusGame = p_bonusGame;
		target = p_target;

		string lockedSymbolPrefabName = target.gameObject.name+"Lock.prefab";
		unlockedSymbolPrefab = bonusGame.slotMachine.assetsManager.GetAsset<GameObject>(lockedSymbolPrefabName);
		if (unlockedSymbolPrefab == null) {
			return;
		}
		unlockedSymbol = Instantiate(unlockedSymbolPrefab, transform.position, transform.rotation);
		unlockedSymbol.transform.parent = transform;

		lockedSymbolPrefabName = "DisabledLock.prefab";
		lockedSymbolPrefab = bonusGame.slotMachine.assetsManager.GetAsset<GameObject>(lockedSymbolPrefabName);
		if (lockedSymbolPrefab == null) {
			return;
		}
		lockedSymbol = Instantiate(lockedSymbolPrefab, transform.position, transform.rotation);
		lockedSymbol.transform.parent = transform;

		locked = true;
	}
	#endregion
	#region METHODS
	#endregion
}
