using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A clickable tile. Clicks are forwarded to the game, which ignores them while it is locked.
/// </summary>
public class PickemBonusGamePick : MonoBehaviour
{

	#region CONSTANTS
	#endregion

	#region EVENT
	public delegate void PickemBonusGamePickEvent (PickemBonusGamePick p_pick);
	/// <summary>
	/// Occurs when picked event.
	/// </summary>
	public event PickemBonusGamePickEvent pickedEvent;
	/// <summary>
	/// Raises the picked event event.
	/// </summary>
	public void RaisePickedEvent(){
		if (pickedEvent != null) {
			pickedEvent(this);
		}
	}
	#endregion
	
	#region PROPERTIES
	#endregion
	
	#region VARIABLES
	public PickemBonusGame bonusGame;
	public Button button;
	public UnityEngine.EventSystems.EventTrigger eventTrigger;
	public bool picked = false;
	#endregion
	
	#region INIT, UPDATE
	/// <summary>
	/// Init the specified p_bonusGame.
	/// </summary>
	/// <param name="p_bonusGame">P bonus game.</param>
	public void Init(PickemBonusGame p_bonusGame){
		bonusGame = p_bonusGame;
	}
	#endregion

	#region METHODS
	/// <summary>
	/// Raises the mouse down event.
	/// </summary>
	void OnMouseDown() {
		// The game marks the tile picked once it takes the click.
		RaisePickedEvent();
	}
	#endregion
}
